/*
 * Reads and writes per-item settings rows in the SystemSet table through SQLHelper, using the
 * transaction the caller passes in as an object. Update rewrites the three value columns only on
 * the row whose Item matches and whose CreateUserID equals the current session user. GetModel
 * looks a row up by Item alone and maps it into a SystemSetInfo.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// SystemSet管理
    /// </summary>
    public class SystemSet
    {
        #region 更新
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(object tran, SystemSetInfo model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update SystemSet set ");
            strSql.Append("Col1=@Col1,");
            strSql.Append("Col2=@Col2,");
            strSql.Append("Col3=@Col3");
            // Filtering on CreateUserID means a row with the right Item that belongs to another
            // user is left unchanged, and the method returns false.
            strSql.Append(" where Item=@Item and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@Item", SqlDbType.VarChar,50),
					new SqlParameter("@Col1", SqlDbType.VarChar,200),
					new SqlParameter("@Col2", SqlDbType.VarChar,200),
					new SqlParameter("@Col3", SqlDbType.VarChar,400),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4)
			};
            parameters[0].Value = model.Item;
            parameters[1].Value = model.Col1;
            parameters[2].Value = model.Col2;
            parameters[3].Value = model.Col3;
            // The session user id is converted here, so a session value that cannot convert to an
            // int throws before any SQL runs.
            parameters[4].Value = Convert.ToInt32(SessionInfo.UserID);
            int rows = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region  详细
        /// <summary>
        /// This lookup has no CreateUserID filter: if several users have rows with the same Item,
        /// whichever row the query returns first is mapped.
        /// </summary>
        public SystemSetInfo GetModel(object tran, string item)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select Item,Col1,Col2,Col3,CreateUserID ");
            strSql.Append(" from SystemSet");
            strSql.Append(" where Item=@Item");
            SqlParameter[] parameters = {
					new SqlParameter("@Item", SqlDbType.VarChar,50)			};
            parameters[0].Value = item;

            SystemSetInfo model = new SystemSetInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            // No matching row gives null rather than an empty model, so callers must check for
            // null.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.Item = ds.Tables[0].Rows[0]["Item"].ToString();
                model.Col1 = ds.Tables[0].Rows[0]["Col1"].ToString();
                model.Col2 = ds.Tables[0].Rows[0]["Col2"].ToString();
                model.Col3 = ds.Tables[0].Rows[0]["Col3"].ToString();
                // int.Parse on the text of a NULL column gets an empty string and throws
                // FormatException, so CreateUserID must never be NULL here.
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
