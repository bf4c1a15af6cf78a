/*
 * Serves notices: a paged JSON list with a total count, an edit form and save, a delete, and a
 * read-only detail view. Every action uses the controller's single `Notice` business object.
 * `Edit` and `Detail` load the model the same way but render different views.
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
    public class NoticeController : Controller
    {
        // GET: /Notice/
        Notice bll = new Notice();
        [GlobalFilter(Param = "menu")]
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public string GetList(QueryInfo query)
        {            
            DataTable ds = bll.GetList(query);
            // The total count comes from the first cell of the "Page_TotalCount" table that sits
            // beside the result in its `DataSet`.
            int totalcount=Convert.ToInt32(ds.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, message = "",totalcount=totalcount, data = ds });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            NoticeInfo model = new NoticeInfo();
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        [HttpPost]
        [GlobalFilter]
        [ValidateInput(false)]
        public string Edit(NoticeInfo model)
        {
            return bll.AddOrEdit(model);
        } 
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            string error = "";
            // The result is an empty string when the delete succeeds, or `ErrorPrompt.DeleError`
            // when it returns false.
            if (!bll.Delete(null, id))
            {
                error = ErrorPrompt.DeleError;

            }
            return error;
        }
        [GlobalFilter]
        public ActionResult Detail(string id)
        {
            NoticeInfo model = new NoticeInfo();
            // With no id, the detail view gets an empty `NoticeInfo`.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
    }
}
