using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using E_SniperWebServer.Models;

namespace E_SniperWebServer.Controllers
{
    [Authorize]
    public class LoginController : Controller
    {
        [AllowAnonymous]
        public ActionResult Login()
        {
		    return View();
        }

        [AllowAnonymous]
        [HttpPost]
        public ActionResult Login(string language, String pwd)
        {
            PuestoModel puesto = MvcApplication.GetPuesto(pwd);
            
            if (puesto != null)
            {
                // Non-persistent cookie, so the sign-in lasts only for the browser session.
                FormsAuthentication.SetAuthCookie(puesto.nombre, false);
                // The language comes from the form and becomes the first URL path segment;
                // escaping keeps a slash or other reserved character from adding segments. A missing
                // language takes the form's first choice, so the path never starts with "//".
                string languageSegment = Uri.EscapeDataString(String.IsNullOrEmpty(language) ? "es" : language);
                if (puesto.admin)
                {
                    return Redirect("/" + languageSegment + "/tiro/admin/" + puesto.puesto);
                }
                else
                {
                    return Redirect("/" + languageSegment + "/tiro/tirador/" + puesto.puesto);
                }
                
            }

            // Unknown password: the login page is shown again with no error message.
            return View();
        }

    }

}
