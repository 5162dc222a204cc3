/*
 * One WCF operation takes an application, version id, nonce and hash and returns AccessData
 * wrapped in Result.
 */
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;

namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.ISecurity")]
    public interface ISecurity
    {
        [OperationContract]
        Result<AccessData> Authenticate(string application, string versionId, string nonce, string hash);
    }
}
