/*
 * Provides the business layer for role-to-menu permissions on top of DAL.RoleMenu. Most methods
 * pass their optional transaction object straight through. SetRoleMenu replaces all of a role's
 * permissions inside one transaction. It checks who created the role, deletes the old rows,
 * inserts the new ones in a single SQL batch, and then commits, or rolls back and returns a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 业务处理类
    /// RoleMenu
    /// </summary>
    public class RoleMenu
    {
        /// <summary>
        /// Each RoleMenu instance keeps its own data-access object, and every pass-through method
        /// below uses it.
        /// </summary>
        private readonly DAL.RoleMenu dal = new DAL.RoleMenu();

        /// <summary>
        /// 是否存在指定记录
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="menuId">菜单编号</param>
        public bool Exists(object tran, int roleId, int menuId)
        {
            return dal.Exists(tran, roleId, menuId);
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Add(object tran, Model.RoleMenuInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        /// <param name="model">模型实体对象</param>
        public bool Update(object tran, Model.RoleMenuInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 根据roleId删除数据
        /// </summary>
        /// <param name="roleId">角色编号</param>
        public bool Delete(object tran, int roleId)
        {
            // Removes every menu permission of the role, not a single role-menu pair.
            return dal.Delete(tran, roleId);
        }

        /// <summary>
        /// 批量增加数据
        /// </summary>
        /// <param name="sql">批量插入语句</param>
        public bool BatchAdd(object tran, string sql)
        {
            // Runs the given SQL text as it is through Tools.ExecuteSql, inside the caller's
            // transaction when one is passed.
            Tools tools = new Tools();
            return tools.ExecuteSql(tran, sql);
        }

        /// <summary>
        /// 得到一个实体对像
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="menuId">菜单编号</param>
        /// <returns></returns>
        public Model.RoleMenuInfo GetModel(object tran, int roleId, int menuId)
        {
            return dal.GetModel(tran, roleId, menuId);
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
        public string AddOrEdit(Model.RoleMenuInfo model)
        {
            string exceptionMsg = "";
            try
            {
                // A RoleID of 0 means the pair is inserted, and any other value means it is
                // updated. Both calls run without a transaction.
                if (model.RoleID == 0)
                {
                    if (!this.Add(null, model))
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
        /// 角色分配权限
        /// </summary>
        public string SetRoleMenu(List<int> menuId, int roleId)
        {
            string exceptionMsg = "";
            Tools tool = new Tools();
            Transaction tran = new Transaction();
            object objTran = tran.CreatTransaction();
            try
            {
                // Here the role is read inside the transaction, unlike Role.DeleteRole, which
                // reads it without one.
                Model.RoleInfo roleInfo = new Role().GetModel(objTran, roleId);
                if (roleInfo.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }

                // All of the role's current permissions are deleted first, so the final set is
                // exactly menuId.
                if (!this.Delete(objTran, roleId))
                {
                    throw new Exception("删除角色菜单权限失败！");
                }

                // A null list leaves the role with no permissions once the delete is committed.
                if (menuId != null)
                {
                    string sql = "";
                    for (int i = 0; i < menuId.Count; i++)
                    {
                        // Builds one batch of statements. For example, roleId 3 with menuId [1, 5]
                        // produces "insert into RoleMenu(RoleID,MenuID) values (3,1);insert into
                        // RoleMenu(RoleID,MenuID) values (3,5);". The values are formatted
                        // integers.
                        sql += string.Format("insert into RoleMenu(RoleID,MenuID) values ({0},{1});", roleId, menuId[i]);
                    }

                    if (!this.BatchAdd(objTran, sql))
                    {
                        throw new Exception("保存角色菜单权限失败！");
                    }
                }

                // The commit runs only after the delete and the insert batch both succeed. Any
                // exception above rolls back both.
                tran.Commit(objTran);

            }
            catch (Exception ex)
            {
                tran.Rollback(objTran);
                exceptionMsg = tool.GetErrorInfo(ex);
            }
            return exceptionMsg;
        }

        /// <summary>
        /// 获得角色菜单权限列表 
        /// </summary>
        public DataTable GetRoleMenuList(Model.QueryInfo query)
        {
            return dal.GetRoleMenuList(query);
        }

        /// <summary>
        /// 是否存在指定角色的记录
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="roleId">角色编号</param>
        public bool ExistsByRoleID(object tran, int roleId)
        {
            return dal.ExistsByRoleID(tran, roleId);
        }
    }
}
