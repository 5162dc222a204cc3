namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    /// <summary>
    /// What a device's session knows of its crew: filled by a logon, cleared by a logoff.
    /// </summary>
    public class Credentials
    {
        public bool IsAuthenticated { get; set; }

        public string UnitId { get; set; }

        public string UserId { get; set; }

        public string AgencyId { get; set; }

        public string MdtId { get; set; }

        public void Clear()
        {
            IsAuthenticated = false;
            UnitId = UserId = AgencyId = MdtId = null;
        }

        public override string ToString()
        {
            return UnitId;
        }
    }
}
