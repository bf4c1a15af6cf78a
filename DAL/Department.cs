/*
 * Reads and writes the Department table with parameterized SQL through SQLHelper, passing the
 * optional transaction along as a SqlTransaction. Fields and Key build the parameter sets shared
 * by insert, update, delete and lookup, and ToModel turns a row into DepartmentInfo for both
 * GetModel and GetModelList. Count queries answer the existence checks, and write methods report
 * success as at least one row affected.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// Data access for Department, a tree of departments through ParentID. tran must be a
    /// SqlTransaction or null.
    /// </summary>
    public class Department
    {
        public bool Exists(object tran, string deptName)
        {
            SqlParameter[] parameters = { new SqlParameter("@DeptName", SqlDbType.VarChar, 50) { Value = deptName } };
            // count(1) comes back as a number; comparing its text with "0" turns any positive
            // count into true.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from Department where DeptName=@DeptName", parameters).ToString() != "0";
        }

        public bool ExistsChildren(object tran, int deptId)
        {
            // Used before a delete: any row whose ParentID is deptId counts as a child.
            return SQLHelper.ExecuteScalar((SqlTransaction)tran, "select count(1) from Department where ParentID=@DeptID", Key(deptId)).ToString() != "0";
        }

        public bool Add(object tran, Model.DepartmentInfo model)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "insert into Department(ParentID,DeptName,Remark) values (@ParentID,@DeptName,@Remark)", Fields(model)) > 0;
        }

        public bool Update(object tran, Model.DepartmentInfo model)
        {
            List<SqlParameter> parameters = new List<SqlParameter>(Fields(model));
            // Key's single @DeptID parameter is appended so the update can name its row;
            // parameters are bound by name, so their order in the list does not matter.
            parameters.Add(Key(model.DeptID)[0]);
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "update Department set ParentID=@ParentID,DeptName=@DeptName,Remark=@Remark where DeptID=@DeptID", parameters.ToArray()) > 0;
        }

        public bool Delete(object tran, int deptId)
        {
            return SQLHelper.ExecuteNonQuery((SqlTransaction)tran, "delete from Department where DeptID=@DeptID", Key(deptId)) > 0;
        }

        public Model.DepartmentInfo GetModel(object tran, int deptId)
        {
            DataSet ds = SQLHelper.GetDataSet((SqlTransaction)tran, "select DeptID,ParentID,DeptName,Remark from Department where DeptID=@DeptID", Key(deptId));
            // No matching row gives null rather than an exception.
            return ds.Tables[0].Rows.Count == 0 ? null : ToModel(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// The departments in tree order of ParentID; Key matches the name.
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            StringBuilder strSql = new StringBuilder();
            // "where 1=1" lets the optional filter be added as " and ..." without checking whether
            // it is the first condition.
            strSql.Append("select DeptID,ParentID,DeptName,Remark from Department where 1=1");
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null or empty Key leaves the list unfiltered; otherwise the text is wrapped in %
            // so it matches anywhere in the name, and any % or _ it holds act as LIKE wildcards.
            if (!string.IsNullOrEmpty(query.Key))
            {
                strSql.Append(" and DeptName like @Key");
                parameters.Add(new SqlParameter("@Key", "%" + query.Key + "%"));
            }
            strSql.Append(" order by ParentID,DeptID");
            return SQLHelper.GetDataSet(strSql.ToString(), parameters.ToArray()).Tables[0];
        }

        public List<Model.DepartmentInfo> GetModelList()
        {
            List<Model.DepartmentInfo> list = new List<Model.DepartmentInfo>();
            foreach (DataRow row in GetList(new QueryInfo()).Rows)
            {
                list.Add(ToModel(row));
            }
            return list;
        }

        private static Model.DepartmentInfo ToModel(DataRow row)
        {
            Model.DepartmentInfo model = new Model.DepartmentInfo();
            // DeptID and ParentID must not be null: a DBNull becomes an empty string, which
            // int.Parse rejects.
            model.DeptID = int.Parse(row["DeptID"].ToString());
            model.ParentID = int.Parse(row["ParentID"].ToString());
            model.DeptName = row["DeptName"].ToString();
            model.Remark = row["Remark"].ToString();
            // Id carries the same DeptID as text.
            model.Id = row["DeptID"].ToString();
            return model;
        }

        private static SqlParameter[] Fields(Model.DepartmentInfo model)
        {
            // The sizes cap what is sent: at most 50 characters of DeptName and 200 of Remark.
            return new SqlParameter[] {
                new SqlParameter("@ParentID", SqlDbType.Int, 4) { Value = model.ParentID },
                new SqlParameter("@DeptName", SqlDbType.VarChar, 50) { Value = model.DeptName },
                new SqlParameter("@Remark", SqlDbType.VarChar, 200) { Value = model.Remark } };
        }

        private static SqlParameter[] Key(int deptId)
        {
            return new SqlParameter[] { new SqlParameter("@DeptID", SqlDbType.Int, 4) { Value = deptId } };
        }
    }
}
