/*
 * Serves mobile units with event operations: listing nearby and dispatched events, fetching one
 * event, closing, returning, commenting, attaching media, creating events, and looking up hospital
 * coordinates and operator radios. Every method first resolves the caller's credentials from the
 * request's Token header through MobileToken. It then hands the work to the EventsCommands of the
 * MobileInteroperabilityController singleton and answers with a Result. The two event-creation
 * methods share one input path: coordinates arrive as strings, are parsed with a fixed culture,
 * and are shifted by an optional configured offset before being passed on. No per-call state is
 * kept; only the static logger is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Contracts;
using System.IO;
using SelvaRia.PublicSafety.MobileResponder.Business;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.Security;
using System.ServiceModel.Web;
using SelvaRia.Services.Common.MultipartParser;
using System.Globalization;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using System.ServiceModel.Activation;

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    /// <summary>
    /// With the Allowed mode the service can be hosted with ASP.NET compatibility switched on or
    /// off, and request headers are read through WebOperationContext in either case.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Events : IEvents
    {
        /// <summary>
        /// Retrieves all active events near the requesting unit
        /// </summary>
        public Result<List<AgencyEvent>> GetActiveEvents()
        {

            // The Token header is taken from the current web request. This only works inside a web
            // operation, where WebOperationContext.Current is set.
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            List<AgencyEvent> agencyEvents = MobileInteroperabilityController.Instance.EventsCommands.GetNearbyEvents(credentials);
            // The whole credentials object fills {0}, so the log text depends on how that type
            // formats itself. agencyEvents must not be null, because Count is read here.
            logger.InfoFormat("Active Events for unit {0} returned {1} results", credentials, agencyEvents.Count);
            return new Result<List<AgencyEvent>>(agencyEvents);
        }

        public Result<AgencyEvent> GetEventById(string agencyEventId)
        {
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            logger.DebugFormat("Getting Event Data: {0}", agencyEventId);
            AgencyEvent evento = MobileInteroperabilityController.Instance.EventsCommands.GetAgencyEvent(agencyEventId, true);
            return new Result<AgencyEvent>(evento);
        }

        public Result CloseEvent(string dispositionCode, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // The comments are written to the log verbatim, after the unit id.
            logger.InfoFormat("Closing event for Unit {0} with following comments: {1}", credentials.UnitId, comments);
            MobileInteroperabilityController.Instance.EventsCommands.Close(credentials, dispositionCode, comments);
            return new Result();
        }

        public Result ReturnEvent(string comments)
        {

            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            logger.InfoFormat("Returning event for Unit {0}: ", credentials.UnitId);
            // A returned event is handed to the Preempt command, together with the caller's
            // credentials and comments.
            MobileInteroperabilityController.Instance.EventsCommands.Preempt(credentials, comments);
            return new Result();
        }

        public Result AddComments(string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);           
            logger.InfoFormat("Adding event comments for Unit {0}: ", credentials.UnitId);
            MobileInteroperabilityController.Instance.EventsCommands.AddComments(credentials, comments);
            return new Result();
        }

        public Result AttachMedia(Stream data)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);     
            logger.InfoFormat("Attaching media to event for Unit {0}: ", credentials.UnitId);
            
            // The parser consumes the request body stream to split it into files and named form
            // fields.
            var parser = new MultipartFormDataParser(data);
            // The request must contain exactly one file and a field named "comment". Otherwise it
            // is rejected with InvalidFormData before any media is attached.
            if (parser.Files.Count != 1 || !parser.Parameters.ContainsKey("comment"))
            {
                return new Result(DataContracts.ResultCode.InvalidFormData);
            }

            // Single cannot throw here, because the check above guarantees exactly one file.
            Stream fileStream = parser.Files.Single().Data;
            string contentType = parser.Files.Single().ContentType;
            string comment = parser.Parameters["comment"].Data;

            // The file's stream, its declared content type and the comment text are passed on
            // together, so the media is attached under the caller's credentials.
            MobileInteroperabilityController.Instance.EventsCommands.AttachMedia(credentials, fileStream, contentType, comment);
           
            return new Result();
        }

        public Result<List<EventType>> GetEventTypes()
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);     
            // The controller's Result is returned directly, without being wrapped again. The event
            // types are looked up by the AgencyId taken from the token.
            return MobileInteroperabilityController.Instance.EventsCommands.GetEventTypes(credentials.AgencyId);
        }

        public Result CreateEvent(string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string latitude, string longitude)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // Parsing with en-US fixes the dot as the decimal separator. A value such as "18.4655"
            // therefore reads the same whatever the server's culture is.
            CultureInfo provider = new CultureInfo("en-US");
            
            // The literal "default" stands for "no subtype" and becomes an empty string. The
            // comparison is case-sensitive, and a null eventSubType throws here before anything is
            // created.
            if (eventSubType.Equals("default"))
                eventSubType = String.Empty;

            // double.Parse throws on text that is not numeric. In that case the call fails before
            // the event is created.
            double lat = double.Parse(latitude, provider);
            double lon = double.Parse(longitude, provider);

            SMobileResponderSettings settings = SMobileResponderSection.GetSection();
            // The offset is applied only when one is configured. For example, a latitude of 18.40
            // with a configured offset of -0.01 is sent on as 18.39.
            if (settings.Map.LocationOffset != null)
            {
                lat += settings.Map.LocationOffset.Latitude;
                lon += settings.Map.LocationOffset.Longitude;
            }


            // The logged coordinates are the values after the offset has been applied.
            logger.Info("eventType :" + eventType + ", eventSubType :" + eventSubType + ", comment :" + comment + ", latitude :" + lat + ", longitude :" + lon);
            MobileInteroperabilityController.Instance.EventsCommands.CreateEvent(credentials, eventType, eventSubType, comment, patientName, age, months, sex, originEvent, lat, lon);

            return new Result();
        }

        /// <summary>
        /// Follows the same steps as CreateEvent, but also takes an explicit unitId and
        /// callerPhone. The credentials still come from the token, not from unitId.
        /// </summary>
        public Result CreateFieldEventBasic(string unitId, string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string callerPhone, string latitude, string longitude)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            CultureInfo provider = new CultureInfo("en-US");

            if (eventSubType.Equals("default"))
                eventSubType = String.Empty;

            double lat = double.Parse(latitude, provider);
            double lon = double.Parse(longitude, provider);

            SMobileResponderSettings settings = SMobileResponderSection.GetSection();
            if (settings.Map.LocationOffset != null)
            {
                lat += settings.Map.LocationOffset.Latitude;
                lon += settings.Map.LocationOffset.Longitude;
            }


            logger.Info("unitId:"+ unitId+ ", eventType :" + eventType + ", eventSubType :" + eventSubType + ", comment :" + comment + ", latitude :" + lat + ", longitude :" + lon);
            // Both the token's credentials and the separately supplied unitId are forwarded. How
            // the two are reconciled is decided by CreateFieldEventBasic.
            MobileInteroperabilityController.Instance.EventsCommands.CreateFieldEventBasic(credentials, unitId, eventType, eventSubType, comment, patientName, age, months, sex, originEvent, callerPhone, lat, lon);

            return new Result();
        }


        /// <summary>
        /// Retrieves all events initiated by the selected unit in the last 12 hours
        /// </summary>
        public Result<List<AgencyEvent>> GetDispatchedEvents()
        {

            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            List<AgencyEvent> agencyEvents = MobileInteroperabilityController.Instance.EventsCommands.GetDispatchedEvents(credentials);
            logger.InfoFormat("Dispatched Events (12 hours) for unit {0} returned {1} results", credentials, agencyEvents.Count);
            return new Result<List<AgencyEvent>>(agencyEvents);
        }

        /// <summary>
        /// The hospital name is passed through as given. The controller's string is returned as is,
        /// wrapped in a Result.
        /// </summary>
        public Result<String> GetLatLonHospital(string hospitalName)
        {

            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            string latlon = MobileInteroperabilityController.Instance.EventsCommands.GetLatLonHospital(hospitalName);
            logger.InfoFormat("Return latitude and longitude {0}", latlon);
            return new Result<String>(latlon);
        }
        public Result<List<DispatchedRadio>> GetOperatorRadio(string num_1)
        {

            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // num_1 is passed straight to the controller without validation. The resulting list is
            // wrapped without any check.
            List<DispatchedRadio> radio = MobileInteroperabilityController.Instance.EventsCommands.GetOperatorRadio(num_1);
            logger.InfoFormat("Return operator radio: ", radio);
            return new Result<List<DispatchedRadio>>(radio);
        }


        /// <summary>
        /// GetCurrentMethod inside the static initializer resolves to this class, so the logger is
        /// named after Events.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
