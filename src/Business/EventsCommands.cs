/*
 * Handles the CAD's events for devices: listing event types and events, creating events, adding
 * comments, closing or handing back the unit's current event, storing attachments, and reading
 * hospital positions and dispatched radios. Every command runs inside controller.Execute under the
 * CAD lock. A unit's CurrentEventId links it to its event: Create sets it, CurrentEvent follows
 * it, and LeaveEvent clears it while making the unit AVAILABLE, so Close and Preempt must read the
 * event before leaving it. CreateFieldEventBasic also queues the new event in CADCache for the
 * unit it names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Stubs;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    public class EventsCommands
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MobileInteroperabilityController controller;

        public EventsCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        public List<EventType> GetEventTypes(string agencyId)
        {
            return controller.Execute(cad => cad.EventTypes.Where(t => t.AgencyId == agencyId).ToList());
        }

        public AgencyEvent GetAgencyEvent(string agencyEventId, bool withComments)
        {
            return controller.Execute(cad =>
            {
                var agencyEvent = cad.Events.FirstOrDefault(e => e.Id == agencyEventId);
                // A missing event stays null. When withComments is false, the WithoutComments form
                // is returned instead of the stored event.
                return agencyEvent == null || withComments ? agencyEvent : agencyEvent.WithoutComments();
            });
        }

        /// <summary>
        /// The open events near the credentials' unit.
        /// </summary>
        public List<AgencyEvent> GetNearbyEvents(Credentials credentials)
        {
            return controller.Execute(cad =>
            {
                var unit = UnitsCommands.FindUnit(cad, credentials.UnitId);
                // Events without coordinates, and a unit without a position, are never near; see
                // UnitsCommands.IsNear.
                return cad.Events.Where(e => e.IsOpen && UnitsCommands.IsNear(unit, e.Latitude, e.Longitude)).ToList();
            });
        }

        /// <summary>
        /// The events that the credentials' unit created in the last 12 hours.
        /// </summary>
        public List<AgencyEvent> GetDispatchedEvents(Credentials credentials)
        {
            // The cutoff is taken before waiting for the lock, so a slow lock does not move the
            // 12-hour window.
            var since = DateTime.UtcNow.AddHours(-12);
            return controller.Execute(cad => cad.Events.Where(e => e.CreatedBy == credentials.UnitId && e.CreatedAt >= since).ToList());
        }

        public void CreateEvent(Credentials credentials, string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, double latitude, double longitude)
        {
            controller.Execute(cad => Create(cad, credentials.UnitId, eventType, eventSubType, comment, patientName, age, months, sex, originEvent, null, latitude, longitude));
        }

        /// <summary>
        /// Creates the event for the unit that unitId names, which finds it in its updates.
        /// </summary>
        public void CreateFieldEventBasic(Credentials credentials, string unitId, string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string callerPhone, double latitude, double longitude)
        {
            var agencyEvent = controller.Execute(cad => Create(cad, unitId, eventType, eventSubType, comment, patientName, age, months, sex, originEvent, callerPhone, latitude, longitude));
            // The queueing happens after Execute returns, outside the CAD lock. If Create throws,
            // nothing is queued.
            controller.CADCache.Enqueue(unitId, new EventAction { Event = agencyEvent });
        }

        public void AddComments(Credentials credentials, string comments)
        {
            // CurrentEvent throws a FaultException when the unit has no current event, and then no
            // comment is added.
            controller.Execute(cad => AddComment(CurrentEvent(cad, credentials), credentials, comments));
        }

        /// <summary>
        /// Closes the unit's current event with the disposition; the unit is then available.
        /// </summary>
        public void Close(Credentials credentials, string dispositionCode, string comments)
        {
            controller.Execute(cad =>
            {
                // The event is looked up first because LeaveEvent below clears the unit's
                // CurrentEventId.
                var agencyEvent = CurrentEvent(cad, credentials);
                agencyEvent.IsOpen = false;
                agencyEvent.DispositionCode = dispositionCode;
                AddComment(agencyEvent, credentials, comments);
                LeaveEvent(cad, credentials);
            });
        }

        /// <summary>
        /// Hands the unit's current event back: the event stays open without the unit.
        /// </summary>
        public void Preempt(Credentials credentials, string comments)
        {
            controller.Execute(cad =>
            {
                // Same order as Close: the event is commented while the unit still points to it,
                // and only then is the unit detached.
                AddComment(CurrentEvent(cad, credentials), credentials, comments);
                LeaveEvent(cad, credentials);
            });
        }

        /// <summary>
        /// Stores the file under the current event's folder and notes it in a comment.
        /// </summary>
        public void AttachMedia(Credentials credentials, Stream fileStream, string contentType, string comment)
        {
            controller.Execute(cad =>
            {
                var agencyEvent = CurrentEvent(cad, credentials);
                string folder = Path.Combine(controller.EventAttachmentPath, agencyEvent.Id);
                // The name is the UTC time down to milliseconds plus the last part of the content
                // type. For example, image/jpeg gives the extension jpeg, and a null type gives
                // bin.
                string fileName = string.Format("{0:yyyyMMddHHmmssfff}.{1}", DateTime.UtcNow, (contentType ?? "bin").Split('/').Last());
                // CreateDirectory does nothing when the event's folder already exists.
                Directory.CreateDirectory(folder);
                using (var file = File.Create(Path.Combine(folder, fileName)))
                {
                    fileStream.CopyTo(file);
                }
                logger.InfoFormat("Stored attachment {0} of event {1}", fileName, agencyEvent.Id);
                // The comment text gets the stored file name in square brackets, so the attachment
                // can be found from the event.
                AddComment(agencyEvent, credentials, string.Format("{0} [{1}]", comment, fileName));
            });
        }

        /// <summary>
        /// The hospital's "latitude,longitude", or null when no hospital has that name.
        /// </summary>
        public string GetLatLonHospital(string hospitalName)
        {
            // The name is compared without case. The numbers are formatted with the invariant
            // culture, so a decimal point, not a comma, is used whichever culture the server runs.
            return controller.Execute(cad => cad.Hospitals
                .Where(h => string.Equals(h.Name, hospitalName, StringComparison.OrdinalIgnoreCase))
                .Select(h => string.Format(CultureInfo.InvariantCulture, "{0},{1}", h.Latitude, h.Longitude))
                .FirstOrDefault());
        }

        public List<DispatchedRadio> GetOperatorRadio(string num_1)
        {
            // An unknown event Id gives an empty list, not null.
            return controller.Execute(cad => cad.Events.Where(e => e.Id == num_1).SelectMany(e => e.DispatchedRadios).ToList());
        }

        private static AgencyEvent Create(CadSystem cad, string unitId, string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string callerPhone, double latitude, double longitude)
        {
            // FindUnit throws for an unknown unit before any event is built, so nothing is added.
            var unit = UnitsCommands.FindUnit(cad, unitId);
            // The new Id is the largest numeric Id plus one: Ids 7 and 12 give 13, and no events
            // give 1 because DefaultIfEmpty supplies 0. Every stored Id must parse as a long.
            var agencyEvent = new AgencyEvent
            {
                Id = (cad.Events.Select(e => long.Parse(e.Id)).DefaultIfEmpty().Max() + 1).ToString(),
                AgencyId = unit.AgencyId,
                EventType = eventType,
                EventSubType = eventSubType,
                IsOpen = true,
                Comment = comment,
                PatientName = patientName,
                Age = age,
                Months = months,
                Sex = sex,
                OriginEvent = originEvent,
                CallerPhone = callerPhone,
                Latitude = latitude,
                Longitude = longitude,
                CreatedBy = unit.Id,
                CreatedAt = DateTime.UtcNow
            };
            cad.Events.Add(agencyEvent);
            // The creating unit's current event becomes the new one, replacing any earlier link.
            unit.CurrentEventId = agencyEvent.Id;
            logger.InfoFormat("Event {0} created for unit {1}", agencyEvent.Id, unit.Id);
            return agencyEvent;
        }

        private static AgencyEvent CurrentEvent(CadSystem cad, Credentials credentials)
        {
            string eventId = UnitsCommands.FindUnit(cad, credentials.UnitId).CurrentEventId;
            return cad.Events.FirstOrDefault(e => e.Id == eventId) ?? throw new FaultException("A unidade não tem ocorrência");
        }

        private static void AddComment(AgencyEvent agencyEvent, Credentials credentials, string comments)
        {
            // Each comment is stamped with UTC time and the credentials' unit, which need not be
            // the event's creator.
            agencyEvent.Comments.Add(new EventComment { UnitId = credentials.UnitId, Time = DateTime.UtcNow, Text = comments });
        }

        private static void LeaveEvent(CadSystem cad, Credentials credentials)
        {
            var unit = UnitsCommands.FindUnit(cad, credentials.UnitId);
            unit.CurrentEventId = null;
            // The unit's status becomes AVAILABLE, while its status code and comment are left as
            // they were.
            unit.Status = "AVAILABLE";
        }
    }
}
