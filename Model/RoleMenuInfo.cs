/*
 * Carries one role–menu pair, the key of a RoleMenu row.
 */
using System;

namespace Model
{
    [Serializable]
    public class RoleMenuInfo
    {
        public int RoleID { get; set; }
        public int MenuID { get; set; }
    }
}
