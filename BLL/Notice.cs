/*
 * Business layer for notices, passing reads and deletes through and turning a failed save into a
 * message string, empty on success.
 */
using System;
using System.Data;

namespace BLL
{
    public class Notice
    {
        private readonly DAL.Notice dal = new DAL.Notice();

        public bool Delete(object tran, int noticeId)
        {
            return dal.Delete(tran, noticeId);
        }

        public Model.NoticeInfo GetModel(object tran, int noticeId)
        {
            return dal.GetModel(tran, noticeId);
        }

        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }

        public string AddOrEdit(Model.NoticeInfo model)
        {
            string strResult = "";
            try
            {
                // A NoticeID of 0 means a new notice.
                if (model.NoticeID == 0)
                {
                    if (!dal.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else if (!dal.Update(null, model))
                {
                    // The data layer's update only matches notices written by the signed-in user,
                    // so a false result here, which a missing notice also gives, is shown as a
                    // permission message.
                    throw new Exception("对不起，您没有此操作权限！");
                }
            }
            catch (Exception ex)
            {
                strResult = new Tools().GetErrorInfo(ex);
            }
            return strResult;
        }
    }
}
