/*
 * Subject rules wrap one DAL.Subject instance, and most methods pass straight through to it. The
 * string-returning methods keep subject names unique when given and act on an existing subject
 * only when its CreateUserID matches the session UserID. They also refuse to delete a subject
 * still used by a class subject row. Unlike class and teacher deletion, nothing dependent is
 * removed here; the delete is refused instead. These methods return an empty string on success or
 * the caught message, and none of them opens a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 科目管理
    /// </summary>
    public class Subject
    {
        private readonly DAL.Subject dal = new DAL.Subject();

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran, string subName)
        {
            return dal.Exists(tran, subName);
        }
        /// <summary>
        /// 班级科目是否存在
        /// </summary>
        public bool ExistsClassSub(object tran, string subId)
        {
            // The subject ID is taken as a string; DeleteSubject converts its int, and
            // BatchDeleteSubject passes the split piece unchanged.
            return dal.ExistsClassSub(tran, subId);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool Add(object tran, Model.SubjectInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(object tran, Model.SubjectInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(object tran, int subId)
        {
            return dal.Delete(tran, subId);
        }
        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.SubjectInfo GetModel(object tran, int subId)
        {
            return dal.GetModel(tran, subId);
        }

        /// <summary>
        /// 根据科目名称获取Model
        /// </summary>
        public Model.SubjectInfo GetModelBySubName(object tran, string subName)
        {
            return dal.GetModelBySubName(tran, subName);
        }

        /// <summary>
        /// 根据科目名称获取科目Id
        /// </summary>
        public int GetSubID(object tran, string subName)
        {
            return dal.GetSubID(tran, subName);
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
        public string AddOrEdit(Model.SubjectInfo model)
        {
            string strResult = "";

            try
            {
                // A SubID of 0 adds a subject. On edit the name is checked only when it differs
                // from the stored SubName in more than case, so Math to math needs no lookup.
                if (model.SubID == 0)
                {
                    //增加科目
                    if (!string.IsNullOrEmpty(model.SubName))
                    {
                        if (Exists(null, model.SubName))
                        {
                            throw new Exception("科目[" + model.SubName + "]已存在，请重新输入！");
                        }
                    }

                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }

                }
                else
                {
                    // If GetModel returns null for this ID, reading CreateUserID throws and the
                    // caught message is returned.
                    Model.SubjectInfo old = GetModel(null, model.SubID);

                    //只能编辑自己添加的
                    if (old.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }


                    //修改科目
                    if (!string.IsNullOrEmpty(model.SubName))
                    {
                        if (old.SubName.ToLower() != model.SubName.ToLower())
                        {
                            if (Exists(null, model.SubName))
                            {
                                throw new Exception("科目[" + model.SubName + "]已存在，请重新输入！");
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
        /// 删除科目
        /// </summary>
        public string DeleteSubject(int subId)
        {
            string strResult = "";

            // The checks run in the order owner, references, delete, and each failure throws, so
            // the returned message names the first rule broken.
            try
            {
                //只能删除自己添加的
                if (GetModel(null, subId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }


                //判断班级科目中是否引用了此科目
                if (ExistsClassSub(null, subId.ToString()))
                {
                    throw new Exception("当前科目在班级科目中引用，不能删除！");
                }


                //删除科目
                if (!Delete(null, subId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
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
        /// 批量删除科目
        /// </summary>
        public string BatchDeleteSubject(string ids)
        {
            string strResult = "";

            // ids is comma-separated, for example "4,5". Subjects owned by another user, still
            // referenced by a class subject, or whose Delete returns false are skipped without any
            // message.
            try
            {
                //循环批量删除
                foreach (string subId in ids.Split(','))
                {
                    //只能删除自己添加的
                    if (GetModel(null, Convert.ToInt32(subId)).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        continue;
                    }
                    //判断班级科目中是否引用了此科目
                    if (ExistsClassSub(null, subId))
                    {
                        continue;
                    }


                    //删除科目
                    if (!Delete(null, Convert.ToInt32(subId)))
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

            // Without a transaction, deletions made before an exception stay in place. A
            // non-numeric piece, such as the empty one after a trailing comma, throws in
            // Convert.ToInt32 and stops the loop there.
            return strResult;
        }

        /// <summary>
        /// 获取科目Model集合
        /// </summary>
        public List<Model.SubjectInfo> GetModelList()
        {
            return dal.GetModelList();
        }

    }
}
