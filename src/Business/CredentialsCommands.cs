/*
 * Authenticates users against the CAD's personnel and binds them to units. UnitLogon and
 * UnitLogonChangeUser share Logon, which differs only in whether the unit's status is reset.
 * ChangePassword checks the current password of the session's user before replacing it. All work
 * runs under the controller's CAD lock.
 */
using System.Linq;
using System.Reflection;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    public class CredentialsCommands
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MobileInteroperabilityController controller;

        public CredentialsCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Logs the user on the unit with the phone, and fills the session's credentials.
        /// </summary>
        public Result UnitLogon(Credentials credentials, string username, string password, string phone, string unitId, string imei)
        {
            return Logon(credentials, username, password, phone, unitId, imei, false);
        }

        /// <summary>
        /// Hands the logged-on unit over to another user; the unit keeps its status.
        /// </summary>
        public Result UnitLogonChangeUser(Credentials credentials, string username, string password, string phone, string unitId, string imei)
        {
            return Logon(credentials, username, password, phone, unitId, imei, true);
        }

        public Result ChangePassword(Credentials credentials, string password, string newPassword)
        {
            return controller.Execute(cad =>
            {
                var person = cad.Personnel.FirstOrDefault(p => p.UserId == credentials.UserId);
                // An unknown session user and a wrong current password get the same
                // InvalidCredentials answer.
                if (person == null || person.Password != password)
                {
                    logger.WarnFormat("ChangePassword refused for user {0}", credentials.UserId);
                    return new Result(ResultCode.InvalidCredentials);
                }
                person.Password = newPassword;
                return new Result();
            });
        }

        private Result Logon(Credentials credentials, string username, string password, string phone, string unitId, string imei, bool changeUser)
        {
            return controller.Execute(cad =>
            {
                // The username is matched against the personnel's UserId.
                var person = cad.Personnel.FirstOrDefault(p => p.UserId == username);
                if (person == null || person.Password != password)
                {
                    logger.WarnFormat("Logon refused - wrong user or password: {0}", username);
                    return new Result(ResultCode.InvalidCredentials);
                }
                var unit = cad.Units.FirstOrDefault(u => u.Id == unitId);
                if (unit == null)
                {
                    logger.WarnFormat("Logon refused - unknown unit: {0}", unitId);
                    return new Result(ResultCode.NotFound);
                }
                // The unit takes the user's Id, their name as crew and the phone. Any crew already
                // on the unit is replaced without a check.
                unit.LoggedOn = true;
                unit.UserId = person.UserId;
                unit.Crew = person.Name;
                unit.Phone = phone;
                // A fresh logon starts the unit as AVAILABLE with no status code or comment. A
                // user change keeps the current status, code and comment.
                if (!changeUser)
                {
                    unit.Status = "AVAILABLE";
                    unit.StatusCode = unit.Comment = null;
                }
                // The credentials are filled only after both checks pass, so a refused logon
                // leaves the session as it was. The IMEI is kept as MdtId.
                credentials.UnitId = unit.Id;
                credentials.UserId = person.UserId;
                credentials.AgencyId = person.AgencyId;
                credentials.MdtId = imei;
                credentials.IsAuthenticated = true;
                return new Result();
            });
        }
    }
}
