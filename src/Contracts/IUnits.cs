/*
 * Declares a WCF contract for unit status changes and unit queries. Status operations return a
 * bare Result with no payload. Most take an optional backDate and comments, the service changes
 * also take a code, and Emergency takes nothing. The two queries return the active units or a
 * single Unit.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.IUnits")]
    public interface IUnits
    {
        [OperationContract]
        Result Acknowledge(long? backDate, string comments);

        [OperationContract]
        Result Enroute(long? backDate, string comments);

        [OperationContract]
        Result Arrive(long? backDate, string comments);

        [OperationContract]
        Result Transport(long? backDate, string comments);

        [OperationContract]
        Result TransportArrive(long? backDate, string comments);

        [OperationContract]
        Result TransArrive2(long? backDate, string comments);

        /// <summary>
        /// Here the code comes first and backDate last, unlike the other status operations, so
        /// callers must not reuse their argument order.
        /// </summary>
        [OperationContract]
        Result OutOfService(string code, string comments, long? backDate);

        [OperationContract]
        Result IntoService(string code, string comments, long? backDate);

        [OperationContract]
        Result Available(long? backDate, string comments);

        [OperationContract]
        Result Emergency();

        [OperationContract]
        Result Redirect(long? backDate, string comments);

        [OperationContract]
        Result<List<Unit>> GetActiveUnits();

        [OperationContract]
        Result<Unit> GetUnit();
    }
}
