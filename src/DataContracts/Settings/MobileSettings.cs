/*
 * Carries the map, zoom, timing and code-list settings as a plain data object with nested Bounds,
 * Location and CodeMap types. Every nested object and list is created at construction, so a fresh
 * instance has zeroed bounds and location and empty code lists rather than nulls. CodeMap pairs a
 * code with its description and is generic, though each list here uses strings for both.
 */
using System.Collections.Generic;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Settings
{
    /// <summary>
    /// The map, timing and CAD code settings handed to a device at sign-in.
    /// </summary>
    public class MobileSettings
    {
        public Bounds BoundsConstraint { get; set; } = new Bounds();

        public Location StartLocation { get; set; } = new Location();

        public int MinZoom { get; set; }

        public int MaxZoom { get; set; }

        public string NutitekAPIKey { get; set; }

        public string TilesUrl { get; set; }

        public bool UseStoredTiles { get; set; }

        public string DateTimeFormat { get; set; }

        public int RequestUpdatesInterval { get; set; }

        public int TrackerInterval { get; set; }

        public List<CodeMap<string, string>> CloseEventDispositionCodes { get; set; } = new List<CodeMap<string, string>>();

        public List<CodeMap<string, string>> ReturnEventReasons { get; set; } = new List<CodeMap<string, string>>();

        public List<CodeMap<string, string>> OutOfServiceCodes { get; set; } = new List<CodeMap<string, string>>();

        public class Bounds
        {
            public double Top { get; set; }

            public double Left { get; set; }

            public double Bottom { get; set; }

            public double Right { get; set; }
        }

        public class Location
        {
            public double Latitude { get; set; }

            public double Longitude { get; set; }
        }

        public class CodeMap<TCode, TDescription>
        {
            public TCode Code { get; set; }

            public TDescription Description { get; set; }
        }
    }
}
