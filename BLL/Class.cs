/*
 * Business rules for classes sit on top of one DAL.Class instance, and most methods pass straight
 * through to it. The string-returning methods add checks and return an empty string on success, or
 * the text from Tools.GetErrorInfo on failure. They act on an existing class only when the stored
 * CreateUserID equals the session UserID. Deleting or clearing a class removes its answers and
 * scores first, and deletion also removes its users and subjects before the class row.
 * DeleteClass, BatchDeleteClass, ClearClassScore and Import run their steps in one Transaction
 * that commits at the end and rolls back on any exception, while AddOrEdit and ClearAllScore pass
 * null as the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 班级管理
    /// </summary>
    public class Class
    {
        /// <summary>
        /// Every pass-through method forwards to this single data-access instance and hands its
        /// tran argument on unchanged.
        /// </summary>
        private readonly DAL.Class dal = new DAL.Class();

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran, string className)
        {
            return dal.Exists(tran, className);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool Add(object tran, Model.ClassInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(object tran, Model.ClassInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(object tran, int classId)
        {
            return dal.Delete(tran, classId);
        }

        /// <summary>
        /// 删除班级科目用户成绩
        /// </summary>
        public bool DeleteUserScore(object tran, int classId, int userId)
        {
            return dal.DeleteUserScore(tran, classId, userId);
        }
        /// <summary>
        /// 删除班级科目用户当次考试答案
        /// </summary>
        public bool DeleteUserAnswer(object tran, int classId, int userId)
        {
            return dal.DeleteUserAnswer(tran, classId, userId);
        }

        /// <summary>
        /// 删除班级科目成绩
        /// </summary>
        public bool DeleteSubScore(object tran, int classId, int subId)
        {
            // Teach calls DeleteSubAnswer and DeleteSubScore for each class and subject pair
            // before it removes the pair itself through ClassSub.
            return dal.DeleteSubScore(tran, classId, subId);
        }
        /// <summary>
        /// 删除班级科目当次考试答案
        /// </summary>
        public bool DeleteSubAnswer(object tran, int classId, int subId)
        {
            return dal.DeleteSubAnswer(tran, classId, subId);
        }

        /// <summary>
        /// 删除班级成绩
        /// </summary>
        public bool DeleteClassScore(object tran, int classId)
        {
            return dal.DeleteClassScore(tran, classId);
        }

        /// <summary>
        /// 删除班级人员
        /// </summary>
        public bool DeleteClassUser(object tran, int classId)
        {
            return dal.DeleteClassUser(tran, classId);
        }

        /// <summary>
        /// 删除班级科目
        /// </summary>
        public bool DeleteClassSub(object tran, int classId)
        {
            return dal.DeleteClassSub(tran, classId);
        }
        /// <summary>
        /// 删除班级所有考试答案
        /// </summary>
        public bool DeleteClassAnswer(object tran, int classId)
        {
            return dal.DeleteClassAnswer(tran, classId);
        }


        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.ClassInfo GetModel(object tran, int classId)
        {
            return dal.GetModel(tran, classId);
        }
        
        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.ClassInfo GetModelByClassName(object tran, string className)
        {
            return dal.GetModelByClassName(tran, className);
        }

        /// <summary>
        /// 根据班级名称获取班级Id
        /// </summary>
        public int GetClassID(object tran, string className)
        {
            return dal.GetClassID(tran, className);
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
        /// 添加或修改
        /// </summary>
        public string AddOrEdit(Model.ClassInfo model)
        {
            // An empty string means success; any exception thrown below, including the rule
            // messages, is turned into the returned text instead of escaping the method.
            string strResult = "";
            try
            {
                // A ClassID of 0 marks a new class; any other value is treated as an existing row
                // to edit.
                if (model.ClassID == 0)
                {
                    //增加班级
                    if (!string.IsNullOrEmpty(model.ClassName))
                    {
                        // The duplicate-name lookup runs only when a name is given; an empty or
                        // null ClassName goes straight to Add.
                        if (Exists(null, model.ClassName))
                        {
                            throw new Exception("[" + model.ClassName + "]已存在，请重新输入！");
                        }
                    }

                    //添加
                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }

                }
                else
                {
                    // The stored row supplies the owner and the current name; if GetModel returns
                    // null for this ID, reading CreateUserID throws and the caught message is
                    // returned.
                    Model.ClassInfo old = GetModel(null, model.ClassID);

                    //只能编辑自己添加的
                    if (old.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }

                    if (!string.IsNullOrEmpty(model.ClassName))
                    {
                        // Names are compared case-insensitively, so keeping the same name or
                        // changing only its case, for example ClassA to classa, skips the Exists
                        // lookup; only a name that differs in more than case is checked with
                        // Exists.
                        if (old.ClassName.ToLower() != model.ClassName.ToLower())
                        {
                            if (Exists(null, model.ClassName))
                            {
                                throw new Exception("[" + model.ClassName + "]已存在，请重新输入！");
                            }
                        }
                    }

                    //修改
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
        /// 删除班级
        /// </summary>
        public string DeleteClass(int classId)
        {
            // The ownership read and all five deletions share one transaction, so they are
            // committed together or all rolled back. The calls remove answers, scores, users and
            // subjects that refer to classId, and only then the class row itself.
            string strResult = "";
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();

            // Ownership is read inside the same transaction; a class created by another user
            // raises the permission message before anything is deleted.
            try
            {
                //只能删除自己添加的
                if (GetModel(tran, classId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                //删除该班级下的考试及答案（没有考试，未判断返回值）
                DeleteClassAnswer(tran, classId);

                //删除班级成绩
                DeleteClassScore(tran, classId);

                //删除班级下的人员（没有班级人员，未判断返回值）
                DeleteClassUser(tran, classId);

                //删除班级下的科目和老师（没有班级科目，未判断返回值）
                DeleteClassSub(tran, classId);



                //删除此班级
                if (!Delete(tran, classId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }

                // Commit is reached only when deleting the class row returned true; the four
                // earlier calls may return false without stopping the method.
                t.Commit(tran);

            }
            catch (Exception ex)
            {
                // Rollback undoes every deletion made so far in this call, including dependent
                // rows removed before the failing step.
                t.Rollback(tran);
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }
            return strResult;
        }

        /// <summary>
        /// 批量删除班级
        /// </summary>
        public string BatchDeleteClass(string ids)
        {
            // ids is a comma-separated list such as "3,7,9". Every listed class is processed in
            // one shared transaction, so a single exception rolls back the deletions of all
            // earlier classes as well.
            string strResult = "";

            //开启事务
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();


            // Classes owned by another user are skipped without a message, and a false result from
            // the final Delete does not raise an error, so an empty result does not prove that
            // every listed class was removed.
            try
            {
                //循环批量删除
                foreach (string classId in ids.Split(','))
                {
                    //只能删除自己添加的
                    if (GetModel(tran, Convert.ToInt32(classId)).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        continue;
                    }

                    //删除该班级下的考试及答案（没有考试，未判断返回值）
                    DeleteClassAnswer(tran, Convert.ToInt32(classId));

                    //删除班级成绩
                    DeleteClassScore(tran, Convert.ToInt32(classId));

                    //删除班级下的人员（没有班级人员，未判断返回值）
                    DeleteClassUser(tran, Convert.ToInt32(classId));

                    //删除班级下的科目和老师（没有班级科目，未判断返回值）
                    DeleteClassSub(tran, Convert.ToInt32(classId));

                    //删除此班级
                    if (!Delete(tran, Convert.ToInt32(classId)))
                    {
                        continue;
                    }
                }

                // Each piece goes through Convert.ToInt32; a piece that is not a number, such as
                // the empty piece after the trailing comma in "3,7,", throws FormatException and
                // reaches Rollback instead of this Commit.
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
        /// 清除班级考试记录和成绩
        /// </summary>
        public string ClearClassScore(int classId)
        {
            // Only the answers and scores of one owned class are removed, inside a transaction;
            // the class row, its users and its subjects are kept.
            string strResult = "";
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();

            try
            {
                //只能操作自己添加的
                if (GetModel(tran, classId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                //删除该班级下的考试及答案（没有考试，未判断返回值）
                DeleteClassAnswer(tran, classId);

                //删除班级成绩
                DeleteClassScore(tran, classId);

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
        /// 清除所有的考试记录和成绩
        /// </summary>
        public string ClearAllScore()
        {
            // Walks every row from DAL.User.GetClassNameList, which must carry a ClassID column,
            // and clears answers and scores only for classes the session user created; the others
            // are skipped silently.
            string strResult = "";

            // No transaction is opened here because each call passes null. If an exception stops
            // the loop at the third class, the first two stay cleared and the error text is
            // returned.
            try
            {
                //获取班级名称
                DataTable dt = new DAL.User().GetClassNameList();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //只能操作自己添加的
                    if (GetModel(null, Convert.ToInt32(dt.Rows[i]["ClassID"])).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        continue;
                    }
                    //删除该班级下的考试及答案（没有考试，未判断返回值）
                    DeleteClassAnswer(null, Convert.ToInt32(dt.Rows[i]["ClassID"]));

                    //删除班级成绩
                    DeleteClassScore(null, Convert.ToInt32(dt.Rows[i]["ClassID"]));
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
        /// 获取班级Model集合
        /// </summary>
        public List<Model.ClassInfo> GetModelList()
        {
            return dal.GetModelList();
        }

        /// <summary>
        /// Execl批量导入
        /// </summary>
        public string Import(DataTable dt)
        {
            // Each sheet row is matched on its 班级名称 column: an unknown name is added, a name
            // belonging to a class the session user created is updated, and a name owned by
            // another user is skipped silently.
            string strReturn = "";

            //开启事务
            Transaction t = new Transaction();
            object tran = t.CreatTransaction();
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Model.ClassInfo old = GetModelByClassName(tran, dt.Rows[i]["班级名称"].ToString());
                    
                    //创建新的Model进行操作
                    Model.ClassInfo model = new Model.ClassInfo();

                    // A fresh model is filled from the row in both branches, so only ClassName,
                    // ClassType, Remark and, when updating, ClassID are set; other properties keep
                    // their defaults in the model passed to Add or Update.
                    if(old==null)
                    {
                        model.ClassName = dt.Rows[i]["班级名称"].ToString();
                        model.ClassType = dt.Rows[i]["班级类型"].ToString();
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
                        // Update receives the matched row's ClassID; without this line the model
                        // would carry the default ID of 0.
                        model.ClassID = old.ClassID;                     
                        model.ClassName = dt.Rows[i]["班级名称"].ToString();
                        model.ClassType = dt.Rows[i]["班级类型"].ToString();
                        model.Remark = dt.Rows[i]["备注"].ToString();
                        if (!Update(tran, model))
                        {
                            throw new Exception(Utility.ErrorPrompt.UpdateError);
                        }
                    }

                }

                // A failed Add or Update throws, so the commit happens only after every row that
                // was not skipped has been saved; otherwise the whole import rolls back.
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
