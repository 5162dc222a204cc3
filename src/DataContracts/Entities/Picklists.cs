/*
 * Declares five code-keyed picklist records; four hold only a code and a description, while
 * Hospital has a name instead, plus a region code and coordinates.
 */
namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    public class HospitalRegion
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }

    public class Hospital
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string RegionCode { get; set; }

        /// <summary>
        /// Latitude and longitude are non-nullable doubles, so a hospital whose position was never
        /// set reads as 0, 0.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class RefuseReason
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }

    public class Disposition
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }

    public class ActionTakenPicklist
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
