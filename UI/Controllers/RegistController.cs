/*
 * Shows and saves the software registration setting: the GET action loads the SoftReg entry and
 * sets its Col1 to the machine code, and the POST passes the edited model to the same
 * BLL.SystemSet.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    public class RegistController : Controller
    {
        #region 注册
        BLL.SystemSet bll = new BLL.SystemSet();

        [GlobalFilter]
        public ActionResult Edit(string item)
        {
            // The incoming item is replaced by SoftReg, so the check below always passes.
            item = "SoftReg";
            SystemSetInfo model = new SystemSetInfo();
            if (!string.IsNullOrEmpty(item))
            {
                model = bll.GetModel(null, item);
                model.Col1 = BLL.GetMachCode.GetMachineCode();
            }
            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string Edit(Model.SystemSetInfo model)
        {
            return bll.Edit(model);
        }
        #endregion
    }
}
