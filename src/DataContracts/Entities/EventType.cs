/*
 * Describes an event type whose sub-types are EventType too, so types can nest to any depth;
 * SubTypes starts empty.
 */
using System.Collections.Generic;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    public class EventType
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string AgencyId { get; set; }

        public List<EventType> SubTypes { get; set; } = new List<EventType>();
    }
}
