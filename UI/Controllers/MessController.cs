/*
 * Shows and saves the SMS settings held in one fixed SystemSet entry.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    /// <summary>
    /// 短信设置
    /// </summary>
    public class MessController : Controller
    {
        SystemSet bll = new SystemSet();
        /// <summary>
        /// 短信设置
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult Edit(string item)
        {
            // The incoming item is overwritten with the fixed key, so the page always loads the
            // MessSet record and the check below always passes.
            item = "MessSet";
            SystemSetInfo model = new SystemSetInfo();
            if (!string.IsNullOrEmpty(item)) 
            {
                model = bll.GetModel(null, item);
            }
            return View(model);
        }
        [GlobalFilter]
        [HttpPost]
        public string Edit(SystemSetInfo model)
        {
            return bll.Edit(model);
        }
    }
}
