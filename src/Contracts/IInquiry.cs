/*
 * Declares a WCF contract for lookups by plate, by name and identification, or by name and
 * nickname; all three return the same InquiryResult shape, so callers read any answer the same
 * way.
 */
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Common;

namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.IInquiry")]
    public interface IInquiry
    {
        [OperationContract]
        Result<InquiryResult> FindVehicle(string plate);

        [OperationContract]
        Result<InquiryResult> FindPerson(string name, string identification);

        [OperationContract]
        Result<InquiryResult> FindArrested(string name, string nickname);
    }
}
