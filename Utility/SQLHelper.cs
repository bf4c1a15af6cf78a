/*
 * Every public overload funnels into Run, passing a delegate that runs the command as a non-query,
 * a scalar or a DataSet fill; overloads without a transaction pass null. With a transaction, the
 * statement runs on that transaction's connection, which stays open for the caller. Without one,
 * each call opens a new connection from the configured string and closes it afterwards.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Utility
{
    /// <summary>
    /// Runs T-SQL against the database named by the "ConnectionString" entry of the configuration.
    /// A null transaction runs the statement on its own connection.
    /// </summary>
    public static class SQLHelper
    {
        /// <summary>
        /// The configuration is read again on each call, so an entry added to ConfigurationManager
        /// at runtime is used.
        /// </summary>
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString; }
        }

        public static int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            return ExecuteNonQuery(null, sql, parameters);
        }

        public static int ExecuteNonQuery(SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            return Run(tran, sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        public static object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            return ExecuteScalar(null, sql, parameters);
        }

        public static object ExecuteScalar(SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            return Run(tran, sql, parameters, cmd => cmd.ExecuteScalar());
        }

        public static DataSet GetDataSet(string sql, params SqlParameter[] parameters)
        {
            return GetDataSet(null, sql, parameters);
        }

        public static DataSet GetDataSet(SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            return Run(tran, sql, parameters, cmd =>
            {
                DataSet ds = new DataSet();
                // Each result set of a batch becomes its own table in order, so a two-statement
                // batch fills Tables[0] and Tables[1].
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            });
        }

        private static T Run<T>(SqlTransaction tran, string sql, SqlParameter[] parameters, Func<SqlCommand, T> action)
        {
            SqlConnection conn = tran != null ? tran.Connection : new SqlConnection(ConnectionString);
            try
            {
                // A transaction's connection is usually already open, and opening an open
                // connection throws.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
                {
                    // A null params array counts as no parameters.
                    foreach (SqlParameter parameter in parameters ?? new SqlParameter[0])
                    {
                        // SqlClient leaves a parameter whose Value is null unsent, while DBNull
                        // sends SQL NULL; this changes the caller's parameter object.
                        if (parameter.Value == null)
                        {
                            parameter.Value = DBNull.Value;
                        }
                        cmd.Parameters.Add(parameter);
                    }
                    try
                    {
                        return action(cmd);
                    }
                    finally
                    {
                        // A parameter belongs to one command at a time; the pager runs the same list twice.
                        cmd.Parameters.Clear();
                    }
                }
            }
            finally
            {
                // Only a connection opened here is closed; a transaction's connection must stay
                // open for its later statements and commit.
                if (tran == null)
                {
                    conn.Close();
                }
            }
        }
    }
}
