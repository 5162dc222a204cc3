/*
 * Fetches the sMobileResponder section from the application's configuration and casts it to
 * SMobileResponderSettings; a missing section gives null.
 */
using System.Configuration;

namespace SelvaRia.PublicSafety.MobileResponder.Configuration
{
    public static class SMobileResponderSection
    {
        public const string SectionName = "sMobileResponder";

        public static SMobileResponderSettings GetSection()
        {
            return (SMobileResponderSettings)ConfigurationManager.GetSection(SectionName);
        }
    }
}
