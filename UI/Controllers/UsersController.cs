/*
 * Handles user administration and self-service for the signed-in user: listing, editing, deleting,
 * status changes, per-user menus, and password change or reset. Most actions go through one `User`
 * business object. Department choices come from `Department`, and menus from `Menu` and
 * `UserMenu`. `UpdatePass` and `UserInfo` do not take a user id from the request; they act on
 * `SessionInfo.UserID`. Failures come back as message strings, and an empty string means success.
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
    public class UsersController : Controller
    {
        // GET: /Users/
        
        User bll = new User();
        [GlobalFilter(Param="menu")]
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public string GetList(QueryInfo query)
        {            
            DataTable ds = bll.GetList(query);
            // The total count is read from the "Page_TotalCount" table that sits beside the result
            // table in its `DataSet`.
            int totalcount=Convert.ToInt32(ds.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, message = "",totalcount=totalcount, data = ds });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            UserInfo model = new UserInfo();
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            // The department drop-down uses each department's `Id` as the value and `DeptName` as
            // the text. It is built on every request, for new and existing users alike.
            ViewBag.DeptList = new SelectList(new Department().GetModelList(), "Id", "DeptName");

            return View(model);
        }
        [HttpPost]
        [GlobalFilter]
        public string Edit(UserInfo model)
        {
            return bll.AddOrEdit(model);
        }
        [GlobalFilter]
        [HttpPost]
        public string Delete(int id)
        {
            return bll.DeleteUser(id);
        }
        [HttpPost]
        [GlobalFilter]
        public string SetStatus(int id,int status)
        {
            string error = "";
            // A false result from `SetState` becomes `ErrorPrompt.SetError`.
            if (!bll.SetState(id, status)) {
                error = ErrorPrompt.SetError;
            }
            return error;
            
        }

        public ActionResult SetMenu(int id)
        {
            ViewData["UserID"] = id;
            return View();

        }
        [GlobalFilter]
        [HttpPost]
        public string GetMenuList(int id) {
            // This mirrors the role menu lookup but is keyed by user. Non-empty Flag values are
            // parsed into the `flag` list, for example "2", "" and "9" give [2,9].
            DataTable ds = new Menu().GetMenuList(id);
            List<int> flag = new List<int>();
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                if (ds.Rows[i]["Flag"].ToString() != "")
                {
                    flag.Add(int.Parse(ds.Rows[i]["Flag"].ToString()));
                }
            }
            return JsonConvert.SerializeObject(new { ds = ds, flag = flag });
        }
        [HttpPost]
        [GlobalFilter]
        public string SetMenu(List<int> menuID, int userID) {
            return new UserMenu().SetMenu(menuID,userID);
        
        }

        public ActionResult UpdatePass() {
            return View();
        }

        [HttpPost]
        public string UpdatePass(string oldPwd,string newPwd) {
            string error = "";
            // The user is taken from the session, not from the request, so this always changes the
            // signed-in user's own password.
            UserInfo model = bll.GetModel(null, Convert.ToInt32(SessionInfo.UserID));
            // The stored `Pwd` holds the `DESEncrypt` form, so the old password is encrypted and
            // the two ciphertexts are compared. Only when they match is the new password encrypted
            // and saved.
            if (DESEncrypt.Encrypt(oldPwd) != model.Pwd)
            {
                error = "原密码输入错误！";
            }
            else if (!bll.UpdatePass(DESEncrypt.Encrypt(newPwd), Convert.ToInt32(SessionInfo.UserID)))
            {
                error = ErrorPrompt.UpdateError;
            }
            return error;
        }
        [HttpPost]
        [GlobalFilter]
        public string Reset(int id) {
            string error = "";
            // A false result from `ResetPwd` returns a fixed failure message.
            if (!bll.ResetPwd(id))
            {
                error = "重置密码失败，请联系管理员";
            }
            return error;
        }
        [GlobalFilter]
        public ActionResult UserInfo()
        {
            // Shows the signed-in user's own record, using the same department drop-down as
            // `Edit`.
            UserInfo model = bll.GetModel(null, Convert.ToInt32(Convert.ToInt32(SessionInfo.UserID)));
            ViewBag.DeptList = new SelectList(new Department().GetModelList(), "Id", "DeptName");

            return View(model);
        }
    }
}
