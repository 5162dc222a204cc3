/*
 * Runs vehicle, person and arrested-person lookups for mobile clients. Each operation first
 * decodes the Token header through MobileToken.RequestTokenData, outside its try block, so
 * anything thrown there is not converted into a result code. It then validates the query strings
 * and calls the matching InquiryCommands method on the shared controller. Input errors and any
 * exception from the lookup both return a Result carrying ResultCode.InvalidRequest, and
 * exceptions are also written to the error log.
 */
using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using log4net;
using System.Reflection;

using SelvaRia.PublicSafety.MobileResponder.Contracts;
using SelvaRia.PublicSafety.MobileResponder.Business;
using SelvaRia.PublicSafety.MobileResponder.Security;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Common;
using System.ServiceModel.Web;
using System.ServiceModel;

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Inquiry : IInquiry
    {
        private readonly static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region IInquiry Members

        public Result<InquiryResult> FindVehicle(string plate)
        {
            // The token is checked before the try, so an exception here propagates to WCF instead
            // of becoming InvalidRequest.
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            try
            {
                // Plates that are null, empty or whitespace only, such as "  ", are rejected
                // before the controller is called.
                if (string.IsNullOrWhiteSpace(plate))
                {
                    return new Result<InquiryResult>(ResultCode.InvalidRequest);
                }

                var inquiryResult = MobileInteroperabilityController.Instance.InquiryCommands.FindVehicleByPlate(plate);

                return new Result<InquiryResult>(inquiryResult);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Erro ao executar consulta de veículo: {0}", ex);
                // Controller failures return the same code as bad input, so the client receives no
                // detail; the full exception goes only to the log.
                return new Result<InquiryResult>(ResultCode.InvalidRequest);
            }
        }

        public Result<InquiryResult> FindPerson(string name, string identification)
        {
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            try
            {
                // A person search needs exactly one criterion, so a request with both values blank
                // is rejected here.
                if (string.IsNullOrWhiteSpace(name) &&
                    string.IsNullOrWhiteSpace(identification))
                {
                    return new Result<InquiryResult>(ResultCode.InvalidRequest);
                }

                // A request with both values filled is rejected too, for example name "X" together
                // with identification "123".
                if (!string.IsNullOrWhiteSpace(name) &&
                    !string.IsNullOrWhiteSpace(identification))
                {
                    return new Result<InquiryResult>(ResultCode.InvalidRequest);
                }

                InquiryResult result;

                // A whitespace-only name counts as absent: name " " with identification "123" goes
                // to FindPersonByIdentity("123").
                if (!string.IsNullOrWhiteSpace(name))
                {
                    result = MobileInteroperabilityController.Instance.InquiryCommands.FindPersonByName(name);
                }
                else
                {
                    result = MobileInteroperabilityController.Instance.InquiryCommands.FindPersonByIdentity(identification);
                }

                return new Result<InquiryResult>(result);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Erro ao executar consulta de pessoas: {0}", ex);
                return new Result<InquiryResult>(ResultCode.InvalidRequest);
            }
        }

        public Result<InquiryResult> FindArrested(string name, string nickname)
        {
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            try
            {
                // Same exactly-one rule as FindPerson, applied to name and nickname; both blank is
                // rejected.
                if (string.IsNullOrWhiteSpace(name) &&
                    string.IsNullOrWhiteSpace(nickname))
                {
                    return new Result<InquiryResult>(ResultCode.InvalidRequest);
                }

                // Both name and nickname filled is rejected as well.
                if (!string.IsNullOrWhiteSpace(name) &&
                    !string.IsNullOrWhiteSpace(nickname))
                {
                    return new Result<InquiryResult>(ResultCode.InvalidRequest);
                }

                InquiryResult result;

                // A non-blank name selects the name lookup; otherwise the nickname is used, which
                // the checks above guarantee is non-blank.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    result = MobileInteroperabilityController.Instance.InquiryCommands.FindArrestedByName(name);
                }
                else
                {
                    result = MobileInteroperabilityController.Instance.InquiryCommands.FindArrestedByNickname(nickname);
                }

                return new Result<InquiryResult>(result);
            }
            catch (Exception ex)
            {
                // Logged at error level with the full exception, then mapped to InvalidRequest in
                // the same way as the validation failures.
                logger.ErrorFormat("Erro ao executar consulta de presos: {0}", ex);
                return new Result<InquiryResult>(ResultCode.InvalidRequest);
            }
        }
        #endregion
    }
}
