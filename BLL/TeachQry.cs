/*
 * Read-only queries over teacher data, each one forwarded to DAL.TeachQry. The list and export
 * queries also pass a registration flag, which is true only when the stored SoftReg Col2 matches a
 * code derived from this machine.
 */
using Model;
using System;
using Utility;
using System.Web;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 实体对象访问
    /// </summary>
    public class TeachQry
    {
        private readonly DAL.TeachQry dal = new DAL.TeachQry();

       #region 获取List方法
        public string TeachSubmi(object tran)
        {
            return dal.TeachSubmi(tran);
        }
        
        public string TeachCount(object tran)
        {
            return dal.TeachCount(tran);
        }
        
        /// <summary>
        /// 获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            // The flag compares Col2 with the 12 characters, starting at index 1, of the DES hex
            // of the machine code plus a fixed suffix. The hardware lookup runs again on every
            // call.
            return dal.GetList(query,(new SystemSet().GetModel(null, "SoftReg").Col2==GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007","CHANGEME").Substring(1, 12).ToUpper()));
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
        public DataTable GetExportAnswer(string teachId)
        {
            return dal.GetExportAnswer(teachId, (new SystemSet().GetModel(null, "SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        
        /// <summary>
        /// 获取列表信息
        /// </summary>
        public DataTable GetUserList(QueryInfo query)
        {
            // The user list is fetched without the registration flag.
            return dal.GetUserList(query);
        }
        
        #endregion

    }

}
