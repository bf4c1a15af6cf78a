using System.Data.SqlClient;
using Utility;

namespace DAL
{
    /// <summary>
    /// Opens a connection with a transaction that the BLL hands down as object and ends with Commit or
    /// Rollback, which also close the connection.
    /// </summary>
    public class Transaction
    {
        public object CreatTransaction()
        {
            return CreatTransaction(SQLHelper.ConnectionString);
        }

        public object CreatTransaction(string conn)
        {
            SqlConnection connection = new SqlConnection(conn);
            connection.Open();
            return connection.BeginTransaction();
        }

        public void Commit(object tran)
        {
            SqlTransaction transaction = (SqlTransaction)tran;
            SqlConnection connection = transaction.Connection;
            transaction.Commit();
            connection.Close();
        }

        public void Rollback(object tran)
        {
            SqlTransaction transaction = (SqlTransaction)tran;
            SqlConnection connection = transaction.Connection;
            if (connection != null)
            {
                transaction.Rollback();
                connection.Close();
            }
        }
    }
}
