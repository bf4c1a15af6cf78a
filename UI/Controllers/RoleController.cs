/*
 * Manages roles, their member users and their menu assignments. Role records go through BLL.Role,
 * membership through BLL.RoleUser, and menus through BLL.Menu for reading and RoleMenu for saving.
 * The SetRoleUser and SetRoleMenu page actions put the role id in ViewData. Their views then POST
 * that id back to the matching data actions.
 */
using System;
using System.Collections.Generic;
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
    /// 角色管理
    /// </summary>
    public class RoleController : Controller
    {
        private BLL.Role bll = new BLL.Role();
        private BLL.RoleUser roleuserbll = new BLL.RoleUser();
        /// <summary>
        /// 得到所有角色
        /// </summary>
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// 查询角色
        /// </summary>
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            return JsonConvert.SerializeObject(new
            {
                code = 0,
                msg = "",
                data = dt
            });
        }
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            RoleInfo model = new RoleInfo();
            // A null or empty id gives a blank RoleInfo so the view adds a role; a numeric id
            // loads that role for editing.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        /// <summary>
        /// 编辑角色
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string Edit(RoleInfo model)
        {
            string result = "";
            result = bll.AddOrEdit(model);
            return result;
        }
        /// <summary>
        /// 删除角色
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            return bll.DeleteRole(id);
        }
        /// <summary>
        /// 设置角色成员页面
        /// </summary>
        [GlobalFilter]
        public ActionResult SetRoleUser(int id)
        {
            ViewData["RoleID"] = id;
            return View();
        }
        /// <summary>
        /// 角色成员列表
        /// </summary>
        [HttpPost]
        public string GetRoleUser(QueryInfo query)
        {
            DataTable dt = roleuserbll.GetRoleUser(query);
            return JsonConvert.SerializeObject(new
            {
                code = 0,
                msg = "",
                data = dt
            });
        }
        /// <summary>
        /// 设置角色成员
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string SetRoleUser(int roleId, int userId, int flag)
        {
            string result = string.Empty;
            // A flag of 1 adds the user to the role; any other value, such as 0, removes the user.
            // The business layer's text is returned either way.
            if (flag == 1)
            {
                result = roleuserbll.AddRoleUser(roleId, userId);
            }
            else
            {
                result = roleuserbll.DeleteRoleUser(roleId, userId);
            }
            return result;
        }
        /// <summary>
        /// 设置角色菜单页面
        /// </summary>
        [GlobalFilter]
        public ActionResult SetRoleMenu(int id)
        {
            ViewData["RoleID"] = id;
            return View();
        }
        /// <summary>
        /// 菜单列表
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string GetMenuList(int id)
        {
            // Menus are read for the given role; only rows with a non-empty Flag contribute to the
            // hidden list.
            DataTable dt = new BLL.Menu().GetMenuListByRoles(id);
            List<int> hidden = new List<int>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // An empty Flag is skipped, including a database null whose ToString is empty. A
                // Flag of "7" adds 7 to hidden, and non-integer text makes int.Parse throw.
                if (dt.Rows[i]["Flag"].ToString() != "")
                {
                    hidden.Add(int.Parse(dt.Rows[i]["Flag"].ToString()));
                }
            }
            // Sends the full menu table and the collected Flag values together in one response.
            return JsonConvert.SerializeObject(new { menu = dt, hidden = hidden });
        }
        /// <summary>
        /// 设置角色菜单
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string SetRoleMenu(List<int> menuId, int roleId)
        {
            // The whole selected menu id list and the role id go to RoleMenu in one call, and its
            // result string is returned unchanged.
            return new RoleMenu().SetRoleMenu(menuId, roleId);
        }
    }
}
