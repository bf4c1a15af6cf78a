/*
 * Reads and writes class records in the ClassInfo table through parameterized SQL, and deletes the
 * rows that ClassScore, UserAnswer, ClassUser and ClassSub hold for a class. Methods that take an
 * object tran cast it to SqlTransaction and pass it to SQLHelper with the command text and
 * parameters, so a caller can run several of them inside one transaction, such as an Exists check
 * followed by Add, or the group of related deletes. GetList and GetExportList apply the same name
 * filter and the same SessionInfo creator filter. Both accept a caller-chosen sort column only
 * after the private IsSafeOrder pattern check passes, and otherwise sort by ClassID.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Utility;
using Model;
using System.Collections.Generic;

namespace DAL
{
    /// <summary>
    /// Holds no state between calls; each method builds its own SQL text and parameter array.
    /// </summary>
    public class Class
    {
        #region 获取班级列表
        /// <summary>
        /// 获取班级列表
        /// </summary>
        /// <param name="query">查询条件实体</param>
        /// <returns>数据集</returns>
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            //查询的SQL语句
            StringBuilder strSql = new StringBuilder();
            // Style 120 gives year-month-day followed by the time, and varchar(10) keeps only the
            // first ten characters, so CreateDate comes back as a yyyy-mm-dd string rather than a
            // datetime. The left join keeps classes whose creator has no UserInfo row;
            // CreateLoginID is then null.
            strSql.Append("select a.ClassID,a.ClassName,a.ClassType,a.Remark,b.LoginID as CreateLoginID,convert(varchar(10),a.CreateDate,120) as CreateDate ");
            strSql.Append(" from ClassInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            //查询条件
            string strWhere = " 1=1";
            // The where text starts as 1=1 so every optional condition below can be appended with
            // a leading and. It is passed to the pager separately from the select, and its values
            // travel only through ParmList.
            List<SqlParameter> ParmList = new List<SqlParameter>();
            // A non-empty ClassID leaves that one class out, because the test is <> and not =. For
            // example, ClassID 5 returns every visible class except 5.
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                strWhere += " and a.ClassID<>@ClassID";
                ParmList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                strWhere += " and a.ClassName like @Key";
                // The key is wrapped in % signs for a contains match, so "math" becomes "%math%".
                // Any % or _ inside the key also acts as a LIKE wildcard.
                ParmList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Non-admin users see only the classes they created; admins get no creator filter.
            if (!SessionInfo.IsAdmin)
            {
                strWhere += " and a.CreateUserID=@CreateUserID";
                ParmList.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            string orderString = "ClassID";
            // A custom sort replaces ClassID only when IsSafeOrder accepts both OrderField and
            // OrderBy. For example, "ClassName" with "desc" gives "ClassName desc". A rejected
            // pair falls back to ClassID without any error.
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query.OrderField, query.OrderBy))
            {
                orderString = query.OrderField + " " + query.OrderBy;
            }
            //得到数据
            dt = Tools.GetPagerList(null,strSql.ToString(), strWhere, ParmList, orderString, query.Limit, query.Page);
            return dt;
        }
        #endregion

        #region 根据班级名称判断班级是否已经存在===============================
        /// <summary>
        /// 根据班级名称判断班级是否已经存在
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="className">班级名称</param>
        /// <returns>true=存在；false=不存在</returns>
        public bool Exists(object tran, string className)
        {
            // Counts ClassInfo rows with exactly this name across all creators, so a name used by
            // another user still counts as existing.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassInfo");
            strSql.Append(" where");

            strSql.Append(" ClassName = @ClassName");
            SqlParameter[] parameters = {

					new SqlParameter("@ClassName", SqlDbType.VarChar,30)
			};
            parameters[0].Value = className;


            // The cast throws InvalidCastException if tran is anything other than a SqlTransaction
            // or null.
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            // count(1) always yields one row, so obj holds a number. Any count other than "0" maps
            // to true; two classes sharing the name give "2" and so true.
            return obj.ToString() == "0" ? false : true;
        }
        #endregion


        #region 添加班级===============================
        /// <summary>
        /// 添加班级
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="model">班级信息实体</param>
        /// <returns>true=添加成功；false=添加失败</returns>
        public bool Add(object tran, Model.ClassInfo model)
        {
            // Inserts one ClassInfo row. The new ClassID is not read back here; GetClassID can
            // look it up by name afterwards.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into ClassInfo(");
            strSql.Append("ClassName,ClassType,Remark,CreateUserID,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@ClassName,@ClassType,@Remark,@CreateUserID,@CreateDate");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassName", SqlDbType.VarChar,30),
					new SqlParameter("@ClassType", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4),
                    new SqlParameter("@CreateDate",SqlDbType.Date,3)};
            parameters[0].Value = model.ClassName;
            parameters[1].Value = model.ClassType;
            parameters[2].Value = model.Remark;
            parameters[3].Value = model.CreateUserID;
            // @CreateDate is typed Date, so only the calendar day of model.CreateDate is stored
            // and any time of day is dropped.
            parameters[4].Value = model.CreateDate;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            // The affected-row count decides the result: one inserted row gives 1 and true, and 0
            // rows gives false.
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        /// <summary>
        /// 获取班级实体
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="classId"></param>
        /// <returns></returns>
        public ClassInfo GetModel(object tran, int classId)
        {
            // Loads one class by its key. It returns null when no row matches; otherwise it fills
            // a new ClassInfo from the first row.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ClassID,ClassName,ClassType,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from ClassInfo");
            strSql.Append(" where ClassID=@ClassID");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4)
			};
            parameters[0].Value = classId;
            ClassInfo model = new ClassInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Every value is read through ToString and then parsed, so CreateUserID and
                // CreateDate must be non-null. A NULL reads as an empty string, which makes
                // int.Parse or DateTime.Parse throw FormatException.
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.ClassName = ds.Tables[0].Rows[0]["ClassName"].ToString();
                model.ClassType = ds.Tables[0].Rows[0]["ClassType"].ToString();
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
        /// Uses the same mapping as GetModel but selects by name. If several classes share the
        /// name, the first row returned is used, and no order by fixes which one that is.
        /// </summary>
        public Model.ClassInfo GetModelByClassName(object tran, string className)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ClassID,ClassName,ClassType,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from ClassInfo");
            strSql.Append(" where ClassName=@ClassName");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassName", SqlDbType.VarChar,30)
			};
            parameters[0].Value = className;
            ClassInfo model = new ClassInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.ClassID = int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
                model.ClassName = ds.Tables[0].Rows[0]["ClassName"].ToString();
                model.ClassType = ds.Tables[0].Rows[0]["ClassType"].ToString();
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

        #region 修改班级===============================
        /// <summary>
        /// 修改班级
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="model"></param>
        /// <returns>true=修改成功，false=修改失败</returns>
        public bool Update(object tran, Model.ClassInfo model)
        {
            // Changes only name, type and remark; CreateUserID and CreateDate keep their stored
            // values.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ClassInfo set ");

            strSql.Append("ClassName=@ClassName,");
            strSql.Append("ClassType=@ClassType,");
            strSql.Append("Remark=@Remark");
            // The creator condition uses the session user rather than model.CreateUserID, and
            // IsAdmin is not consulted. A class owned by another user therefore matches no row,
            // and the method returns false, for admins too.
            strSql.Append(" where ClassID=@ClassID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
					new SqlParameter("@ClassName", SqlDbType.VarChar,30),
					new SqlParameter("@ClassType", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,200),
					new SqlParameter("@CreateUserID",SqlDbType.Int,4)};
            parameters[0].Value = model.ClassID;
            parameters[1].Value = model.ClassName;
            parameters[2].Value = model.ClassType;
            parameters[3].Value = model.Remark;
            // Convert.ToInt32 turns SessionInfo.UserID into the Int parameter value; a value it
            // cannot convert throws before any SQL runs.
            parameters[4].Value = Convert.ToInt32(SessionInfo.UserID);
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 所有关联操作
        /// <summary>
        /// Removes the ClassInfo row only when the session user created it. Rows in ClassScore,
        /// UserAnswer, ClassUser and ClassSub are untouched here and have their own delete methods
        /// below. All of them take the same tran, so they can commit or roll back together.
        /// </summary>
        public bool Delete(object tran, int classId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassInfo ");
            strSql.Append(" where ClassID=@ClassID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID",SqlDbType.Int,4)};
            parameters[0].Value = classId;
            parameters[1].Value = Convert.ToInt32(SessionInfo.UserID);
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Removes one user's ClassScore rows for one class. As with every delete in this group,
        /// false only means no row matched, which is the ordinary result for a user with no scores
        /// rather than an error.
        /// </summary>
        public bool DeleteUserScore(object tran, int classId,int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassScore ");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@UserID",SqlDbType.Int,4)};
            parameters[0].Value = classId;
            parameters[1].Value = userId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Follows the same pattern against UserAnswer, removing one user's answers within one
        /// class.
        /// </summary>
        public bool DeleteUserAnswer(object tran, int classId,int userId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserAnswer ");
            strSql.Append(" where ClassID=@ClassID and UserID=@UserID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@UserID",SqlDbType.Int,4)};
            parameters[0].Value = classId;
            parameters[1].Value = userId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Clears the ClassScore rows for one subject within one class, across all users.
        /// </summary>
        public bool DeleteSubScore(object tran, int classId, int subId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassScore ");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@SubID",SqlDbType.Int,4)};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// UserAnswer counterpart of DeleteSubScore: removes every user's answers for one subject
        /// in one class.
        /// </summary>
        public bool DeleteSubAnswer(object tran, int classId,int subId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserAnswer ");
            strSql.Append(" where ClassID=@ClassID and SubID=@SubID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4),
                    new SqlParameter("@SubID",SqlDbType.Int,4)};
            parameters[0].Value = classId;
            parameters[1].Value = subId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Removes every ClassScore row of the class, with no user or creator filter.
        /// </summary>
        public bool DeleteClassScore(object tran, int classId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassScore ");
            strSql.Append(" where ClassID=@ClassID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4)};
            parameters[0].Value = classId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Removes all ClassUser rows of the class, with no creator check.
        /// </summary>
        public bool DeleteClassUser(object tran, int classId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassUser ");
            strSql.Append(" where ClassID=@ClassID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4)};
            parameters[0].Value = classId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Removes all ClassSub rows of the class, with no creator check.
        /// </summary>
        public bool DeleteClassSub(object tran, int classId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ClassSub ");
            strSql.Append(" where ClassID=@ClassID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4)};
            parameters[0].Value = classId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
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
        /// Removes all UserAnswer rows of the class, across every user and subject.
        /// </summary>
        public bool DeleteClassAnswer(object tran, int classId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from UserAnswer ");
            strSql.Append(" where ClassID=@ClassID");

            SqlParameter[] parameters = {
					new SqlParameter("@ClassID", SqlDbType.Int,4)};
            parameters[0].Value = classId;
            int result = SQLHelper.ExecuteNonQuery((SqlTransaction)tran, strSql.ToString(), parameters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        #region 获取最新班级信息===============================
        /// <summary>
        /// Looks up a ClassID by exact name. It returns 0 when no class matches and the first row's
        /// ID when several do.
        /// </summary>
        public int GetClassID(object tran,string className)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ClassID ");
            strSql.Append(" from ClassInfo");
            strSql.Append(" where ClassName=@ClassName");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassName", SqlDbType.VarChar,50)
			};
            parameters[0].Value = className;
            ClassInfo model = new ClassInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return int.Parse(ds.Tables[0].Rows[0]["ClassID"].ToString());
            }
            else
            {
                return 0;
            }
        }
        #endregion


        /// <summary>
        /// 获取班级实体列表List<ClassInfo>
        /// </summary>
        /// <returns></returns>
        public List<ClassInfo> GetModelList()
        {
            // Builds a list that starts with a placeholder entry whose Id is "0", followed by
            // every class in ClassID order. Only Id (the ClassID as a string) and ClassName are
            // set on each entry.
            List<ClassInfo> list = new List<ClassInfo>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassID,a.ClassName ");
            strSql.Append(" from ClassInfo a");
            strSql.Append(" order by a.ClassID");
            // Runs without a transaction and without the creator filter, so every user gets all
            // classes. With three classes stored, the list holds four entries.
            DataTable dt = SQLHelper.GetDataSet(strSql.ToString()).Tables[0];
            list.Add(new ClassInfo { Id = "0", ClassName = "请选择" });
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ClassInfo model = new ClassInfo();
                model.Id = dt.Rows[i]["ClassID"].ToString();
                model.ClassName = dt.Rows[i]["ClassName"].ToString();
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 获取导出的班级信息列表
        /// </summary>
        /// <param name="query">查询条件实体</param>
        /// <returns>DataTable</returns>
        public DataTable GetExportList(QueryInfo query)
        {
            // Export query: it returns only name, type and remark, without paging. Its conditions
            // are appended straight into strSql instead of going to Tools.GetPagerList.
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassName,a.ClassType,a.Remark ");
            strSql.Append(" from ClassInfo a");
            strSql.Append(" where 1=1 ");

            List<SqlParameter> ParmList = new List<SqlParameter>();
            // Applies the same key and creator filters as GetList; the ClassID exclusion is not
            // applied here.
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and a.ClassName like @Key");
                ParmList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!SessionInfo.IsAdmin)
            {
                strSql.Append(" and a.CreateUserID=@CreateUserID");
                ParmList.Add(new SqlParameter("@CreateUserID", SessionInfo.UserID));
            }
            // The sort column gets the a alias prefix. For example, "ClassName" with "asc" gives "
            // order by a.ClassName asc". An empty or rejected field sorts by a.ClassID.
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query.OrderField, query.OrderBy))
            {
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID ");
            }
            // ToArray passes the collected parameters; for an admin with no key the array is
            // empty.
            dt = SQLHelper.GetDataSet(strSql.ToString(), ParmList.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// 判断排序字段和排序方向是否合法
        /// </summary>
        private static bool IsSafeOrder(string field, string direction)
        {
            // Accepts a field that starts with a letter or underscore and continues with letters,
            // digits, underscores or dots, such as "a.ClassName". A field containing a space, such
            // as "Class Name", fails. The direction must be empty, or asc or desc in any case
            // after trimming. The field must not be null, since Regex.IsMatch throws on null
            // input, so both callers test IsNullOrEmpty first.
            return Regex.IsMatch(field, @"^[A-Za-z_][A-Za-z0-9_\.]*$")
                && (string.IsNullOrEmpty(direction) || Regex.IsMatch(direction.Trim(), "^(?i:asc|desc)$"));
        }
    }
}
