/*
 * Manages dictionary values grouped under dictionary keys. `GetKeyList` feeds a key tree,
 * `GetList` returns a page of values with its total count, and the edit form creates or changes a
 * value under a chosen key. Values go through one shared `DictValue` business object; keys are
 * read from `DictKey`. `Delete` turns a false result into a message string, and an empty string
 * means success.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Model;
using Utility;
using BLL;
using Newtonsoft.Json;
using System.Data;

namespace UI.Controllers
{
    public class DictController : Controller
    {
        // GET: /Dict/
        DictValue bll = new DictValue();
        [GlobalFilter(Param = "menu")]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {            
            DataTable ds = bll.GetList(query);
            // The total is not in the returned table itself. It is read from the first cell of a
            // sibling table named "Page_TotalCount" in the table's owning `DataSet`, so `GetList`
            // must return a table that belongs to such a set.
            int totalcount =Convert.ToInt32( ds.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, message = "",totalcount=totalcount, data = ds });
        }

        [GlobalFilter]
        public ActionResult Edit(string id,string keyID,string keyName)
        {
            DictValueInfo model = new DictValueInfo();
            // When there is no id, the blank value is tied to the key passed in. `Convert.ToInt32`
            // on a null `keyID` gives 0, and on non-numeric text it throws.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            else {
                model.KeyID = Convert.ToInt32(keyID);
            }
            // `keyName` is only passed through to the view for display; it is not stored on the
            // model.
            ViewBag.KeyName = keyName;
            return View(model);
        }

        [GlobalFilter]
        [HttpPost]
        public string Edit(DictValueInfo model)
        {
             return bll.AddOrEdit(model);
        }

        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            string error = "";
            if (!bll.Delete(null, id))
            {
                error = ErrorPrompt.DeleError;

            }
            return error;
        }

        [GlobalFilter]
        public string GetKeyList()
        {
            string tree = "";
            DataTable dt = new DictKey().GetAll();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Every key becomes a child of node 0. For example, KeyID 5 named X gives
                // {"id":5,"name":"X","pId":0,...}.
                tree = tree + "{\"id\":" + dt.Rows[i]["KeyID"] + ",\"name\":" + JsonConvert.SerializeObject(dt.Rows[i]["KeyName"]) + ",\"pId\":0" + ",\"font\":{'font-size':'14px'}},";
            }
            // The closing root node has id 0 and pId -1 and starts open, so all key nodes hang
            // under it.
            tree = "["+tree+"{\"id\":0,\"name\":\"全部\",\"pId\":-1,\"open\":true }]";     
            return tree;
        }
    }
}
