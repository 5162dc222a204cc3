/*
 * Serves picklists and event forms to mobile clients. Each operation reads the Token header of the
 * current web request and decodes it with MobileToken.RequestTokenData into Credentials. It then
 * forwards the call to the matching method on
 * MobileInteroperabilityController.Instance.FormHandlerCommands, logs a result count and wraps the
 * data in a Result. The five picklist methods pass the decoded credentials on, while the two form
 * methods discard them and pass null as the first argument. No method catches exceptions, so
 * failures from the token step or the controller surface through WCF, and TestFormPassing reads no
 * token at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using System.ServiceModel.Web;
using System.ServiceModel;

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    /// <summary>
    /// Allowed lets the service run whether or not ASP.NET compatibility mode is switched on in the
    /// hosting configuration.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class FormHandler : IFormHandler
    {
        /// <summary>
        /// One logger, named after this class, shared by all instances.
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        

        #region IFormHandler Members
        /// <summary>
        /// Returns the hospital regions supplied by the command layer for the caller's credentials,
        /// packed into a Result.
        /// </summary>
        public Result<List<HospitalRegion>> GetHospitalRegions()
        {
            //Verifica token
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            var hospitalRegions = MobileInteroperabilityController.Instance.FormHandlerCommands.GetHospitalRegions(credentials);
            // Requires a non-null list from the command layer, since Count is read here;
            // credentials are written through their string form.
            logger.InfoFormat("Get Hospitals Regions for unit {0} returned {1} results", credentials, hospitalRegions.Count);

            return new Result<List<HospitalRegion>>(hospitalRegions);
        }

        public Result<List<Hospital>> GetHospitals()
        {
            //Recupera as credenciais para verificar o token
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // Same flow as GetHospitalRegions; only the command called and the log text differ.
            var hospitals = MobileInteroperabilityController.Instance.FormHandlerCommands.GetHospitals(credentials);
            logger.InfoFormat("Get Hospitals for unit {0} returned {1} results", credentials, hospitals.Count);

            return new Result<List<Hospital>>(hospitals);
        }

        public Result<List<RefuseReason>> GetRefuseReasons()
        {
            //Verifica token
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // Refuse reasons follow the same token, command, log and wrap sequence as the other
            // picklists.
            var refuseReasons = MobileInteroperabilityController.Instance.FormHandlerCommands.GetRefuseReasons(credentials);
            logger.InfoFormat("Get Refuse Reasons for unit {0} returned {1} results", credentials, refuseReasons.Count);

            return new Result<List<RefuseReason>>(refuseReasons);
        }

        public Result<List<Disposition>> GetDispositions()
        {
            //Verifica token
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            var dispositionReasons = MobileInteroperabilityController.Instance.FormHandlerCommands.GetDispositions(credentials);
            logger.InfoFormat("Get Dispositions for unit {0} returned {1} results", credentials, dispositionReasons.Count);

            return new Result<List<Disposition>>(dispositionReasons);
        }

        public Result<List<ActionTakenPicklist>> GetActionsTaken()
        {
            //Verifica token
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            var actionsTaken = MobileInteroperabilityController.Instance.FormHandlerCommands.GetActionsTaken(credentials);
            logger.InfoFormat("Get Action Taken for unit {0} returned {1} results", credentials, actionsTaken.Count);

            return new Result<List<ActionTakenPicklist>>(actionsTaken);
        }

        /// <summary>
        /// The token is decoded, but its credentials are not kept; the command receives null in
        /// their place, together with the agency event id.
        /// </summary>
        public Result<Form> GetUpdatedForm(string agencyEventId)
        {
            //Verifica token
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            var form = MobileInteroperabilityController.Instance.FormHandlerCommands.GetUpdatedForm(null, agencyEventId);
            // Logs 1 result when the returned form has a non-empty Num1 and 0 otherwise, so Num1 =
            // "" gives 0; the unit slot prints empty because null is passed.
            logger.InfoFormat("Get Updated Form for unit {0} returned {1} results", null, string.IsNullOrEmpty(form.Num1) ? 0 : 1);

            return new Result<Form>(form);
        }

        public Result<Form> SaveAndRetrieveForm(Form form)
        {
            //Verifica token
            MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            var resultingForm = MobileInteroperabilityController.Instance.FormHandlerCommands.SaveAndRetrieveForm(null, form);
            // The count comes from Num1 of the form the client sent, not of resultingForm, so an
            // input with Num1 set is logged as 1 whatever the returned form holds.
            logger.InfoFormat("Saving Form for unit {0} returned {1} results", null, string.IsNullOrEmpty(form.Num1) ? 0 : 1);

            return new Result<Form>(resultingForm);
        }
        /// <summary>
        /// Reads no token and ignores the form: whenever the request body deserializes into a Form,
        /// the fixed string "Teste OK" comes back.
        /// </summary>
        public Result<String> TestFormPassing(Form form)
        {
            logger.InfoFormat("Testing form receive method...");
            return new Result<string>("Teste OK");
        }
        #endregion
    }
}
