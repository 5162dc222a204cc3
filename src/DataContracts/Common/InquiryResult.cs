using System.Collections.Generic;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Common
{
    /// <summary>
    /// The one shape of every inquiry: the records found, each a set of named fields.
    /// </summary>
    public class InquiryResult
    {
        public List<Dictionary<string, string>> Records { get; set; } = new List<Dictionary<string, string>>();
    }
}
