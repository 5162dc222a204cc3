using System.Collections.Generic;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    /// <summary>
    /// The attendance form of an event, kept under the event's id (Num1).
    /// </summary>
    public class Form
    {
        public string Num1 { get; set; }

        public string PatientName { get; set; }

        public string Age { get; set; }

        public string Months { get; set; }

        public string Sex { get; set; }

        public string HospitalCode { get; set; }

        public string DispositionCode { get; set; }

        public string RefuseReasonCode { get; set; }

        public List<string> ActionsTaken { get; set; }

        public string Notes { get; set; }
    }
}
