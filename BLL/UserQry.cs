/*
 * Read-only queries over user data, each one forwarded to DAL.UserQry. The list and export queries
 * add a registration flag that is true only when the stored SoftReg Col2 matches a code derived
 * from this machine.
 */
using Model;
using System;
using Utility;
using System.Data;


namespace BLL
{
    /// <summary>
    /// 实体对象访问
    /// </summary>
    public class UserQry
    {
        private readonly DAL.UserQry dal = new DAL.UserQry();

        #region 获取List方法
        public string UserSubmi(object tran)
        {
            return dal.UserSubmi(tran);
        }
        public string UserCount(object tran)
        {
            return dal.UserCount(tran);
        }
        /// <summary>
        /// 获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            // Col2 is compared with the 12 characters, starting at index 1, of the DES hex of the
            // machine code plus a fixed suffix. The hardware lookup and the encryption run again
            // on every call.
            return dal.GetList(query, (new SystemSet().GetModel(null, "SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
         /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
            return dal.GetExportList(query, (new SystemSet().GetModel(null, "SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportAnswer(string userId)
        {
            return dal.GetExportAnswer(userId,(new SystemSet().GetModel(null, "SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        /// <summary>
        /// 获取列表信息
        /// </summary>
        public DataTable GetSubList(QueryInfo query)
        {
            // The subject list is fetched without the registration flag.
            return dal.GetSubList(query);
        }
        
        #endregion
    }
}
