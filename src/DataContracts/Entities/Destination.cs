namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    /// <summary>
    /// A message recipient: a person, a terminal (unit) or a group of units.
    /// </summary>
    public class Destination
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// PERSON, TERMINAL or GROUP.
        /// </summary>
        public string Type { get; set; }
    }
}
