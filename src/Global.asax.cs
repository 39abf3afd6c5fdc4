/*
 * Registers the Web API routes through WebApiConfig when the application starts.
 */
using System.Web;
using System.Web.Http;
namespace MiveLor
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start ()
        {
            GlobalConfiguration.Configure (WebApiConfig.Register);
        }
    }
}
