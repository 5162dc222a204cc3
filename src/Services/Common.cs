/*
 * Implements ICommon as a WCF service that, for most calls, reads the caller's Credentials from
 * the Token request header through MobileToken and then delegates to
 * MobileInteroperabilityController.Instance. ValidateIMEI and getUnitByIMEI read no token and
 * check only that the IMEI is present. Positions are shifted by an optional configured offset
 * before being stored, polling pulls the unit's queued updates from the CAD cache, and destination
 * lookups and messages go to CommonCommands keyed on the user id or the full credentials.
 */
using System;
using System.Collections.Generic;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using System.ServiceModel.Activation;
using SelvaRia.PublicSafety.MobileResponder.Contracts;
using System.Reflection;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions;
using System.ServiceModel;
using System.ServiceModel.Web;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using SelvaRia.PublicSafety.MobileResponder.Security;
using Entities = SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Common : ICommon
    {
        #region Vars
            
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            
        #endregion

        #region Methods

        public Result ValidateIMEI(string imei)
        {
            logger.InfoFormat("Validating IMEI: {0}", imei);
            
            // Only null or empty is rejected; any other string, whatever its length or characters,
            // is accepted.
            if (string.IsNullOrEmpty(imei))
            {
                logger.WarnFormat("IMEI can not be null");
                return new Result(ResultCode.DataFormatError);
            }

            return new Result();
        }

        public Result<string> getUnitByIMEI(string imei)
        {
            logger.InfoFormat("Get Unit by IMEI: {0}", imei);

            if (string.IsNullOrEmpty(imei))
            {
                logger.WarnFormat("IMEI can not be null");
                return new Result<string>(ResultCode.DataFormatError);
            }

            // A null or empty unit id from the lookup is reported as NotFound rather than being
            // returned as an empty unit id.
            string unitid = Business.MobileInteroperabilityController.Instance.CommonCommands.getUnitByImei(imei);
            if (string.IsNullOrEmpty(unitid))
            {
                return new Result<string>(ResultCode.NotFound);
            }

            // The string converts implicitly into a successful Result<string>.
            return unitid;
        }

        public Result UpdateTracker(double latitude, double longitude, long? backDate)
        {
            // Read outside the try block, so the catch handler can still log the unit id.
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // Any failure is logged, and the client receives InvalidRequest.
            try
            {
               logger.DebugFormat("Updating unit position - MDT: {0} | Lat: {1} | Lon: {2}", credentials.MdtId, latitude, longitude);

               var settings = SMobileResponderSection.GetSection();

               // The offset is optional; when configured it is added to both coordinates, e.g.
               // latitude -22.90 with a latitude offset of 0.01 is stored as -22.89.
               if (settings.Map.LocationOffset != null)
               {
                   latitude += settings.Map.LocationOffset.Latitude;
                   longitude += settings.Map.LocationOffset.Longitude;
               }

               if (backDate != null)
               {
                    var backDatetime = new DateTime(backDate.Value, DateTimeKind.Utc);
               }

               Business.MobileInteroperabilityController.Instance.CommonCommands.UpdateTracker(credentials, latitude, longitude);
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Falha ao atualizar posição da unidade {0}: {1}", credentials.UnitId, e);
                return new Result(ResultCode.InvalidRequest);
            }

            return new Result();
        }

        public Result<List<ActionBase>> Update()
        {
            // No argument selects the unit; updates are fetched from the CAD cache for whatever
            // credentials the token carries.
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            logger.InfoFormat("Updating unit... Unit: {0}", credentials.UnitId);

            var result = Business.MobileInteroperabilityController.Instance.CADCache.GetUnitUpdates(credentials);

            logger.DebugFormat("Retriving updates for Unit {0} - Updates Fetched: {1}", credentials.UnitId, result.Count);

            if (result.Count > 0)
            {
                foreach (var item in result)
                {
                    logger.DebugFormat("Update detail for Unit {0} - {1}", credentials.UnitId, item);
                }
            }         

            return result;
        }

        public Result<List<Destination>> GetDestinationList(string destinationType)
        {
            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            // Matching is exact and case-sensitive, so lower-case "person", null or any other
            // value falls through to the FaultException.
            if ("PERSON" == destinationType)
            {
                // All three lookups are keyed on the logged-in user id, not on the unit.
                return Business.MobileInteroperabilityController.Instance.CommonCommands.GetPersonDestinations(credentials.UserId);
            }

            if ("TERMINAL" == destinationType)
            {
                return Business.MobileInteroperabilityController.Instance.CommonCommands.GetTerminalDestinations(credentials.UserId);
            }

            if ("GROUP" == destinationType)
            {
                return Business.MobileInteroperabilityController.Instance.CommonCommands.GetGroupDestinations(credentials.UserId);
            }

            throw new FaultException("Tipo não informado");
        }

        public Result SendMessage(string subject, string messageContent, long? backDate, Destination[] destination)
        {
            var destinationList = new List<Destination>();
            // AddRange throws ArgumentNullException if the destination array is null, before the
            // token is read.
            destinationList.AddRange(destination);

            Entities.Credentials credentials = MobileToken.RequestTokenData<Entities.Credentials>(WebOperationContext.Current.IncomingRequest.Headers["Token"]);

            if (backDate != null)
            {
                var backDatetime = new DateTime(backDate.Value, DateTimeKind.Utc);
            }

            // The controller's Result is returned as is, so its code reaches the client unchanged.
            return Business.MobileInteroperabilityController.Instance.CommonCommands.SendMessage(credentials, subject, messageContent, destinationList);
        }

        public Result SendMessage2()
        {
            return new Result();
        }

        #endregion
    }
}
