// Stand-in for Swashbuckle 5 (Swashbuckle.Core), which NuGet does not serve here. It holds only the members that
// SwaggerConfig and the controllers call, and does their work: GET swagger/docs/{apiVersion} answers the Swagger 2.0
// document of the API built from Web API's own ApiExplorer, GET swagger a plain page listing those operations by tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Swagger.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerOperationAttribute : Attribute
    {
        public string[] Tags { get; set; }
    }
}

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string sVersion = "v1";
        internal string sTitle = "";

        public void SingleApiVersion(string version, string title)
        {
            sVersion = version;
            sTitle = title;
        }
    }

    public class SwaggerUiConfig
    {
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration config;

        internal SwaggerEnabledConfiguration(HttpConfiguration config)
        {
            this.config = config;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            configure(new SwaggerUiConfig());
            // The page is served at swagger alone, and nothing set in the SwaggerUiConfig callback
            // has any effect. In Swashbuckle the UI lives under swagger/ui/, and swagger redirects
            // there.
            config.Routes.MapHttpRoute("swagger_ui", "swagger", null, null, new SwaggerHandler(config, null));
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            var docs = new SwaggerDocsConfig();
            configure(docs);
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerHandler(config, docs));
            return new SwaggerEnabledConfiguration(config);
        }
    }

    /// <summary>
    /// Answers the document when it has the docs settings, else the page.
    /// </summary>
    internal class SwaggerHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration config;
        private readonly SwaggerDocsConfig docs;

        internal SwaggerHandler(HttpConfiguration config, SwaggerDocsConfig docs)
        {
            this.config = config;
            this.docs = docs;
        }

        private static string PathOf(ApiDescription api)
        {
            return "/" + api.RelativePath.Split('?')[0];
        }

        private static string[] TagsOf(ApiDescription api)
        {
            var attr = api.ActionDescriptor.GetCustomAttributes<SwaggerOperationAttribute>().FirstOrDefault();
            return attr != null && attr.Tags != null ? attr.Tags : new[] { api.ActionDescriptor.ControllerDescriptor.ControllerName };
        }

        private static JObject Parameter(ApiParameterDescription p)
        {
            var param = new JObject { ["name"] = p.Name, ["required"] = !p.ParameterDescriptor.IsOptional };
            if (p.Source == ApiParameterSource.FromBody)
            {
                param["in"] = "body";
                // Body parameters get a bare object schema, whereas Swashbuckle describes the
                // model's properties under definitions and refers to them.
                param["schema"] = new JObject { ["type"] = "object" };
                return param;
            }
            param["in"] = "query";
            Type type = Nullable.GetUnderlyingType(p.ParameterDescriptor.ParameterType) ?? p.ParameterDescriptor.ParameterType;
            if (type == typeof(int) || type == typeof(long))
                param["type"] = "integer";
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                param["type"] = "number";
            else if (type == typeof(bool))
                param["type"] = "boolean";
            else
                param["type"] = "string";
            return param;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var apis = config.Services.GetApiExplorer().ApiDescriptions.OrderBy(PathOf).ToList();
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            if (docs == null)
            {
                var html = new StringBuilder("<!DOCTYPE html><html><head><title>Swagger</title></head><body><h1>API operations</h1>");
                foreach (var group in apis.SelectMany(api => TagsOf(api).Select(tag => new { tag, api })).GroupBy(x => x.tag).OrderBy(g => g.Key))
                {
                    html.Append("<h2>").Append(HttpUtility.HtmlEncode(group.Key)).Append("</h2><ul>");
                    foreach (var x in group)
                        html.Append("<li>").Append(x.api.HttpMethod.Method).Append(' ').Append(HttpUtility.HtmlEncode(PathOf(x.api))).Append("</li>");
                    html.Append("</ul>");
                }
                response.Content = new StringContent(html.Append("</body></html>").ToString(), Encoding.UTF8, "text/html");
                return Task.FromResult(response);
            }
            if (!string.Equals(request.GetRouteData().Values["apiVersion"] as string, docs.sVersion, StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));

            var paths = new JObject();
            foreach (var api in apis)
            {
                var path = paths[PathOf(api)] as JObject;
                if (path == null)
                    paths[PathOf(api)] = path = new JObject();
                // Each operation lists only a 200 response with no schema, while Swashbuckle adds
                // the schema of the action's return type.
                path[api.HttpMethod.Method.ToLowerInvariant()] = new JObject
                {
                    ["tags"] = new JArray(TagsOf(api)),
                    ["operationId"] = api.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + api.ActionDescriptor.ActionName,
                    ["parameters"] = new JArray(api.ParameterDescriptions.Select(Parameter)),
                    ["responses"] = new JObject { ["200"] = new JObject { ["description"] = "OK" } }
                };
            }
            var doc = new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = docs.sVersion, ["title"] = docs.sTitle },
                ["host"] = request.RequestUri.Authority,
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths
            };
            response.Content = new StringContent(doc.ToString(), Encoding.UTF8, "application/json");
            return Task.FromResult(response);
        }
    }
}
