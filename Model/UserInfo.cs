/*
 * Carries one account row. State starts at 1 and the lock screen sets it to 0, Pwd holds the
 * DES-encrypted password, and ClassID lets ClassUser.AddOrEdit create a student already placed in
 * a class.
 */
using System;

namespace Model
{
    [Serializable]
    public class UserInfo
    {
        public int UserID { get; set; }
        public string LoginID { get; set; }
        public string Pwd { get; set; }
        public string UserName { get; set; }
        public string Phone { get; set; }
        public string Remark { get; set; }
        public int Type { get; set; }
        public int State { get; set; } = 1;
        public string MessState { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public int ClassID { get; set; }
        public string Id { get; set; }
    }
}
