/*
 * Runs the read-only statistics queries behind the class list: counts of classes, counts of
 * classes whose scoring is complete, a paged list, full export lists and an answer export. Whether
 * a class is complete comes from one subquery that recurs in most queries. It pairs every user of
 * the class with every subject of the class, left-joins ClassScore on class, subject and user, and
 * compares the total row count with the rows whose score has State=1. Each list method builds its
 * filter from a QueryInfo, binds the values as SqlParameters, and only splices sort text into the
 * SQL after IsSafeOrder accepts it.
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
    /// <summary>功能描述：班级查询信息DAL的扩展实现 </summary>
    /// <conceptualLink target="06da57c4-9cf8-41cf-8748-bdd68932ba3e" /> 
    public class ClassQry
    {
        /// <summary>功能描述：获取已评班级总数 </summary>
        /// <conceptualLink target="06da57c4-9cf8-41cf-8748-bdd68932ba3e" /> 
        public string ClassSubmi(object tran)
        {
            // Counts the classes where every user-subject pair has a State=1 score. For 3 users
            // and 2 subjects there are 6 pairs; with 6 scored pairs both counts are 6 and the
            // class is counted, with 4 it is not. A pair with several ClassScore rows adds one row
            // per score to both counts. A class with no users or no subjects gives 0=0, so it is
            // counted as complete.
            StringBuilder strSql = new StringBuilder();
            //应评全完成
            strSql.Append("select count(*) from ClassInfo a ");
            strSql.Append(" where (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");

            // The cast lets null through but throws InvalidCastException for any object that is
            // not a SqlTransaction, so callers must pass one of those two.
            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), new SqlParameter[0]);
            // count(*) always returns one row, so obj holds a value and the caller gets the number
            // as text, such as "12".
            return obj.ToString();
        }

        /// <summary>功能描述：获取班级总数 </summary>
        /// <conceptualLink target="06da57c4-9cf8-41cf-8748-bdd68932ba3e" /> 
        public string ClassCount(object tran)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(*) from ClassInfo a ");
            // "where 1=1" adds no condition, so every ClassInfo row is counted.
            strSql.Append(" where");
            strSql.Append(" 1=1");

            object obj = SQLHelper.ExecuteScalar((SqlTransaction)tran, strSql.ToString(), new SqlParameter[0]);
            return obj.ToString();
        }

        /// <summary>功能描述：获取数据列表(带自定义统计) </summary>
        /// <param name="query">查询对象</param>
        /// <conceptualLink target="06da57c4-9cf8-41cf-8748-bdd68932ba3e" /> 
        public DataTable GetList(QueryInfo query,bool regState)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // YingPing is the number of user-subject pairs (plus extra rows for pairs with several
            // scores). YiPing is the number of those rows with State=1. AvgSco averages Score over
            // the State=1 rows, gives 0 when there are none, rounds to two decimals and turns the
            // result into fixed-length char text.
            strSql.Append("select a.ClassID,a.ClassName,a.ClassType,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(cast(isnull(avg(a4.Score),0) as dec(18,2)) as char) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            // The left join keeps classes whose CreateUserID has no UserInfo row; their
            // CreateLoginID is null.
            strSql.Append(" from ClassInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            // The filter stays apart from the select text and goes to the pager on its own;
            // starting with "1=1" lets each later condition begin with " and".
            string filterSql = " 1=1";
            List<SqlParameter> parList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                filterSql += " and a.ClassName like @Key";
                // The key is wrapped in % for a contains match, so "math" is bound as "%math%".
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            // The literal value "请选择" is treated like an empty KeyName, so no ClassType filter is
            // added for it.
            if (!string.IsNullOrEmpty(query.KeyName)&&query.KeyName != "请选择")
            {
                filterSql += " and a.ClassType=@KeyName";
                parList.Add(new SqlParameter("@KeyName", query.KeyName));
            }
            // "已完成" keeps classes whose two counts are equal, which includes classes with no users
            // or subjects. "未完成" keeps classes with fewer State=1 rows than pairs. Any other State
            // value adds no condition.
            if (!string.IsNullOrEmpty(query.State) && query.State == "已完成")
            {
                filterSql += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }
            if (!string.IsNullOrEmpty(query.State) && query.State == "未完成")
            {
                filterSql += " and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)";
            }
            // When regState is false, "1=2" leaves the filter true for no row, so the result has
            // its columns but no rows.
            if (!regState)
            {
                filterSql += " and 1=2";
            }
            // The default sort is ClassID. A custom sort is the field followed by OrderBy, which
            // may be empty. The field has no "a." prefix, so it must be a name the paged query can
            // resolve.
            string orderField = "ClassID";
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                orderField = query.OrderField + " " + query.OrderBy;
            }
            // Paging uses query.Limit and query.Page. The connection argument is null, so this
            // call is not tied to a transaction.
            dt = Tools.GetPagerList(null, strSql.ToString(), filterSql, parList, orderField, query.Limit, query.Page);
            return dt;
        }

        /// <summary>
        /// Uses the same columns and filters as GetList without ClassID and without paging. AvgSco
        /// stays a decimal here instead of text, and the conditions go straight onto the "where
        /// 1=1" of the main SQL.
        /// </summary>
        public DataTable GetExportList(QueryInfo query, bool regState)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select a.ClassName,a.ClassType,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID) as YingPing,(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as YiPing,(select cast(isnull(avg(a4.Score),0) as dec(18,2)) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1) as AvgSco,b.LoginID as CreateLoginID ");
            strSql.Append(" from ClassInfo a left join UserInfo b on a.CreateUserID=b.UserID");
            strSql.Append(" where 1=1 ");
            List<SqlParameter> parList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and a.ClassName like @Key");
                parList.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            if (!string.IsNullOrEmpty(query.KeyName)&&query.KeyName!="请选择")
            {
                strSql.Append(" and a.ClassType=@KeyName");
                parList.Add(new SqlParameter("@KeyName", query.KeyName));
            }
            if (!string.IsNullOrEmpty(query.State) && query.State == "已完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)=(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }
            if (!string.IsNullOrEmpty(query.State) && query.State == "未完成")
            {
                strSql.Append(" and (select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID)>(select count(*) from (select a1.ClassID,a1.UserID,a2.SubID from ClassUser a1,ClassSub a2 where a1.ClassID=a2.ClassID and a1.ClassID=a.ClassID) a3 left join ClassScore a4 on a3.ClassID=a4.ClassID and a3.SubID=a4.SubID and a3.UserID=a4.UserID where a4.State=1)");
            }
            if (!regState)
            {
                strSql.Append(" and 1=2");
            }
            //构造排序条件
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                // The accepted field is used without a table prefix, while the default sort names
                // a.ClassID.
                strSql.Append(" order by " + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.ClassID ");
            }
            // Tables[0] is the only result set of this single select.
            dt = SQLHelper.GetDataSet(strSql.ToString(), parList.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// Exports one row per UserAnswer row of the class, joined to its subject, teacher,
        /// answering user and the TempInfo row holding the question text and four options.
        /// </summary>
        public DataTable GetExportAnswer(string classId,bool regState)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Each UserOptN that is empty stays empty, and any other value is replaced by its
            // option label. The labels of the chosen options are joined in order 1 to 4. The next
            // unnamed column adds UserSco1 through UserSco4; in SQL a null in any of them makes
            // the sum null.
            strSql.Append("select c.SubName,d.TeachName,e.LoginID,f.TitleText,f.Opt1,f.Opt2,f.Opt3,f.Opt4,(case when a.UserOpt1='' then a.UserOpt1 else '选项一' end)+(case when a.UserOpt2='' then a.UserOpt2 else '选项二' end)+(case when a.UserOpt3='' then a.UserOpt3 else '选项三' end)+(case when a.UserOpt4='' then a.UserOpt4 else '选项四' end),a.UserSco1+a.UserSco2+a.UserSco3+a.UserSco4,a.UserAdvice ");
            strSql.Append(" from UserAnswer a,ClassSub b,SubjectInfo c,TeachInfo d,UserInfo e,TempInfo f");
            strSql.Append(" where a.ClassID=b.ClassID and a.SubID=b.SubID and b.SubID=c.SubID and b.TeachID=d.TeachID and a.UserID=e.UserID and a.TempID=f.TempID");
            List<SqlParameter> parList = new List<SqlParameter>();
            // An empty classId adds no class condition, so answers of all classes are exported.
            if (!string.IsNullOrEmpty(classId))
            {
                strSql.Append(" and a.ClassID=@ClassID");
                parList.Add(new SqlParameter("@ClassID", classId));
            }
            if (!regState)
            {
                strSql.Append(" and 1=2");
            }
            // Sorting by subject, then user, then template groups each user's answers per subject.
            strSql.Append(" order by a.SubID,a.UserID,a.TempID");
            dt = SQLHelper.GetDataSet(strSql.ToString(), parList.ToArray()).Tables[0];
            return dt;
        }


        /// <summary>功能描述：获取数据列表(带自定义统计) </summary>
        /// <param name="query">查询对象</param>
        /// <conceptualLink target="06da57c4-9cf8-41cf-8748-bdd68932ba3e" /> 
        public DataTable GetUserList(QueryInfo query)
        {
            DataTable dt = new DataTable();
            StringBuilder strSql = new StringBuilder();
            // Lists every user-subject pair of one class with its teacher and login, plus the
            // matching ClassScore row. Pairs without a score get null ScoreID and Score. Score
            // becomes two-decimal fixed-length char text.
            strSql.Append("select a.ClassID,a.ClassName,a.ClassType,a.SubID,a.SubName,a.TeachID,a.TeachName,a.UserID,a.LoginID,b.ScoreID,cast(cast(b.Score as dec(18,2)) as char) as Score ");
            // The class filter sits inside the derived table a, so only that class's pairs reach
            // the left join with ClassScore.
            strSql.Append(" from (select a1.ClassID,a3.ClassName,a3.ClassType,a2.SubID,a4.SubName,a5.TeachID,a5.TeachName,a1.UserID,a6.LoginID from ClassUser a1,ClassSub a2,ClassInfo a3,SubjectInfo a4,TeachInfo a5,UserInfo a6 where a1.ClassID=a2.ClassID and a2.ClassID=a3.ClassID and a2.SubID=a4.SubID and a2.TeachID=a5.TeachID and a1.UserID=a6.UserID and a1.ClassID=@ClassID) a left join ClassScore b on a.ClassID=b.ClassID and a.SubID=b.SubID and a.UserID=b.UserID");
            strSql.Append(" where 1=1");
            List<SqlParameter> parList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.ClassID))
            {
                parList.Add(new SqlParameter("@ClassID", query.ClassID));
            }
            //构造排序条件
            if (!string.IsNullOrEmpty(query.OrderField) && IsSafeOrder(query))
            {
                // The "a." prefix limits the sort to columns of the derived table, such as SubName
                // or LoginID.
                strSql.Append(" order by a." + query.OrderField + " " + query.OrderBy);
            }
            else
            {
                strSql.Append(" order by a.SubID,a.UserID");
            }
            dt = SQLHelper.GetDataSet(strSql.ToString(), parList.ToArray()).Tables[0];
            return dt;
        }

        /// <summary>
        /// OrderField and OrderBy are spliced into SQL text instead of bound, so only these forms
        /// are let through. The field must be one or more word characters, such as "ClassName". The
        /// direction must be empty, "asc" or "desc" in any letter case. "ClassName desc" as a field
        /// fails because of the space. Callers test IsNullOrEmpty first, since Regex.IsMatch throws
        /// on a null input.
        /// </summary>
        private static bool IsSafeOrder(QueryInfo query)
        {
            return Regex.IsMatch(query.OrderField, @"^\w+$")
                && (string.IsNullOrEmpty(query.OrderBy) || Regex.IsMatch(query.OrderBy, @"^(asc|desc)$", RegexOptions.IgnoreCase));
        }
    }
}
