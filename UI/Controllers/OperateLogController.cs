/*
 * Exposes operation-log records through the same list, edit, save and delete pattern as the other
 * controllers, all through one `OperLog` business object. The list adds a total count taken from
 * the "Page_TotalCount" table.
 */
using System;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using Newtonsoft.Json;
using System.Data;
using Utility;
namespace UI.Controllers
{
    public class OperateLogController : Controller
    {
        // GET: /OperateLog/
        OperLog bll = new OperLog();
        [GlobalFilter(Param = "menu")]
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public string GetList(QueryInfo query)
        {            
            DataTable ds = bll.GetList(query);
            // The count is the first cell of the "Page_TotalCount" table in the owning `DataSet`,
            // parsed from its text.
            int totalcount=Convert.ToInt32(ds.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, message = "",totalcount=totalcount, data = ds });
        }
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            OperLogInfo model = new OperLogInfo();
            // An empty id shows a blank record.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        [HttpPost]
        [GlobalFilter]
        public string Edit(OperLogInfo model)
        {
            return bll.AddOrEdit(model);
        }
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            string error = "";
            // A false result is reported as `ErrorPrompt.DeleError`; an empty string means
            // success.
            if (!bll.Delete(null, id))
            {
                error = ErrorPrompt.DeleError;

            }
            return error;
        }
    }
}
