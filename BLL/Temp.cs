/*
 * Business rules for templates, identified by TempID and unique by title within an ObjType. CRUD
 * and the lookups forward to DAL.Temp. AddOrEdit, the deletes and the reorder methods add the
 * rules on title uniqueness and ownership and return an empty string or an error message. Only
 * MoveUp and MoveDown use a transaction; they swap a record with its neighbour in the sort order.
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
	public class Temp
	{
        private readonly DAL.Temp dal = new DAL.Temp();

		#region 获取List方法

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran,string objType, string titleText)
        {
            return dal.Exists(tran,objType, titleText);
        }

       /// <summary>
        /// 是否存在
        /// </summary>
        public bool ExistsUserAnswer(object tran,string tempId)
        {
            return dal.ExistsUserAnswer(tran, tempId);
        }
        
        /// <summary>
        /// 增加一条数据   
        /// </summary>
        public bool Add(object tran,TempInfo model)
        {
            return dal.Add(tran,model);
        }

        /// <summary>
        /// 更新一条数据 
        /// </summary>
        public bool Update(object tran,TempInfo model)
        {
            return dal.Update(tran,model);
        }
        
        /// <summary>
        /// 删除一条数据 
        /// </summary>
        public bool Delete(object tran,int tempId)
        {
            return dal.Delete(tran, tempId);
        }


        /// <summary>
        /// 得到一个对象实体 
        /// </summary>
        public TempInfo GetModel(object tran,int tempId)
        {
            return dal.GetModel(tran, tempId);
        }
        
        /// <summary>
        /// 得到一个上排序本实体 
        /// </summary>
        public TempInfo GetPreModel(object tran,int tempId)
        {
            return dal.GetPreModel(tran, tempId);
        }
        
        /// <summary>
        /// 得到一个下排序本实体 
        /// </summary>
        public TempInfo GetNextModel(object tran,int tempId)
        {
            return dal.GetNextModel(tran, tempId);
        }
        /// <summary>
        /// 得到一个对象实体，通过[循环]
        /// </summary>
        public TempInfo GetModelByTitleText(object tran,string objType, string titleText)
        {
            return dal.GetModelByTitleText(tran,objType, titleText);
        }
        
        /// <summary>
        /// 得到循环函数ID
        /// </summary>
        public int GetTempID(object tran,string objType, string titleText)
        {
            return dal.GetTempID(tran,objType, titleText);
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
        public string AddOrEdit(TempInfo model)
        {
            string info = "";
            try
            {
                  // TempID 0 selects the add path. The title must not already exist for the same
                  // ObjType; an empty title skips the check.
                  if (model.TempID == 0)
                {
                    #region 增加
                    if (!string.IsNullOrEmpty(model.TitleText) && Exists(null,model.ObjType, model.TitleText))
                    {
                        throw new Exception("标题内容["+model.TitleText+"]已存在，请重新输入！");
                    }
                    if (!Add(null,model))
                    {
                        throw new Exception(ErrorPrompt.AddError);
                    }
                    #endregion
                }
                else
                {
                    #region 修改
                   // Edits are allowed only when the template's CreateUserID equals the session
                   // user.
                   if (model.CreateUserID != Convert.ToInt32(SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }
                    TempInfo modelT = GetModel(null,model.TempID);
                    // The title check runs only when the title actually changes, compared without
                    // regard to case, so changing only its letter case never hits the duplicate
                    // check.
                    if (!string.IsNullOrEmpty(model.TitleText) && modelT.TitleText.ToLower() != model.TitleText.ToLower() && Exists(null,model.ObjType, model.TitleText))
                    {
                        throw new Exception("标题内容[" + model.TitleText + "]已存在，请重新输入！");
                    }
                    if (!Update(null,model))
                    {
                        throw new Exception(ErrorPrompt.UpdateError);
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
        public string DeleteTemp(int tempId)
        {
            string info = "";
            try
            {
                  // The stored owner is checked first, then whether any user answer uses the
                  // template. A missing template makes GetModel return a value whose CreateUserID
                  // cannot be read, and that exception becomes the message.
                  if(GetModel(null,tempId).CreateUserID != Convert.ToInt32(SessionInfo.UserID))
                  {
                        throw new Exception("对不起，您没有此操作权限！");
                  }
                  if (ExistsUserAnswer(null, tempId.ToString()))
                  {
                      throw new Exception("当前模板在用户答卷中引用，不能删除！");
                  }
                  if (!Delete(null,tempId))
                    {
                              throw new Exception(ErrorPrompt.DeleError);
                    }
            }
            catch (Exception ex)
            {
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
        /// <summary>
        /// 批量删除
        /// </summary>
        public string BatchDeleteTemp(string ids)
        {
            string info = "";
            try
            {
                // Templates that belong to another user, or that are used by an answer, are
                // skipped without a message. Only a failed Delete throws. With no transaction,
                // templates deleted before a throw stay deleted.
                string[] idList = ids.Split(',');
                for (int i = 0; i < idList.Length; i++)
                {

                        if (GetModel(null, Convert.ToInt32(idList[i])).CreateUserID == Convert.ToInt32(SessionInfo.UserID))
                        {
                            if (!ExistsUserAnswer(null, idList[i]))
                            {
                                if (!Delete(null, Convert.ToInt32(idList[i])))
                                {
                                    throw new Exception(ErrorPrompt.DeleError);
                                }
                            }
                        }
                 }
            }
            catch (Exception ex)
            {
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }

        
        
        /// <summary>
        /// 上调排序
        /// </summary>
        public string MoveUp(int tempId)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                // Both records are read under one transaction, so either both updates land or
                // neither does.
                TempInfo model = GetModel(tran, tempId);
                TempInfo modelPre = GetPreModel(tran, tempId);
                // If there is no previous record, the template is already first and nothing
                // changes.
                if (modelPre != null )
                {
                      // Swaps the TempID values of the two records before both are saved. For
                      // example, moving 5 up past 3 saves this record's fields with TempID 3 and
                      // the previous record's fields with TempID 5.
                      model.TempID = modelPre.TempID;
                      modelPre.TempID = tempId;
                      if (!Update(tran,model))
                      {
                                throw new Exception(ErrorPrompt.UpdateError);
                      }
                      if (!Update(tran,modelPre))
                      {
                                throw new Exception(ErrorPrompt.UpdateError);
											}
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
        /// 下调排序
        /// </summary>
        public string MoveDown(int tempId)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try { 
				TempInfo model = GetModel(tran, tempId);
                TempInfo modelNext = GetNextModel(tran, tempId);
                // Mirror of MoveUp. If there is no next record, nothing changes; otherwise the two
                // TempIDs are swapped, so moving 5 down past 8 saves this record with 8 and the
                // next record with 5.
                if (modelNext != null )
                {
                      model.TempID = modelNext.TempID;
                      modelNext.TempID = tempId;
                      if (!Update(tran,model))
                      {
                                throw new Exception(ErrorPrompt.UpdateError);
                      }
                      if (!Update(tran,modelNext))
                      {
                                throw new Exception(ErrorPrompt.UpdateError);
											}
									}
				// Commits both updates together; an exception in either one rolls both back.
				transModle.Commit(tran);
                }
                catch (Exception ex)
                {
                    transModle.Rollback(tran);
                    info = new Tools().GetErrorInfo(ex);
                }
                return info;
       }
        #endregion
	}
}
