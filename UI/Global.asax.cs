/*
 * Fills the shared route table once at application start, so every later request is matched
 * against these routes.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace UI
{
    /// <summary>
    /// The web application: registers the default route, which opens Home/Login.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handlers skip MVC routing and go to their own handlers.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // Since every segment has a default, "/" and "/Home" both resolve to Home/Login.
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Login", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
