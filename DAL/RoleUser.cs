/*
 * Reads and writes the RoleUser table, where each row is one role–user pair keyed by RoleID and
 * UserID, through SQLHelper. Every method that takes tran casts it to SqlTransaction, so it can
 * share a transaction opened by Transaction.CreatTransaction. GetList and GetRoleUser take no
 * transaction. Keys and Key build the Int parameters for the pair or for a single column. Counts
 * and affected rows become booleans, GetModel yields a RoleUserInfo or null, and the two list
 * queries return the first table of their result.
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
    /// Data access for RoleUser, the members of each role. tran must be a SqlTransaction or null.
    /// </summary>
    public class RoleUser
    {
        public bool Exists(object tran, int roleId, int userId)
        {
            // The scalar count is compared through ToString with "0", so any count above zero
            // gives true, a duplicated pair included.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from RoleUser where RoleID=@RoleID and UserID=@UserID", Keys(roleId, userId)).ToString() != "0";
        }

        public bool ExistsByRoleID(object tran, int roleId)
        {
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from RoleUser where RoleID=@RoleID", Key("@RoleID", roleId)).ToString() != "0";
        }

        public bool Add(object tran, Model.RoleUserInfo model)
        {
            // Add does not call Exists, so a pair that is already stored is inserted or rejected
            // by the table itself.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "insert into RoleUser(RoleID,UserID) values (@RoleID,@UserID)", Keys(model.RoleID, model.UserID)) > 0;
        }

        /// <summary>
        /// A membership has no column beside its key, so there is nothing to change: true when it exists.
        /// </summary>
        public bool Update(object tran, Model.RoleUserInfo model)
        {
            return Exists(tran, model.RoleID, model.UserID);
        }

        public bool Delete(object tran, int roleId, int userId)
        {
            // Using > 0 makes false mean the pair was not there.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from RoleUser where RoleID=@RoleID and UserID=@UserID", Keys(roleId, userId)) > 0;
        }

        /// <summary>
        /// True also when the role had no member.
        /// </summary>
        public bool DeleteByRoleID(object tran, int roleId)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from RoleUser where RoleID=@RoleID", Key("@RoleID", roleId)) >= 0;
        }

        public bool DeleteByUserID(object tran, int userId)
        {
            // As in DeleteByRoleID, >= 0 counts a user with no role as success.
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from RoleUser where UserID=@UserID", Key("@UserID", userId)) >= 0;
        }

        public Model.RoleUserInfo GetModel(object tran, int roleId, int userId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select RoleID,UserID from RoleUser where RoleID=@RoleID and UserID=@UserID", Keys(roleId, userId));
            // No match leaves the first table empty, hence null.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            Model.RoleUserInfo model = new Model.RoleUserInfo();
            // Values go through ToString and int.Parse, so any numeric column that prints as an
            // integer is read.
            model.RoleID = int.Parse(ds.Tables[0].Rows[0]["RoleID"].ToString());
            model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
            return model;
        }

        /// <summary>
        /// The memberships, of one role when RoleID is given.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // The clause where 1=1 lets each optional filter be appended the same way, as " and
            // ...".
            strSql.Append("select RoleID,UserID from RoleUser where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null or empty RoleID leaves the filter off, and every membership is listed.
            if (!string.IsNullOrEmpty(query.RoleID))
            {
                strSql.Append(" and RoleID=@RoleID");
                // This parameter is typed from the string value, and SQL Server converts it when
                // comparing it with RoleID.
                parameters.Add(new SqlParameter("@RoleID", query.RoleID));
            }
            // Unlike the methods above, this query passes no transaction.
            return SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
        }

        /// <summary>
        /// Every account, with Flag set to the RoleID when it is a member of role query.RoleID and NULL
        /// otherwise; Key matches the login or the name.
        /// </summary>
        public DataTable GetRoleUser(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.UserID,a.LoginID,a.UserName,b.RoleID as Flag from UserInfo a");
            // The RoleID test sits in the join condition rather than in where. That keeps users
            // without this membership in the result, with Flag NULL.
            strSql.Append(" left join RoleUser b on a.UserID=b.UserID and b.RoleID=@RoleID");
            strSql.Append(" where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The parameter is always added because the join uses it; its Int type makes SqlClient
            // convert the string value.
            parameters.Add(new SqlParameter("@RoleID", SqlDbType.Int) { Value = query.RoleID });
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and (a.LoginID like @Key or a.UserName like @Key)");
                // The % on both sides gives a substring match: Key "ang" matches the name "Wang".
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            strSql.Append(" order by a.UserID");
            return SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
        }

        private static SqlParameter[] Keys(int roleId, int userId)
        {
            // Each Key call makes a one-element array; [0] takes out its parameter so both fit in
            // one array.
            return new SqlParameter[] { Key("@RoleID", roleId)[0], Key("@UserID", userId)[0] };
        }

        private static SqlParameter[] Key(string name, int value)
        {
            // Size 4 is the byte width of the SQL Server int type.
            return new SqlParameter[] { new SqlParameter(name, SqlDbType.Int, 4) { Value = value } };
        }
    }
}
