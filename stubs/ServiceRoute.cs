// Stand-in for .NET's System.ServiceModel.Activation.ServiceRoute, which Mono does not have.
// It hands a route's requests to Mono's own *.svc hosting: the constructor writes ~/<prefix>.svc
// and GetRouteData rewrites ~/<prefix>/<operation> to ~/<prefix>.svc/<operation>.
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : RouteBase
    {
        private readonly string prefix;

        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
        {
            prefix = "~/" + routePrefix;
            string svcFile = HostingEnvironment.MapPath(prefix + ".svc");
            if (!File.Exists(svcFile))
            {
                File.WriteAllText(svcFile, string.Format("<%@ ServiceHost Service=\"{0}, {1}\" %>", serviceType.FullName, serviceType.Assembly.GetName().Name));
            }
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            string path = httpContext.Request.AppRelativeCurrentExecutionFilePath;
            if (path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                // Reading the body here makes an oversized one fail with a 400 before WCF sees it.
                var body = httpContext.Request.InputStream;
                httpContext.RewritePath(prefix + ".svc", path.Substring(prefix.Length), httpContext.Request.QueryString.ToString());
            }
            return null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }
}
