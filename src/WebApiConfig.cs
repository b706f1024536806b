using System.Web.Http;

namespace CaltaRio
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Every action carries its own [Route], so attribute routing is all the API needs.
            config.MapHttpAttributeRoutes();
        }
    }
}
