/*
 * Sets up the MVC routes, which are tried in order. URLs that start with a language code go to
 * "Default", which uses the tiro controller by default. Paths with a numeric third segment match
 * "Messages", and anything else with at most two segments falls back to the Login controller and
 * action.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace E_SniperWebServer
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Leaves handler requests ending in .axd out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // MVC anchors the constraint to the whole segment, so Language must be "es" or "en";
            // for example, "/en/tiro/x/3" sets Language to "en" and puesto to "3". A first segment
            // of anything else skips this route.
            routes.MapRoute(
                "Default", // Route name
                "{Language}/{controller}/{action}/{puesto}/{param}", // URL with parameters
                new { controller = "tiro", action = UrlParameter.Optional, puesto = UrlParameter.Optional, param = UrlParameter.Optional }, // Parameter defaults
                new { Language = "e[sn]" }
            );
            // puesto is constrained to digits; for example, "tiro/x/12" matches with puesto "12",
            // while "tiro/x/abc" falls through to the next route.
            routes.MapRoute(
                "Messages", // Route name
                "{controller}/{action}/{puesto}", // URL with parameters
                new { controller = "tiro", puesto = UrlParameter.Optional }, // Parameter defaults
                new { puesto = "[0-9]+" }
            );
            // An empty path resolves to the Login controller's Login action.
            routes.MapRoute(
                "Login", // Route name
                "{controller}/{action}", // URL with parameters
                new { controller = "Login", action = "Login" } // Parameter defaults
            );

        }
    }
}
