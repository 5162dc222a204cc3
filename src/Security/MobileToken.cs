using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using log4net;

namespace SelvaRia.PublicSafety.MobileResponder.Security
{
    /// <summary>
    /// The devices' sessions, each under the token that its sign-in handed out.
    /// </summary>
    public class MobileToken
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A session that is not used for this long expires.
        /// </summary>
        private static readonly TimeSpan SessionTimeout = TimeSpan.FromHours(12);

        private static Action<string, object> expirationAction = (token, data) => { };

        private readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();

        public static MobileToken Instance { get; } = new MobileToken();

        public static void SetExpirationAction(Action<string, object> action)
        {
            expirationAction = action;
        }

        /// <summary>
        /// The token that the current request carries.
        /// </summary>
        public static string RequestTokenCredential()
        {
            return WebOperationContext.Current.IncomingRequest.Headers["Token"];
        }

        /// <summary>
        /// The data of the token's session; an unknown or expired token is refused with a fault.
        /// </summary>
        public static T RequestTokenData<T>(string token) where T : class
        {
            Session session;
            if (token == null || !Instance.sessions.TryGetValue(token, out session))
            {
                logger.WarnFormat("Refused unknown token {0}", token);
                throw new FaultException("Token inválido");
            }
            if (DateTime.UtcNow - session.LastAccess > SessionTimeout)
            {
                logger.InfoFormat("Session {0} expired", token);
                Instance.DestroySession(token);
                expirationAction(token, session.Data);
                throw new FaultException("Token expirado");
            }
            session.LastAccess = DateTime.UtcNow;
            return (T)session.Data;
        }

        public string CreateSession(object data)
        {
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = new Session { Data = data, LastAccess = DateTime.UtcNow };
            return token;
        }

        public void DestroySession(string token)
        {
            Session session;
            sessions.TryRemove(token, out session);
        }

        private class Session
        {
            public object Data;

            public DateTime LastAccess;
        }
    }
}
