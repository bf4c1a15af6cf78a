using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Utility
{
    public static class Tools
    {
        /// <summary>
        /// Runs sql with the bare condition where, sorted by order, and returns page number page of limit
        /// rows (all rows when limit or page is not positive). Its DataSet also holds the table
        /// Page_TotalCount with the number of matching rows at [0][0].
        /// </summary>
        public static DataTable GetPagerList(SqlTransaction tran, string sql, string where, List<SqlParameter> parameters, string order, int limit, int page)
        {
            string body = sql + " where " + where;
            string pageSql = body + " order by " + order;
            if (limit > 0 && page > 0)
            {
                pageSql += " offset " + ((page - 1) * limit) + " rows fetch next " + limit + " rows only";
            }
            string countSql = "select count(1)" + body.Substring(TopLevelFrom(sql));
            DataSet ds = SQLHelper.GetDataSet(tran, pageSql + ";" + countSql, parameters.ToArray());
            ds.Tables[1].TableName = "Page_TotalCount";
            return ds.Tables[0];
        }

        /// <summary>Where the outer query's from clause begins, past the parentheses of sub-queries.</summary>
        private static int TopLevelFrom(string sql)
        {
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && i + 5 < sql.Length && char.IsWhiteSpace(c) && string.Compare(sql, i + 1, "from", 0, 4, true) == 0 && char.IsWhiteSpace(sql[i + 5]))
                {
                    return i;
                }
            }
            throw new ArgumentException("no from clause: " + sql);
        }
    }
}
