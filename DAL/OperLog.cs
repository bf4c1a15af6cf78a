/*
 * Reads and writes the OperLog table with parameterized SQL through SQLHelper. Fields builds the
 * seven column parameters used by Add and, in part, by Update, and Key builds the @LogID parameter
 * for the lookups, update and delete. GetList pages the log through Tools.GetPagerList with dates
 * formatted as text. OperCount counts one day's rows, taking the day as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Data access for OperLog, the operation log. tran must be a SqlTransaction or null.
    /// </summary>
    public class OperLog
    {
        public bool Exists(object tran, int logId)
        {
            // The count's text is compared with "0", so any matching row gives true.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from OperLog where LogID=@LogID", Key(logId)).ToString() != "0";
        }

        public bool Add(object tran, Model.OperLogInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into OperLog(UserID,LoginID,MenuName,OperType,Describe,IP,OperDate)");
            strSql.Append(" values (@UserID,@LoginID,@MenuName,@OperType,@Describe,@IP,@OperDate)");
            // Success means the insert affected at least one row.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), Fields(model)) > 0;
        }

        public bool Update(object tran, Model.OperLogInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            // Only MenuName, OperType, Describe and IP are written; the @UserID, @LoginID and
            // @OperDate parameters from Fields are sent too, but the statement leaves those
            // columns as they were.
            strSql.Append("update OperLog set MenuName=@MenuName,OperType=@OperType,Describe=@Describe,IP=@IP");
            strSql.Append(" where LogID=@LogID");
            List<SqlParameter> parameters = new List<SqlParameter>(Fields(model));
            parameters.Add(Key(model.LogID)[0]);
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters.ToArray()) > 0;
        }

        public bool Delete(object tran, int logId)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from OperLog where LogID=@LogID", Key(logId)) > 0;
        }

        public Model.OperLogInfo GetModel(object tran, int logId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select LogID,UserID,LoginID,MenuName,OperType,Describe,IP,OperDate from OperLog where LogID=@LogID", Key(logId));
            // An unknown LogID gives null.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.OperLogInfo model = new Model.OperLogInfo();
            model.LogID = int.Parse(row["LogID"].ToString());
            model.UserID = int.Parse(row["UserID"].ToString());
            model.LoginID = row["LoginID"].ToString();
            model.MenuName = row["MenuName"].ToString();
            model.OperType = int.Parse(row["OperType"].ToString());
            model.Describe = row["Describe"].ToString();
            model.IP = row["IP"].ToString();
            // OperDate goes through text and back, so it is read with DateTime.Parse under the
            // current culture's rules.
            model.OperDate = DateTime.Parse(row["OperDate"].ToString());
            return model;
        }

        /// <summary>
        /// The log, newest first unless an order is given; Key matches the login or the description.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // Style 120 turns OperDate into yyyy-mm-dd hh:mi:ss, 19 characters, so each page row
            // carries it as text.
            strSql.Append("select a.LogID,a.UserID,a.LoginID,a.MenuName,a.OperType,a.Describe,a.IP,convert(varchar(19),a.OperDate,120) as OperDate");
            strSql.Append(" from OperLog a");
            string where = " 1=1";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                where += " and (a.LoginID like @Key or a.Describe like @Key)";
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            string order = "LogID desc";
            // The sort column is accepted only as one word of letters, digits or underscores,
            // since it goes into the SQL text; otherwise the default LogID order holds.
            if (!string.IsNullOrEmpty(query.OrderField) && Regex.IsMatch(query.OrderField, @"^\w+$"))
            {
                // e.g. OrderField "OperDate" with OrderBy "DESC" gives "OperDate desc"; a null or
                // other OrderBy gives ascending.
                order = query.OrderField + (string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? " desc" : " asc");
            }
            return Tools.GetPagerList(null, strSql.ToString(), where, parameters, order, query.Limit, query.Page);
        }

        /// <summary>
        /// The number of log rows written on curDate (yyyy-MM-dd), for the dashboard.
        /// </summary>
        public string OperCount(object tran, string curDate)
        {
            SqlParameter[] parameters = { new SqlParameter("@OperDate", SqlDbType.VarChar, 10) { Value = curDate } };
            // Each OperDate is cut to its first 10 characters in style 120, yyyy-mm-dd, and
            // compared as text, so curDate must use the same zero-padded form to match; the count
            // is returned as its text.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from OperLog where convert(varchar(10),OperDate,120)=@OperDate", parameters).ToString();
        }

        private static SqlParameter[] Fields(Model.OperLogInfo model)
        {
            // OperType goes as TinyInt, so its value must lie in 0 to 255; LoginID is capped at 30
            // characters and Describe at 500.
            return new SqlParameter[] {
                new SqlParameter("@UserID", SqlDbType.Int, 4) { Value = model.UserID },
                new SqlParameter("@LoginID", SqlDbType.VarChar, 30) { Value = model.LoginID },
                new SqlParameter("@MenuName", SqlDbType.VarChar, 50) { Value = model.MenuName },
                new SqlParameter("@OperType", SqlDbType.TinyInt, 1) { Value = model.OperType },
                new SqlParameter("@Describe", SqlDbType.VarChar, 500) { Value = model.Describe },
                new SqlParameter("@IP", SqlDbType.VarChar, 50) { Value = model.IP },
                new SqlParameter("@OperDate", SqlDbType.DateTime) { Value = model.OperDate } };
        }

        private static SqlParameter[] Key(int logId)
        {
            return new SqlParameter[] { new SqlParameter("@LogID", SqlDbType.Int, 4) { Value = logId } };
        }
    }
}
