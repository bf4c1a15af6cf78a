/*
 * Lists, edits and deletes operation log entries, sending each action to one BLL.OperLog instance.
 * GetList returns paged JSON with a total count, and the POST actions return an empty string on
 * success or a message.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Utility;
using BLL;
using Model;
using System.Data;
namespace UI.Controllers
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperLogController : Controller
    {
        private BLL.OperLog bll = new BLL.OperLog();
        /// <summary>
        /// 得到所有操作日志
        /// </summary>
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// 分页查询
        /// </summary>
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The total comes from the first cell of a Page_TotalCount table in the same DataSet
            // as the rows; if it holds 37, count is 37 while data carries only the current page.
            int count = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new
            {
                code = 0,
                msg = "",
                count = count,
                data = dt
            });
        }
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            OperLogInfo model = new OperLogInfo();
            // An empty id yields a blank model for a new entry.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        /// <summary>
        /// 编辑操作日志
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string Edit(OperLogInfo model)
        {
            string result = "";            
            result = bll.AddOrEdit(model);
            return result;
        }

        /// <summary>
        /// 删除操作日志
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            string result = "";
            // A false result from Delete maps to the delete error prompt; success leaves the empty
            // string.
            if (!bll.Delete(null, id))
            {
                result = ErrorPrompt.DeleError;
            }
            return result;
        }       
    }
}
