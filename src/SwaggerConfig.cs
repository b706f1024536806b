/*
 * Enables Swashbuckle on the Web API configuration, with one API version, v1, titled CaltaRio, and
 * the default Swagger UI.
 */
using System.Web.Http;
using CaltaRio;
using Swashbuckle.Application;

namespace CaltaRio
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            GlobalConfiguration.Configuration
                .EnableSwagger(c => c.SingleApiVersion("v1", "CaltaRio"))
                .EnableSwaggerUi(c =>
                {
                });
        }
    }
}
