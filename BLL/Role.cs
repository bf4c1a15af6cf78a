/*
 * Provides the business rules for roles on top of DAL.Role. The simple record methods pass their
 * optional transaction object straight to the data layer. AddOrEdit and DeleteRole check the role
 * name, who created the role, and duplicate names. They turn any exception into a message with
 * Tools.GetErrorInfo and return an empty string on success. DeleteRole removes the role's user
 * links, then its menu links, and then the role itself, all in one transaction that is rolled back
 * if any step fails.
 */
using System;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 业务处理类
    /// Role
    /// </summary>
    public class Role
    {
        /// <summary>
        /// Each Role instance creates its own data-access object, and all the pass-through methods
        /// below use it.
        /// </summary>
        private readonly DAL.Role dal = new DAL.Role();

        /// <summary>
        /// 是否存在指定记录
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="RoleName">角色名称</param>
        public bool Exists(object tran, string RoleName)
        {
            return dal.Exists(tran, RoleName);
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Add(object tran, Model.RoleInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Update(object tran, Model.RoleInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 根据roleId删除数据
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="roleId">角色编号</param>
        public bool Delete(object tran, int roleId)
        {
            return dal.Delete(tran, roleId);
        }

        /// <summary>
        /// 得到一个实体对像
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="roleId">角色编号</param>
        /// <returns></returns>
        public Model.RoleInfo GetModel(object tran, int roleId)
        {
            return dal.GetModel(tran, roleId);
        }

        /// <summary>
        /// 根据RoleName得到一个实体对像
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="roleName">角色名</param>
        /// <returns></returns>
        public Model.RoleInfo GetModelByRoleName(object tran, string roleName)
        {
            return dal.GetModelByRoleName(tran, roleName);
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
        public string AddOrEdit(Model.RoleInfo model)
        {
            string exceptionMsg = "";
            try
            {
                // Only six fixed role names are accepted. Any other name, including null or empty,
                // is rejected before the add or edit branch runs.
                if (model.RoleName != "系统管理员" && model.RoleName != "市州操作员" && model.RoleName != "区县管理员" && model.RoleName != "区县操作员" && model.RoleName != "学校管理员" && model.RoleName!="教师帐号")
                {
                    throw new Exception("角色名称只能是系统管理员、市州操作员、区县管理员、区县操作员、学校管理员或教师帐号，请重新输入！");
                }

                // A RoleID of 0 marks a new role. The name must not already exist before the role
                // is inserted.
                if (model.RoleID == 0)
                {
                    if (!string.IsNullOrEmpty(model.RoleName) && this.Exists(null, model.RoleName))
                    {
                        throw new Exception("角色[" + model.RoleName + "]已存在，请重新输入！");
                    }
                    if (!this.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else
                {
                    // For an edit, only the user who created the role may change it. That user is
                    // the one whose CreateUserID equals the current session's UserID.
                    Model.RoleInfo roleInfo = this.GetModel(null, model.RoleID);
                    if (roleInfo.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }
                    // The duplicate check runs only when the name is actually changed, compared
                    // without regard to case, so saving a role under its own name does not match
                    // itself.
                    if (!string.IsNullOrEmpty(model.RoleName) && roleInfo.RoleName.ToLower() != model.RoleName.ToLower() && this.Exists(null, model.RoleName))
                    {
                        throw new Exception("角色[" + model.RoleName + "]已存在，请重新输入！");
                    }
                    if (!this.Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools tool = new Tools();
                // The error becomes the return value, so an empty string means success and any
                // other text is a message for the user.
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public string DeleteRole(int roleId)
        {
            string exceptionMsg = "";
            Tools tool = new Tools();
            Transaction tran = new Transaction();
            // One transaction object covers all three deletes below, and it is passed explicitly
            // to each data call.
            object objTran = tran.CreatTransaction();
            try
            {
                // The ownership check reads the role outside the transaction, with a null
                // transaction and a separate Role instance.
                Model.RoleInfo roleInfo = new Role().GetModel(null, roleId);
                if (roleInfo.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                // The links in RoleUser and RoleMenu are removed before the role row, so no link
                // rows are left pointing at a deleted role.
                if (!new RoleUser().DeleteByRoleID(objTran, roleId))
                {
                    throw new Exception("删除角色用户失败！");
                }

                if (!new RoleMenu().Delete(objTran, roleId))
                {
                    throw new Exception("删除角色菜单权限失败！");
                }

                if (!this.Delete(objTran, roleId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }

                // The commit happens only after all three deletes report success.
                tran.Commit(objTran);

            }
            catch (Exception ex)
            {
                // Any exception rolls back the whole transaction, including a failed ownership
                // check, so a partial delete is never kept.
                tran.Rollback(objTran);
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }
    }
}
