/*
 * Business rules for putting users into classes, keyed by class ID and user ID. Simple CRUD calls
 * forward to DAL.ClassUser. AddOrEdit and Import first create or update the user account through
 * User, matched by login ID, and then add the class link if it is missing. A new account gets an
 * encrypted default password taken from its login ID and a Type one above the session user's Type.
 * Deletes and Import run under one Transaction that is committed at the end or rolled back on an
 * exception. Each composite method returns an empty string on success or an error message.
 */
using Model;
using System;
using Utility;
using System.Data;


namespace BLL
{
    /// <summary>
    /// 实体对象访问
    /// </summary>
	public class ClassUser
	{
        private readonly DAL.ClassUser dal = new DAL.ClassUser();

		#region 获取List方法

         /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran,string classId, string userId)
        {
            return dal.Exists(tran,classId, userId);
        }

        /// <summary>
        /// 增加一条数据   
        /// </summary>
        public bool Add(object tran, UserInfo model)
        {
            return dal.Add(tran,model);
        }

        /// <summary>
        /// 更新一条数据 
        /// </summary>
        public bool Update(object tran,Model.UserInfo model)
        {
            return dal.Update(tran,model);
        }
        
        /// <summary>
        /// 删除一条数据 
        /// </summary>
        public bool Delete(object tran, int classId,int userId)
        {
            return dal.Delete(tran, classId,userId);
        }
        
