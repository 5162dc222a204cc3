/*
 * Exposes a mobile unit's status changes and unit queries. Each method first resolves the caller's
 * credentials from the request's Token header through MobileToken. It then calls the matching
 * method on the UnitsCommands of the MobileInteroperabilityController singleton. The status
 * methods return an empty Result, while GetActiveUnits and GetUnit wrap the controller's data in
 * one. No argument names the affected unit; it is identified only through the token's credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.Contracts;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.Business;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Security;
using System.ServiceModel.Web;
using System.Reflection;
using SelvaRia.Services.Common.MultipartParser;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using Newtonsoft.Json;
using System.ServiceModel.Activation;
using System.Data.SqlClient;

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Units : IUnits
    {
        /// <summary>
        /// GetCurrentMethod inside the static initializer resolves to this class, so the logger is
        /// named after Units.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Result Acknowledge(long? backDate, string comments)
        {
            // The token is read from the current web request's headers. This requires a web
            // operation, where WebOperationContext.Current is set.
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
        
            // Acknowledge receives only the credentials and the comments.
            MobileInteroperabilityController.Instance.UnitsCommands.Acknowledge(credentials, comments);
            return new Result();
        }

        public Result Enroute(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
           MobileInteroperabilityController.Instance.UnitsCommands.Enroute(credentials, comments);
            return new Result();
        }

        public Result Arrive(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
           MobileInteroperabilityController.Instance.UnitsCommands.Arrive(credentials, comments);
            return new Result();
        }

        public Result Transport(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            MobileInteroperabilityController.Instance.UnitsCommands.Transport(credentials, comments);
            return new Result();
        }

        public Result TransportArrive(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
           MobileInteroperabilityController.Instance.UnitsCommands.TransportArrive(credentials, comments);
            return new Result();
        }

        /// <summary>
        /// The out-of-service code is forwarded alongside the comments.
        /// </summary>
        public Result OutOfService(string code, string comments, long? backDate)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
           MobileInteroperabilityController.Instance.UnitsCommands.OutOfService(credentials, code, comments);
            return new Result();
        }
        public Result IntoService(string code, string comments, long? backDate)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
           MobileInteroperabilityController.Instance.UnitsCommands.IntoService(credentials, comments);
            return new Result();
        }


        public Result Available(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            MobileInteroperabilityController.Instance.UnitsCommands.Available(credentials, comments);
            return new Result();
        }

        /// <summary>
        /// An emergency carries no input apart from the token. The credentials alone tell the
        /// controller which unit raised it.
        /// </summary>
        public Result Emergency()
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            MobileInteroperabilityController.Instance.UnitsCommands.Emergency(credentials);
            return new Result();
        }

        public Result Redirect(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            MobileInteroperabilityController.Instance.UnitsCommands.Redirect(credentials, comments);
            return new Result();
        }

        /// <summary>
        /// TransArrive2 is a separate command from TransportArrive and is dispatched to its own
        /// controller method.
        /// </summary>
        public Result TransArrive2(long? backDate, string comments)
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            MobileInteroperabilityController.Instance.UnitsCommands.TransArrive2(credentials, comments);
            return new Result();
        }
        
        public Result<List<Unit>> GetActiveUnits()
        {
            var credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // The nearby units are chosen by the controller from the caller's credentials. units
            // must not be null, because Count is read for the log line below.
            List<Unit> units = MobileInteroperabilityController.Instance.UnitsCommands.GetNearbyUnits(credentials);
            logger.DebugFormat("Active Units for unit {0} returned {1} results", credentials.UnitId, units.Count);
            return new Result<List<Unit>>(units);
        }

        public Result<Unit> GetUnit() 
        {
            DataContracts.Entities.Credentials credentials = MobileToken.RequestTokenData<DataContracts.Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);
            // The second argument is passed as null, and the caller's own credentials select the
            // unit.
            Unit unit = MobileInteroperabilityController.Instance.UnitsCommands.GetUnit(credentials, null);
            // Logged at debug level, with the unit id taken from the token.
            logger.DebugFormat("Forced Unit Data Updated: Unit {0} returned data. ", credentials.UnitId); 
            return new Result<Unit>(unit);
        }
        }
}
