/*
 * Implements ICredentials as a WCF service that ties a unit's logon state to the Credentials
 * object stored behind the Token request header. Logon and ChangeUser validate the IMEI, pass the
 * credentials to CredentialsCommands, and on success return the unit fetched with those same
 * credentials, so the logon call must run first. The AllowTokenRecycle setting decides both
 * whether an already authenticated token may log on again and whether logoff destroys the token's
 * session.
 */
#region Usings

using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using SelvaRia.PublicSafety.MobileResponder.Contracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Security;
using log4net;
using Entities = SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

#endregion

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Credentials : ICredentials
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Members

        #region ICredentials Members

        /// <summary>
        ///   Logs the on.
        /// </summary>
        /// <param name = "imei">The imei.</param>
        /// <param name = "username">The username.</param>
        /// <param name = "password">The password.</param>
        /// <param name = "unitId">The unit id.</param>
        /// <param name = "phone">The phone.</param>
        /// <returns></returns>
        public Result<Entities.Unit> Logon(string imei, string username, string password, string unitId, string phone)
        {
            // The password is not included in the log line.
            logger.InfoFormat("Logon - IMEI: {0} | Username: {1} | Unit: {2}", imei, username, unitId);

            if (string.IsNullOrEmpty(imei))
            {
                logger.WarnFormat("Authenticate - imei can not be null");
                return new Result<Entities.Unit>(ResultCode.DataFormatError, null);
            }

            // Token data is read only after the IMEI check, so a missing IMEI fails without
            // touching the session.
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // With recycling off, an authenticated token is cleared and logged on again; with it
            // on, a second logon is refused with AlreadyAuthenticated.
            if (credentials.IsAuthenticated)
            {
                if (!SMobileResponderSection.GetSection().Authentication.AllowTokenRecycle)
                {
                    credentials.Clear();
                }
                else
                {
                    return new Result<Unit>(ResultCode.AlreadyAuthenticated, null);
                }
            }

            var result = Business.MobileInteroperabilityController.Instance.CredentialsCommands.UnitLogon(credentials, username, password, phone, unitId, imei);

            // The failure is wrapped into a Result<Unit> built from the logon result, and no unit
            // is fetched.
            if (result.ResultCode != ResultCode.Success)
            {
                return new Result<Unit>(result);
            }

            // The unit is looked up with the same credentials object that was passed to UnitLogon.
            return Business.MobileInteroperabilityController.Instance.UnitsCommands.GetUnit(credentials);
        }

        public Result<Unit> ChangeUser(string imei, string username, string password, string unitId, string phone)
        {
            logger.InfoFormat("Logon - IMEI: {0} | Username: {1} | Unit: {2}", imei, username, unitId);

            if (string.IsNullOrEmpty(imei))
            {
                logger.WarnFormat("Authenticate - imei can not be null");
                return new Result<Entities.Unit>(ResultCode.DataFormatError, null);
            }

            // Unlike Logon, there is no already-authenticated check; the current credentials go
            // straight to UnitLogonChangeUser.
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
                        
           var result = Business.MobileInteroperabilityController.Instance.CredentialsCommands.UnitLogonChangeUser(credentials, username, password, phone, unitId, imei);

           if (result.ResultCode != ResultCode.Success)
           {
               return new Result<Unit>(result);
           }

           return Business.MobileInteroperabilityController.Instance.UnitsCommands.GetUnit(credentials);
        }

        /// <summary>
        ///   Logs the off.
        /// </summary>
        /// <param name = "mileage">The mileage.</param>
        /// <returns></returns>
        public Result Logoff(int mileage)
        {
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // The mileage is sent as text before the credentials are cleared, e.g. 1234 becomes
            // "Quilometragem: 1234".
            Business.MobileInteroperabilityController.Instance.UnitsCommands.PendingMobile(credentials, "Quilometragem: " + mileage);

            logger.InfoFormat("Logout - UnitID: {0}", credentials.UnitId);
            // Credentials are cleared in every case; the token's session is destroyed only when
            // recycling is off.
            credentials.Clear();

            if (!SMobileResponderSection.GetSection().Authentication.AllowTokenRecycle)
            {
                MobileToken.Instance.DestroySession(MobileToken.RequestTokenCredential());
            }
            return new Result();
        }

        public Result ChangePassword(string password, string newPassword)
        {
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // Both passwords go to CredentialsCommands together with the credentials, and its
            // Result is returned unchanged.
            return Business.MobileInteroperabilityController.Instance.CredentialsCommands.ChangePassword(credentials, password, newPassword);
        }

        #endregion

        #endregion
    }
}
