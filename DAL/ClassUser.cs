/*
 * Reads and writes ClassUser rows, the links between a class and its users, keyed by the pair
 * ClassID plus UserID. Exists, Add, Update, Delete and GetModel run inside the caller's
 * SqlTransaction and use a UserInfo entity carrying ClassID and UserID. GetList and GetExportList
 * join the member's UserInfo row, search login or name, and for non-admin sessions only show users
 * created by the current user. They accept a caller sort only after IsSafeOrder.
 */
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Utility;

using Model;

namespace DAL
{
    /// <summary>功能描述：班级用户信息DAL实现 </summary>
    /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
    public class ClassUser
    {
        /// <summary>功能描述：检查是否存在 </summary>
        /// <param name="classId">班级编号</param>
        /// <param name="userId">用户编号</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public bool Exists(object tran, string classId, string userId)
        {
            // Checks whether the user is already in the class, for example before Add.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassUser");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            // Both keys are typed Int of size 4. The string arguments are only converted to that
            // type when the command runs.
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@UserID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = userId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            // count(1) always yields one value; "0" means not a member and any other count means a
            // member.
            if (obj.ToString() == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>功能描述：增加一条数据 </summary>
        /// <param name="model">model实体</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public bool Add(object tran, UserInfo model)
        {
            // Adds the user to the class from the ClassID and UserID of the UserInfo model.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into ClassUser(");
            strSql.Append("ClassID,UserID");
            strSql.Append(") values (");
            strSql.Append("@ClassID,@UserID");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@UserID", SqlDbType.Int,4)			
                                        };
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.UserID;

            // One inserted row gives true. If the statement fails, the SQLHelper call throws and
            // nothing is returned.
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

        /// <summary>功能描述：更新某条数据 </summary>
        /// <param name="model">model实体</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public bool Update(object tran, UserInfo model)
        {
            // Both columns are set to the same values the where clause matches on, so a matching
            // row keeps its content. The result only shows whether the pair exists: true for one
            // or more rows affected.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ClassUser set ");
            strSql.Append("ClassID=@ClassID,");
            strSql.Append("UserID=@UserID");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@UserID", SqlDbType.Int,4)			
                                        };
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.UserID;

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

        /// <summary>功能描述：删除一条数据 </summary>
        /// <param name="classId">班级编号</param>
        /// <param name="userId">用户编号</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public bool Delete(object tran, int classId,int userId)
        {
            // Removes the user from the class; false means the pair did not exist.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassUser ");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@UserID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = userId;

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

        /// <summary>功能描述：得到一个对象实体 </summary>
        /// <param name="classId">班级编号</param>
        /// <param name="userId">用户编号</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public UserInfo GetModel(object tran, int classId, int userId)
        {
            // Loads the membership as a UserInfo with only ClassID and UserID filled, or returns
            // null when there is none.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ClassID,UserID ");
            strSql.Append(" from ClassUser");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@UserID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = userId;

            UserInfo model = new UserInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            // Only the first row is read, and both keys are parsed from text with int.Parse.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.UserID = int.Parse(ds.Tables[0].Rows[0]["UserID"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>功能描述：获取数据列表 </summary>
        /// <param name="query">查询对象</param>
        /// <conceptualLink target="8bcdae45-e5fe-4ef6-a73f-475ea8d35b15" /> 
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // UserInfo is joined twice: b is the member and c is the user who created that member.
            // Inner joins drop members whose creator is missing from UserInfo.
            strSql.Append("select a.ClassID,a.UserID,b.LoginID,b.UserName,b.Phone,b.Remark,c.LoginID as CreateLoginID ");
            strSql.Append(" from ClassUser a,UserInfo b,UserInfo c");
            strSql.Append(" where a.UserID=b.UserID and b.CreateUserID=c.UserID");
            //构建参数绑定列表以及附加条件
            List<SqlParameter> parList = new List<SqlParameter>();
            // An empty ClassID lists the members of every class.
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                strSql.Append(" and a.ClassID=@ClassID");
                parList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                // The parentheses keep the OR inside this condition; without them a login match
                // would skip the class and creator conditions. One @Key parameter serves both LIKE
                // tests, for example "li" is bound as "%li%".
                strSql.Append(" and (b.LoginID like @Key");
                strSql.Append(" or b.UserName like @Key)");
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Non-admin sessions only see members whose CreateUserID is the current
            // SessionInfo.UserID.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and b.CreateUserID=@CreateUserID");
                parList.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            //构造排序条件
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                // The "a." prefix limits sorting to ClassUser columns, that is ClassID and UserID.
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), parList.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Returns the member columns for export without the creator join. Members whose creator
        /// has no UserInfo row therefore appear here but not in GetList. The filters and sort are
        /// the same.
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select b.LoginID,b.UserName,b.Phone,b.Remark ");
            strSql.Append(" from ClassUser a,UserInfo b");
            strSql.Append(" where a.UserID=b.UserID");
            //构建参数绑定列表以及附加条件
            List<SqlParameter> parList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                strSql.Append(" and a.ClassID=@ClassID");
                parList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and (b.LoginID like @Key");
                strSql.Append(" or b.UserName like @Key)");
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and b.CreateUserID=@CreateUserID");
                parList.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            //构造排序条件
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID ");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), parList.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// The field must be one or more word characters and the direction empty, asc or desc in
        /// any letter case, since both are pasted into the ORDER BY text rather than bound.
        /// </summary>
        private static bool IsSafeOrder(QueryInfo query)
        {
            return Regex.IsMatch(query.OrderField, @"^\w+$")
                && (string.IsNullOrEmpty(query.OrderBy) || Regex.IsMatch(query.OrderBy, @"^(asc|desc)$", RegexOptions.IgnoreCase));
        }
    }
}
