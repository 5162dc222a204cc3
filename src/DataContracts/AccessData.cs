/*
 * Pairs a session token with mobile settings; both start null until set.
 */
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Settings;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts
{
    public class AccessData
    {
        public string Token { get; set; }

        public MobileSettings Configuration { get; set; }
    }
}
