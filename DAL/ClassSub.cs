/*
 * Reads and writes the ClassSub rows that link a class and a subject to a teacher, keyed by the
 * pair ClassID plus SubID. Exists, Add, Update, Delete and GetModel run inside the caller's
 * SqlTransaction, and the entity they use is a TeachInfo carrying ClassID, SubID and TeachID.
 * GetList and GetExportList run without a transaction. For non-admin sessions they only show
 * teachers created by the current user, and they accept a caller sort only after IsSafeOrder.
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
    /// <summary>功能描述：班级课程信息DAL实现 </summary>
    /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
    public class ClassSub
    {
        /// <summary>功能描述：检查是否存在 </summary>
        /// <param name="classId">班级编号</param>
        /// <param name="subId">课程编号</param>
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public bool Exists(object tran, string classId, string subId)
        {
            // Checks whether the class already has this subject, for example before Add.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassSub");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            // Both keys are typed Int of size 4. The string arguments are only converted to that
            // type when the command runs.
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@SubID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            // count(1) always yields one value; "0" means no row and any other count means the
            // pair exists.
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
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public bool Add(object tran, TeachInfo model)
        {
            // Inserts one ClassSub row from the ClassID, SubID and TeachID of the TeachInfo model.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into ClassSub(");
            strSql.Append("ClassID,SubID,TeachID");
            strSql.Append(") values (");
            strSql.Append("@ClassID,@SubID,@TeachID");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@SubID", SqlDbType.Int,4),			
					new SqlParameter("@TeachID", SqlDbType.Int,4)			
                                        };
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.SubID;
            parameters[2].Value = model.TeachID;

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
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public bool Update(object tran, TeachInfo model)
        {
            // The where clause uses the same @ClassID and @SubID that the set clause writes, so
            // the key columns keep their values and in effect only TeachID changes. A model of
            // ClassID 3, SubID 5 and TeachID 9 gives row (3,5) teacher 9.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ClassSub set ");
            strSql.Append("ClassID=@ClassID,");
            strSql.Append("SubID=@SubID,");
            strSql.Append("TeachID=@TeachID");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@SubID", SqlDbType.Int,4),			
					new SqlParameter("@TeachID", SqlDbType.Int,4)			
                                        };
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.SubID;
            parameters[2].Value = model.TeachID;

            // Returns false when no row has this class-subject pair, because zero rows are
            // affected.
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
        /// <param name="subId">课程编号</param>
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public bool Delete(object tran, int classId, int subId)
        {
            // Removes the subject, with its teacher link, from the class; false means no such pair
            // existed.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassSub ");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@SubID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;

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
        /// <param name="subId">课程编号</param>
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public TeachInfo GetModel(object tran, int classId, int subId)
        {
            // Loads one pair as a TeachInfo, or returns null when the pair does not exist.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ClassID,SubID,TeachID ");
            strSql.Append(" from ClassSub");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),			
					new SqlParameter("@SubID", SqlDbType.Int,4)			};
            parameters[0].Value = classId;
            parameters[1].Value = subId;

            TeachInfo model = new TeachInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            // Only the first row is read. Each value goes through ToString and int.Parse, so a
            // null column would make int.Parse throw.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.TeachID = int.Parse(ds.Tables[0].Rows[0]["TeachID"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>功能描述：获取数据列表 </summary>
        /// <param name="query">查询对象</param>
        /// <conceptualLink target="e3c3728b-4d10-482c-b3fd-5b3700250968" /> 
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Inner joins drop any ClassSub row whose subject or teacher is missing, or whose
            // teacher has no creator in UserInfo. CreateLoginID is the login of the user who
            // created the teacher.
            strSql.Append("select a.ClassID,a.SubID,b.SubName,a.TeachID,c.TeachName,c.Phone,c.Remark,d.LoginID as CreateLoginID ");
            strSql.Append(" from ClassSub a,SubjectInfo b,TeachInfo c,UserInfo d");
            strSql.Append(" where a.SubID=b.SubID and a.TeachID=c.TeachID and c.CreateUserID=d.UserID");
            //构建参数绑定列表以及附加条件
            List<SqlParameter> parList = new List<SqlParameter>();
            // An empty ClassID lists the pairs of every class.
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                strSql.Append(" and a.ClassID=@ClassID");
                parList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                // Matches the subject name anywhere: "art" is bound as "%art%".
                strSql.Append(" and b.SubName like @Key");
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Non-admin sessions only see teachers whose CreateUserID is the current
            // SessionInfo.UserID.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and c.CreateUserID=@CreateUserID");
                parList.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            //构造排序条件
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                // The "a." prefix means only ClassSub columns (ClassID, SubID, TeachID) can be
                // sorted on.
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
        /// Returns only the columns for export and skips the UserInfo join. Teachers whose creator
        /// has no UserInfo row therefore still appear here, while GetList drops them. The filters
        /// and sort are the same as in GetList.
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select b.SubName,c.TeachName,c.Phone,c.Remark ");
            strSql.Append(" from ClassSub a,SubjectInfo b,TeachInfo c");
            strSql.Append(" where a.SubID=b.SubID and a.TeachID=c.TeachID");
            //构建参数绑定列表以及附加条件
            List<SqlParameter> parList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                strSql.Append(" and a.ClassID=@ClassID");
                parList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and b.SubName like @Key");
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and c.CreateUserID=@CreateUserID");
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
        /// Same rule as in the other DAL classes: one or more word characters for the field, and an
        /// empty, asc or desc direction in any letter case, because both are pasted into the ORDER
        /// BY text.
        /// </summary>
        private static bool IsSafeOrder(QueryInfo query)
        {
            return Regex.IsMatch(query.OrderField, @"^\w+$")
                && (string.IsNullOrEmpty(query.OrderBy) || Regex.IsMatch(query.OrderBy, @"^(asc|desc)$", RegexOptions.IgnoreCase));
        }
    }
}
