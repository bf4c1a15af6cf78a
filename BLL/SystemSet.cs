/*
 * Saves and reads system setting rows, each identified by an Item name, including the SoftReg row
 * that the query classes compare against the machine code. Edit normalises the fields for known
 * items, then saves only when the row's CreateUserID equals the session user. It returns an empty
 * string on success or an error message.
 */
using Model;
using System;
using System.Net.Mail;
using Utility;


namespace BLL
{
    /// <summary>
    /// 实体对象访问
    /// </summary>
	public class SystemSet
	{
        private readonly DAL.SystemSet dal = new DAL.SystemSet();

		#region 获取List方法

        /// <summary>
        /// 更新一条数据 
        /// </summary>
        public bool Update(object tran, Model.SystemSetInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 增加或修改保存
        /// </summary>
        public string Edit(Model.SystemSetInfo model)
        {
            string info = "";
            try
            {
                #region 验证输入
                //验证统一字段
                if (model.Item == "SoftReg")
                {
                    // For SoftReg only Col2 is stored; Col1 is blanked before saving.
                    model.Col1 = "";
                    model.Col2 = model.Col2;
                }
                if (model.Item == "MessSet")
                {
                    model.Col1 = model.Col1;
                    model.Col2 = model.Col2;
                    model.Col3 = model.Col3;
                }
                #endregion
                #region 增加或修改
               // The ownership check uses the CreateUserID carried in the submitted model, so the
               // caller must fill it from the stored row for the check to mean anything.
               if (model.CreateUserID != Convert.ToInt32(SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }
                    if (!Update(null,model))
                    {
                        throw new Exception(ErrorPrompt.UpdateError);
                    }
                #endregion
            }
            catch (Exception ex)
            {
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }


        /// <summary>
        /// 得到一个对象实体 
        /// </summary>
        public SystemSetInfo GetModel(object tran, string item)
        {
            // Looks up a setting row by its Item name, for example "SoftReg".
            return dal.GetModel(tran, item);
        }

       
        #endregion
	}
}
