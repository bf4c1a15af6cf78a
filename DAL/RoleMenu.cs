/*
 * Reads and writes role-to-menu grants in the RoleMenu table through SQLHelper. The methods that
 * take tran run inside the caller's transaction. GetList and GetRoleMenuList take none. Exists,
 * Add, Update and GetModel build their role and menu parameters with Keys. GetRoleMenuList joins
 * MenuInfo so it returns full menu rows for one role, and these can feed a menu tree keyed by
 * ParentID and Sort.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Data access for RoleMenu, the menus granted to each role. tran must be a SqlTransaction or null.
    /// </summary>
    public class RoleMenu
    {
        public bool Exists(object tran, int roleId, int menuId)
        {
            // A count(1) scalar is never null, so ToString is safe here. Any count other than "0",
            // duplicates included, means the grant exists.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from RoleMenu where RoleID=@RoleID and MenuID=@MenuID", Keys(roleId, menuId)).ToString() != "0";
        }

        public bool ExistsByRoleID(object tran, int roleId)
        {
            SqlParameter[] parameters = { new SqlParameter("@RoleID", SqlDbType.Int, 4) { Value = roleId } };
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from RoleMenu where RoleID=@RoleID", parameters).ToString() != "0";
        }

        public bool Add(object tran, Model.RoleMenuInfo model)
        {
            // True only when a row is inserted. Nothing here calls Exists first, so an existing
            // grant is not detected before the insert.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "insert into RoleMenu(RoleID,MenuID) values (@RoleID,@MenuID)", Keys(model.RoleID, model.MenuID)) > 0;
        }

        /// <summary>
        /// A grant has no column beside its key, so there is nothing to change: true when it exists.
        /// </summary>
        public bool Update(object tran, Model.RoleMenuInfo model)
        {
            return Exists(tran, model.RoleID, model.MenuID);
        }

        /// <summary>
        /// Removes every grant of the role; true also when it had none.
        /// </summary>
        public bool Delete(object tran, int roleId)
        {
            SqlParameter[] parameters = { new SqlParameter("@RoleID", SqlDbType.Int, 4) { Value = roleId } };
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from RoleMenu where RoleID=@RoleID", parameters) >= 0;
        }

        public Model.RoleMenuInfo GetModel(object tran, int roleId, int menuId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select RoleID,MenuID from RoleMenu where RoleID=@RoleID and MenuID=@MenuID", Keys(roleId, menuId));
            // Only the first matching row is read. Its key columns go through ToString and
            // int.Parse.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            Model.RoleMenuInfo model = new Model.RoleMenuInfo();
            model.RoleID = int.Parse(ds.Tables[0].Rows[0]["RoleID"].ToString());
            model.MenuID = int.Parse(ds.Tables[0].Rows[0]["MenuID"].ToString());
            return model;
        }

        /// <summary>
        /// The grants, of one role when RoleID is given.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select RoleID,MenuID from RoleMenu where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The "1=1" seed lets this optional filter be appended with a leading " and". The
            // string RoleID is sent as an untyped parameter and compared with the column by the
            // server.
            if (!string.IsNullOrEmpty(query.RoleID))
            {
                strSql.Append(" and RoleID=@RoleID");
                parameters.Add(new SqlParameter("@RoleID", query.RoleID));
            }
            // No transaction and no paging: every matching grant is returned.
            return SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
        }

        /// <summary>
        /// The menus granted to role query.RoleID, in menu order.
        /// </summary>
        public DataTable GetRoleMenuList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.MenuID,a.ParentID,a.MenuName,a.Link,a.Icon,a.Sort from MenuInfo a");
            strSql.Append(" inner join RoleMenu b on a.MenuID=b.MenuID where b.RoleID=@RoleID order by a.Sort");
            // RoleID is a string but is given to an Int parameter, so it must hold an integer or
            // the command fails when it runs.
            SqlParameter[] parameters = { new SqlParameter("@RoleID", SqlDbType.Int, 4) { Value = query.RoleID } };
            return SQLHelper.GetDataSet(strSql.ToString(), parameters).Tables[0];
        }

        /// <summary>
        /// A new array is built on every call because a SqlParameter can be in only one command's
        /// parameter collection at a time.
        /// </summary>
        private static SqlParameter[] Keys(int roleId, int menuId)
        {
            return new SqlParameter[] {
                new SqlParameter("@RoleID", SqlDbType.Int, 4) { Value = roleId },
                new SqlParameter("@MenuID", SqlDbType.Int, 4) { Value = menuId } };
        }
    }
}
