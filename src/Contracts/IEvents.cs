/*
 * WCF service contract for dispatch events on a mobile unit: listing active and dispatched events,
 * fetching one by id, closing or returning an event, adding comments and media, creating events
 * from the field, and looking up event types, hospital coordinates and radio operators.
 */
using System.Collections.Generic;
using SelvaRia.PublicSafety.MobileResponder.Business;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.IEvents")]
    public interface IEvents
    {
        [OperationContract]
        Result<List<AgencyEvent>> GetActiveEvents();

        [OperationContract]
        Result<AgencyEvent> GetEventById(string agencyEventId);

        [OperationContract]
        Result CloseEvent(string dispositionCode, string comments);

        [OperationContract]
        Result ReturnEvent(string comments);

        [OperationContract]
        Result AddComments(string comments);

        /// <summary>
        /// Media arrives as a raw Stream that is the only parameter, as WCF streamed operations
        /// require.
        /// </summary>
        [OperationContract]
        Result AttachMedia(Stream data);

        [OperationContract]
        Result<List<EventType>> GetEventTypes();

        /// <summary>
        /// Age, months, latitude and longitude travel as strings; CreateFieldEventBasic takes the
        /// same fields plus a unit id and a caller phone.
        /// </summary>
        [OperationContract]
        Result CreateEvent(string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string latitude, string longitude);

        [OperationContract]
        Result CreateFieldEventBasic(string unitId, string eventType, string eventSubType, string comment, string patientName, string age, string months, string sex, string originEvent, string callerPhone, string latitude, string longitude);

        [OperationContract]
        Result<List<AgencyEvent>> GetDispatchedEvents();

        [OperationContract]
        Result<string> GetLatLonHospital(string hospitalName);

        [OperationContract]
        Result<List<DispatchedRadio>> GetOperatorRadio(string num_1);
    }
}
