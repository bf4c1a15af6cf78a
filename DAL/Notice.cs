/*
 * Reads and writes the Notice table with parameterized SQL through SQLHelper. Add stores the
 * creator and date from the model. Update and Delete add the signed-in user from SessionInfo to
 * their condition, so they touch a notice only when that user created it and otherwise report
 * false. GetList pages notices through Tools.GetPagerList with the creator's login joined in.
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
    /// Data access for Notice. tran must be a SqlTransaction or null.
    /// </summary>
    public class Notice
    {
        public bool Add(object tran, Model.NoticeInfo model)
        {
            List<SqlParameter> parameters = new List<SqlParameter>(Fields(model));
            // The creator and date come from the model as given; they are not filled in here.
            parameters.Add(new SqlParameter("@CreateUserID", SqlDbType.Int, 4) { Value = model.CreateUserID });
            parameters.Add(new SqlParameter("@CreateDate", SqlDbType.DateTime) { Value = model.CreateDate });
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "insert into Notice(Title,Content,CreateUserID,CreateDate) values (@Title,@Content,@CreateUserID,@CreateDate)", parameters.ToArray()) > 0;
        }

        /// <summary>
        /// Changes the notice only when the signed-in user wrote it.
        /// </summary>
        public bool Update(object tran, Model.NoticeInfo model)
        {
            List<SqlParameter> parameters = new List<SqlParameter>(Fields(model));
            parameters.Add(Key(model.NoticeID)[0]);
            // SessionInfo.UserID must convert to an int; the row is matched on both NoticeID and
            // CreateUserID, so a notice by someone else affects no rows and the method returns
            // false.
            parameters.Add(new SqlParameter("@CreateUserID", SqlDbType.Int, 4) { Value = Convert.ToInt32(SessionInfo.UserID) });
            // Only Title and Content change; the creator and date stay as written by Add.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "update Notice set Title=@Title,Content=@Content where NoticeID=@NoticeID and CreateUserID=@CreateUserID", parameters.ToArray()) > 0;
        }

        public bool Delete(object tran, int noticeId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>(Key(noticeId));
            // Delete applies the same creator condition as Update, so deleting another user's
            // notice returns false without removing it.
            parameters.Add(new SqlParameter("@CreateUserID", SqlDbType.Int, 4) { Value = Convert.ToInt32(SessionInfo.UserID) });
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from Notice where NoticeID=@NoticeID and CreateUserID=@CreateUserID", parameters.ToArray()) > 0;
        }

        public Model.NoticeInfo GetModel(object tran, int noticeId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select NoticeID,Title,Content,CreateUserID,CreateDate from Notice where NoticeID=@NoticeID", Key(noticeId));
            // An unknown NoticeID gives null.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.NoticeInfo model = new Model.NoticeInfo();
            model.NoticeID = int.Parse(row["NoticeID"].ToString());
            model.Title = row["Title"].ToString();
            model.Content = row["Content"].ToString();
            model.CreateUserID = int.Parse(row["CreateUserID"].ToString());
            model.CreateDate = DateTime.Parse(row["CreateDate"].ToString());
            return model;
        }

        /// <summary>
        /// A page of notices, newest first unless an order is given; Key matches the title.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // Style 120 formats CreateDate as yyyy-mm-dd hh:mi:ss, exactly 19 characters; the left
            // join keeps notices whose creator has no UserInfo row, with a null CreateLoginID.
            strSql.Append("select a.NoticeID,a.Title,b.LoginID as CreateLoginID,convert(varchar(19),a.CreateDate,120) as CreateDate from Notice a left join UserInfo b on a.CreateUserID=b.UserID");
            string where = " 1=1";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                where += " and a.Title like @Key";
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            string order = "NoticeID desc";
            // The sort column must be one word of letters, digits or underscores, since it is
            // pasted into the SQL text; OrderBy "desc" in any case gives descending, and anything
            // else gives ascending.
            if (!string.IsNullOrEmpty(query.OrderField) && Regex.IsMatch(query.OrderField, @"^\w+$"))
            {
                order = query.OrderField + (string.Equals((query.OrderBy ?? "").Trim(), "desc", StringComparison.OrdinalIgnoreCase) ? " desc" : " asc");
            }
            return Tools.GetPagerList(null, strSql.ToString(), where, parameters, order, query.Limit, query.Page);
        }

        private static SqlParameter[] Fields(Model.NoticeInfo model)
        {
            // Title is sent as at most 100 characters, and Content's size of -1 means
            // varchar(max), with no length cap.
            return new SqlParameter[] {
                new SqlParameter("@Title", SqlDbType.VarChar, 100) { Value = model.Title },
                new SqlParameter("@Content", SqlDbType.VarChar, -1) { Value = model.Content } };
        }

        private static SqlParameter[] Key(int noticeId)
        {
            return new SqlParameter[] { new SqlParameter("@NoticeID", SqlDbType.Int, 4) { Value = noticeId } };
        }
    }
}
