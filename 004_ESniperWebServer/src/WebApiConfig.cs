using System.Web.Http;

namespace E_SniperWebServer
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // The site has no Web API controllers; its endpoints are MVC actions.
        }
    }
}
