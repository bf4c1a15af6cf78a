/*
 * Carries one department row between layers. It sets no defaults, so every field starts empty or
 * zero.
 */
using System;

namespace Model
{
    [Serializable]
    public class DepartmentInfo
    {
        public int DeptID { get; set; }
        public int ParentID { get; set; }
        public string DeptName { get; set; }
        public string Remark { get; set; }
        public string Id { get; set; }
    }
}
