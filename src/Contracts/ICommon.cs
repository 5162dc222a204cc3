/*
 * WCF service contract for a mobile unit's common operations: IMEI checks, position tracking,
 * polling for pending actions, destination lookup and messaging, each reply wrapped in a Result or
 * Result<T> carrying a result code.
 */
using System.Collections.Generic;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.ICommon")]
    public interface ICommon
    {
        [OperationContract]
        Result ValidateIMEI(string imei);

        [OperationContract]
        Result UpdateTracker(double latitude, double longitude, long? backDate);

        [OperationContract]
        Result<string> getUnitByIMEI(string imei);

        /// <summary>
        /// Takes no arguments; the implementing service identifies the unit from the session token
        /// and replies with the actions queued for it.
        /// </summary>
        [OperationContract]
        Result<List<ActionBase>> Update();

        [OperationContract]
        Result<List<Destination>> GetDestinationList(string destinationType);

        [OperationContract]
        Result SendMessage(string subject, string messageContent, long? backDate, Destination[] destination);

        [OperationContract]
        Result SendMessage2();
    }
}
