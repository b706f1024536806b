using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace CaltaRio
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Every action carries its own [Route], so attribute routing is all the API needs.
            config.MapHttpAttributeRoutes(new ActionNameRouteProvider());
        }

        /// <summary>
        /// Attribute routes carry no route value "action", which the controllers' catch blocks read: each route gets
        /// its action's name as that value.
        /// </summary>
        private class ActionNameRouteProvider : DefaultDirectRouteProvider
        {
            protected override IReadOnlyList<RouteEntry> GetActionDirectRoutes(HttpActionDescriptor actionDescriptor,
                IReadOnlyList<IDirectRouteFactory> factories, IInlineConstraintResolver constraintResolver)
            {
                var routes = base.GetActionDirectRoutes(actionDescriptor, factories, constraintResolver);
                foreach (RouteEntry entry in routes)
                    entry.Route.Defaults["action"] = actionDescriptor.ActionName;
                return routes;
            }
        }
    }
}
