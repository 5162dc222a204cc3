/*
 * Holds an event with its comments and dispatched radios, plus the plain comment and radio
 * records; on a new event both lists start empty rather than null. WithoutComments gives a copy of
 * the event that drops its comments.
 */
using System;
using System.Collections.Generic;

namespace SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities
{
    public class AgencyEvent
    {
        public string Id { get; set; }

        public string AgencyId { get; set; }

        public string EventType { get; set; }

        public string EventSubType { get; set; }

        public bool IsOpen { get; set; }

        public string DispositionCode { get; set; }

        public string Comment { get; set; }

        public string PatientName { get; set; }

        public string Age { get; set; }

        public string Months { get; set; }

        public string Sex { get; set; }

        public string OriginEvent { get; set; }

        public string CallerPhone { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public List<EventComment> Comments { get; set; } = new List<EventComment>();

        public List<DispatchedRadio> DispatchedRadios { get; set; } = new List<DispatchedRadio>();

        public AgencyEvent WithoutComments()
        {
            // MemberwiseClone is shallow: the copy shares DispatchedRadios and every other
            // reference with the original, so only its Comments field differs, and nulling it
            // leaves the original's list intact.
            var copy = (AgencyEvent)MemberwiseClone();
            copy.Comments = null;
            return copy;
        }
    }

    public class EventComment
    {
        public string UnitId { get; set; }

        public DateTime Time { get; set; }

        public string Text { get; set; }
    }

    public class DispatchedRadio
    {
        public string Operator { get; set; }

        public string Radio { get; set; }

        public DateTime DispatchedAt { get; set; }
    }
}
