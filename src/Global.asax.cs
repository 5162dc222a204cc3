/*
 * Hosts the mobile responder web services under ASP.NET. The static constructor reads the
 * configuration section and publishes its log path as the log4net global property baseLogPath.
 * Only then does it load log4net.xml from the application base directory and watch that file for
 * changes, so the configuration can refer to the property. Application_Start maps seven URL
 * prefixes to WCF service types, then starts the shared MobileInteroperabilityController with the
 * configured timeout and attachment path. Application_End stops that same instance, which the
 * service classes reach through its Instance property.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Reflection;
using System.IO;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using SelvaRia.PublicSafety.MobileResponder.Business;
using SelvaRia.PublicSafety.MobileResponder.Services;

namespace SelvaRia.PublicSafety.MobileResponder
{
    /// <summary>
    /// The static constructor runs once before the type is first used, so log4net is configured
    /// before Application_Start writes its first message.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Class constructor. Setup logger
        /// </summary>
        static Global()
        {
            //Load and setup configuration
            var cfg = SMobileResponderSection.GetSection();

            //Global log context properties, used by log4net
            GlobalContext.Properties["baseLogPath"] = cfg.BaseLogPath;

            //Configure logger
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.xml")));
        }

        /// <summary>
        /// Application start. Registers the service routes and starts the interoperability controller.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            //Load and setup configuration
            var cfg = SMobileResponderSection.GetSection();

            // Each route below binds a URL prefix, such as Inquiry, to one service class built by
            // the default ServiceHostFactory, so requests under that prefix are handled by that
            // type.
            logger.Info("SMobileServices is starting...");

            //Common Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Common",
                new ServiceHostFactory(),
                typeof(Common)));

            //Credentials Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Credentials",
                new ServiceHostFactory(),
                typeof(Credentials)));
            //Events Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Events",
                new ServiceHostFactory(),
                typeof(Events)));

            //Form handler Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("FormHandler",
                new ServiceHostFactory(),
                typeof(FormHandler)));

            //Inquiry Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Inquiry",
                new ServiceHostFactory(),
                typeof(Inquiry)));

            //Security Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Security",
                new ServiceHostFactory(),
                typeof(Services.Security)));

            //Units Service
            System.Web.Routing.RouteTable.Routes.Add(
                new ServiceRoute("Units",
                new ServiceHostFactory(),
                typeof(Units)));

            //Atributos da configuração utilizados pelo controller
            int waitTimeout = cfg.WaitTimeout;
            // WaitTimeout is taken as milliseconds: a configured 30000 becomes a 30-second
            // TimeSpan for the controller.
            string eventAttachmentPath = cfg.EventAttachmentsPath;

            //Inicia o controller de comunicação
            MobileInteroperabilityController.Instance.Start(TimeSpan.FromMilliseconds(waitTimeout), eventAttachmentPath);

            // Written only when Start returns without throwing.
            logger.Info("Mobile Interoperability Controller started successfully...");
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }


        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {
            // Logged before Stop, so the shutdown message appears even if stopping the controller
            // throws.
            logger.Info("SMobileServices is stopping...");

            // Stops the same singleton instance that Application_Start started.
            MobileInteroperabilityController.Instance.Stop();
        }
    }
}
