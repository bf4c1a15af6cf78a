/*
 * Read-only queries over class data, each one a direct call into DAL.ClassQry. Before the list and
 * export queries run, a registration flag is computed: the stored SoftReg setting's Col2 is
 * compared with a code derived from this machine, and the resulting boolean is passed to the data
 * layer along with the query.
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
    public class ClassQry
    {
        private readonly DAL.ClassQry dal = new DAL.ClassQry();

       #region 获取List方法
        public string ClassSubmi(object tran)
        {
            return dal.ClassSubmi(tran);
        }
        
        public string ClassCount(object tran)
        {
            return dal.ClassCount(tran);
        }
        
        /// <summary>
        /// 获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            // The flag is true only when Col2 equals the 12 characters, starting at index 1, of
            // the DES hex of the machine code plus a fixed suffix. It is recomputed, including the
            // hardware lookup, on every call.
            return dal.GetList(query, (new SystemSet().GetModel(null,"SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
            return dal.GetExportList(query,(new SystemSet().GetModel(null,"SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportAnswer(string classId)
        {
            return dal.GetExportAnswer(classId,(new SystemSet().GetModel(null,"SoftReg").Col2 == GetMachCode.DesEncrypt(GetMachCode.GetMachineCode() + "dortetec2007", "CHANGEME").Substring(1, 12).ToUpper()));
        }
        /// <summary>
        /// 获取列表信息
        /// </summary>
        public DataTable GetUserList(QueryInfo query)
        {
            // Unlike the list and export queries, the user list is fetched without the
            // registration flag.
            return dal.GetUserList(query);
        }
        
        #endregion

    }

}
