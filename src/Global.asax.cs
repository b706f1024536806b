/*
 * Once at application start, calls the Swagger, Web API route and global filter registrations, in
 * that order.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace CaltaRio
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            SwaggerConfig.Register();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
        }
    }
}
