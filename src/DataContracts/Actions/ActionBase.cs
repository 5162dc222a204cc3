using System;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions
{
    /// <summary>
    /// An update queued for a unit, handed to its device by Common/Update.
    /// </summary>
    public abstract class ActionBase
    {
        public string ActionType
        {
            get { return GetType().Name; }
        }

        public DateTime Time { get; set; } = DateTime.UtcNow;

        public override string ToString()
        {
            return ActionType + " " + Time.ToString("o");
        }
    }

    public class MessageAction : ActionBase
    {
        public string From { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }
    }

    /// <summary>
    /// An event dispatched to the unit.
    /// </summary>
    public class EventAction : ActionBase
    {
        public AgencyEvent Event { get; set; }
    }
}
