/*
 * Implements ISecurity's Authenticate, which checks a client's application, version, nonce and
 * hash, rejects versions other than the configured one, and signs in through MobileAccessHelper to
 * issue a token. Alongside the token it returns MobileSettings, a client configuration built once
 * in the static constructor from SMobileResponderSection and shared by every call. The static
 * constructor also registers a token expiration action with MobileToken before any request is
 * served.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Activation;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using SelvaRia.PublicSafety.MobileResponder.Configuration.CadParameters;
using SelvaRia.PublicSafety.MobileResponder.Contracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Settings;
using SelvaRia.PublicSafety.MobileResponder.Security;
using log4net;

#endregion

namespace SelvaRia.PublicSafety.MobileResponder.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Security : ISecurity
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Members

        /// <summary>
        /// Shared across all requests; it stays null if building it failed, and Authenticate then
        /// returns a null Configuration.
        /// </summary>
        static MobileSettings mobileSettings = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per application domain, before the first Security instance is created.
        /// </summary>
        static Security()
        {
            // The registered action has an empty body, so token expiry triggers nothing here.
            MobileToken.SetExpirationAction((token, tokenData) =>
                                            {
                                            });

            // Errors are logged and swallowed so a bad configuration section does not leave the
            // type unusable; the settings are not built again afterwards.
            try
            {
                mobileSettings = GetMobileSettings();
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Error getting mobile settings: {0}", ex);
            }
        }

        #endregion

        #region Methods

        #region ISecurity Members

        /// <summary>
        ///   Authenticates the specified application.
        /// </summary>
        /// <param name = "application">The application.</param>
        /// <param name = "versionId">The version id.</param>
        /// <param name = "nonce">The nonce.</param>
        /// <param name = "hash">The hash.</param>
        /// <returns></returns>
        public Result<AccessData> Authenticate(string application, string versionId, string nonce, string hash)
        {
            // All four values are required; any null or empty one fails with DataFormatError
            // before the settings are read.
            if (string.IsNullOrEmpty(application) || string.IsNullOrEmpty(versionId) ||
                string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(hash))
            {
                logger.WarnFormat("SignIn - Application, VersionId, Nonce and Hash can not be null or empty");
                return new Result<AccessData>(ResultCode.DataFormatError, null);
            }

            logger.InfoFormat("SignIn - Application: {0} | VersionId: {1}", application, versionId);

            var settings = SMobileResponderSection.GetSection();

            // A null MobileVersion disables the check; otherwise the match is exact, e.g.
            // configured "2.1" and client "2.0" returns UpdateRequired with the message "Nova
            // versão: 2.1;" followed by DescriptionUpdate.
            if (settings.MobileVersion != null && settings.MobileVersion != versionId)
            {
                logger.WarnFormat("SignIn failed - Version {0} is not supported", versionId);
                return new Result<AccessData>(ResultCode.UpdateRequired, string.Format("Nova versão: {0};{1}", settings.MobileVersion, settings.DescriptionUpdate), null);
            }

            // A fresh Credentials object is created for each sign-in and handed to SignIn, which
            // returns the token.
            var credentials = new SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities.Credentials();

            var token = MobileAccessHelper.SignIn(application, versionId, nonce, hash, credentials);

            // The same shared settings instance goes to every client.
            return new Result<AccessData>(new AccessData { Token = token, Configuration = mobileSettings });
        }

        #endregion

        /// <summary>
        /// Copies map bounds, zoom limits, start location, tile source, intervals, date format and
        /// three CAD code lists into a new MobileSettings; any exception propagates to the static
        /// constructor's handler.
        /// </summary>
        private static MobileSettings GetMobileSettings()
        {
            var settings = SMobileResponderSection.GetSection();

            // BoundsConstraint uses a nested initializer, so it assigns into the object
            // MobileSettings already holds rather than creating a new one.
            var mobileSettings = new MobileSettings { BoundsConstraint = { Bottom = settings.Map.BoundsConstraint.Bottom, Left = settings.Map.BoundsConstraint.Left, Right = settings.Map.BoundsConstraint.Right, Top = settings.Map.BoundsConstraint.Top } };

            // Each configured code becomes a CodeMap with the same Code and Description, in
            // configuration order.
            mobileSettings.CloseEventDispositionCodes.AddRange(
                                                        settings.CadParameters.CloseEventDispositionCodes.Select(
                                                                                                          p =>
                                                                                                          new MobileSettings.CodeMap<string, string>
                                                                                                              {
                                                                                                                  Code = p.Code,
                                                                                                                  Description = p.Description
                                                                                                              }));

            mobileSettings.ReturnEventReasons.AddRange(
                                                        settings.CadParameters.ReturnEventReasons.Select(
                                                                                                          p =>
                                                                                                          new MobileSettings.CodeMap<string, string>
                                                                                                          {
                                                                                                              Code = p.Code,
                                                                                                              Description = p.Description
                                                                                                          }));

            mobileSettings.DateTimeFormat = settings.DateTimeFormat;
            mobileSettings.MaxZoom = settings.Map.ZoomConstraint.MaxZoom;
            mobileSettings.MinZoom = settings.Map.ZoomConstraint.MinZoom;
            mobileSettings.NutitekAPIKey = settings.Map.NutitekAPIKey;
            // Out-of-service codes are mapped the same way as the disposition codes and return
            // reasons.
            mobileSettings.OutOfServiceCodes.AddRange(
                                                        settings.CadParameters.OutOfServiceCodes.Select(
                                                                                                          p =>
                                                                                                          new MobileSettings.CodeMap<string, string>
                                                                                                              {
                                                                                                                  Code = p.Code,
                                                                                                                  Description = p.Description
                                                                                                              }));
            mobileSettings.RequestUpdatesInterval = settings.Performance.RequestUpdatesInterval;
            // StartLocation is set property by property on the instance MobileSettings already
            // holds.
            mobileSettings.StartLocation.Latitude = settings.Map.StartLocation.Latitude;
            mobileSettings.StartLocation.Longitude = settings.Map.StartLocation.Longitude;
            mobileSettings.TilesUrl = settings.Map.TilesUrl;
            mobileSettings.TrackerInterval = settings.Performance.TrackerInterval;
            mobileSettings.UseStoredTiles = settings.Map.UseStoredTiles;

            return mobileSettings;
        }

        #endregion
    }
}
