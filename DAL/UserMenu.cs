/*
 * Reads and writes user-to-menu assignments in SQL Server through SQLHelper. The write and
 * existence methods take an untyped transaction object and cast it to SqlTransaction, so the
 * caller can run Delete and BatchAdd in one transaction. GetList pages the raw UserMenu rows,
 * while GetUserMenuList builds the current session user's visible menu tree from role grants.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Model;
using Utility;
using System.Collections.Generic;

namespace DAL
{
	/// <summary>
	/// 数据访问类:UserMenu
	/// </summary>
	public class UserMenu
	{
		public UserMenu()
        { }

        #region  BasicMethod

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(object tran, int menuId)
        {
            StringBuilder strSql = new StringBuilder();
            // Counts matches in both UserMenu and RoleMenu, so a menu linked only through a role
            // still counts as existing; union all keeps duplicates, which does not matter because
            // only zero versus non-zero is checked.
            strSql.Append("select count(1) from( ");
            strSql.Append(" select MenuID from UserMenu");
            strSql.Append(" where MenuID = @MenuID");
            strSql.Append(" union all");
            strSql.Append(" select MenuID from RoleMenu");
            strSql.Append(" where MenuID = @MenuID");
            strSql.Append(") a ");
            SqlParameter[] parameters = {
					new SqlParameter("@MenuID", SqlDbType.Int,4)			};
            parameters[0].Value = menuId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            if (obj.ToString() == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 批量增加数据
        /// </summary>
        public bool BatchAdd(object tran, string sql)
        {
            StringBuilder strSql = new StringBuilder();

            // Runs the caller-built statement as is, with no parameters; success means at least
            // one row was affected.
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, sql, new SqlParameter[0]);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(object tran, int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserMenu ");
            strSql.Append(" where UserID=@UserID");
            SqlParameter[] parameters = {
					new SqlParameter("@UserID", SqlDbType.Int,4)			};
            parameters[0].Value = userId;

            // Removes every menu row for the user at once.
            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            // Zero deleted rows still returns true, so clearing a user who had no menus counts as
            // success.
            if (rows >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 分页获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();


            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.UserID,a.MenuID ");
            strSql.Append(" from UserMenu a");
            // The filter is always true and no parameters are added, so the pager walks every
            // UserMenu row.
            string where = "1=1";
            List<SqlParameter> paras = new List<SqlParameter>();

            string order = "UserID,MenuID";
            // A caller-supplied sort replaces the default only after IsSafeOrder accepts both
            // parts, because the text is joined into the SQL rather than bound as a parameter.
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query.OrderField, query.OrderBy))
            {
                order = query.OrderField + " " + query.OrderBy;
            }

            dt = Tools.GetPagerList(null, strSql.ToString(), where, paras, order
                , query.Limit, query.Page);

            return dt;
        }

        public DataTable GetUserMenuList(QueryInfo query)
        {
            DataTable dt = new DataTable();

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.MenuID,a.ParentID,a.MenuName,a.Link,a.Icon,a.Sort ");
            strSql.Append(" from MenuInfo a");
            // The derived table maps the session user to menus through RoleUser and RoleMenu; a
            // menu granted by two of the user's roles comes back twice.
            strSql.Append(" inner join(");
            strSql.Append("    select c.UserID,b.MenuID from RoleInfo a");
            strSql.Append("    inner join RoleMenu b on a.RoleID=b.RoleID");
            strSql.Append("    inner join RoleUser c on a.RoleID=c.RoleID and c.UserID=@UserID");
            strSql.Append(" ) b on a.MenuID=b.MenuID");
            strSql.Append(" where a.State=1 ");

            // Non-admins see only menus of Type 0, while admins see every type.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.Type=0");
            }

            List<SqlParameter> paras = new List<SqlParameter>();
            paras.Add(new SqlParameter("@UserID", SessionInfo.UserID));
            // ParentID and Link are optional filters, added only when non-empty and always bound
            // as parameters.
            if (!string.IsNullOrEmpty(query.ParentID))
            {
                strSql.Append(" and a.ParentID=@ParentID");
                paras.Add(new SqlParameter("@ParentID", query.ParentID));
            }

            if (!string.IsNullOrEmpty(query.Url))
            {
                strSql.Append(" and a.Link=@Link");
                paras.Add(new SqlParameter("@Link", query.Url));
            }

            strSql.Append(" order by a.Sort");

            dt = SQLHelper.GetDataSet(strSql.ToString(), paras.ToArray()).Tables[0];

            return dt;
        }

        private static bool IsSafeOrder(string field, string direction)
        {
            // The field may hold only letters, digits, underscores, dots, commas, brackets and
            // spaces, so "UserID, MenuID" passes and "MenuID;x" fails.
            if (!Regex.IsMatch(field, @"^[A-Za-z0-9_\.,\[\] ]+$"))
            {
                return false;
            }
            // The direction may be empty or asc/desc in any case; " DESC " passes because it is
            // trimmed before the match.
            return string.IsNullOrEmpty(direction) || Regex.IsMatch(direction.Trim(), "^(?i:asc|desc)$");
        }

        #endregion  BasicMethod
	}
}
