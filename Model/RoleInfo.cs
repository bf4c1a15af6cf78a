/*
 * Carries one role row; the creator and the creation date default to the session user and the
 * clock at construction.
 */
using System;

namespace Model
{
    [Serializable]
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public string Remark { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }
}