        /// <summary>
        /// 得到一个对象实体 
        /// </summary>
        public UserInfo GetModel(object tran,int classId,int userId)
        {
            return dal.GetModel(tran, classId,userId);
        }
        /// <summary>
        /// 获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            return dal.GetList(query);
        }
         /// <summary>
        /// 增加或修改保存
        /// </summary>
        public string AddOrEdit(Model.UserInfo model)
        {
            // An empty string means success. Every failure is thrown inside the try and turned
            // into the returned message.
            string info = "";
            try
            {
                if (model.ClassID == 0) throw new Exception("[班级名称]不能为空，请重新选择！");
                // UserID 0 selects the add path. The account is looked up by LoginID, so entering
                // an existing login adds that existing user to the class.
                if (model.UserID == 0)
                {
                    #region 增加
                    Model.UserInfo modelU = new User().GetModelByLoginID(null,model.LoginID);
                    if (modelU != null)
                    {
                        model.UserID = modelU.UserID;
                        // An existing account that is already linked to this class is rejected,
                        // and its LoginID is named in the message.
                        if (!string.IsNullOrEmpty(model.LoginID) && Exists(null, model.ClassID.ToString(), model.UserID.ToString()))
                        {
                            throw new Exception("[" + model.LoginID + "]已存在，请重新输入！");
                        }
                        // State and Type are taken from the stored account, so this update keeps
                        // them instead of using the submitted values.
                        model.State = modelU.State;
                        model.Type = modelU.Type;
                        if (!new User().Update(null, model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                    }
                    else
                    {
                        // The default password is the last six characters of LoginID, or the whole
                        // LoginID if it is shorter, DES-encrypted. For example, "student1234"
                        // (length 11) gives Substring(5, 6) = "nt1234", and "abc" gives
                        // Substring(0, 3) = "abc". A null LoginID throws here.
                        model.Pwd = DESEncrypt.Encrypt(model.LoginID.Substring(Math.Max(0, model.LoginID.Length - 6), Math.Min(6, model.LoginID.Length)));
                        // The session Type is parsed as an integer and incremented. For example, a
                        // session Type of 1 creates an account of Type 2; a non-numeric session
                        // value throws.
                        model.Type = Convert.ToInt32(SessionInfo.Type) + 1;
                        if (!new User().Add(null,model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    model.ClassID = model.ClassID;
                    // Reads the account again by LoginID to get the ID on both branches, because
                    // Add returns only a bool.
                    model.UserID = new User().GetModelByLoginID(null,model.LoginID).UserID;
                    // The link is inserted only when it is missing. An existing link is left as it
                    // is, since no update of the link is made.
                    if (!Exists(null, model.ClassID.ToString(), model.UserID.ToString()))
                    {
                        if (!Add(null,model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 修改
                    Model.UserInfo modelU = new User().GetModel(null,model.UserID);
                    // A login rename is rejected only when the new login differs
                    // case-insensitively from the stored one and is already taken by an account.
                    if (!string.IsNullOrEmpty(model.LoginID) && modelU.LoginID.ToLower() != model.LoginID.ToLower() && new User().Exists(null,model.LoginID))
                    {
                        throw new Exception("[" + model.LoginID + "]已存在，请重新输入！");
                    }
                    if (!new User().Update(null,model))
                    {
                        throw new Exception(ErrorPrompt.UpdateError);
                    }
                    model.ClassID = model.ClassID;
                    model.UserID = model.UserID;
                    // Editing also adds the user to the submitted class if the user is not linked
                    // to it yet.
                    if (!Exists(null, model.ClassID.ToString(), model.UserID.ToString()))
                    {
                        if (!Add(null,model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }

        
        /// <summary>
        /// 删除
        /// </summary>
        public string DeleteClassUser(int classId, int userId)
        {
            string info = "";
            // The user's answers, the user's scores and the link are deleted under one transaction
            // handle, so an exception undoes all three.
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                //删除班级用户的所有答卷
                if (!new Class().DeleteUserAnswer(tran, classId, userId))
                {
                }
                //删除班级用户的考试成绩
                if (!new Class().DeleteUserScore(tran, classId, userId))
                {
                }
                // The boolean results are not acted on. A false return still reaches Commit; only
                // an exception causes the rollback.
                if (!Delete(tran, classId,userId))
                {
                }
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
        
        /// <summary>
        /// 批量删除
        /// </summary>
        public string BatchDeleteClassUser(int classId, string ids)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                // ids is a comma-separated list of user IDs within one class. For example, "4,9"
                // clears user 4 and then user 9. An empty or non-numeric entry throws and rolls
                // back users already cleared in this call.
                string[] idList = ids.Split(',');
                for (int i = 0; i < idList.Length; i++)
                {
                    //删除班级用户的所有答卷
                    if (!new Class().DeleteUserAnswer(tran, classId, Convert.ToInt32(idList[i])))
                    {
                    }
                    //删除班级用户的考试成绩
                    if (!new Class().DeleteUserScore(tran, classId, Convert.ToInt32(idList[i])))
                    {
                    }
                    //删除班级用户
                    if (!Delete(tran,classId,Convert.ToInt32(idList[i])))
                    {
                    }
                }
                // One commit after the loop, so every listed user is removed or none is.
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
        /// <summary>
        /// 导入
        /// </summary>
        public string Import(string classId,DataTable dt)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                // Cell values are trimmed before use, so " ab12 " and "ab12" match the same
                // account. The columns 帐号, 姓名, 手机号码 and 备注 must exist, or the whole import rolls
                // back.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //查询用户是否存在
                    Model.UserInfo modelUser = new User().GetModelByLoginID(tran,dt.Rows[i]["帐号"].ToString().Trim());
                    Model.UserInfo model = new Model.UserInfo();
                    // New login: the account is created with the same default password and Type
                    // rules as AddOrEdit, then its ID is fetched by login and the class link is
                    // added if absent.
                    if (modelUser == null)
                    {
                        model.LoginID = dt.Rows[i]["帐号"].ToString().Trim();
                        model.Pwd = DESEncrypt.Encrypt(model.LoginID.Substring(Math.Max(0, model.LoginID.Length - 6), Math.Min(6, model.LoginID.Length)));
                        model.UserName = dt.Rows[i]["姓名"].ToString().Trim();
                        model.Phone = dt.Rows[i]["手机号码"].ToString().Trim();
                        model.Remark = dt.Rows[i]["备注"].ToString().Trim();
                        model.Type = Convert.ToInt32(SessionInfo.Type) + 1;
                        model.State = model.State;
                        if (!new User().Add(tran, model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                        
                        // classId is converted here; a non-numeric value throws and rolls back
                        // every earlier row.
                        model.ClassID = Convert.ToInt32(classId);
                         model.UserID = new User().GetModelByLoginID(tran,model.LoginID).UserID;
                        if (!Exists(tran,model.ClassID.ToString(), model.UserID.ToString()))
                        {
                            if (!Add(tran,model))
                            {
                                throw new Exception(ErrorPrompt.AddError);
                            }
                        }
                    }
                    else
                    {
                        // Existing login: the row's name, phone and remark overwrite the stored
                        // values, while Type and State are copied from the stored account so the
                        // import keeps them.
                        model.UserID = modelUser.UserID; 
                        model.LoginID = dt.Rows[i]["帐号"].ToString().Trim();
                        model.UserName = dt.Rows[i]["姓名"].ToString().Trim();
                        model.Phone = dt.Rows[i]["手机号码"].ToString().Trim();
                        model.Remark = dt.Rows[i]["备注"].ToString().Trim();
                        model.Type = modelUser.Type;
                        model.State = modelUser.State;
                        if (!new User().Update(tran, model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                        model.ClassID = Convert.ToInt32(classId);
                        model.UserID = model.UserID;
                        // As in AddOrEdit, only a missing link is inserted; an existing membership
                        // is kept as it is.
                        if (!Exists(tran, model.ClassID.ToString(), model.UserID.ToString()))
                        {
                            if (!Add(tran,model))
                            {
                                throw new Exception(ErrorPrompt.AddError);
                            }
                        }
                      
                    }
                }
                // A single commit after all rows, so one failing row discards the whole import.
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
     /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
                // Passes the query straight to the data layer.
                return dal.GetExportList(query);
        }
        #endregion
	}
}
