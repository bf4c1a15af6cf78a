/*
 * Reports each teacher's evaluation progress from SQL Server. For each TeachInfo row it builds the
 * student-subject pairs the teacher covers (ClassUser joined to ClassSub on ClassID), left joins
 * them to ClassScore, and compares the number of pairs with the number scored in State 1. The
 * counters, the paged list, the export and the completion filters all repeat these correlated
 * subqueries, so changing the completion rule means editing every copy. GetList pages through
 * Tools.GetPagerList; the export and detail queries call SQLHelper.GetDataSet and take its first
 * table.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Has no fields: each method builds its own SQL and parameter list, so calls share no state
    /// and may run in any order.
    /// </summary>
    public class TeachQry
    {
        #region    数量计算
        /// <summary>
        /// Counts the teachers whose evaluation is complete and returns the scalar as text, for
        /// example "3".
        /// </summary>
        public string TeachSubmi(object tran)
        {
            StringBuilder strSql=new StringBuilder();
            strSql.Append("select count(*) from TeachInfo a ");
            // A pair with no ClassScore row survives the left join with a NULL State, so the left
            // count includes it and where a4.State=1 drops it from the right. For example, 10
            // pairs with 9 State 1 scores compares 10=9 and the teacher is not counted. A teacher
            // with no pairs compares 0=0 and is counted as complete.
            strSql.Append(" where (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            // tran is typed object but is cast to SqlTransaction, so an argument of any other type
            // throws InvalidCastException before the query runs.
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran,strSql.ToString());
            return obj.ToString();
        }

        /// <summary>
        /// Counts every TeachInfo row, since 1=1 is its only condition, and returns the count as a
        /// string in the same form as TeachSubmi.
        /// </summary>
        public string TeachCount(object tran)
        {
            StringBuilder strSql=new StringBuilder();
            strSql.Append("select count(*) from TeachInfo a ");
            strSql.Append(" where");
            strSql.Append(" 1=1");
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran,strSql.ToString());
            return obj.ToString();
        }
        #endregion

        #region    查询列表

        //得到评分表
        public DataTable GetList(QueryInfo query, bool regState)
        {
            DataTable dt = new DataTable();

            // The select and from go into strSql, while the conditions collect in sqlWhere, so
            // Tools.GetPagerList receives them apart along with the order, query.Limit and
            // query.Page.
            StringBuilder strSql=new StringBuilder();
            // YingPing counts all of the teacher's pairs and YiPing only those with State 1.
            // AvgSco averages the State 1 scores, with 0 when there are none, rounded to dec(18,2)
            // and cast to char. For example, scores 80 and 90 give 85.00 as text.
            strSql.Append("select a.TeachID,a.TeachName,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(cast(isnull(avg(a4.Score),0) as dec(18,2)) as char) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            // Because the creator is left joined, a teacher whose CreateUserID matches no user
            // still appears, with a NULL CreateLoginID.
            strSql.Append(" from TeachInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            string sqlWhere = " 1=1";
            List<SqlParameter> lstParam = new List<SqlParameter>();
            // The key is wrapped as %key% for a substring match on TeachName; any % or _ it
            // contains keeps its LIKE meaning.
            if (!(string.IsNullOrEmpty(query.Key)))
            {
                sqlWhere += " and a.TeachName like @Key";
                lstParam.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // A ClassID of "0" counts as no filter; any other value keeps only teachers that have
            // a ClassSub row for that class.
            if (!(string.IsNullOrEmpty(query.ClassID)) && query.ClassID != "0")
            {
                sqlWhere += " and exists(select TeachID from ClassSub where ClassID=@ClassID and TeachID=a.TeachID)";
                lstParam.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            // This is the same equality test TeachSubmi uses, so teachers with no pairs pass it as
            // well.
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "已完成")
            {
                sqlWhere += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }
            // The strict greater-than test keeps only teachers with at least one pair lacking a
            // State 1 score. A State value other than these two adds no condition.
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "未完成")
            {
                sqlWhere += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }           

            // When regState is false, 1=2 is appended, so the query still runs but matches no
            // teacher.
            if (!regState)
            {
                sqlWhere += " and 1=2";
            }

            // TeachID is the fallback sort. A validated caller order replaces it whole; for
            // example AvgSco with desc gives "AvgSco desc", and an empty direction leaves only a
            // trailing space.
            string orderField = "TeachID";
            if (IsSafeOrder(query))
            {
                orderField = query.OrderField + " " + query.OrderBy;
            }
            dt = Tools.GetPagerList(null, strSql.ToString(), sqlWhere, lstParam, orderField, query.Limit, query.Page);

            return dt;

        }
        //得到评分表导出
        public DataTable GetExportList(QueryInfo query, bool regState)
        {
            DataTable dt = new DataTable();

            // Uses the same filters and columns as GetList minus TeachID, but without paging: the
            // conditions are appended straight to strSql and every matching row is returned.
            StringBuilder strSql=new StringBuilder();
            // Unlike GetList, AvgSco stays a dec(18,2) number here instead of being cast to char.
            strSql.Append("select a.TeachName,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(isnull(avg(a4.Score),0) as dec(18,2)) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            strSql.Append(" from TeachInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            strSql.Append(" where 1=1 ");

            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (!(string.IsNullOrEmpty(query.Key)))
            {
                strSql.Append(" and a.TeachName like @Key");
                lstParam.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!(string.IsNullOrEmpty(query.ClassID)) && query.ClassID != "0")
            {
                strSql.Append(" and exists(select TeachID from ClassSub where ClassID=@ClassID and TeachID=a.TeachID)");
                lstParam.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "已完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "未完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a2.TeachID=a.TeachID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }

            if (!regState)
            {
                strSql.Append(" and 1=2");
            }

            // The field is passed without a table prefix, as in the list, so the computed columns sort
            // too. For example, TeachName desc becomes "order by TeachName desc".
            if (IsSafeOrder(query))
            {
                strSql.Append(" order by " + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.TeachID ");
            }

            // Only the first table of the data set is returned; the parameter array is empty when
            // no filter was set.
            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }
        //得到题目答案导出
        public DataTable GetExportAnswer(String teachId,bool regState)
        {
            DataTable dt = new DataTable();

            StringBuilder strSql=new StringBuilder();
            // Each CASE maps a non-empty UserOpt to its option label and an empty one to ''. The
            // four results are concatenated, so only UserOpt1 and UserOpt3 filled gives the first
            // and third labels. A NULL UserOpt is not equal to '' and also yields its label. The
            // next column sums UserSco1 to UserSco4 and is NULL if any of them is NULL. Neither
            // computed column has an alias.
            strSql.Append("select c.ClassName,d.SubName,e.LoginID,f.TitleText,f.Opt1,f.Opt2,f.Opt3,f.Opt4,(case when a.UserOpt1='' then a.UserOpt1 else '选项一' end)+(case when a.UserOpt2='' then a.UserOpt2 else '选项二' end)+(case when a.UserOpt3='' then a.UserOpt3 else '选项三' end)+(case when a.UserOpt4='' then a.UserOpt4 else '选项四' end),a.UserSco1+a.UserSco2+a.UserSco3+a.UserSco4,a.UserAdvice ");
            strSql.Append(" from UserAnswer a,ClassSub b,ClassInfo c,SubjectInfo d,UserInfo e,TempInfo f");
            // Every join is inner, so an answer drops out if its class subject, class, subject,
            // user or template row is missing.
            strSql.Append(" where a.ClassID=b.ClassID and a.SubID=b.SubID and b.ClassID=c.ClassID and b.SubID=d.SubID and a.UserID=e.UserID and a.TempID=f.TempID");

            List<SqlParameter> lstParam = new List<SqlParameter>();
            // An empty teachId adds no teacher condition, so answers for all teachers are
            // returned.
            if (!(string.IsNullOrEmpty(teachId)))
            {
                strSql.Append(" and b.TeachID=@TeachID");
                lstParam.Add(new SqlParameter("@TeachID", teachId));
            }

            if (!regState)
            {
                strSql.Append(" and 1=2");
            }
            // Sorting by class, subject and student before template keeps each student's answers
            // together.
            strSql.Append(" order by a.ClassID,a.SubID,a.UserID,a.TempID");

            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }
        //根据老师编号获取班级评分情况
        public DataTable GetUserList(QueryInfo query)
        {
            DataTable dt = new DataTable();

            StringBuilder strSql=new StringBuilder();
            // Returns one row per student-subject pair in the teacher's classes. ScoreID and Score
            // come from the left-joined ClassScore and are NULL for a pair that has no score yet.
            strSql.Append("select a.ClassID,a.ClassName,a.ClassType,a.SubID,a.SubName,a.TeachID,a.TeachName,a.UserID,a.LoginID,b.ScoreID,cast(cast(b.Score as dec(18,2)) as char) as Score ");
            // @TeachID is referenced here whatever value query.TeachID has; without one it is NULL
            // and the list is empty.
            strSql.Append(" from (select a1.ClassID,a3.ClassName,a3.ClassType,a2.SubID,a4.SubName,a5.TeachID,a5.TeachName,a1.UserID,a6.LoginID from ClassUser a1,ClassSub a2,ClassInfo a3,SubjectInfo a4,TeachInfo a5,UserInfo a6 where a1.ClassID=a2.ClassID and a2.ClassID=a3.ClassID and a2.SubID=a4.SubID and a2.TeachID=a5.TeachID and a1.UserID=a6.UserID and a2.TeachID=@TeachID) a left join ClassScore b on a.ClassID=b.ClassID and a.SubID=b.SubID and a.UserID=b.UserID");
            strSql.Append(" where 1=1");

            List<SqlParameter> lstParam = new List<SqlParameter>();         
            if (!(string.IsNullOrEmpty(query.TeachID)))
            {
                lstParam.Add(new SqlParameter("@TeachID", query.TeachID));
            }
            else
            {
                // Without this entry @TeachID would be an undeclared variable and SQL Server would
                // reject the command.
                lstParam.Add(new SqlParameter("@TeachID", DBNull.Value));
            }
            if (IsSafeOrder(query))
            {
                // The caller's field gets the a. prefix, so it has to name a column of the derived
                // table a.
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID,a.SubID,a.UserID");
            }

            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }

        //排序字段只允许字母、数字和下划线,排序方向只允许asc或desc
        private static bool IsSafeOrder(QueryInfo query)
        {
            // With no field, the caller's order is rejected and each method falls back to its own
            // default order.
            if (string.IsNullOrEmpty(query.OrderField)) return false;
            foreach (char ch in query.OrderField)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit. A dot fails, so
                // "a.TeachName" is rejected, and callers add a prefix themselves where one is
                // needed.
                if (!char.IsLetterOrDigit(ch) && ch != '_') return false;
            }
            // The direction is trimmed only for this check, while callers concatenate the
            // untrimmed query.OrderBy. A null direction passes, and so does " DESC ".
            string orderBy = query.OrderBy == null ? "" : query.OrderBy.Trim();
            return orderBy.Length == 0 || string.Equals(orderBy, "asc", StringComparison.OrdinalIgnoreCase) || string.Equals(orderBy, "desc", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
