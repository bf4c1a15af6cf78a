/*
 * Manages roles, the users assigned to each role, and the menus each role may use. Role records go
 * through `Role`, membership goes through `RoleUser`, and menu grants go through `Menu` and
 * `RoleMenu`. The `SetRoleUser` and `SetRoleMenu` GET actions only put the role id in `ViewData`
 * for the view. The view then calls `GetRoleUser`/`ManageRoleUser` or `GetMenuList`/`SetRoleMenu`
 * with that id.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using Newtonsoft.Json;
using System.Data;
using Utility;
namespace UI.Controllers
{
    public class RolesController : Controller
    {
        // GET: /Roles/
 
        Role bll = new Role();
        /// <summary>
        /// This second business object handles only user-to-role links and is shared by
        /// `GetRoleUser` and `ManageRoleUser`.
        /// </summary>
        RoleUser usersrolebll = new RoleUser();
        [GlobalFilter(Param="menu")]
        public ActionResult Index()
        {

            return View();
        }
        [HttpPost]
        public string GetList(QueryInfo query)
        {            
            DataTable ds = bll.GetList(query);
            return JsonConvert.SerializeObject(new { code = 0, message = "", data = ds });
        }
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            RoleInfo model = new RoleInfo();
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        [HttpPost]
        [GlobalFilter]
        public string Edit(RoleInfo model)
        {
            return bll.AddOrEdit(model);
        }
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            return bll.DeleteRole(id);
        }

        [GlobalFilter]
        public ActionResult SetRoleUser(int id)
        {
            // Only the id is handed on; the user list is loaded separately through `GetRoleUser`.
            ViewData["RoleID"]=id;
            return View();
        }
        [HttpPost]
        public string GetRoleUser(QueryInfo query)
        {
            DataTable ds = usersrolebll.GetRoleUser(query);
            return JsonConvert.SerializeObject(new { code = 0, message = "", data = ds });
        }
        [GlobalFilter]
        [HttpPost]
        public string ManageRoleUser(int roleID,int userID,int Type)
        {
            string error = string.Empty;
            // Only `Type` 1 adds the user to the role. Any other value, not just 2, removes the
            // user from it.
            if (Type == 1)
            {
                error = usersrolebll.AddRoleUser(roleID, userID);
            }
            else {
                error = usersrolebll.DeleteRoleUser(roleID, userID);
            }
            return error;
 
        }

        [GlobalFilter]
        public ActionResult SetRoleMenu(int id)
        {
            ViewData["RoleID"] = id;
            return View();

        }
        [GlobalFilter]
        [HttpPost]
        public string GetMenuList(int id)
        {
            DataTable ds = new Menu().GetMenuListByRoles(id);
            List<int> flag = new List<int>();
            // Rows whose Flag is empty are skipped, and the others are parsed as integers. For
            // example, Flag values "3", "" and "7" give [3,7]. A non-numeric Flag makes
            // `int.Parse` throw.
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                if (ds.Rows[i]["Flag"].ToString() != "")
                {
                    flag.Add(int.Parse(ds.Rows[i]["Flag"].ToString()));
                }
            }
            // The whole menu table and the extracted flag list are returned together as `ds` and
            // `flag`.
            return JsonConvert.SerializeObject(new { ds = ds, flag = flag });
        }
         [GlobalFilter]
        [HttpPost]
        public string SetRoleMenu(List<int> menuID, int roleID)
        {
            // The chosen menu ids and the role id go to `RoleMenu` in one call, and its string
            // result is returned as is.
            return new RoleMenu().SetRoleMenu(menuID,roleID);
        }
    }
}
