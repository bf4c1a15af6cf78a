/*
 * Reads and writes the RoleInfo table with parameterized SQL through SQLHelper, each method
 * building its own parameter array. Update and Delete add the signed-in user from SessionInfo to
 * the condition, so they affect a role only when that user created it and report false otherwise.
 * The two public lookups share one private GetModel that receives a fixed condition and its
 * parameters. GetList returns every matching role, unpaged, with its creator's login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Data access for RoleInfo. tran must be a SqlTransaction or null.
    /// </summary>
    public class Role
    {
        public bool Exists(object tran, string roleName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from RoleInfo where RoleName=@RoleName");
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleName", SqlDbType.VarChar,30) };
            parameters[0].Value = roleName;
            // The count's text is compared with "0", so any role with that exact name gives true.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters).ToString() != "0";
        }

        public bool Add(object tran, Model.RoleInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RoleInfo(RoleName,Remark,CreateUserID,CreateDate)");
            strSql.Append(" values (@RoleName,@Remark,@CreateUserID,@CreateDate)");
            // CreateDate is sent as SqlDbType.Date, which keeps the day and drops the time of day.
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleName", SqlDbType.VarChar,30),
                    new SqlParameter("@Remark", SqlDbType.VarChar,50),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4),
                    new SqlParameter("@CreateDate", SqlDbType.Date,3)};
            parameters[0].Value = model.RoleName;
            parameters[1].Value = model.Remark;
            parameters[2].Value = model.CreateUserID;
            parameters[3].Value = model.CreateDate;
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters) > 0;
        }

        public bool Update(object tran, Model.RoleInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update RoleInfo set RoleName=@RoleName,Remark=@Remark");
            strSql.Append(" where RoleID=@RoleID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleID", SqlDbType.Int,4),
                    new SqlParameter("@RoleName", SqlDbType.VarChar,30),
                    new SqlParameter("@Remark", SqlDbType.VarChar,50),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)};
            parameters[0].Value = model.RoleID;
            parameters[1].Value = model.RoleName;
            parameters[2].Value = model.Remark;
            // SessionInfo.UserID must convert to an int; with RoleID and CreateUserID both in the
            // condition, a role created by another user matches no row and the method returns
            // false.
            parameters[3].Value = Convert.ToInt32(SessionInfo.UserID);
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters) > 0;
        }

        public bool Delete(object tran, int roleId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RoleInfo where RoleID=@RoleID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID", SqlDbType.Int,4)};
            parameters[0].Value = roleId;
            // Same creator condition as Update: deleting another user's role removes nothing and
            // returns false.
            parameters[1].Value = Convert.ToInt32(SessionInfo.UserID);
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters) > 0;
        }

        public Model.RoleInfo GetModel(object tran, int roleId)
        {
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleID", SqlDbType.Int,4) };
            parameters[0].Value = roleId;
            // The condition text names the parameter built just above, and the shared GetModel
            // appends it after "where".
            return GetModel(tran, "RoleID=@RoleID", parameters);
        }

        public Model.RoleInfo GetModelByRoleName(object tran, string roleName)
        {
            SqlParameter[] parameters = {
                    new SqlParameter("@RoleName", SqlDbType.VarChar,30) };
            parameters[0].Value = roleName;
            // If several roles share a name, the first row returned is used.
            return GetModel(tran, "RoleName=@RoleName", parameters);
        }

        private Model.RoleInfo GetModel(object tran, string where, SqlParameter[] parameters)
        {
            StringBuilder strSql = new StringBuilder();
            // where comes only from the two lookups above, each a fixed fragment whose value
            // travels as a parameter.
            strSql.Append("select RoleID,RoleName,Remark,CreateUserID,CreateDate from RoleInfo where " + where);
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            // No row gives null.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.RoleInfo model = new Model.RoleInfo();
            model.RoleID = int.Parse(row["RoleID"].ToString());
            model.RoleName = row["RoleName"].ToString();
            model.Remark = row["Remark"].ToString();
            model.CreateUserID = int.Parse(row["CreateUserID"].ToString());
            model.CreateDate = DateTime.Parse(row["CreateDate"].ToString());
            return model;
        }

        /// <summary>
        /// Every role, with the login of its creator; Key matches the role name.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // Style 120 with varchar(10) keeps only the yyyy-mm-dd part of CreateDate; the left
            // join keeps roles whose creator has no UserInfo row, with a null CreateLoginID.
            strSql.Append("select a.RoleID,a.RoleName,a.Remark,b.LoginID as CreateLoginID,convert(varchar(10),a.CreateDate,120) as CreateDate");
            strSql.Append(" from RoleInfo a left join UserInfo b on a.CreateUserID=b.UserID where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and a.RoleName like @Key");
                // Key is wrapped in % to match anywhere in the role name.
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Unlike the paged lists, this returns every matching role in one table, ordered by
            // RoleID.
            strSql.Append(" order by a.RoleID");
            return SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
        }
    }
}
