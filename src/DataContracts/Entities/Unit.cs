/*
 * Describes a unit; unlike events and hospitals, its coordinates are nullable, so a unit without a
 * position can carry null rather than 0, 0.
 */
namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    public class Unit
    {
        public string Id { get; set; }

        public string AgencyId { get; set; }

        public string Imei { get; set; }

        public bool LoggedOn { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// The out of service code that came with the status, if any.
        /// </summary>
        public string StatusCode { get; set; }

        public string Comment { get; set; }

        public string UserId { get; set; }

        public string Crew { get; set; }

        public string Phone { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string CurrentEventId { get; set; }
    }
}
