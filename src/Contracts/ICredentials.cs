/*
 * WCF service contract for a unit's session lifecycle: logging on with device IMEI, user and unit,
 * switching the user, changing the password and logging off with a mileage reading.
 */
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using System.ServiceModel;
using System.ServiceModel.Web;


namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    [ServiceContract(ConfigurationName = "MobileResponder.ICredentials")]
    public interface ICredentials
    {
        [OperationContract]
        Result<Unit> Logon(string imei, string username, string password, string unitId, string phone);

        [OperationContract]
        Result Logoff(int mileage);

        [OperationContract]
        Result ChangePassword(string password, string newPassword);

        /// <summary>
        /// Takes the same arguments as Logon, but the Credentials service runs it without the
        /// already-authenticated check.
        /// </summary>
        [OperationContract]
        Result<Unit> ChangeUser(string imei, string username, string password, string unitId, string phone);
        
    }
}
