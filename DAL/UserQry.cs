/*
 * Reports each student's evaluation progress. For each UserInfo row it pairs the user's ClassUser
 * memberships with the subjects of those classes in ClassSub, left joins each pair to ClassScore,
 * and treats the user as finished when every pair has a score row in State 1. The counters, the
 * paged list, the export and the completion filters repeat these correlated subqueries keyed on
 * a1.UserID=a.UserID. Filter values travel as SqlParameters, while the sort text is concatenated
 * only after IsSafeOrder accepts it.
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
    /// Has no fields; every method builds its own command text and parameters, so calls share
    /// nothing.
    /// </summary>
    public class UserQry
    {
        #region    数量计算
        /// <summary>
        /// Every UserInfo row is tested. A user in one class with three subjects and two State 1
        /// scores compares 3=2 and is left out. A user in no class compares 0=0 and is counted.
        /// </summary>
        public string UserSubmi(object tran)
        {
            StringBuilder strSql=new StringBuilder();
            strSql.Append("select count(*) from UserInfo a ");
            strSql.Append(" where (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            // The cast requires tran to be a SqlTransaction; any other type throws before the
            // query runs.
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran,strSql.ToString());
            // The count is returned as text, for example "12", so callers must parse it before
            // doing arithmetic.
            return obj.ToString();
        }
        /// <summary>
        /// Counts all UserInfo rows, with the same transaction handling and string result as
        /// UserSubmi.
        /// </summary>
        public string UserCount(object tran)
        {
            StringBuilder strSql=new StringBuilder();
            strSql.Append("select count(*) from UserInfo a ");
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

            StringBuilder strSql=new StringBuilder();
            // YingPing is the user's pair count and YiPing the State 1 count. AvgSco is the State
            // 1 average as two-decimal text, with 0 when there is none. CreateLoginID comes from a
            // second UserInfo alias b.
            strSql.Append("select a.UserID,a.LoginID,a.UserName,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(cast(isnull(avg(a4.Score),0) as dec(18,2)) as char) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            // UserInfo is joined to itself; the left join keeps users whose creator is missing,
            // with CreateLoginID NULL.
            strSql.Append(" from UserInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            string sqlWhere = " 1=1";
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (!(string.IsNullOrEmpty(query.Key)))
            {
                // The parentheses keep the or inside this one condition; without them, a LoginID
                // match would bypass the class, state and regState conditions appended after it.
                sqlWhere += " and (a.LoginID like @Key";
                sqlWhere += " or a.UserName like @Key)";
                // One @Key parameter serves both LIKE tests, and its value is wrapped in % for a
                // substring match.
                lstParam.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // Restricts the rows to members of the given class via ClassUser; "0" or an empty
            // value means any class.
            if (!(string.IsNullOrEmpty(query.ClassID)) && query.ClassID != "0")
            {
                sqlWhere += " and exists(select UserID from ClassUser where ClassID=@ClassID and UserID=a.UserID)";
                lstParam.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            // This is the same completion test as UserSubmi, so a user with no class subjects
            // satisfies it.
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "已完成")
            {
                sqlWhere += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }
            // The strict greater-than holds only when some pair lacks a State 1 score, so users
            // with no pairs never appear here.
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "未完成")
            {
                sqlWhere += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }           

            // A false regState appends 1=2, so the paged query matches nothing.
            if (!regState)
            {
                sqlWhere += " and 1=2";
            }

            // UserID is the default sort, and a validated caller order replaces it whole, without
            // a table prefix.
            string orderField = "UserID";
            if (IsSafeOrder(query))
            {
                orderField = query.OrderField + " " + query.OrderBy;
            }
            // The where clause and parameters go to Tools.GetPagerList separately from the select
            // text, with query.Limit and query.Page; null is passed as its first argument.
            dt = Tools.GetPagerList(null, strSql.ToString(), sqlWhere, lstParam, orderField, query.Limit, query.Page);

            return dt;

        }
        //得到评分表导出
        public DataTable GetExportList(QueryInfo query, bool regState)
        {
            DataTable dt = new DataTable();

            // This is the export variant: it has no UserID column, appends its conditions directly
            // to strSql, skips paging, and keeps AvgSco as dec(18,2) rather than text.
            StringBuilder strSql=new StringBuilder();
            strSql.Append("select a.LoginID,a.UserName,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(isnull(avg(a4.Score),0) as dec(18,2)) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            strSql.Append(" from UserInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            strSql.Append(" where 1=1 ");

            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (!(string.IsNullOrEmpty(query.Key)))
            {
                strSql.Append(" and (a.LoginID like @Key");
                strSql.Append(" or a.UserName like @Key)");
                lstParam.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!(string.IsNullOrEmpty(query.ClassID)) && query.ClassID != "0")
            {
                strSql.Append(" and exists(select UserID from ClassUser where ClassID=@ClassID and UserID=a.UserID)");
                lstParam.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "已完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }
            if (!(string.IsNullOrEmpty(query.State)) && query.State == "未完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.UserID=a.UserID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }

            if (!regState)
            {
                strSql.Append(" and 1=2");
            }

            // The field is passed without a table prefix, as in the list, so the computed columns sort too.
            if (IsSafeOrder(query))
            {
                strSql.Append(" order by " + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.UserID ");
            }

            // The first table of the returned data set is the whole export.
            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }
        //得到题目答案导出
        public DataTable GetExportAnswer(String userId,bool regState)
        {
            DataTable dt = new DataTable();

            StringBuilder strSql=new StringBuilder();
            // Lists the answer rows for the user's class subjects, with the teacher's name from
            // TeachInfo. The option column joins the labels of each UserOpt that is not ''; for
            // example, only UserOpt2 and UserOpt4 filled gives the second and fourth labels, and a
            // NULL UserOpt also yields its label. The score column sums UserSco1 to UserSco4 and
            // is NULL if any of them is NULL.
            strSql.Append("select c.ClassName,d.SubName,e.TeachName,f.TitleText,f.Opt1,f.Opt2,f.Opt3,f.Opt4,(case when a.UserOpt1='' then a.UserOpt1 else '选项一' end)+(case when a.UserOpt2='' then a.UserOpt2 else '选项二' end)+(case when a.UserOpt3='' then a.UserOpt3 else '选项三' end)+(case when a.UserOpt4='' then a.UserOpt4 else '选项四' end),a.UserSco1+a.UserSco2+a.UserSco3+a.UserSco4,a.UserAdvice ");
            strSql.Append(" from UserAnswer a,ClassSub b,ClassInfo c,SubjectInfo d,TeachInfo e,TempInfo f");
            // All joins are inner, so an answer loses its row if its class subject, class,
            // subject, teacher or template record is missing.
            strSql.Append(" where a.ClassID=b.ClassID and a.SubID=b.SubID and b.ClassID=c.ClassID and b.SubID=d.SubID and b.TeachID=e.TeachID and a.TempID=f.TempID");

            List<SqlParameter> lstParam = new List<SqlParameter>();
            // With an empty userId no user condition is added, and answers from every user are
            // returned.
            if (!(string.IsNullOrEmpty(userId)))
            {
                strSql.Append(" and a.UserID=@UserID");
                lstParam.Add(new SqlParameter("@UserID", userId));
            }

            if (!regState)
            {
                strSql.Append(" and 1=2");
            }
            // Rows sort by class, subject and template only; UserID is not part of the order.
            strSql.Append(" order by a.ClassID,a.SubID,a.TempID");

            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }
        //根据学员编号获取班级评分情况
        public DataTable GetSubList(QueryInfo query)
        {
            DataTable dt = new DataTable();

            StringBuilder strSql=new StringBuilder();
            // Returns one row per class subject of the user, with the teacher's name and the
            // user's login. ScoreID and Score come from the left-joined ClassScore and are NULL
            // when the pair has no score.
            strSql.Append("select a.ClassID,a.ClassName,a.ClassType,a.SubID,a.SubName,a.TeachID,a.TeachName,a.UserID,a.LoginID,b.ScoreID,cast(cast(b.Score as dec(18,2)) as char) as Score ");
            // @UserID is referenced inside the derived table whatever value query.UserID has;
            // without one it is NULL and the list is empty.
            strSql.Append(" from (select a1.ClassID,a3.ClassName,a3.ClassType,a2.SubID,a4.SubName,a5.TeachID,a5.TeachName,a1.UserID,a6.LoginID from ClassUser a1,ClassSub a2,ClassInfo a3,SubjectInfo a4,TeachInfo a5,UserInfo a6 where a1.ClassID=a2.ClassID and a2.ClassID=a3.ClassID and a2.SubID=a4.SubID and a2.TeachID=a5.TeachID and a1.UserID=a6.UserID and a1.UserID=@UserID) a left join ClassScore b on a.ClassID=b.ClassID and a.SubID=b.SubID and a.UserID=b.UserID");
            strSql.Append(" where 1=1");

            List<SqlParameter> lstParam = new List<SqlParameter>();         
            if (!(string.IsNullOrEmpty(query.UserID)))
            {
                lstParam.Add(new SqlParameter("@UserID", query.UserID));
            }
            else
            {
                // DBNull.Value keeps @UserID declared when query.UserID is empty; leaving it out
                // would make SQL Server reject the undeclared variable.
                lstParam.Add(new SqlParameter("@UserID", DBNull.Value));
            }
            if (IsSafeOrder(query))
            {
                // The caller's field gets the a. prefix, so it has to be a column of the derived
                // table a.
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID,a.SubID");
            }

            dt = SQLHelper.GetDataSet(strSql.ToString(), lstParam.ToArray()).Tables[0];

            return dt;

        }

        //排序字段只允许字母、数字和下划线,排序方向只允许asc或desc
        private static bool IsSafeOrder(QueryInfo query)
        {
            // Without a field, the caller's order is ignored and each method falls back to its
            // default.
            if (string.IsNullOrEmpty(query.OrderField)) return false;
            foreach (char ch in query.OrderField)
            {
                // Any character outside letters, digits and underscore, such as a space, dot or
                // comma, rejects the order; IsLetterOrDigit also accepts non-ASCII letters.
                if (!char.IsLetterOrDigit(ch) && ch != '_') return false;
            }
            // A null OrderBy is treated as empty and accepted. The check ignores case and
            // surrounding spaces, so "Desc " passes, even though callers append the untrimmed
            // value.
            string orderBy = query.OrderBy == null ? "" : query.OrderBy.Trim();
            return orderBy.Length == 0 || string.Equals(orderBy, "asc", StringComparison.OrdinalIgnoreCase) || string.Equals(orderBy, "desc", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
