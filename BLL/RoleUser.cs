/*
 * Provides the business layer for role-to-user assignments on top of DAL.RoleUser. The basic
 * methods pass their optional transaction object straight through. The string-returning methods
 * catch every exception and return its message from Tools.GetErrorInfo, or an empty string on
 * success. AddRoleUser and DeleteRoleUser first check that the session user created the target
 * user. The "Self" versions skip that check.
 */
using System;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 业务处理类
    /// RoleUser
    /// </summary>
    public class RoleUser
    {
        /// <summary>
        /// Each RoleUser instance keeps its own data-access object, and every method below uses it.
        /// </summary>
        private readonly DAL.RoleUser dal = new DAL.RoleUser();

        #region  BasicMethod

        /// <summary>
        /// 是否存在指定记录
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="userId">用户编号</param>
        public bool Exists(object tran, int roleId, int userId)
        {
            return dal.Exists(tran, roleId, userId);
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Add(object tran, Model.RoleUserInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Update(object tran, Model.RoleUserInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="userId">用户编号</param>
        public bool Delete(object tran, int roleId, int userId)
        {
            return dal.Delete(tran, roleId, userId);
        }


        /// <summary>
        /// 得到一个实体对像
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="userId">用户编号</param>
        /// <returns></returns>
        public Model.RoleUserInfo GetModel(object tran, int roleId, int userId)
        {
            return dal.GetModel(tran, roleId, userId);
        }


        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }


        /// <summary>
        /// 增加或者编辑记录
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public string AddOrEdit(Model.RoleUserInfo model)
        {
            string exceptionMsg = "";
            try
            {
                // A RoleID of 0 means the record is inserted, and any other value means it is
                // updated. No duplicate check is made here.
                if (model.RoleID == 0)
                {
                    if (!this.Add(null,model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else
                {
                    if (!this.Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 是否存在指定角色的记录
        /// </summary>
        /// <param name="roleId">角色编号</param>
        public bool ExistsByRoleID(object tran, int roleId)
        {
            return dal.ExistsByRoleID(tran, roleId);
        }

        /// <summary>
        /// 获得角色用户列表 
        /// </summary>
        public DataTable GetRoleUser(Model.QueryInfo query)
        {
            return dal.GetRoleUser(query);
        }

        /// <summary>
        /// 用户分配角色
        /// </summary>
        /// <param name="roleId">角色ID</param>
        /// <param name="userId">用户ID</param>
        public string AddRoleUser(int roleId, int userId)
        {
            string exceptionMsg = "";
            try
            {
                // Ownership is checked on the user being assigned, not on the role. The session
                // user must be that user's CreateUserID.
                Model.UserInfo userInfo = new User().GetModel(null, userId);
                if (userInfo.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                // An existing link is left alone and the method still returns an empty string, so
                // assigning the same role twice is harmless.
                if (!this.Exists(null, roleId, userId))
                {
                    Model.RoleUserInfo model = new Model.RoleUserInfo();
                    model.RoleID = roleId;
                    model.UserID = userId;
                    if (!this.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 用户分配角色(设置系统管理员)
        /// </summary>
        /// <param name="roleId">角色ID</param>
        /// <param name="userId">用户ID</param>
        public string AddRoleUserSelf(int roleId, int userId)
        {
            string exceptionMsg = "";
            try
            {
                // This version has the same idempotent insert as AddRoleUser but no ownership
                // check, so it does not look up the user at all.
                if (!this.Exists(null, roleId, userId))
                {
                    Model.RoleUserInfo model = new Model.RoleUserInfo();
                    model.RoleID = roleId;
                    model.UserID = userId;
                    if (!this.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 用户删除角色
        /// </summary>
        /// <param name="roleId">角色ID</param>
        /// <param name="userId">用户ID</param>
        public string DeleteRoleUser(int roleId, int userId)
        {
            string exceptionMsg = "";
            try
            {
                // Deleting an assignment needs the same ownership of the target user as adding
                // one.
                Model.UserInfo userInfo = new User().GetModel(null, userId);
                if (userInfo.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                // Unlike the add path, nothing checks first whether the link exists. The outcome
                // depends on what dal.Delete returns, and false becomes the delete error message.
                if (!this.Delete(null, roleId, userId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 用户删除角色(删除系统管理员)
        /// </summary>
        /// <param name="roleId">角色ID</param>
        /// <param name="userId">用户ID</param>
        public string DeleteRoleUserSelf(int roleId, int userId)
        {
            string exceptionMsg = "";
            try
            {
                // This version deletes without the ownership check.
                if (!this.Delete(null, roleId, userId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 根据角色编号删除数据
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="roleId">角色编号</param>
        public bool DeleteByRoleID(object tran, int roleId)
        {
            // Removes every user link of a role. Role.DeleteRole calls it inside its transaction
            // before deleting the role.
            return dal.DeleteByRoleID(tran, roleId);
        }


        /// <summary>
        /// 根据用户编号删除数据
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="userId">用户编号</param>
        public bool DeleteByUserID(object tran, int userId)
        {
            // Removes every role link of one user inside the caller's transaction.
            return dal.DeleteByUserID(tran, userId);
        }
        #endregion  AddOrEdit
    }
}
