/*
 * Carries one role–user pair, which is the whole of a RoleUser row.
 */
using System;

namespace Model
{
    [Serializable]
    public class RoleUserInfo
    {
        public int RoleID { get; set; }
        public int UserID { get; set; }
    }
}
