/*
 * Reads and writes subject records in the SubjectInfo table with parameterized SQL. Methods taking
 * object tran cast it to SqlTransaction and pass it to SQLHelper, so a caller can group them in
 * one transaction. Update and both delete paths match only rows whose CreateUserID equals
 * SessionInfo.UserID. The deletes also never remove a subject named '班主任'. GetList pages through
 * Tools.GetPagerList and accepts a caller's sort column only after the private IsSafeOrder check.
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
    public class Subject
    {
        #region 获取课程列表
        /// <summary>
        /// 获取课程列表
        /// </summary>
        /// <param name="query">查询条件实体</param>
        /// <returns>数据集</returns>
        public DataTable GetList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            //查询的SQL语句
            StringBuilder strSql = new StringBuilder();
            // CreateDate is returned as stored, without the yyyy-mm-dd conversion used for class
            // lists.
            strSql.Append("select a.SubID,a.SubName,a.Remark,b.LoginID as CreateLoginID,a.CreateDate ");
            strSql.Append(" from SubjectInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            //查询条件
            string strWhere = " 1=1";
            // The where text starts as 1=1 so each optional condition can begin with and, while
            // values go only through ParmList.
            List<SqlParameter> ParmList = new List<SqlParameter>();
            // A non-empty SubID leaves that one subject out of the page, since the test is <>.
            if (!string.IsNullOrEmpty(query.SubID))
            {
                strWhere += " and a.SubID<>@SubID";
                ParmList.Add(new SqlParameter("@SubID", query.SubID));
            }
            if (!string.IsNullOrEmpty(query.Key))
            {
                strWhere += " and a.SubName like @Key";
                // The key becomes "%key%" for a contains match; % or _ inside it act as LIKE
                // wildcards.
                ParmList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // No SessionInfo filter is added, so every user pages through the same full list. The
            // default sort is SubID. A custom field replaces it only when IsSafeOrder accepts it
            // together with OrderBy; for example, "SubName" with "asc" gives "SubName asc".
            string orderString = "SubID";
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query.OrderField, query.OrderBy))
            {
                orderString = query.OrderField + " " + query.OrderBy;
            }
            //得到数据
            dt = Tools.GetPagerList(null ,strSql.ToString(), strWhere, ParmList, orderString, query.Limit, query.Page);
            return dt;
        }
        #endregion

        #region 根据课程名称判断课程是否已经存在===============================
        /// <summary>
        /// 根据课程名称判断课程是否已经存在
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="subName">课程名称</param>
        /// <returns>true=存在；false=不存在</returns>
        public bool Exists(object tran, string subName)
        {
            // Counts every subject with this exact name regardless of creator; any count other
            // than "0" returns true.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from SubjectInfo");
            strSql.Append(" where");

            strSql.Append(" SubName = @SubName");
            SqlParameter[] parameters = {

					new SqlParameter("@SubName", SqlDbType.VarChar,30)
			};
            parameters[0].Value = subName;


            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() == "0" ? false : true;
        }
        #endregion


        #region 根据课程Id判断课程是否在班级课程配置表里存在===============================
        /// <summary>
        /// 根据课程Id判断课程是否在班级课程配置表里存在
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="subId">课程Id</param>
        /// <returns>true=存在；false=不存在</returns>
        public bool ExistsClassSub(object tran, string subId)
        {
            // Reports whether any ClassSub row still refers to the subject. subId arrives as a
            // string but is bound to an Int parameter, so it must hold a whole number; text such
            // as "abc" fails when the command runs.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from ClassSub");
            strSql.Append(" where");

            strSql.Append(" SubID = @SubID");
            SqlParameter[] parameters = {

					new SqlParameter("@SubID", SqlDbType.Int,4)
			};
            parameters[0].Value = subId;


            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), parameters);
            return obj.ToString() == "0" ? false : true;
        }
        #endregion


        #region 添加课程===============================
        /// <summary>
        /// 添加课程
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="model">课程信息实体</param>
        /// <returns>true=添加成功；false=添加失败</returns>
        public bool Add(object tran, Model.SubjectInfo model)
        {
            // Inserts one SubjectInfo row; the new SubID is not read back, and GetSubID can find
            // it by name afterwards. @CreateDate is typed Date, so any time of day is dropped.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into SubjectInfo(");
            strSql.Append("SubName,Remark,CreateUserID,CreateDate");
            strSql.Append(") values (");
            strSql.Append("@SubName,@Remark,@CreateUserID,@CreateDate");
            strSql.Append(") ");

            SqlParameter[] parameters = {
					new SqlParameter("@SubName", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@CreateUserID", SqlDbType.Int,4),
                    new SqlParameter("@CreateDate",SqlDbType.Date,3)};
            parameters[0].Value = model.SubName;
            parameters[1].Value = model.Remark;
            parameters[2].Value = model.CreateUserID;
            parameters[3].Value = model.CreateDate;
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

        #region 修改课程===============================
        /// <summary>
        /// 修改课程
        /// </summary>
        /// <param name="tran">事物处理</param>
        /// <param name="model">课程信息实体</param>
        /// <returns>true=修改成功，false=修改失败</returns>
        public bool Update(object tran, Model.SubjectInfo model)
        {
            // Changes only name and remark. The where clause also matches CreateUserID against the
            // session user, so another user's subject yields 0 rows and false.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update SubjectInfo set ");

            strSql.Append("SubName=@SubName,");
            strSql.Append("Remark=@Remark");
            strSql.Append(" where SubID=@SubID and CreateUserID=@CreateUserID");

            SqlParameter[] parameters = {
					new SqlParameter("@SubID", SqlDbType.Int,4),
					new SqlParameter("@SubName", SqlDbType.VarChar,30),
					new SqlParameter("@Remark", SqlDbType.VarChar,50),
					new SqlParameter("@CreateUserID",SqlDbType.Int,4)};
            parameters[0].Value = model.SubID;
            parameters[1].Value = model.SubName;
            parameters[2].Value = model.Remark;
            parameters[3].Value = Convert.ToInt32(SessionInfo.UserID);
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


        /// <summary>
        /// Deletes one subject created by the session user. Because of the extra SubName condition,
        /// the subject named '班主任' is never removed here, even by its creator; that case returns
        /// false, just like a missing row.
        /// </summary>
        public bool Delete(object tran, int subId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from SubjectInfo ");
            strSql.Append(" where SubID=@SubID and CreateUserID=@CreateUserID");
            strSql.Append(" and SubName<>'班主任'");

            SqlParameter[] parameters = {
					new SqlParameter("@SubID", SqlDbType.Int,4),
                    new SqlParameter("@CreateUserID",SqlDbType.Int,4)};
            parameters[0].Value = subId;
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
        /// Deletes several subjects in one statement, outside any transaction. ids is a
        /// comma-separated list. ltrim(str(SubID)) turns the number into text without the leading
        /// padding that str adds, and both sides are wrapped in commas so only whole IDs match. For
        /// ids "3,12" the search string is ",3,12,": SubID 12 gives ",12," and matches, while SubID
        /// 1 gives ",1," and does not. Spaces stop a match, since "3, 12" contains ", 12," rather
        /// than ",12,".
        /// </summary>
        public bool BatchDeleteSubject(string ids)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from SubjectInfo ");
            strSql.Append(" where charindex(','+ltrim(str(SubID))+',',','+@IDS+',')>0 and CreateUserID=@CreateUserID");
            strSql.Append(" and SubName<>'班主任'");

            SqlParameter[] parameters = {
                    new SqlParameter("@IDS",ids),
                    new SqlParameter("@CreateUserID",Convert.ToInt32(SessionInfo.UserID))};
            int result = SQLHelper.ExecuteNonQuery(strSql.ToString(), parameters);
            // Returns true when at least one row was removed. IDs of other users' subjects, or of
            // '班主任', are skipped without error, so true does not mean every listed ID was deleted.
            return result > 0;
        }



        /// <summary>
        /// Returns null when no subject has this ID; otherwise maps the first row. CreateUserID and
        /// CreateDate must not be NULL, since their empty ToString would make the parse throw.
        /// </summary>
        public Model.SubjectInfo GetModel(object tran, int subId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select SubID,SubName,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from SubjectInfo");
            strSql.Append(" where SubID=@SubID");
            SqlParameter[] parameters = {
					new SqlParameter("@SubID", SqlDbType.Int,4)
			};
            parameters[0].Value = subId;
            Model.SubjectInfo model = new Model.SubjectInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.SubName = ds.Tables[0].Rows[0]["SubName"].ToString();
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
        /// Uses the same mapping, keyed by name. With duplicate names the first row returned is
        /// used, and no order by decides which one that is.
        /// </summary>
        public Model.SubjectInfo GetModelBySubName(object tran, string subName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select SubID,SubName,Remark,CreateUserID,CreateDate ");
            strSql.Append(" from SubjectInfo");
            strSql.Append(" where SubName=@SubName");
            SqlParameter[] parameters = {
					new SqlParameter("@SubName", SqlDbType.VarChar,30)
			};
            parameters[0].Value = subName;
            Model.SubjectInfo model = new Model.SubjectInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.SubID = int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
                model.SubName = ds.Tables[0].Rows[0]["SubName"].ToString();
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

        #region 获取最新课程信息===============================
        /// <summary>
        /// Returns the SubID for an exact name, or 0 when none exists; with duplicates it returns
        /// the first row's ID.
        /// </summary>
        public int GetSubID(object tran, string subName)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select SubID ");
            strSql.Append(" from SubjectInfo");
            strSql.Append(" where SubName=@SubName");
            SqlParameter[] parameters = {
					new SqlParameter("@SubName", SqlDbType.VarChar,30)
			};
            parameters[0].Value = subName;
            Model.SubjectInfo model = new Model.SubjectInfo();
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return int.Parse(ds.Tables[0].Rows[0]["SubID"].ToString());
            }
            else
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// 获取课程实体列表List<SubjectInfo>
        /// </summary>
        /// <returns></returns>
        public List<Model.SubjectInfo> GetModelList()
        {
            // Starts with a placeholder entry whose Id is "0", then adds every subject in SubID
            // order with only Id (the SubID as a string) and SubName set. Two stored subjects give
            // three entries, and no creator filter or transaction is used.
            List<Model.SubjectInfo> list = new List<Model.SubjectInfo>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.SubID,a.SubName ");
            strSql.Append(" from SubjectInfo a");
            strSql.Append(" order by a.SubID");
            DataTable dt = SQLHelper.GetDataSet(strSql.ToString()).Tables[0];
            list.Add(new SubjectInfo { Id = "0", SubName = "请选择" });
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                SubjectInfo model = new SubjectInfo();
                model.Id = dt.Rows[i]["SubID"].ToString();
                model.SubName = dt.Rows[i]["SubName"].ToString();
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 判断排序字段和排序方向是否合法
        /// </summary>
        private static bool IsSafeOrder(string field, string direction)
        {
            // Applies the same pattern check as for classes: the field must start with a letter or
            // underscore and contain only letters, digits, underscores and dots. The direction
            // must be empty, or asc or desc in any case once trimmed. Only the trimmed form is
            // tested; GetList appends OrderBy exactly as given.
            return Regex.IsMatch(field, @"^[A-Za-z_][A-Za-z0-9_\.]*$")
                && (string.IsNullOrEmpty(direction) || Regex.IsMatch(direction.Trim(), "^(?i:asc|desc)$"));
        }

    }
}
