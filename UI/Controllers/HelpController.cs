/*
 * Serves the help page to signed-in users whose menu rights include /Help/Index.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    public class HelpController : Controller
    {
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }

    }
}
