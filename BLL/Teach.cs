/*
 * Teacher rules wrap one DAL.Teach instance, and most methods pass straight through to it. The
 * string-returning methods keep teacher names unique when given and act on an existing teacher
 * only when its CreateUserID equals the session UserID. Removing a teacher or one of its class
 * subject pairs deletes answers, then scores, then the class subject row, using BLL.Class for the
 * first two and BLL.ClassSub for the last. DeleteTeach and Import run in a Transaction that
 * commits at the end and rolls back on error, while the batch and per-pair deletions pass null
 * instead. Results come back as an empty string or the caught error text.
 */
using System;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 教师管理
    /// </summary>
    public class Teach
    {
        private readonly DAL.Teach dal = new DAL.Teach();

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran, string teachName)
        {
            return dal.Exists(tran, teachName);
        }

        /// <summary>
        /// 是否班级科目有此教师信息
        /// </summary>
        public bool ExistsClassTeach(object tran, int teachId)
        {
            return dal.ExistsClassTeach(tran, teachId);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool Add(object tran, Model.TeachInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(object tran, Model.TeachInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(object tran, int teachId)
        {
            return dal.Delete(tran, teachId);
        }
       
        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.TeachInfo GetModel(object tran, int teachId)
        {
            return dal.GetModel(tran, teachId);
        }

        /// <summary>
        /// 根据教师名称获取Model
        /// </summary>
        public Model.TeachInfo GetModelByTeachName(object tran, string teachName)
        {
            return dal.GetModelByTeachName(tran, teachName);
        }

        /// <summary>
        /// 根据教师名称获取教师Id
        /// </summary>
        public int GetTeachID(object tran, string teachName)
        {
            return dal.GetTeachID(tran, teachName);
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>数据集</returns>
        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }
        /// <summary>
        /// 班级科目列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>数据集</returns>
        public DataTable GetClassList(Model.QueryInfo query)
        {
            return dal.GetClassList(query);
        }
        /// <summary>
        /// 教师班级科目列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>数据集</returns>
        public DataTable GetTeachClassList(Model.QueryInfo query)
        {
            // DeleteTeach and BatchDeleteTeach read ClassID and SubID from each returned row, so
            // the table must carry both columns.
            return dal.GetTeachClassList(query);
        }

        /// <summary>
        /// 添加或修改
        /// </summary>
        public string AddOrEdit(Model.TeachInfo model)
        {
            string strResult = "";

            try
            {
                // A TeachID of 0 adds a teacher. On edit the name is checked only when it differs
                // from the stored TeachName in more than letter case.
                if (model.TeachID == 0)
                {
                    //增加教师
                    if (!string.IsNullOrEmpty(model.TeachName))
                    {
                        if (Exists(null, model.TeachName))
                        {
                            throw new Exception("教师[" + model.TeachName + "]已存在，请重新输入！");
                        }
                    }

                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }

                }
                else
                {
                    Model.TeachInfo old = GetModel(null, model.TeachID);

                    //只能编辑自己添加的
                    if (old.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }


                    //修改
                    if (!string.IsNullOrEmpty(model.TeachName))
                    {
                        if (old.TeachName.ToLower() != model.TeachName.ToLower())
                        {
                            if (Exists(null, model.TeachName))
                            {
                                throw new Exception("教师[" + model.TeachName + "]已存在，请重新输入！");
                            }
                        }
                    }

                    if (!Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }

                }
            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// 删除教师
        /// </summary>
        public string DeleteTeach(int teachId)
        {
            // Everything from the owner read to the teacher row runs in one transaction, so the
            // teacher's class subject rows, scores and answers are committed together with the
            // teacher's removal or all rolled back.
            string strResult = "";
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();

            try
            {
                //只能删除自己添加的
                if (GetModel(tran, teachId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }


                //要执行删除班级科目的Sql，先执行删除成绩和答案的Sql
                //获取教师班级科目列表
                Model.QueryInfo query = new Model.QueryInfo();
                // The teacher's class subject pairs are looked up by TeachID, set as a string on a
                // new QueryInfo; GetTeachClassList has no transaction argument, so this read is
                // not given tran.
                query.TeachID = Convert.ToString(teachId);
                Teach dal0 = new Teach();
                DataTable dt = dal0.GetTeachClassList(query);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //删除班级科目的当次考试答案
                    BLL.Class bll1 = new BLL.Class();
                    // A teacher with rows (ClassID 2, SubID 5) and (3, 5) has answers, scores and
                    // the class subject row removed for pair 2/5, then for 3/5. The return values
                    // of these calls are not checked.
                    bll1.DeleteSubAnswer(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                    //删除班级科目的成绩
                    bll1.DeleteSubScore(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                    //删除班级科目
                    BLL.ClassSub bll2 = new BLL.ClassSub();
                    // The class subject row goes last in each pair, after the answers and scores
                    // tied to that class and subject.
                    bll2.Delete(tran, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                }


                // Only a false result from deleting the teacher row aborts and rolls back; the
                // per-pair deletions above never stop the method.
                if (!Delete(tran, teachId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }

                t.Commit(tran);

            }
            catch (Exception ex)
            {
                t.Rollback(tran);
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }


        /// <summary>
        /// 批量删除教师
        /// </summary>
        public string BatchDeleteTeach(string ids)
        {
            // ids is comma-separated, for example "5,8". Each owned teacher goes through the same
            // steps as in DeleteTeach, but every call passes null, so there is no shared
            // transaction and teachers deleted before an exception stay deleted.
            string strResult = "";

            try
            {
                //循环批量删除
                foreach (string teachId in ids.Split(','))
                {
                    //只能删除自己添加的
                    if (GetModel(null, Convert.ToInt32(teachId)).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        // Teachers created by another user are skipped without a message, so an
                        // empty result does not confirm that every listed teacher was removed.
                        continue;
                    }


                    //要执行删除班级科目的Sql，先执行删除成绩和答案的Sql
                    //获取教师班级科目列表
                    Model.QueryInfo query = new Model.QueryInfo();
                    // teachId is still the raw split piece here, so the query gets the text
                    // exactly as split, while the other calls get its Convert.ToInt32 value.
                    query.TeachID = Convert.ToString(teachId);
                    Teach dal0 = new Teach();
                    DataTable dt = dal0.GetTeachClassList(query);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        //删除班级科目的当次考试答案
                        BLL.Class bll1 = new BLL.Class();
                        bll1.DeleteSubAnswer(null, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                        //删除班级科目的成绩
                        bll1.DeleteSubScore(null, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                        //删除班级科目
                        BLL.ClassSub bll2 = new BLL.ClassSub();
                        bll2.Delete(null, Convert.ToInt32(dt.Rows[i]["ClassID"]), Convert.ToInt32(dt.Rows[i]["SubID"]));

                    }

                    //删除教师
                    if (!Delete(null, Convert.ToInt32(teachId)))
                    {
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// 删除班级科目信息
        /// </summary>
        public string DeleteClass(int teachId, int classId, int subId)
        {
            // Removes one class subject pair (classId, subId) for teachId, together with its
            // answers and scores, and leaves the teacher row alone. There is no transaction, so a
            // failure midway leaves the earlier deletions done.
            string strResult = "";

            try
            {
                //只能删除自己添加的，且只删除该教师的班级科目
                if (GetModel(null, teachId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID) || (new BLL.ClassSub().GetModel(null, classId, subId)?.TeachID ?? teachId) != teachId)
                {
                    // The call is refused when the teacher belongs to another user, or when the
                    // pair's stored TeachID differs from teachId. If ClassSub.GetModel returns
                    // null, ?? substitutes teachId, so the comparison passes and the deletions
                    // run. A stored TeachID of 8 with teachId 5 gives 8 != 5 and reaches this
                    // throw.
                    throw new Exception("对不起，您没有此操作权限！");
                }

                //删除班级科目的当次考试答案
                BLL.Class bll1 = new BLL.Class();
                bll1.DeleteSubAnswer(null, classId, subId);

                //删除班级科目的成绩
                bll1.DeleteSubScore(null, classId, subId);

                //删除班级科目
                BLL.ClassSub bll2 = new BLL.ClassSub();
                bll2.Delete(null, classId, subId);


            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// 批量删除班级科目信息
        /// </summary>
        public string BatchDeleteClass(int teachId, string classids, string subids)
        {
            // classids and subids are parallel lists: "2,3" with "5,6" means the pairs 2/5 and
            // 3/6. strSubids needs at least as many entries as strClassids; fewer throw
            // IndexOutOfRangeException, whose message is returned.
            string strResult = "";

            // When the teacher was created by another user, this method deletes nothing and still
            // returns an empty string, whereas DeleteClass reports the permission message.
            try
            {
                //只能删除自己添加的
                if (GetModel(null, teachId).CreateUserID == Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    //循环批量删除
                    string[] strClassids = classids.Split(',');
                    string[] strSubids = subids.Split(',');


                    for (int i = 0; i < strClassids.Length; i++)
                    {
                        //只删除该教师的班级科目
                        if ((new BLL.ClassSub().GetModel(null, Convert.ToInt32(strClassids[i]), Convert.ToInt32(strSubids[i]))?.TeachID ?? teachId) != teachId)
                        {
                            // A pair assigned to another teacher stops the loop with the
                            // permission message. Pairs handled before it are already deleted,
                            // because every call passes null instead of a transaction. A missing
                            // pair passes this check through ?? teachId.
                            throw new Exception("对不起，您没有此操作权限！");
                        }
                        //删除班级科目的当次考试答案
                        BLL.Class bll1 = new BLL.Class();
                        bll1.DeleteSubAnswer(null, Convert.ToInt32(strClassids[i]), Convert.ToInt32(strSubids[i]));

                        //删除班级科目的成绩
                        bll1.DeleteSubScore(null, Convert.ToInt32(strClassids[i]), Convert.ToInt32(strSubids[i]));

                        //删除班级科目
                        BLL.ClassSub bll2 = new BLL.ClassSub();
                        bll2.Delete(null, Convert.ToInt32(strClassids[i]), Convert.ToInt32(strSubids[i]));
                    }

                }
            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// Execl批量导入
        /// </summary>
        public string Import(DataTable dt)
        {
            // Rows are matched on the 教师姓名 column, and 手机号码 and 备注 are also read. A new name is
            // added, a name owned by the session user is updated under its existing TeachID, and a
            // name owned by another user is skipped. All rows share one transaction, so a failed
            // Add or Update throws and rolls back the whole import.
            string strReturn="";

            //开启事务
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();

            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Model.TeachInfo old = GetModelByTeachName(tran, dt.Rows[i]["教师姓名"].ToString());
                    
                    //创建新的Model进行操作
                    Model.TeachInfo model = new Model.TeachInfo();
                    // The model is created fresh, so properties other than TeachName, Phone,
                    // Remark and, for updates, TeachID keep their default values in what Add or
                    // Update receives.
                    if (old == null)
                    {
                        model.TeachName = dt.Rows[i]["教师姓名"].ToString();
                        model.Phone = dt.Rows[i]["手机号码"].ToString();
                        model.Remark = dt.Rows[i]["备注"].ToString();
                        if (!Add(tran, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.AddError);
                        }
                    }
                    else
                    {
                        if (old.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                        {
                            continue;
                        }
                        model.TeachID = old.TeachID;
                        model.TeachName = dt.Rows[i]["教师姓名"].ToString();
                        model.Phone = dt.Rows[i]["手机号码"].ToString();
                        model.Remark = dt.Rows[i]["备注"].ToString();
                        if (!Update(tran, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.UpdateError);
                        }
                    }


                }
                t.Commit(tran);
            }
            catch (Exception ex)
            {
                t.Rollback(tran);
                //返回错误信息
                strReturn = new Tools().GetErrorInfo(ex);
            }

            return strReturn;
        }
        /// <summary>
        /// 获取要导出列表
        /// </summary>
        public DataTable GetExportList(Model.QueryInfo query)
        {
            return dal.GetExportList(query);
        }

    }
}
