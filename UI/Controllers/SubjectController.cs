/*
 * Manages subjects through one shared BLL.Subject instance. It offers a menu index page, a paged
 * JSON list, a create-or-edit form, and single or batch deletion, each returning the business
 * layer's reply unchanged.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    public class SubjectController : Controller
    {
        #region 科目
        BLL.Subject bll = new BLL.Subject();
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The total for paging is the first cell of a Page_TotalCount table in the same
            // DataSet as the page rows.
            int totalcount = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = totalcount, data = dt });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            SubjectInfo model = new SubjectInfo();
            // No id gives a blank form for a new subject; a non-numeric id makes Convert.ToInt32
            // throw.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string Edit(Model.SubjectInfo model)
        {
            return bll.AddOrEdit(model);
        }

        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteSubject(id);
        }

        [HttpPost, GlobalFilter]
        public string BatchDelete(string ids)
        {
            return bll.BatchDeleteSubject(ids);
        }
        #endregion
    }
}
