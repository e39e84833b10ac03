/*
 * Adds MVC's HandleErrorAttribute as a filter that applies to every controller action.
 */
using System.Web;
using System.Web.Mvc;

namespace E_SniperWebServer
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
