/*
 * Carries one subject row; the creator and the creation date default to the session user and the
 * clock when the object is built.
 */
using System;

namespace Model
{
    [Serializable]
    public class SubjectInfo
    {
        public int SubID { get; set; }
        public string SubName { get; set; }
        public string Remark { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public string Id { get; set; }
    }
}
