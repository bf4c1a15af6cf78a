/*
 * Handles menu maintenance and per-user menu output, passing each request to a shared BLL.Menu
 * instance or to UserMenu. Page actions return views. POST actions return strings: JSON built from
 * a DataTable, an HTML fragment, or the business layer's message text. In SetState an empty string
 * marks success.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Utility;
using BLL;
using Model;
using System.Data;
using System.Text;

namespace UI.Controllers
{
    /// <summary>
    /// Menu
    /// </summary>
    public class MenuController : Controller
    {
        /// <summary>
        /// One business-layer instance per controller, used by every action except SetState's
        /// ownership lookup and GetUserMenu.
        /// </summary>
        private BLL.Menu bll = new BLL.Menu();
        /// <summary>
        /// 得到所有菜单
        /// </summary>
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// 得到详细菜单
        /// </summary>
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // Wraps the rows in a code/msg/data object, with code 0 and an empty msg on every call
            // because no failure is caught here.
            return JsonConvert.SerializeObject(new
            {
                code = 0,
                msg = "",
                data = dt
            });
        }
        /// <summary>
        /// 添加菜单
        /// </summary>
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            MenuInfo model = new MenuInfo();
            // A null or empty id leaves a blank MenuInfo, so the same view serves adding;
            // otherwise Convert.ToInt32 needs numeric text, e.g. "12" loads menu 12.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        /// <summary>
        /// 编辑菜单图标
        /// </summary>
        [GlobalFilter]
        public ActionResult IconList(string objId)
        {
            ViewBag.ObjID = objId;
            return View();
        }

        /// <summary>
        /// 编辑菜单
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string Edit(MenuInfo model)
        {
            string result = "";
            result = bll.AddOrEdit(model);
            return result;
        }
        /// <summary>
        /// 删除菜单
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteMenu(id);
        }
        /// <summary>
        /// 设置菜单是否可用
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string SetState(int id, int state)
        {
            string result = "";
            // Only the creator may change a menu's state: a fresh lookup's CreateUserID is
            // compared with the session user ID, and a mismatch returns the refusal text without
            // calling SetState.
            if (new BLL.Menu().GetModel(null, id).CreateUserID == Convert.ToInt32(SessionInfo.UserID))
            {
                if (!bll.SetState(id, state))
                {
                    result = ErrorPrompt.SetError;
                }
            }
            else
            {
                result = "对不起，您没有此操作权限！";
            }

            return result;
        }
        /// <summary>
        /// 得到个人菜单
        /// </summary>
        [HttpPost]
        public string GetUserMenu(QueryInfo query)
        {
            StringBuilder str = new StringBuilder();
            DataTable ltbMenu = new UserMenu().GetUserMenuList(query);
            for (int i = 0; i < ltbMenu.Rows.Count; i++)
            {
                // Each row becomes one dd link whose href anchor and lay-href both take Link, e.g.
                // Link "Role/Index" gives href='#Role/Index'.
                str.Append("<dd><a href='#" + ltbMenu.Rows[i]["Link"] + "' lay-href='" + ltbMenu.Rows[i]["Link"] + "'>" + ltbMenu.Rows[i]["MenuName"] + "</a></dd>");
            }
            return str.ToString();
        }
        /// <summary>
        /// 得到菜单
        /// </summary>
        [HttpPost]
        public string GetMenuList(QueryInfo query)
        {
            return bll.GetListForEdit(query);
        }
    }
}
