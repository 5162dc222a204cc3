/*
 * Maps the sMobileResponder configuration section onto typed, read-only properties: the root holds
 * plain attributes and four child elements, and the map element nests location, bounds and zoom
 * elements. Each getter reads the property bag by attribute name and casts the boxed value, so the
 * name in the getter must match its ConfigurationProperty attribute and the cast must match the
 * property type. Required attributes or elements that are absent make the configuration system
 * throw when the section is read, while optional ones fall back to their DefaultValue; three
 * optional values are turned into null when absent.
 */
using System.Configuration;
using SelvaRia.PublicSafety.MobileResponder.Configuration.CadParameters;

namespace SelvaRia.PublicSafety.MobileResponder.Configuration
{
    /// <summary>
    /// The sMobileResponder section of Web.config.
    /// </summary>
    public class SMobileResponderSettings : ConfigurationSection
    {
        [ConfigurationProperty("baseLogPath", IsRequired = true)]
        public string BaseLogPath => (string)this["baseLogPath"];

        /// <summary>
        /// How long, in milliseconds, a command waits for the CAD.
        /// </summary>
        [ConfigurationProperty("waitTimeout", DefaultValue = 30000)]
        public int WaitTimeout => (int)this["waitTimeout"];

        [ConfigurationProperty("eventAttachmentsPath", IsRequired = true)]
        public string EventAttachmentsPath => (string)this["eventAttachmentsPath"];

        /// <summary>
        /// The only version devices may sign in with; null when absent.
        /// </summary>
        [ConfigurationProperty("mobileVersion")]
        public string MobileVersion => NullWhenEmpty("mobileVersion");

        [ConfigurationProperty("descriptionUpdate")]
        public string DescriptionUpdate => NullWhenEmpty("descriptionUpdate");

        /// <summary>
        /// In .NET custom format notation the default puts the day before the month, uses a
        /// four-digit year and a 24-hour clock (HH); lowercase hh would switch it to a 12-hour
        /// clock.
        /// </summary>
        [ConfigurationProperty("dateTimeFormat", DefaultValue = "dd/MM/yyyy HH:mm:ss")]
        public string DateTimeFormat => (string)this["dateTimeFormat"];

        /// <summary>
        /// The four child elements are required, so once the section has loaded none of these
        /// getters returns null.
        /// </summary>
        [ConfigurationProperty("authentication", IsRequired = true)]
        public AuthenticationElement Authentication => (AuthenticationElement)this["authentication"];

        [ConfigurationProperty("map", IsRequired = true)]
        public MapElement Map => (MapElement)this["map"];

        [ConfigurationProperty("performance", IsRequired = true)]
        public PerformanceElement Performance => (PerformanceElement)this["performance"];

        [ConfigurationProperty("cadParameters", IsRequired = true)]
        public CadParametersElement CadParameters => (CadParametersElement)this["cadParameters"];

        /// <summary>
        /// Treats an absent attribute and one written as empty the same, returning null for both;
        /// usable only for string properties, since the cast to string throws on any other boxed
        /// type.
        /// </summary>
        private string NullWhenEmpty(string name)
        {
            var value = (string)this[name];
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    public class AuthenticationElement : ConfigurationElement
    {
        /// <summary>
        /// Whether a device keeps its token after a logoff.
        /// </summary>
        [ConfigurationProperty("allowTokenRecycle", DefaultValue = false)]
        public bool AllowTokenRecycle => (bool)this["allowTokenRecycle"];

        /// <summary>
        /// The key that a device's sign-in hash is made with.
        /// </summary>
        [ConfigurationProperty("applicationKey", IsRequired = true)]
        public string ApplicationKey => (string)this["applicationKey"];
    }

    public class MapElement : ConfigurationElement
    {
        /// <summary>
        /// Added to every position a device reports; null when absent.
        /// </summary>
        [ConfigurationProperty("locationOffset")]
        public LocationElement LocationOffset
        {
            get
            {
                var offset = (LocationElement)this["locationOffset"];
                // The configuration system supplies an element object for locationOffset even when
                // the tag is absent, filled with default values, so IsPresent is what separates a
                // written offset from a missing one; without this check a missing offset would
                // come back as a default-valued element rather than null.
                return offset.ElementInformation.IsPresent ? offset : null;
            }
        }

        [ConfigurationProperty("boundsConstraint", IsRequired = true)]
        public BoundsElement BoundsConstraint => (BoundsElement)this["boundsConstraint"];

        [ConfigurationProperty("zoomConstraint", IsRequired = true)]
        public ZoomElement ZoomConstraint => (ZoomElement)this["zoomConstraint"];

        [ConfigurationProperty("startLocation", IsRequired = true)]
        public LocationElement StartLocation => (LocationElement)this["startLocation"];

        /// <summary>
        /// Unlike MobileVersion and DescriptionUpdate, the key and the tiles URL are not passed
        /// through NullWhenEmpty, so callers should not count on null when either attribute is
        /// absent.
        /// </summary>
        [ConfigurationProperty("nutitekAPIKey")]
        public string NutitekAPIKey => (string)this["nutitekAPIKey"];

        [ConfigurationProperty("tilesUrl")]
        public string TilesUrl => (string)this["tilesUrl"];

        [ConfigurationProperty("useStoredTiles", DefaultValue = false)]
        public bool UseStoredTiles => (bool)this["useStoredTiles"];

        /// <summary>
        /// How far, in kilometres, units and events count as near a unit.
        /// </summary>
        [ConfigurationProperty("nearbyRadius", DefaultValue = 10.0)]
        public double NearbyRadius => (double)this["nearbyRadius"];
    }

    public class LocationElement : ConfigurationElement
    {
        [ConfigurationProperty("latitude", IsRequired = true)]
        public double Latitude => (double)this["latitude"];

        [ConfigurationProperty("longitude", IsRequired = true)]
        public double Longitude => (double)this["longitude"];
    }

    public class BoundsElement : ConfigurationElement
    {
        [ConfigurationProperty("top", IsRequired = true)]
        public double Top => (double)this["top"];

        [ConfigurationProperty("left", IsRequired = true)]
        public double Left => (double)this["left"];

        [ConfigurationProperty("bottom", IsRequired = true)]
        public double Bottom => (double)this["bottom"];

        [ConfigurationProperty("right", IsRequired = true)]
        public double Right => (double)this["right"];
    }

    public class ZoomElement : ConfigurationElement
    {
        /// <summary>
        /// The configuration system converts the attribute text to int from the property's type, so
        /// a value such as 12.5 makes reading the section fail.
        /// </summary>
        [ConfigurationProperty("minZoom", IsRequired = true)]
        public int MinZoom => (int)this["minZoom"];

        [ConfigurationProperty("maxZoom", IsRequired = true)]
        public int MaxZoom => (int)this["maxZoom"];
    }

    public class PerformanceElement : ConfigurationElement
    {
        /// <summary>
        /// Seconds between a device's Common/Update calls.
        /// </summary>
        [ConfigurationProperty("requestUpdatesInterval", IsRequired = true)]
        public int RequestUpdatesInterval => (int)this["requestUpdatesInterval"];

        /// <summary>
        /// Seconds between a device's Common/UpdateTracker calls.
        /// </summary>
        [ConfigurationProperty("trackerInterval", IsRequired = true)]
        public int TrackerInterval => (int)this["trackerInterval"];
    }
}
