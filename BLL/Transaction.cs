/*
 * Wraps DAL.Transaction and passes its transaction object around without looking inside it. A
 * caller creates the object, passes it to data methods, and then gives the same object to Commit
 * or Rollback, as Role.DeleteRole and RoleMenu.SetRoleMenu do.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace BLL
{
    public class Transaction
    {
        /// <summary>
        /// Each wrapper instance has its own DAL transaction helper. A transaction object should be
        /// committed or rolled back through the wrapper that created it.
        /// </summary>
        private readonly DAL.Transaction _itran = new DAL.Transaction();

        public Transaction()
        { }

        #region  成员方法
        /// <summary>
        /// 建立事务
        /// </summary>
        /// <returns></returns>
        public object CreatTransaction()
        {
            return _itran.CreatTransaction();
        }

        /// <summary>
        /// 建立事务
        /// </summary>
        /// <param name="conn">数据库连接串</param>
        /// <returns></returns>
        public object CreatTransaction(string conn)
        {
            // This overload opens the transaction on the given connection string instead of the
            // default one.
            return _itran.CreatTransaction(conn);
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="tran"></param>
        public void Commit(object tran)
        {
            _itran.Commit(tran);
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        /// <param name="tran"></param>
        public void Rollback(object tran)
        {
            _itran.Rollback(tran);
        }
        #endregion
    }
}
