/*
 * Business-layer class for user accounts that mostly passes calls through to one data-access
 * object, adding the steps around them: default passwords built from the last six login
 * characters, duplicate-login and creator-only checks, cascading deletes of a user's class links,
 * bulk import from a DataTable, SMS delivery of login details, and HTML fragments for class and
 * questionnaire pages. The add, edit, delete, import and assignment methods that return a string
 * report success as an empty string and failure as the caught exception's message, while SendMess
 * and AllMess return true when nothing threw. Only DeleteUser and Import open a transaction. Each
 * creates it first, threads it through every write, and commits or rolls back at the end. The
 * other writes pass null.
 */
namespace BLL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.IO;


    public class User
    {

        /// <summary>
        /// Every data operation in this class goes through this one data-access instance; SendMess,
        /// DeleteUser, BatchDeleteUser and AllMess also create further instances of this class
        /// internally.
        /// </summary>
        private readonly DAL.User dal = new DAL.User();

        /// <summary>
        /// 验证帐号是否存在
        /// </summary>
        public bool Exists(object tran, string loginId)
        {
            // AddOrEdit, EditSelf and Regist call this with a null transaction to reject a login
            // that is already taken.
            return dal.Exists(tran, loginId);
        }

        /// <summary>
        /// 验证自评记录是否存在
        /// </summary>
        public bool ExistsScore(object tran, int classId, int subId, int userId)
        {
            // AddOrEditScore calls this when the submitted ScoreID is 0, to choose between
            // updating an existing score record and adding one.
            return dal.ExistsScore(tran, classId, subId, userId);
        }

        /// <summary>
        /// 验证测试记录是否存在
        /// </summary>
        public bool ExistsAnswer(object tran, int classId, int subId, int userId, int tempId)
        {
            // AddOrEditScore calls this when an answer's AnswerID is 0, to choose between updating
            // an existing answer and adding one.
            return dal.ExistsAnswer(tran, classId, subId, userId, tempId);
        }

        /// <summary>
        /// 验证教师是否存在教学班
        /// </summary>
        public bool ExistsClassUser(object tran, int userId)
        {
            return dal.ExistsClassUser(tran, userId);
        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        public bool Add(object tran, Model.UserInfo model)
        {
            // Import passes its open transaction; AddOrEdit and Regist pass null.
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改一条记录
        /// </summary>
        public bool Update(object tran, Model.UserInfo model)
        {
            // Import passes its open transaction; AddOrEdit passes null.
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 修改基本资料
        /// </summary>
        public bool UpdateSelf(object tran, Model.UserInfo model)
        {
            // EditSelf calls this only after it has copied Type and State from the stored record
            // into the model.
            return dal.UpdateSelf(tran, model);
        }

        /// <summary>
        /// 修改短信发送状态
        /// </summary>
        public bool UpdateMess(object tran, Model.UserInfo model)
        {
            // SendMess and AllMess call this after each send to store the status text from
            // GetMobileMSMStatus in MessState.
            return dal.UpdateMess(tran, model);
        }
        /// <summary>
        /// 删除一条记录
        /// </summary>
        public bool Delete(object tran, int userId)
        {
            // DeleteUser passes its transaction so that the user delete commits together with the
            // class-link removals; BatchDeleteUser passes null.
            return dal.Delete(tran, userId);
        }

        /// <summary>
        /// 得到一个实体对象
        /// </summary>
        public Model.UserInfo GetModel(object tran, int userId)
        {
            // DeleteUser reads through its open transaction; the other callers in this class pass
            // null.
            return dal.GetModel(tran, userId);
        }

        /// <summary>
        /// 得到一个自评对象
        /// </summary>
        public Model.ClassScoreInfo GetScoreModel(object tran,int scoreId)
        {
            return dal.GetScoreModel(tran, scoreId);
        }

        /// <summary>
        /// 得到一个自评对象
        /// </summary>
        public Model.ClassScoreInfo GetScoreModelByKey(object tran, int classId, int subId, int userId)
        {
            // AddOrEditScore uses this to recover the ScoreID of an existing record when the form
            // sent 0.
            return dal.GetScoreModelByKey(tran, classId, subId, userId);
        }

        /// <summary>
        /// 得到一个测试对象
        /// </summary>
        public Model.UserAnswerInfo GetAnswerModelByKey(object tran, int classId, int subId, int userId, int tempId)
        {
            // AddOrEditScore uses this to recover the AnswerID of an existing answer when the form
            // sent 0.
            return dal.GetAnswerModelByKey(tran, classId, subId, userId, tempId);
        }

        /// <summary>
        /// 得到一个实体对象
        /// </summary>
        public Model.UserInfo GetModelByName(string loginId, string pwd)
        {
            return dal.GetModelByName(loginId, pwd);
        }

        /// <summary>
        /// 得到一个实体对象
        /// </summary>
        public Model.UserInfo GetModelByLoginID(string loginId)
        {
            return dal.GetModelByLoginID(loginId);
        }

        /// <summary>
        /// 得到一个实体对象
        /// </summary>
        public Model.UserInfo GetModelByLoginID(object tran, string loginId)
        {
            // Regist uses this to find the creator account "Admin" and then the new account's ID;
            // Import uses it, with its transaction, to decide between add and update.
            return dal.GetModelByLoginID(tran, loginId);
        }

        /// <summary>
        /// 清除未发送短信标记
        /// </summary>
        /// <param name="userId">用户编码</param>
        public bool ClearMessState(int userId)
        {
            // SendMess clears the user's flag before it sends.
            return dal.ClearMessState(userId);
        }

        /// <summary>
        /// 清除全部未发送短信标记
        /// </summary>
        public bool ClearMessState()
        {
            // AllMess clears every flag before its loop.
            return dal.ClearMessState();
        }

        /// <summary>
        /// 发送账号密码短信
        /// </summary>
        public bool SendMess(int userId)
        {
            // Reads the MessSet setting (Col1 platform account, Col2 key, Col3 message template)
            // and loads the user. It then clears the user's flag, fills the template and sends it,
            // and saves the returned status text. The setting and user lookups run before the try,
            // so their exceptions reach the caller instead of becoming false.
            string ErrorInfo = "";
            SystemSet bllSystemSet = new SystemSet();
            Model.SystemSetInfo modelSystemSet = new Model.SystemSetInfo();
            modelSystemSet = bllSystemSet.GetModel(null, "MessSet");
            string MessUserName = modelSystemSet.Col1;
            string MessKey = modelSystemSet.Col2;
            string MessPhone = "";
            string MessText = "";
            Model.UserInfo model = new Model.UserInfo();
            BLL.User bll = new User();
            model = bll.GetModel(null, userId);
            try
            {
                // The flag is cleared before sending, so if the send or the save later throws, it
                // stays cleared and the method returns false.
                if (!ClearMessState(userId))
                {
                    throw new Exception(Utility.ErrorPrompt.UpdateError);
                }
                // A fresh record carries just the fields copied below. Its MessState is then
                // overwritten with the send result before UpdateMess stores it.
                Model.UserInfo model1 = new Model.UserInfo();
                model1.UserID = model.UserID;
                model1.LoginID = model.LoginID;
                model1.Pwd = model.Pwd;
                model1.Phone = model.Phone;
                model1.MessState = model.MessState;
                model1.CreateUserID = model.CreateUserID;
                MessPhone = model1.Phone;
                MessText = modelSystemSet.Col3;
                // The stored password is decrypted into the text. Example: a template "Account
                // [LoginID], password [Pwd]" with login "t01" and a password decrypting to
                // "123456" becomes "Account t01, password 123456".
                MessText = MessText.Replace("[LoginID]", model1.LoginID).Replace("[Pwd]", Utility.DESEncrypt.Decrypt(model1.Pwd));
                // MessState receives wording from GetMobileMSMStatus rather than a flag. A network
                // failure throws here, which skips the save.
                model1.MessState = SendMobileMSM(MessUserName, MessKey, MessPhone, MessText);
                if (!UpdateMess(null, model1))
                {
                    throw new Exception(Utility.ErrorPrompt.UpdateError);
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo == "";
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        public bool ResetPwd(int userId)
        {
            // Resets the password to the encrypted last six characters of the login, or to the
            // whole login when it is shorter. Example: "T2023001234" has 11 characters, so
            // Substring(5, 6) gives "001234"; "ab12" gives Substring(0, 4), which is "ab12".
            return dal.ResetPwd(userId, Utility.DESEncrypt.Encrypt(GetModel(null, userId).LoginID.Substring(Math.Max(0, GetModel(null, userId).LoginID.Length - 6), Math.Min(6, GetModel(null, userId).LoginID.Length))));
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public bool UpdatePass(string pwd, int userId)
        {
            return dal.UpdatePass(pwd, userId);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public bool UpdatePassSelf(string pwd, int userId)
        {
            return dal.UpdatePassSelf(pwd, userId);
        }

        /// <summary>
        /// 获得查询数据表
        /// </summary>
        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }

        /// <summary>
        /// 获得教师管理查询数据表
        /// </summary>
        public DataTable GetAllList(Model.QueryInfo query)
        {
            return dal.GetAllList(query);
        }

        /// <summary>
        /// 获得教师教学班查询数据表
        /// </summary>
        public DataTable GetUserClassList(Model.QueryInfo query)
        {
            return dal.GetUserClassList(query);
        }

        /// <summary>
        /// 添加或编辑
        /// </summary>
        public string AddOrEdit(Model.UserInfo model)
        {
            // A UserID of 0 means a new account, and any other value updates that account. The
            // method returns an empty string on success, or the message of the first exception,
            // including the duplicate and permission messages thrown below.
            string ErrorInfo = "";
            try
            {
                if (model.UserID == 0)
                {
                    // A blank LoginID skips the duplicate check, but the password line below still
                    // reads LoginID. A null login therefore throws there, and that message is
                    // returned.
                    if (!string.IsNullOrEmpty(model.LoginID))
                    {
                        if (Exists(null, model.LoginID))
                        {
                            throw new Exception("帐号[" + model.LoginID + "]已存在，请重新输入！");
                        }
                    }
                    // This is the same last-six-characters default password as in ResetPwd and
                    // Import, encrypted before it is stored.
                    model.Pwd = Utility.DESEncrypt.Encrypt(model.LoginID.Substring(Math.Max(0, model.LoginID.Length - 6), Math.Min(6, model.LoginID.Length)));
                    // The new account's Type is one above the session user's Type. Example: a
                    // session Type of 5 stores 6.
                    model.Type = Convert.ToInt32(Model.SessionInfo.Type) + 1;
                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else
                {
                    // Only the account's creator may edit it. The creator is taken from the
                    // submitted model and compared with the session user ID.
                    if (model.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }
                    Model.UserInfo modelUser = GetModel(null, model.UserID);
                    if (!string.IsNullOrEmpty(model.LoginID))
                    {
                        // Comparing in lower case lets a user keep the same login with different
                        // letter case without tripping the duplicate check. A changed login must
                        // not already exist.
                        if (modelUser.LoginID.ToLower() != model.LoginID.ToLower() && Exists(null, model.LoginID))
                        {
                            throw new Exception("帐号[" + model.LoginID + "]已存在，请重新输入！");
                        }
                    }
                    if (!Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 个人编辑
        /// </summary>
        public string EditSelf(Model.UserInfo model)
        {
            // Self-service edit with the same duplicate-login rule as AddOrEdit but no creator
            // check. Type and State are copied from the stored record, so any submitted values for
            // them are ignored.
            string ErrorInfo = "";
            try
            {
                Model.UserInfo modelUser = GetModel(null, model.UserID);
                if (!string.IsNullOrEmpty(model.LoginID))
                {
                    if (modelUser.LoginID.ToLower() != model.LoginID.ToLower() && Exists(null, model.LoginID))
                    {
                        throw new Exception("帐号[" + model.LoginID + "]已存在，请重新输入！");
                    }
                }
                model.Type = modelUser.Type;
                model.State = modelUser.State;
                if (!UpdateSelf(null, model))
                {
                    throw new Exception(Utility.ErrorPrompt.UpdateError);
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 教师注册
        /// </summary>
        public string Regist(Model.UserInfo model)
        {
            // Self-registration of a teacher account. The login must first pass
            // ValidateID.ValidateVer2ID. Work is done only when UserID is 0; any other UserID
            // returns an empty string without writing anything.
            string ErrorInfo = "";
            try
            {
                if (!ValidateID.ValidateVer2ID(model.LoginID))
                {
                    throw new Exception("[帐号]验证无效，请重新输入！");
                }
                if (model.UserID == 0)
                {
                    if (!string.IsNullOrEmpty(model.LoginID))
                    {
                        if (Exists(null, model.LoginID))
                        {
                            throw new Exception("帐号[" + model.LoginID + "]已存在，请重新输入！");
                        }
                    }
                    Model.UserInfo modelUser = new Model.UserInfo();
                    // The new account is recorded as created by the account whose login is
                    // "Admin".
                    modelUser = GetModelByLoginID(null, "Admin");
                    // Unlike AddOrEdit, this keeps the password the registrant chose, encrypted,
                    // and fixes Type at 6.
                    model.Pwd = Utility.DESEncrypt.Encrypt(model.Pwd);
                    model.Type = 6;
                    model.CreateUserID = Convert.ToInt32(modelUser.UserID);
                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                    // The account is read back by login to get the UserID the database assigned,
                    // which the role link needs.
                    Model.UserInfo modelUserN = new Model.UserInfo();
                    modelUserN = GetModelByLoginID(null, model.LoginID);
                    Model.RoleInfo modelRole = new Model.RoleInfo();
                    BLL.Role bllRole = new Role();
                    modelRole = bllRole.GetModelByRoleName(null, "教师帐号");
                    RoleUser bllRoleUser = new RoleUser();
                    // AddRoleUserSelf reports success as an empty string, the same convention this
                    // class uses. No transaction is open, so the account added above stays if this
                    // step fails.
                    if (bllRoleUser.AddRoleUserSelf(modelRole.RoleID, modelUserN.UserID) != "")
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 删除一条记录和清除教学班关系
        /// </summary>
        public string DeleteUser(int userId)
        {
            // Removes a user and, for each class the user belongs to, that user's answers, scores
            // and class membership. All of this runs in one transaction that is committed only
            // after the final Delete succeeds.
            string ErrorInfo = "";
            Transaction bllTran = new Transaction();
            object tran = bllTran.CreatTransaction();
            try
            {
                // Only the user's creator may delete. The check reads the record through the open
                // transaction.
                if (GetModel(tran, userId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }
                Model.QueryInfo query = new Model.QueryInfo();
                query.UserID = Convert.ToString(userId);
                BLL.User bllUserClass = new User();
                // The class list is read through a new User instance without the transaction. The
                // ClassID column of its rows drives the three deletes.
                DataTable dt = bllUserClass.GetUserClassList(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The results of these three deletes are not acted on. Only a failure of the
                    // final Delete raises an exception and rolls everything back.
                    if (!new BLL.Class().DeleteUserAnswer(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), userId))
                    {

                    }
                    if (!new BLL.Class().DeleteUserScore(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), userId))
                    {

                    }
                    if (!new BLL.ClassUser().Delete(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), userId))
                    {

                    }
                }
                if (!Delete(tran, userId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }
                bllTran.Commit(tran);
            }
            catch (Exception er)
            {
                // Rolling back here also undoes the class-link deletes already made in this
                // transaction.
                bllTran.Rollback(tran);
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        public bool SetState(int userId,int state)
        {
            return dal.SetState(userId, state);
        }

        /// <summary>
        /// 批量删除一条记录
        /// </summary>
        public string BatchDeleteUser(string ids)
        {
            // Takes comma-separated user IDs such as "5,9" and applies DeleteUser's steps to each,
            // with a null transaction. IDs not created by the session user are skipped silently,
            // and the first failing Delete stops the loop with earlier users already deleted. A
            // blank entry, as in "5,", fails Convert.ToInt32, and that message is returned.
            string ErrorInfo = "";
            try
            {
                string[] ArrIDs = ids.Split(',');
                for (int i = 0; i < ArrIDs.Length; i++)
                {
                    if (GetModel(null, Convert.ToInt32(ArrIDs[i])).CreateUserID == Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        Model.QueryInfo query = new Model.QueryInfo();
                        query.UserID = Convert.ToString(ArrIDs[i]);
                        BLL.User bllUserClass = new User();
                        DataTable dt = bllUserClass.GetUserClassList(query);
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            if (!new BLL.Class().DeleteUserAnswer(null, Convert.ToInt32(dt.Rows[j]["ClassID"]), Convert.ToInt32(ArrIDs[i])))
                            {

                            }
                            if (!new BLL.Class().DeleteUserScore(null, Convert.ToInt32(dt.Rows[j]["ClassID"]), Convert.ToInt32(ArrIDs[i])))
                            {

                            }
                            if (!new BLL.ClassUser().Delete(null, Convert.ToInt32(dt.Rows[j]["ClassID"]), Convert.ToInt32(ArrIDs[i])))
                            {

                            }
                        }
                        if (!Delete(null, Convert.ToInt32(ArrIDs[i])))
                        {
                            throw new Exception(Utility.ErrorPrompt.DeleError);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 获得完整的教师对象列表
        /// </summary>
        public List<Model.UserInfo> GetModelList()
        {
            return dal.GetModelList();
        }

        /// <summary>
        /// 导入
        /// </summary>
        public string Import(DataTable dt)
        {
            // Imports rows with the columns 帐号, 姓名, 手机号码 and 备注 in one transaction. Unknown logins
            // are added with the default password and a Type one above the session user's. Known
            // logins created by the session user are updated, and other known logins are skipped.
            // Any failure rolls back the whole import and returns the message.
            string ErrorInfo = "";
            Transaction bllTran = new Transaction();
            object tran = bllTran.CreatTransaction();
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A missing column name makes the row indexer throw, which rolls back the
                    // import.
                    Model.UserInfo modelUser = GetModelByLoginID(tran, dt.Rows[i]["帐号"].ToString());
                    Model.UserInfo model = new Model.UserInfo();
                    if (modelUser == null)
                    {
                        model.LoginID = dt.Rows[i]["帐号"].ToString().Trim();
                        model.Pwd = Utility.DESEncrypt.Encrypt(model.LoginID.Substring(Math.Max(0, model.LoginID.Length - 6), Math.Min(6, model.LoginID.Length)));
                        model.UserName = dt.Rows[i]["姓名"].ToString().Trim();
                        model.Phone = dt.Rows[i]["手机号码"].ToString().Trim();
                        model.Remark = dt.Rows[i]["备注"].ToString().Trim();
                        model.Type = Convert.ToInt32(Model.SessionInfo.Type) + 1;
                        model.State = model.State;
                        if (!Add(tran, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.AddError);
                        }
                    }
                    else
                    {
                        if (modelUser.CreateUserID == Convert.ToInt32(Model.SessionInfo.UserID))
                        {
                            model.UserID = modelUser.UserID;
                            model.LoginID = dt.Rows[i]["帐号"].ToString().Trim();
                            model.UserName = dt.Rows[i]["姓名"].ToString().Trim();
                            model.Phone = dt.Rows[i]["手机号码"].ToString().Trim();
                            model.Remark = dt.Rows[i]["备注"].ToString().Trim();
                            // Type and State stay as stored. Only login, name, phone and remark
                            // come from the sheet, and Pwd is not set on this record.
                            model.Type = modelUser.Type;
                            model.State = modelUser.State;
                            if (!Update(tran, model))
                            {
                                throw new Exception(Utility.ErrorPrompt.UpdateError);
                            }
                        }
                    }
                }
                bllTran.Commit(tran);
            }
            catch (Exception er)
            {
                bllTran.Rollback(tran);
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 获得查询数据表
        /// </summary>
        public DataTable GetExportList(Model.QueryInfo query)
        {
            return dal.GetExportList(query);
        }

        /// <summary>
        /// 全部锁定
        /// </summary>
        public bool AllLock()
        {
            return dal.AllLock();
        }

        /// <summary>
        /// 全部解锁
        /// </summary>
        public bool AllUnLock()
        {
            return dal.AllUnLock();
        }

        /// <summary>
        /// 全部发短信
        /// </summary>
        public bool AllMess()
        {
            // Sends login details to every row that GetAllList returns for an empty query, after
            // clearing all flags, using the same MessSet setting and template as SendMess. The
            // loop stops at the first failed send or save, so earlier users keep their sent
            // messages. The result is true only if no exception occurred.
            string ErrorInfo = "";
            SystemSet bllSystemSet = new SystemSet();
            Model.SystemSetInfo modelSystemSet = new Model.SystemSetInfo();
            modelSystemSet = bllSystemSet.GetModel(null, "MessSet");
            string MessUserName = modelSystemSet.Col1;
            string MessKey = modelSystemSet.Col2;
            string MessPhone = "";
            string MessText = "";
            Model.QueryInfo query = new Model.QueryInfo();
            BLL.User bll = new User();
            DataTable dt = bll.GetAllList(query);
            try
            {
                if (!ClearMessState())
                {
                    throw new Exception(Utility.ErrorPrompt.UpdateError);
                }
                // One record is reused for every row. The six fields below are reassigned on each
                // pass, so none of them carries over from the previous row.
                Model.UserInfo model = new Model.UserInfo();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // int.Parse throws on an empty or non-numeric UserID or CreateUserID cell,
                    // which ends the loop and returns false.
                    model.UserID =  int.Parse(dt.Rows[i]["UserID"].ToString());
                    model.LoginID = dt.Rows[i]["LoginID"].ToString();
                    model.Pwd = dt.Rows[i]["Pwd"].ToString();
                    model.Phone = dt.Rows[i]["Phone"].ToString() ;
                    model.MessState = dt.Rows[i]["MessState"].ToString();
                    model.CreateUserID = int.Parse(dt.Rows[i]["CreateUserID"].ToString());
                    MessPhone = model.Phone;
                    MessText = modelSystemSet.Col3;
                    MessText = MessText.Replace("[LoginID]", model.LoginID).Replace("[Pwd]", Utility.DESEncrypt.Decrypt(model.Pwd));
                    model.MessState = SendMobileMSM(MessUserName, MessKey, MessPhone, MessText);
                    if (!UpdateMess(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo == "";
        }

        /// <summary>
        /// 获得查询数据表
        /// </summary>
        public DataTable GetSubList(Model.QueryInfo query)
        {
            return dal.GetSubList(query);
        }

        /// <summary>
        /// 获得教学班评价表
        /// </summary>
        public string GetClassSubList(string classType)
        {
            // Builds a JSON array for the page. It is "[]" when the class type has no rows, and
            // otherwise a single object whose text is an HTML scroll box with one clickable line
            // per subject. The HTML uses only single quotes, so it sits inside the double-quoted
            // JSON string without escaping.
            string json = "";
            DataTable dt = dal.GetClassSubList(classType);
            json += "[";
            if (dt.Rows.Count > 0)
            {
                // Box height is 40px per row, capped at seven rows: 3 rows give 120px, and 10 rows
                // give min(280, 400) = 280px.
                json += "{\"text\":\"<div style='overflow-y: scroll; width: 100%; height: " + Math.Min(40 * 7, (dt.Rows.Count * 40)) + "px; border: 0px solid #E6E6E6;'>";
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The last argument to classsub names the evaluation target. The three fixed
                // subjects pass their own name; any other subject passes 班级教师 for class type 行政班
                // and 课后教师 otherwise. A State of "1" colours the line #07c160 and anything else
                // #f60; AddOrEditScore sets State to 1 when it saves a score.
                switch(dt.Rows[i]["SubName"].ToString())
                {
                    case "学校":
                        json += "<div onclick=classsub('" + dt.Rows[i]["ScoreID"] + "','" + dt.Rows[i]["ClassID"] + "','" + dt.Rows[i]["SubID"] + "','" + dt.Rows[i]["TeachID"] + "','" + dt.Rows[i]["UserID"] + "','学校') style='height: 40px; line-height: 40px; border: 0px solid #E6E6E6; color: " + (dt.Rows[i]["State"].ToString() == "1" ? "#07c160" : "#f60") + "'>" + dt.Rows[i]["SubName"] + "</div>";
                        break;
                    case "食堂":
                        json += "<div onclick=classsub('" + dt.Rows[i]["ScoreID"] + "','" + dt.Rows[i]["ClassID"] + "','" + dt.Rows[i]["SubID"] + "','" + dt.Rows[i]["TeachID"] + "','" + dt.Rows[i]["UserID"] + "','食堂') style='height: 40px; line-height: 40px; border: 0px solid #E6E6E6; color: " + (dt.Rows[i]["State"].ToString() == "1" ? "#07c160" : "#f60") + "'>" + dt.Rows[i]["SubName"] + "</div>";
                        break;
                    case "班主任":
                        json += "<div onclick=classsub('" + dt.Rows[i]["ScoreID"] + "','" + dt.Rows[i]["ClassID"] + "','" + dt.Rows[i]["SubID"] + "','" + dt.Rows[i]["TeachID"] + "','" + dt.Rows[i]["UserID"] + "','班主任') style='height: 40px; line-height: 40px; border: 0px solid #E6E6E6; color: " + (dt.Rows[i]["State"].ToString() == "1" ? "#07c160" : "#f60") + "'>" + dt.Rows[i]["SubName"] + "</div>";
                        break;
                    default:
                        json += "<div onclick=classsub('" + dt.Rows[i]["ScoreID"] + "','" + dt.Rows[i]["ClassID"] + "','" + dt.Rows[i]["SubID"] + "','" + dt.Rows[i]["TeachID"] + "','" + dt.Rows[i]["UserID"] + "','" + (classType == "行政班" ? "班级教师" : "课后教师") + "') style='height: 40px; line-height: 40px; border: 0px solid #E6E6E6; color: " + (dt.Rows[i]["State"].ToString() == "1" ? "#07c160" : "#f60") + "'>" + dt.Rows[i]["SubName"] + "</div>";
                        break;
                }
            }
            if (dt.Rows.Count > 0)
            {
                json += "</div>\"}";
            }
            json += "]";
            return json;
        }

        /// <summary>
        /// 获得教学班列表
        /// </summary>
        public string GetClassNameList(object tran, int userId)
        {
            // Renders one checkbox named classid per class, titled with ClassName and valued with
            // ClassID. It is pre-checked when ClassUser.GetModel finds a link for userId, and each
            // class costs one such lookup with the given transaction.
            string html = "";
            DataTable dt = dal.GetClassNameList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (new ClassUser().GetModel(tran, Convert.ToInt32(dt.Rows[i]["ClassID"].ToString()), userId) != null)
                {
                    html += "&nbsp;&nbsp;<input type='checkbox' name='classid' lay-skin='primary' title='" + dt.Rows[i]["ClassName"].ToString() + "' value='" + dt.Rows[i]["ClassID"].ToString() + "' checked><br>";
                }
                else
                {
                    html += "&nbsp;&nbsp;<input type='checkbox' name='classid' lay-skin='primary' title='" + dt.Rows[i]["ClassName"].ToString() + "' value='" + dt.Rows[i]["ClassID"].ToString() + "'><br>";
                }
            }
            return html;
        }

        /// <summary>
        /// 分配教学班
        /// </summary>
        public string SetClass(int userId, string ids)
        {
            string ErrorInfo = "";
            try
            {
                // Syncs the user's class links to the comma-separated ids: listed classes are
                // linked if not yet linked, and unlisted ones are unlinked if linked. Padding with
                // commas makes Contains match whole IDs. For ids "3,12", class 1 looks for ",1,"
                // in ",3,12," and is not matched, though a bare "1" would match inside "12".
                string strIds = "," + ids + ",";
                // One record carries ClassID and UserID into ClassUser.Add, and ClassID is
                // reassigned before each add.
                Model.UserInfo model = new Model.UserInfo();
                BLL.ClassUser bll = new ClassUser();
                DataTable dt = dal.GetClassNameList();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (strIds.Contains("," + dt.Rows[i]["ClassID"].ToString() + ","))
                    {
                        if (!bll.Exists(null,dt.Rows[i]["ClassID"].ToString(), userId.ToString()))
                        {
                            model.ClassID = Convert.ToInt32(dt.Rows[i]["ClassID"].ToString());
                            model.UserID = userId;
                            if (!bll.Add(null,model))
                            {
                                throw new Exception(Utility.ErrorPrompt.AddError);
                            }
                        }
                    }
                    else
                    {
                        if (bll.Exists(null, dt.Rows[i]["ClassID"].ToString(), userId.ToString()))
                        {
                            // DeleteClassUser reports success as an empty string.
                            if (bll.DeleteClassUser(Convert.ToInt32(dt.Rows[i]["ClassID"].ToString()), userId) != "")
                            {
                                throw new Exception(Utility.ErrorPrompt.DeleError);
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // No transaction is used, so links changed for classes before the failing one are
                // kept.
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 获得问题列表
        /// </summary>
        public string GetUserAnswerList(object tran, int classId, int subId, int userId, string objType, string state)
        {
            // Builds the questionnaire form. It starts with a hidden QuesCount, then emits per
            // question, numbered from 1, hidden TempID{n} and AnswerID{n}. It adds a radio group
            // for 单项选择 or a textarea for 意见建议, and other question types get only the hidden
            // fields. The state text is appended to every input, so passing, for example,
            // "disabled" locks the whole form.
            string html = "";
            DataTable dt = dal.GetUserAnswerList(tran, classId, subId, userId, objType);
            html += "<input type='hidden' name='QuesCount' id='QuesCount' value='" + dt.Rows.Count.ToString() + "' readonly>";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                html += "<input type='hidden' name='TempID" + (i + 1).ToString() + "' id='TempID" + (i + 1).ToString() + "' value='" + dt.Rows[i]["TempID"].ToString() + "' readonly>";
                html += "<input type='hidden' name='AnswerID" + (i + 1).ToString() + "' id='AnswerID" + (i + 1).ToString() + "' value='" + dt.Rows[i]["AnswerID"].ToString() + "' readonly>";
                if(dt.Rows[i]["QuesType"].ToString() == "单项选择")
                {
                    html += "<input type='hidden' name='QuesType" + (i + 1).ToString() + "' id='QuesType" + (i + 1).ToString() + "' value='" + dt.Rows[i]["QuesType"].ToString() + "' readonly>";
                    html += "<div class='weui-cells__title weui-start'><a id='l" + (i + 1).ToString() + "'></a>" + (i + 1).ToString() + "．" + dt.Rows[i]["TitleText"].ToString() + "</div>";
                    html += "<div class='weui-form' id='Opt" + (i + 1).ToString() + "'>";
                    html += "<div class='weui-form-li'>";
                    // The UserOpt column is written both as the value and as bare attribute text,
                    // so a stored "checked" pre-selects the radio. AddOrEditScore likewise awards
                    // an option's points only when its text is "checked". All options share the
                    // name Opt{n}, forming one radio group with ids Opt{n}1 to Opt{n}4.
                    html += "<input class='weui-form-checkbox' name='Opt" + (i + 1).ToString() + "' id='Opt" + (i + 1).ToString() + "1' value='" + dt.Rows[i]["UserOpt1"].ToString() + "' type='radio' " + dt.Rows[i]["UserOpt1"].ToString() + " " + state + " onclick='ChangeOpt(this.name)'>";
                    html += "<label for='Opt" + (i + 1).ToString() + "1'>";
                    html += "<i class='weui-icon-radio'></i><div class='weui-form-text'><p>" + dt.Rows[i]["Opt1"].ToString() + "（" + dt.Rows[i]["Sco1"].ToString() + "分）</p></div>";
                    html += "</label>";
                    html += "</div>";
                    html += "<div class='weui-form-li'>";
                    html += "<input class='weui-form-checkbox' name='Opt" + (i + 1).ToString() + "' id='Opt" + (i + 1).ToString() + "2' value='" + dt.Rows[i]["UserOpt2"].ToString() + "' type='radio' " + dt.Rows[i]["UserOpt2"].ToString() + " " + state + " onclick='ChangeOpt(this.name)'>";
                    html += "<label for='Opt" + (i + 1).ToString() + "2'>";
                    html += "<i class='weui-icon-radio'></i><div class='weui-form-text'><p>" + dt.Rows[i]["Opt2"].ToString() + "（" + dt.Rows[i]["Sco2"].ToString() + "分）</p></div>";
                    html += "</label>";
                    html += "</div>";
                    // Options 3 and 4 appear only when their text is non-empty, while options 1
                    // and 2 are always shown.
                    if(dt.Rows[i]["Opt3"].ToString() != "")
                    {
                        html += "<div class='weui-form-li'>";
                        html += "<input class='weui-form-checkbox' name='Opt" + (i + 1).ToString() + "' id='Opt" + (i + 1).ToString() + "3' value='" + dt.Rows[i]["UserOpt3"].ToString() + "' type='radio' " + dt.Rows[i]["UserOpt3"].ToString() + " " + state + " onclick='ChangeOpt(this.name)'>";
                        html += "<label for='Opt" + (i + 1).ToString() + "3'>";
                        html += "<i class='weui-icon-radio'></i><div class='weui-form-text'><p>" + dt.Rows[i]["Opt3"].ToString() + "（" + dt.Rows[i]["Sco3"].ToString() + "分）</p></div>";
                        html += "</label>";
                        html += "</div>";
                    }
                    if (dt.Rows[i]["Opt4"].ToString() != "")
                    {
                        html += "<div class='weui-form-li'>";
                        html += "<input class='weui-form-checkbox' name='Opt" + (i + 1).ToString() + "' id='Opt" + (i + 1).ToString() + "4' value='" + dt.Rows[i]["UserOpt4"].ToString() + "' type='radio' " + dt.Rows[i]["UserOpt4"].ToString() + " " + state + " onclick='ChangeOpt(this.name)'>";
                        html += "<label for='Opt" + (i + 1).ToString() + "4'>";
                        html += "<i class='weui-icon-radio'></i><div class='weui-form-text'><p>" + dt.Rows[i]["Opt4"].ToString() + "（" + dt.Rows[i]["Sco4"].ToString() + "分）</p></div>";
                        html += "</label>";
                        html += "</div>";
                    }
                    html += "</div>";
                }
                if (dt.Rows[i]["QuesType"].ToString() == "意见建议")
                {
                    html += "<input type='hidden' name='QuesType" + (i + 1).ToString() + "' id='QuesType" + (i + 1).ToString() + "' value='" + dt.Rows[i]["QuesType"].ToString() + "' readonly>";
                    html += "<div class='weui-cells__title'>" + (i + 1).ToString() + "．" + dt.Rows[i]["TitleText"].ToString() + "</div>";
                    html += "<div class='weui-form'>";
                    html += "<div class='weui-form-li'>";
                    // The saved advice is HTML-encoded, so text containing < or quotes shows as
                    // typed inside the textarea.
                    html += "<textarea class='weui-form-area' name='Advice" + (i + 1).ToString() + "' id='Advice" + (i + 1).ToString() + "' rows='5' cols='60' " + state + " >" + System.Web.HttpUtility.HtmlEncode(dt.Rows[i]["UserAdvice"].ToString()) + "</textarea>";
                    html += "</div>";
                    html += "</div>";
                }
            }
            return html;
        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        public bool AddScore(object tran, Model.ClassScoreInfo model)
        {
            return dal.AddScore(tran, model);
        }

        /// <summary>
        /// 修改一条自评
        /// </summary>
        public bool UpdateScore(object tran, Model.ClassScoreInfo model)
        {
            return dal.UpdateScore(tran, model);
        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        public bool AddAnswer(object tran, Model.UserAnswerInfo model)
        {
            return dal.AddAnswer(tran, model);
        }

        /// <summary>
        /// 修改一条测试
        /// </summary>
        public bool UpdateAnswer(object tran, Model.UserAnswerInfo model)
        {
            return dal.UpdateAnswer(tran, model);
        }

        /// <summary>
        /// 教学班评价
        /// </summary>
        public string AddOrEditScore(Model.ClassScoreInfo model,string[] tempId, string[] answerId, string[] userOpt1, string[] userOpt2, string[] userOpt3, string[] userOpt4, string[] userAdvice)
        {
            // Saves one answer per question, then the total score record. The arrays are parallel
            // and indexed up to tempId's length, so each must have at least that many entries.
            // Writes run with a null transaction, so answers saved before a failure remain.
            string ErrorInfo = "";
            try
            {
                Model.UserAnswerInfo modelUserAnswer = new Model.UserAnswerInfo();
                model.Score = 0;
                for (int i = 0; i < tempId.Length; i++)
                {
                    // An empty AnswerID means the form had no saved answer. The lookup below still
                    // updates a matching record keyed by class, subject, user and template rather
                    // than adding a second one.
                    modelUserAnswer.AnswerID = answerId[i] == "" ? 0 : Convert.ToInt32(answerId[i]);
                    modelUserAnswer.ClassID = model.ClassID;
                    modelUserAnswer.SubID = model.SubID;
                    modelUserAnswer.UserID = model.UserID;
                    modelUserAnswer.TempID = Convert.ToInt32(tempId[i]);
                    modelUserAnswer.UserOpt1 = userOpt1[i];
                    // An option earns that option's points from the template only when it is
                    // marked "checked". The template is fetched separately for each checked
                    // option.
                    modelUserAnswer.UserSco1 = modelUserAnswer.UserOpt1 == "checked" ? new BLL.Temp().GetModel(null, modelUserAnswer.TempID).Sco1 : 0;
                    modelUserAnswer.UserOpt2 = userOpt2[i];
                    modelUserAnswer.UserSco2 = modelUserAnswer.UserOpt2 == "checked" ? new BLL.Temp().GetModel(null, modelUserAnswer.TempID).Sco2 : 0;
                    modelUserAnswer.UserOpt3 = userOpt3[i];
                    modelUserAnswer.UserSco3 = modelUserAnswer.UserOpt3 == "checked" ? new BLL.Temp().GetModel(null, modelUserAnswer.TempID).Sco3 : 0;
                    modelUserAnswer.UserOpt4 = userOpt4[i];
                    modelUserAnswer.UserSco4 = modelUserAnswer.UserOpt4 == "checked" ? new BLL.Temp().GetModel(null, modelUserAnswer.TempID).Sco4 : 0;
                    modelUserAnswer.UserAdvice = userAdvice[i];
                    if (modelUserAnswer.AnswerID == 0)
                    {
                        if (ExistsAnswer(null, modelUserAnswer.ClassID, modelUserAnswer.SubID, modelUserAnswer.UserID,modelUserAnswer.TempID))
                        {
                            modelUserAnswer.AnswerID = GetAnswerModelByKey(null, modelUserAnswer.ClassID, modelUserAnswer.SubID, modelUserAnswer.UserID, modelUserAnswer.TempID).AnswerID;
                            if (!UpdateAnswer(null, modelUserAnswer))
                            {
                                throw new Exception(Utility.ErrorPrompt.UpdateError);
                            }
                        }
                        else
                        {
                            if (!AddAnswer(null, modelUserAnswer))
                            {
                                throw new Exception(Utility.ErrorPrompt.AddError);
                            }
                        }
                    }
                    else
                    {
                        if (!UpdateAnswer(null, modelUserAnswer))
                        {
                            throw new Exception(Utility.ErrorPrompt.UpdateError);
                        }
                    }
                    // The total is the sum of earned points over all questions. Example: question
                    // 1 picks option 2 worth 5 and question 2 picks option 1 worth 3, giving a
                    // Score of 8.
                    model.Score = model.Score + modelUserAnswer.UserSco1 + modelUserAnswer.UserSco2 + modelUserAnswer.UserSco3 + modelUserAnswer.UserSco4;
                }
                // State 1 marks the evaluation as done, and GetClassSubList shows such subjects in
                // green.
                model.State = 1;
                // This follows the same resolve-then-write rule as the answers. A zero ScoreID
                // updates an existing record for the same class, subject and user, or adds one if
                // none exists.
                if (model.ScoreID == 0)
                {
                    if (ExistsScore(null, model.ClassID, model.SubID, model.UserID))
                    {
                        model.ScoreID = GetScoreModelByKey(null, model.ClassID, model.SubID, model.UserID).ScoreID;
                        if (!UpdateScore(null, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.UpdateError);
                        }
                    }
                    else
                    {
                        if (!AddScore(null, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.AddError);
                        }
                    }
                }
                else
                {
                    if (!UpdateScore(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorInfo = new Tools().GetErrorInfo(er);
            }
            return ErrorInfo;
        }

        /// <summary>
        /// 发送账号密码短信接口
        /// </summary>
        /// <param name="uid">短信平台账号</param>
        /// <param name="key">短信平台密钥</param>
        /// <param name="mobile">手机号码</param>
        /// <param name="body">短信内容</param>
        /// <returns></returns>
        public static string SendMobileMSM(string uid, string key, string mobile, string body)
        {
            // Sends one SMS with an HTTP GET whose query carries the platform account, key, mobile
            // number and text. Each part is URL-encoded so spaces, & and Chinese text survive. The
            // reply body goes to GetMobileMSMStatus and that text is returned, while request
            // failures propagate to the caller.
            string sURL = "http://utf8.sms.webchinese.cn/?Uid=" + System.Web.HttpUtility.UrlEncode(uid) + "&Key=" + System.Web.HttpUtility.UrlEncode(key) + "&smsMob=" + System.Web.HttpUtility.UrlEncode(mobile) + "&smsText=" + System.Web.HttpUtility.UrlEncode(body);
            string str = sURL.Trim();
            try
            {
                HttpWebRequest wReq = (HttpWebRequest)HttpWebRequest.Create(str);
                wReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
                wReq.Method = "GET";
                // Timeout is in milliseconds: 1,800,000 ms is 30 minutes.
                wReq.Timeout = 1800000;
                // The response is closed, so its connection goes back to the pool for the next message.
                using (WebResponse wResp = wReq.GetResponse())
                {
                    Stream s = wResp.GetResponseStream();
                    // The reply body is decoded with the system default encoding before being
                    // mapped to a status.
                    StreamReader sr = new StreamReader(s, System.Text.Encoding.Default);
                    return GetMobileMSMStatus(sr.ReadToEnd());
                }
            }
            catch (Exception er)
            {
                throw er;
            }
        }

        /// <summary>
        /// 发送账号密码状态接口
        /// </summary>
        /// <param name="str">短信平台返回值</param>
        /// <returns></returns>
        public static string GetMobileMSMStatus(string str)
        {
            // Maps the platform's reply code to the text stored as MessState. Each listed negative
            // code gets a specific reason: unknown account, wrong key, insufficient message
            // balance, disabled user, illegal characters, bad or empty number, or empty text.
            // Example: "-3" gives 短信数量不足.
            string rstr = "";
            switch (str)
            {
                case "-1":
                    rstr = "没有该用户账户";
                    break;
                case "-2":
                    rstr = "密钥不正确（不是用户密码）";
                    break;
                case "-3":
                    rstr = "短信数量不足";
                    break;
                case "-11":
                    rstr = "该用户被禁用";
                    break;
                case "-14":
                    rstr = "短信内容出现非法字符";
                    break;
                case "-4":
                    rstr = "手机号格式不正确";
                    break;
                case "-41":
                    rstr = "手机号码为空";
                    break;
                case "-42":
                    rstr = "短信内容为空";
                    break;
                // Example: "2" parses to 2 and yields 发送成功, while "0", an unlisted negative code
                // such as "-5", or non-numeric text yields 发送异常.
                default:
                    //成功时返回发送的短信条数
                    rstr = int.TryParse(str, out int sent) && sent > 0 ? "发送成功" : "发送异常";
                    break;
            }
            return rstr;
        }
    }
}
