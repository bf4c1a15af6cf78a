/*
 * Carries one notice row; the creator and the creation date are filled at construction from the
 * session and the clock.
 */
using System;

namespace Model
{
    [Serializable]
    public class NoticeInfo
    {
        public int NoticeID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }
}
