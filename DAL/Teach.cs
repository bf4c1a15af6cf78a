/*
 * Reads and writes TeachInfo rows and the ClassSub rows that refer to a teacher. Queries are built
 * with parameters and run through SQLHelper, or through Tools.GetPagerList for the paged list.
 * Methods taking an object tran cast it to SqlTransaction, so a caller can combine checks, lookups
 * and writes in one transaction; the batch delete, list and export queries run without one.
 * Update, Delete and BatchDeleteTeach limit their where clause to rows whose CreateUserID is the
 * session user, and GetExportList does the same for non-admin sessions. A caller-supplied sort is
 * put into the SQL only after IsSafeOrder accepts it.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Utility;
using System.Collections.Generic;
using Model;
namespace DAL
{
	/// <summary>
	/// 数据访问类:Teach
	/// </summary>
	public class Teach
	{
        #region  BasicMethod

        /// <summary>
        /// Matches by exact TeachName, not by ID. It returns true for any existing teacher with
        /// that name, including the row being edited.
        /// </summary>
        public bool Exists(object tran, string teachName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from TeachInfo");
            strSql.Append(" where");
            strSql.Append(" TeachName = @TeachName");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachName", SqlDbType.VarChar,30)			};
            parameters[0].Value = teachName;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

        /// <summary>
        /// Returns true when any ClassSub row still refers to this teacher.
        /// </summary>
        public bool ExistsClassTeach(object tran, int teachId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(*) from ClassSub where TeachID=@TeachID");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachID", SqlDbType.Int,4)			};
            parameters[0].Value = teachId;

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() != "0";
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public bool Add(object tran, Model.TeachInfo model)
        {
            // Inserts one teacher. TeachID is not written, and CreateUserID and CreateDate come
            // from the model, whereas Update and Delete take the owner from the session.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into TeachInfo(");
            strSql.Append("TeachName,Phone,Remark,CreateUserID,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@TeachName,@Phone,@Remark,@CreateUserID,@CreateDate");
            strSql.Append(") ");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachName", SqlDbType.VarChar,30),
					new SqlParameter("@Phone", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4),
					new SqlParameter("@CreateDate", SqlDbType.Date,3)};
            parameters[0].Value = model.TeachName;
            parameters[1].Value = model.Phone;
            parameters[2].Value = model.Remark;
            parameters[3].Value = model.CreateUserID;
            parameters[4].Value = model.CreateDate;

            // Returns true only when a row was inserted.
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
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(object tran, Model.TeachInfo model)
        {
            // Changes the name, phone and remark of the row matching model.TeachID and owned by
            // the session user. The owner and creation date stay unchanged. A false result means
            // no row matched both the ID and the owner.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update TeachInfo set ");
            strSql.Append("TeachName=@TeachName,");
            strSql.Append("Phone=@Phone,");
            strSql.Append("Remark=@Remark");
            strSql.Append(" where TeachID=@TeachID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachID", SqlDbType.Int,4),
					new SqlParameter("@TeachName", SqlDbType.VarChar,30),
					new SqlParameter("@Phone", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4)};
            parameters[0].Value = model.TeachID;
            parameters[1].Value = model.TeachName;
            parameters[2].Value = model.Phone;
            parameters[3].Value = model.Remark;
            // The owner value comes from SessionInfo.UserID, so model.CreateUserID has no effect
            // here.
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

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(object tran, int teachId)
        {

            // Removes one teacher owned by the session user. ClassSub rows are not checked here;
            // ExistsClassTeach reports them.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from TeachInfo ");
            strSql.Append(" where TeachID=@TeachID and CreateUserID=@CreateUserID");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachID", SqlDbType.Int,4),
					new SqlParameter("@CreateUserID",SqlDbType.Int,4)			};
            parameters[0].Value = teachId;
            parameters[1].Value = Convert.ToInt32(SessionInfo.UserID);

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

        /// <summary>
        /// 批量删除数据
        /// </summary>
        public bool BatchDeleteTeach(string ids)
        {
            // Deletes every listed teacher in a single statement without a transaction. It still
            // touches only the session user's rows.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from TeachInfo ");
            // ids is a comma-separated list such as 3,17,42. Both sides are wrapped in commas, and
            // TeachID is turned into text with str and ltrim. So charindex looks for ,17, inside
            // ,3,17,42, and a TeachID of 1 does not match the 17. Spaces after the commas in ids
            // would stop the match.
            strSql.Append(" where charindex(','+ltrim(str(TeachID))+',',','+@IDS+',')>0 and CreateUserID=@CreateUserID");
            SqlParameter[] parameters ={
                                          new SqlParameter("@IDS",ids),
                                          new SqlParameter("@CreateUserID",Convert.ToInt32(SessionInfo.UserID))
                                      };
            int rows = SQLHelper.ExecuteNonQuery(strSql.ToString(), parameters);

            // Returns true when at least one row was deleted, even if some listed IDs matched
            // nothing.
            return rows > 0;
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.TeachInfo GetModel(object tran, int teachId)
        {

            // Loads one teacher by TeachID with no owner condition, and returns null when no row
            // matches.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TeachID,TeachName,Phone,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from TeachInfo");
            strSql.Append(" where TeachID=@TeachID");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachID", SqlDbType.Int,4)			};
            parameters[0].Value = teachId;

            Model.TeachInfo model = new Model.TeachInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Values are turned into text and back, so TeachID, CreateUserID and CreateDate
                // must hold values that parse. A null Phone or Remark becomes an empty string.
                model.TeachID = int.Parse(ds.Tables[0].Rows[0]["TeachID"].ToString());
                model.TeachName = ds.Tables[0].Rows[0]["TeachName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 通过教师姓名得到对象实体
        /// </summary>
        public Model.TeachInfo GetModelByTeachName(object tran, string teachName)
        {
            // Uses the same mapping as GetModel but looks the teacher up by exact name. If several
            // teachers share the name, which one is returned depends on the order the database
            // gives the rows, since no order is set.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TeachID,TeachName,Phone,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from TeachInfo");
            strSql.Append(" where TeachName=@TeachName");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachName", SqlDbType.VarChar,30)			};
            parameters[0].Value = teachName;

            Model.TeachInfo model = new Model.TeachInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.TeachID = int.Parse(ds.Tables[0].Rows[0]["TeachID"].ToString());
                model.TeachName = ds.Tables[0].Rows[0]["TeachName"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();
                model.Remark = ds.Tables[0].Rows[0]["Remark"].ToString();
                model.CreateUserID = int.Parse(ds.Tables[0].Rows[0]["CreateUserID"].ToString());
                model.CreateDate = DateTime.Parse(ds.Tables[0].Rows[0]["CreateDate"].ToString());
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 通过教师姓名得到教师编号
        /// </summary>
        public int GetTeachID(object tran, string teachName)
        {
            // Returns the TeachID of the first teacher with that name, or 0 when there is none, so
            // 0 means not found.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TeachID ");
            strSql.Append(" from TeachInfo");
            strSql.Append(" where TeachName=@TeachName");
            SqlParameter[] parameters = {
					new SqlParameter("@TeachName", SqlDbType.VarChar,30)			};
            parameters[0].Value = teachName;

            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return int.Parse(ds.Tables[0].Rows[0]["TeachID"].ToString());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            // Pages through teachers joined to UserInfo, so each row carries the creator's LoginID
            // as CreateLoginID. The left join keeps teachers whose creator has no UserInfo row.
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.TeachID,a.TeachName,a.Phone,a.Remark,b.LoginID as CreateLoginID,a.CreateDate ");
            strSql.Append(" from TeachInfo a left join UserInfo b on a.CreateUserID=b.UserID");

            // The where conditions are kept as separate text without the where keyword. They are
            // handed to Tools.GetPagerList along with the select, the parameters and the order.
            string strWhere = " 1=1";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A TeachID in the query excludes that teacher instead of selecting it.
            if (!string.IsNullOrEmpty(query.TeachID))
            {
                strWhere += " and a.TeachID<>@TeachID";
                parameters.Add(new SqlParameter("@TeachID", query.TeachID));
            }
            // Key is matched anywhere in the name; for example, Key "an" becomes "%an%". Any % or
            // _ typed in Key also acts as a wildcard.
            if (!string.IsNullOrEmpty(query.Key))
            {
                strWhere += " and a.TeachName like @Key";
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }

            // The default order is TeachID, and a requested order replaces it only when
            // IsSafeOrder accepts it. Unlike the other queries, this order text has no "a."
            // prefix.
            string strOrder = @"TeachID";
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                strOrder = query.OrderField + " " + query.OrderBy;
            }

            // No CreateUserID condition is added here, unlike GetExportList.
            dt = Tools.GetPagerList(null, strSql.ToString(), strWhere, parameters, strOrder, query.Limit, query.Page);

            return dt;
        }

        /// <summary>
        /// 通过教师编号获取班次科目课程信息
        /// </summary>
        public DataTable GetClassList(QueryInfo query)
        {
            // Lists the classes and subjects assigned to a teacher by joining ClassSub to
            // ClassInfo and SubjectInfo in the where clause. ClassSub rows with no matching class
            // or subject are left out.
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,b.ClassName,a.SubID,c.SubName ");
            strSql.Append(" from ClassSub a,ClassInfo b,SubjectInfo c");
            strSql.Append(" where a.ClassID=b.ClassID and a.SubID=c.SubID");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Without a TeachID, every assignment is returned.
            if (!string.IsNullOrEmpty(query.TeachID))
            {
                strSql.Append(" and a.TeachID=@TeachID");
                parameters.Add(new SqlParameter("@TeachID", query.TeachID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and b.ClassName like @Key");
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // An accepted OrderField gets the "a." prefix, so it must name a ClassSub column.
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// 通过教师编号获取班次科目课程信息
        /// </summary>
        public DataTable GetTeachClassList(QueryInfo query)
        {
            // Returns the raw ClassID, SubID and TeachID rows from ClassSub for one teacher, or
            // all rows when TeachID is empty. There is no join and no order.
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,a.SubID,a.TeachID ");
            strSql.Append(" from ClassSub a");
            strSql.Append(" where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.TeachID))
            {
                strSql.Append(" and a.TeachID=@TeachID");
                parameters.Add(new SqlParameter("@TeachID", query.TeachID));
            }            
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
            return dt;
        }

        public DataTable GetExportList(QueryInfo query)
        {
            // Builds the unpaged export of name, phone and remark. Key filters the same way as in
            // GetList, and rows are ordered by TeachID by default.
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.TeachName,a.Phone,a.Remark ");
            strSql.Append(" from TeachInfo a");
            strSql.Append(" where 1=1 ");
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and a.TeachName like @Key");
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Non-admin sessions export only the teachers they created.
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.CreateUserID=@CreateUserID");
                parameters.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.TeachID ");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Runs the same check as in Menu: OrderField must be a single identifier, and OrderBy must
        /// be empty, asc or desc in any letter case. For example, field TeachName with direction
        /// Asc passes, while field a.TeachName fails on the dot.
        /// </summary>
        private static bool IsSafeOrder(QueryInfo query)
        {
            string orderBy = Convert.ToString(query.OrderBy);
            return Regex.IsMatch(query.OrderField, @"^[A-Za-z_][A-Za-z0-9_]*$")
                && (string.IsNullOrEmpty(orderBy)
                    || orderBy.Equals("asc", StringComparison.OrdinalIgnoreCase)
                    || orderBy.Equals("desc", StringComparison.OrdinalIgnoreCase));
        }

        #endregion  BasicMethod
	}
}
