using System;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.Configuration;

namespace SelvaRia.PublicSafety.MobileResponder.Security
{
    public static class MobileAccessHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Checks that hash is the hex SHA-256 of application + versionId + nonce + the configured
        /// application key, and opens a session that holds the credentials. Returns its token.
        /// </summary>
        public static string SignIn(string application, string versionId, string nonce, string hash, object credentials)
        {
            string key = SMobileResponderSection.GetSection().Authentication.ApplicationKey;
            string expected;
            using (var sha = SHA256.Create())
            {
                expected = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(application + versionId + nonce + key))).Replace("-", "");
            }
            if (!string.Equals(expected, hash, StringComparison.OrdinalIgnoreCase))
            {
                logger.WarnFormat("SignIn refused - wrong hash for application {0}", application);
                throw new FaultException("Hash inválido");
            }
            return MobileToken.Instance.CreateSession(credentials);
        }
    }
}
