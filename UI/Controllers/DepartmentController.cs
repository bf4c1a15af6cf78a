/*
 * Backs the department pages: an index view, a JSON grid feed, an edit form with its save, a
 * delete, and a flat node list for a tree widget. Every action works through the single
 * `Department` business object created with the controller. Saves and deletes return whatever
 * string that object produces, unchanged. Both `GetList` and `GetTreeList` read the same `GetList`
 * table, so they show the same rows.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Model;
using BLL;
using Utility;
using Newtonsoft.Json;
using System.Data;
using UI;
namespace UI.Controllers
{
    public class DepartmentController : Controller
    {
        // GET: /Department/
        Department bll = new Department();
        [GlobalFilter(Param = "menu")]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {           
            DataTable ds = bll.GetList(query);
            // Newtonsoft writes the `DataTable` as an array of row objects. Unlike the other list
            // feeds, no `totalcount` is added here.
            return JsonConvert.SerializeObject(new { code = 0, message = "", data = ds });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            DepartmentInfo model = new DepartmentInfo();
            // A null or empty id means a new department, so the blank model is shown. A
            // non-numeric id makes `Convert.ToInt32` throw `FormatException`.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }          
            return View(model);

        }
        [HttpPost]
        [GlobalFilter]
        public string Edit(DepartmentInfo model)
        {
            return bll.AddOrEdit(model);
        }

        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteDept(id);
        }

        [HttpPost]
        public string GetDeptList(QueryInfo query) {
            return bll.GetListForEdit(query);
        }

        [HttpPost]
        public string GetListForUserEdit()
        {
            return bll.GetListForUserEdit();
        }

        
        [GlobalFilter]
        public string GetTreeList()
        {
            QueryInfo query = new QueryInfo();
            string tree = "";
            // A fresh, empty `QueryInfo` is passed, so the tree takes whatever rows `GetList`
            // yields with no filter values set.
            DataTable dt = bll.GetList(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Only the name goes through `SerializeObject`, which quotes and escapes it; the
                // ids are pasted in raw. For example, DeptID 3, DeptName A and ParentID 1 produce
                // {"id":3,"name":"A","pId":1,...}, and every node ends in a comma.
                tree = tree + "{\"id\":" + dt.Rows[i]["DeptID"] + ",\"name\":" + JsonConvert.SerializeObject(dt.Rows[i]["DeptName"]) + ",\"pId\":" + dt.Rows[i]["ParentID"] + ",\"font\":{'font-size':'14px'},\"open\":true },";
            }
            tree = "[" + tree + "]";            
            return tree;

        }

    }

    
}
