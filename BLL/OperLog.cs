/*
 * Operation-log rules wrap one DAL.OperLog instance, and every method except AddOrEdit passes its
 * arguments straight through. AddOrEdit returns an empty string on success or the message from
 * Tools.GetErrorInfo.
 */
using System;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 操作日志管理
    /// </summary>
    public class OperLog
    {
        private readonly DAL.OperLog dal = new DAL.OperLog();

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran, int logId)
        {
            return dal.Exists(tran, logId);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool Add(object tran, Model.OperLogInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(object tran, Model.OperLogInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(object tran, int logId)
        {
            return dal.Delete(tran, logId);
        }

        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.OperLogInfo GetModel(object tran, int logId)
        {
            return dal.GetModel(tran, logId);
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
        public string AddOrEdit(Model.OperLogInfo model)
        {
            string strResult = "";

            try
            {
                // A LogID of 0 adds with no duplicate or owner check. Otherwise the stored log's
                // LoginID must equal the session LoginID, so ownership here is matched by login
                // rather than by CreateUserID as in the other business classes.
                if (model.LogID == 0)
                {
                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else
                {
                    //只能编辑自己的日志
                    if (GetModel(null, model.LogID).LoginID != Model.SessionInfo.LoginID)
                    {
                        throw new Exception("对不起，您没有此操作权限！");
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
        /// 操作次数
        /// </summary>
        public string OperCount(object tran, string curDate)
        {
            // The date goes in as a string and the count comes back as a string, exactly as the
            // data layer takes and returns them.
            return dal.OperCount(tran, curDate);
        }
    }
}
