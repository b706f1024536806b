/*
 * Adds HandleErrorAttribute to the global filters, so every MVC action gets error handling.
 */
using System.Web;
using System.Web.Mvc;

namespace CaltaRio
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
