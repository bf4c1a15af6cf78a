/*
 * Business rules for departments sit on top of the data layer. Reads pass straight through, while
 * saves check names and parent links first, and deletes are refused for departments that still
 * have children. AddOrEdit and DeleteDept report failure as a message string, empty on success,
 * instead of throwing. The tree builders read the department table once and walk it recursively by
 * ParentID, starting from 0, to produce nested JSON for pickers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Newtonsoft.Json;

namespace BLL
{
    public class Department
    {
        private readonly DAL.Department dal = new DAL.Department();

        public Model.DepartmentInfo GetModel(object tran, int deptId)
        {
            return dal.GetModel(tran, deptId);
        }

        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }

        public List<Model.DepartmentInfo> GetModelList()
        {
            return dal.GetModelList();
        }

        public string AddOrEdit(Model.DepartmentInfo model)
        {
            string strResult = "";
            try
            {
                // A DeptID of 0 marks a new department; any other value names the row to update.
                if (model.DeptID == 0)
                {
                    if (!string.IsNullOrEmpty(model.DeptName) && dal.Exists(null, model.DeptName))
                    {
                        throw new Exception("部门[" + model.DeptName + "]已存在，请重新输入！");
                    }
                    if (!dal.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else
                {
                    Model.DepartmentInfo old = GetModel(null, model.DeptID);
                    // The name check on edit runs only when the name changed, so saving a
                    // department under its own name is not rejected as a duplicate.
                    if (!string.IsNullOrEmpty(model.DeptName) && old.DeptName != model.DeptName && dal.Exists(null, model.DeptName))
                    {
                        throw new Exception("部门[" + model.DeptName + "]已存在，请重新输入！");
                    }
                    // A department that is its own parent could never be reached from the top node
                    // in GetTreeJson, so it would drop out of the tree.
                    if (model.ParentID == model.DeptID)
                    {
                        throw new Exception("上级部门不能是本部门！");
                    }
                    if (!dal.Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation throws above, ends here and becomes the
                // returned message, so callers test for an empty string rather than catch.
                strResult = new Tools().GetErrorInfo(ex);
            }
            return strResult;
        }

        public string DeleteDept(int deptId)
        {
            string strResult = "";
            try
            {
                // Children are checked first so that no department is left with a ParentID
                // pointing at a deleted row.
                if (dal.ExistsChildren(null, deptId))
                {
                    throw new Exception("存在下级部门，不允许删除！");
                }
                if (!dal.Delete(null, deptId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }
            }
            catch (Exception ex)
            {
                strResult = new Tools().GetErrorInfo(ex);
            }
            return strResult;
        }

        /// <summary>
        /// The department tree under a top node with id 0, for choosing a parent.
        /// </summary>
        public string GetListForEdit(Model.QueryInfo query)
        {
            DataTable dt = GetList(query);
            // The real top-level departments, those with ParentID 0, become the children of this
            // added node, so the picker can offer 0 as a parent.
            return "[{\"id\":0,\"name\":\"顶级部门\",\"open\":true,\"children\":" + GetTreeJson(0, dt) + "}]";
        }

        /// <summary>
        /// The department tree, for choosing a user's department.
        /// </summary>
        public string GetListForUserEdit()
        {
            // Without the added top node, the result is just the array of departments whose
            // ParentID is 0, each with its subtree.
            return GetTreeJson(0, GetList(new Model.QueryInfo()));
        }

        private string GetTreeJson(int pid, DataTable dt)
        {
            List<object> nodes = new List<object>();
            // Select filters the in-memory table, so the whole tree costs one query; each call
            // collects the direct children of pid and recurses into each one.
            foreach (DataRow row in dt.Select("ParentID=" + pid))
            {
                int id = Convert.ToInt32(row["DeptID"]);
                // The child JSON is parsed back into an object so it nests as an array rather than
                // as a quoted string; e.g. rows (DeptID 1, ParentID 0) and (2, 1) give
                // [{"id":1,...,"children":[{"id":2,...,"children":[]}]}].
                nodes.Add(new { id = id, name = row["DeptName"].ToString(), open = true, children = JsonConvert.DeserializeObject(GetTreeJson(id, dt)) });
            }
            return JsonConvert.SerializeObject(nodes);
        }
    }
}
