/*
 * Serves the menu icon page, returning its view with no model or data from the controller.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    /// <summary>
    /// 菜单页面图标
    /// </summary>
    public class IconController : Controller
    {
        /// <summary>
        /// 获取全部图片
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }
    }
}
