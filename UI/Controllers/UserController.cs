/*
 * Handles the HTTP endpoints for user administration: listing, adding and editing users, class
 * permissions, account state, passwords, SMS, Excel import and export, the home-page activity
 * chart and per-class scoring. Each action is a thin wrapper that reads request values or the
 * session user id, calls the shared BLL.User instance, and returns a view or a string. Most POST
 * actions return an empty string on success and a message text on failure, so callers treat any
 * non-empty reply as an error. Several actions act on another user only when the current session
 * user is recorded as that user's creator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;
using Utility;
using BLL;
using Model;
using Newtonsoft.Json;
using System.Data.OleDb;

namespace UI.Controllers
{
    /// <summary>
    /// 用户操作
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Business-layer object shared by the actions of one controller instance; some actions
        /// still create a separate BLL.User just for the creator lookup.
        /// </summary>
        BLL.User bll = new BLL.User();

        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            // Options for the message-state filter on the list page; the first item is the
            // placeholder, and its value equals its text.
            List<SelectListItem> x = new List<SelectListItem>();
            x.Add(new SelectListItem { Text = "请选择", Value = "请选择" });
            x.Add(new SelectListItem { Text = "发送成功", Value = "发送成功" });
            x.Add(new SelectListItem { Text = "发送异常", Value = "发送异常" });
            ViewBag.MessStateList = x;
            return View();
        }
        /// <summary>
        /// 获取用户列表
        /// </summary>
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The business layer returns a page of rows whose parent DataSet also holds a table
            // named "Page_TotalCount"; the total row count is read from its first cell, and a
            // missing table or row throws here.
            int count = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            // The reply carries code 0, an empty msg, the total count and the page rows; the
            // client pages with count while data holds only the current page.
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = count, data = dt });
        }
        /// <summary>
        /// 修改用户(添加和编辑)
        /// </summary>
        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            UserInfo model = new UserInfo();
            // A null or empty id means "add", so the view gets a blank UserInfo; otherwise the id
            // must parse as an integer or Convert throws.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }
        /// <summary>
        /// 修改用户(添加和编辑)
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string Edit(UserInfo model)
        {
            // The business layer decides between insert and update and returns its own result text
            // unchanged.
            return bll.AddOrEdit(model);
        }
        /// <summary>
        /// 班级权限设置
        /// </summary>
        [GlobalFilter]
        public ActionResult SetClass(int id)
        {
            ViewData["UserID"] = id;
            // The view receives the class-name list for this user, and the user id is kept in
            // ViewData for posting back.
            ViewBag.ClassName = bll.GetClassNameList(null,id);
            return View();
        }
        /// <summary>
        /// 班级权限设置
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string SetClass(int id, string ids)
        {
            // ids is passed through as one string, in whatever format BLL.User.SetClass parses.
            return bll.SetClass(id, ids);
        }
        /// <summary>
        /// 修改个人信息
        /// </summary>
        [HttpPost]  
        [GlobalFilter]
        public string EditSelf(UserInfo model)
        {
            // The user id always comes from the session rather than the posted form, so this
            // action only ever updates the signed-in user's own record.
            model.UserID = Convert.ToInt32(SessionInfo.UserID);
            return bll.EditSelf(model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteUser(id);
        }
        /// <summary>
        /// 设置用户状态
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string SetState(int id, int state)
        {
            string vError = "";
            // Permission rule: the target user's CreateUserID must equal the session user id, or
            // the state is left unchanged and the refusal message is returned.
            if (new BLL.User().GetModel(null, id).CreateUserID == Convert.ToInt32(SessionInfo.UserID))
            {
                if (!bll.SetState(id, state))
                {
                    vError = ErrorPrompt.SetError;
                }
            }
            else
            {
                vError = "对不起，您没有此操作权限！";
            }
            return vError;
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        public ActionResult UpdatePass()
        {
            return View();
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        public ActionResult UpdatePassMobile()
        {
            return View();
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        [HttpPost]
        public string UpdatePass(string oldPwd, string newPwd)
        {
            string vError = "";
            UserInfo model = bll.GetModel(null, Convert.ToInt32(SessionInfo.UserID));
            // Stored passwords are compared in their DESEncrypt.Encrypt form, so the typed old
            // password is encrypted the same way before comparison; a mismatch returns the error
            // without touching the stored value.
            if (DESEncrypt.Encrypt(oldPwd) != model.Pwd)
            {
                vError = "原密码输入错误！";
            }
            else
            {
                // The new password is stored in the same encrypted form so that later comparisons
                // of this kind still match.
                if (!bll.UpdatePass(DESEncrypt.Encrypt(newPwd), Convert.ToInt32(SessionInfo.UserID)))
                {
                    vError = ErrorPrompt.UpdateError;
                }
            }
            return vError;
        }
        /// <summary>
        /// 移动端修改密码
        /// </summary>
        [HttpPost]
        public string UpdatePassSelf(string oldPwd, string newPwd)
        {
            string vError = "";
            UserInfo model = bll.GetModel(null, Convert.ToInt32(SessionInfo.UserID));
            if (DESEncrypt.Encrypt(oldPwd) != model.Pwd)
            {
                vError = "原密码输入错误！";
            }
            else
            {
                // Same check as UpdatePass, but the store goes through UpdatePassSelf instead of
                // UpdatePass.
                if (!bll.UpdatePassSelf(DESEncrypt.Encrypt(newPwd), Convert.ToInt32(SessionInfo.UserID)))
                {
                    vError = ErrorPrompt.UpdateError;
                }
            }
            return vError;
        }
        /// <summary>
        /// 发送短信
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string SendMess(int id)
        {
            string vError = "";
            // Same creator check as SetState: an SMS is sent only for users that the session user
            // created.
            if (new BLL.User().GetModel(null, id).CreateUserID == Convert.ToInt32(SessionInfo.UserID))
            {
                if (!bll.SendMess(id))
                {
                    vError = "短信发送失败，请联系管理员！";
                }
            }
            else
            {
                vError = "对不起，您没有此操作权限！";
            }
            return vError;
        }
        /// <summary>
        /// 重置密码
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string Reset(int id)
        {
            string vError = "";
            // The reset runs only when the session user created the target account; otherwise the
            // permission message is returned.
            if (new BLL.User().GetModel(null, id).CreateUserID == Convert.ToInt32(SessionInfo.UserID))
            {
                if (!bll.ResetPwd(id))
                {
                    vError = "重置密码失败，请联系管理员！";
                }
            }
            else
            {
                vError = "对不起，您没有此操作权限！";
            }
            return vError;
        }
        /// <summary>
        /// 用户个人信息
        /// </summary>
        [GlobalFilter]
        public ActionResult UserInfo()
        {
            // Loads the profile of the signed-in user from the session id.
            UserInfo model = bll.GetModel(null, Convert.ToInt32(Convert.ToInt32(SessionInfo.UserID)));
            return View(model);
        }

        /// <summary>
        ///封装批量删除
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string BatchDelete(string ids)
        {
            // ids is passed through unparsed, and the business layer's result text is returned as
            // is.
            return bll.BatchDeleteUser(ids);
        }
        /// <summary>
        /// 导入Excel
        /// </summary>
        [GlobalFilter]
        public string Import()
        {
            string state = "success";
            string message = "导入成功！";
            // Stays true only while every row passes validation; a single failing row sets it to
            // false and blocks the whole import.
            bool wrong = true;
            try
            {
                // Any exception in the block, including Request.Files[0] when no file was posted,
                // is caught below and its message returned as the error.
                string ePath = Request.PhysicalApplicationPath + "\\upload\\files\\";
                HttpPostedFileBase file = Request.Files[0];
                if (file != null)
                {
                    if (!Directory.Exists(ePath))
                    {
                        Directory.CreateDirectory(ePath);
                    }
                    // The upload is stored under a random GUID name with hyphens removed, plus the
                    // original extension in lower case, so concurrent uploads cannot overwrite
                    // each other.
                    ePath = ePath + Guid.NewGuid().ToString().Replace("-", "") + Path.GetExtension(file.FileName).ToLower();
                    file.SaveAs(ePath);  //保存上传文件
                    DataSet ds = ExcelHelper.ExcelToDataSet(ePath);
                    // The temporary upload is deleted once it has been read into the DataSet,
                    // before validation, so it is not left on disk whatever the validation
                    // outcome.
                    if (System.IO.File.Exists(ePath))  //删除上传文件
                    {
                        System.IO.File.Delete(ePath);
                    }
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        DataTable table = ds.Tables[0];
                        if (table.Rows.Count > 0)
                        {
                            // Rows of the copy line up index for index with the source table, so
                            // row i of newTable receives the errors found for row i of table.
                            DataTable newTable = table.Copy();
                            newTable.Columns.Add(new DataColumn("失败原因", typeof(string)));
                            for (int i = 0; i < table.Rows.Count; i++)
                            {
                                string error = "";
                                for (int j = 0; j < table.Columns.Count; j++)
                                {
                                    // Column checks go by header text: a blank "帐号" (after
                                    // trimming) and a "手机号码" whose trimmed length is not 11 are
                                    // each a row error, and other columns are not checked here.
                                    if (table.Columns[j].ColumnName == "帐号" && table.Rows[i][j].ToString().Trim()=="")
                                    {
                                        wrong = false;
                                        error += "；" + table.Columns[j].ColumnName + "不允许为空";
                                    }
                                    if (table.Columns[j].ColumnName == "手机号码" && table.Rows[i][j].ToString().Trim().Length != 11)
                                    {
                                        wrong = false;
                                        error += "；" + table.Columns[j].ColumnName + "长度应为11位";
                                    }
                                }
                                if (error.Length > 0)
                                {
                                    // Each message is prefixed with "；", so Substring(1) drops the
                                    // leading separator; a row failing both checks gets
                                    // "帐号不允许为空；手机号码长度应为11位".
                                    newTable.Rows[i]["失败原因"] = error.Substring(1);
                                }
                            }
                            if (wrong)
                            {
                                // Only the original table, without the "失败原因" column, goes to the
                                // business layer; a non-empty returned string marks the import as
                                // failed.
                                string errMsg = bll.Import(table);
                                if (errMsg != "")
                                {
                                    state = "error";
                                    message = "导入失败，失败原因：" + errMsg;
                                }
                            }
                            else
                            {
                                // The sheet name with "$" removed serves as the error file name;
                                // the error workbook includes every row, with reasons filled in
                                // only for the rows that failed.
                                string path = ExcelHelper.SaveErrorExcel(newTable, table.TableName.Replace("$", ""));
                                state = "error";
                                // The message contains HTML, so the client is expected to render
                                // it as markup to show the download link.
                                message = "导入失败，点此 <a href='" + path + "' style='color:blue'>下载错误反馈文件</a>";
                            }
                        }
                        else
                        {
                            state = "error";
                            message = "导入的Excel文件中无数据！";
                        }
                    }
                    else
                    {
                        state = "error";
                        message = "数据导入失败，请检查！";
                    }
                }
            }
            catch (Exception ex)
            {
                state = "error";
                message = ex.Message;
            }
            // The reply is always JSON with state "success" or "error" plus message; if the file
            // is null, the initial success values are returned.
            return JsonConvert.SerializeObject(new { state = state, message = message });
        }
        /// <summary>
        /// 导出Excel(按查询条件导出)
        /// </summary>
        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            // Uses the same query filters as the list, so the export matches what the user
            // searched for.
            DataTable table = bll.GetExportList(query);

            // Writes the four named columns at width 20 each, into a sheet named "sheet1", with a
            // file name taken from the current time down to the second.
            ExcelHelper.ExportExcel(table, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"), new string[] { "帐号", "姓名", "手机号码", "备注" }, new int[] { 20, 20, 20, 20 });
        }

        /// <summary>
        /// 全员锁定
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string AllLock()
        {
            string vError = "";
            // Applies to all users at once, with no creator check like the single-user actions
            // have.
            if (!bll.AllLock())
            {
                vError = ErrorPrompt.SetError;
            }
            return vError;
        }
        /// <summary>
        /// 全员解锁
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string AllUnLock()
        {
            string vError = "";
            // Bulk counterpart of AllLock, with the same empty-string-on-success reply.
            if (!bll.AllUnLock())
            {
                vError = ErrorPrompt.SetError;
            }
            return vError;
        }
        /// <summary>
        /// 全员开通短信功能
        /// </summary>
        [GlobalFilter]
        [HttpPost]
        public string AllMess()
        {
            string vError = "";
            // Bulk operation with no per-user permission check; a false result maps to the generic
            // set-error prompt.
            if (!bll.AllMess())
            {
                vError = ErrorPrompt.SetError;
            }
            return vError;
        }
        /// <summary>
        /// 系统首页
        /// </summary>
        [GlobalFilter]
        public ActionResult Default()
        {
            // Builds a seven-day window ending today: OperDate1 is six days ago and OperDate7 is
            // today, and each OperDataN is the operation count for the matching OperDateN.
            ViewBag.OperDate1 = DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd");
            ViewBag.OperDate2 = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd");
            ViewBag.OperDate3 = DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd");
            ViewBag.OperDate4 = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");
            ViewBag.OperDate5 = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd");
            ViewBag.OperDate6 = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            ViewBag.OperDate7 = DateTime.Now.Date.ToString("yyyy-MM-dd");
            // DateTime.Now is read again for each call, so a request that crosses midnight could
            // pair a label with the next day's count.
            ViewBag.OperData1 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"));
            ViewBag.OperData2 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"));
            ViewBag.OperData3 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd"));
            ViewBag.OperData4 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
            ViewBag.OperData5 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
            ViewBag.OperData6 = new BLL.OperLog().OperCount(null, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            ViewBag.OperData7 = new BLL.OperLog().OperCount(null, DateTime.Now.ToString("yyyy-MM-dd"));
            return View();
        }
        /// <summary>
        /// 获取教学班列表
        /// </summary>
        [HttpPost]
        public string GetSubList(QueryInfo query)
        {
            DataTable dt = bll.GetSubList(query);
            // Unlike GetList, no total count is returned, so the client receives every row in one
            // reply.
            return JsonConvert.SerializeObject(new { code = 0, msg = "", data = dt });
        }
        /// <summary>
        /// 评估详细
        /// </summary>
        [GlobalFilter]
        public ActionResult ClassSub(string id, string classId, string subId, string teachId,string userId,string objType)
        {
            // The user's existing answers for this class, subject and user are loaded for the
            // view; the last argument passes an empty string.
            ViewBag.UserAnswer = bll.GetUserAnswerList(null, Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId), objType, "");
            ClassScoreInfo model = new ClassScoreInfo();
            // If a score already exists for this class, subject and user, its ScoreID replaces the
            // id passed in, so an evaluation is reopened rather than duplicated.
            model = bll.GetScoreModelByKey(null,Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId));
            if (model != null)
            {
                id = model.ScoreID.ToString();
            }
            ClassScoreInfo modelEntity = new ClassScoreInfo();
            if (!string.IsNullOrEmpty(id))
            {
                // With an id, the existing score is loaded; otherwise a new record is seeded with
                // the keys and display names looked up from class, subject and teacher.
                modelEntity = bll.GetScoreModel(null, Convert.ToInt32(id));
            }
            else
            {
                modelEntity.ClassID = Convert.ToInt32(classId);
                modelEntity.SubID = Convert.ToInt32(subId);
                modelEntity.UserID = Convert.ToInt32(userId);
                modelEntity.ClassName = new Class().GetModel(null, Convert.ToInt32(classId)).ClassName;
                modelEntity.SubName = new Subject().GetModel(null, Convert.ToInt32(subId)).SubName;
                // teachId is used only here, to fill TeachName on a new record.
                modelEntity.TeachName = new Teach().GetModel(null, Convert.ToInt32(teachId)).TeachName;
            }
            return View(modelEntity);
        }
        
        /// <summary>
        /// 保存评估
        /// </summary>
        [HttpPost]
        [GlobalFilter]
        public string ClassSub(string id, string classId, string subId, string userId,string[] tempId, string[] answerId, string[] userOpt1, string[] userOpt2, string[] userOpt3, string[] userOpt4,string[] userAdvice)
        {
            ClassScoreInfo model = new ClassScoreInfo();
            // A null id converts to 0, which the business layer receives as the ScoreID of a new
            // score; a non-numeric id throws.
            model.ScoreID = Convert.ToInt32(id);
            model.ClassID =Convert.ToInt32(classId);
            model.SubID = Convert.ToInt32(subId);
            model.UserID = Convert.ToInt32(userId);
            // The array arguments are passed unchanged in their posted order, and
            // BLL.User.AddOrEditScore's result text is returned as is.
            return bll.AddOrEditScore(model,tempId, answerId, userOpt1, userOpt2, userOpt3, userOpt4, userAdvice);
        }
        
    }
}
