/*
 * Holds one class record for the data layer and the screens.
 */
using System;

namespace Model
{
    [Serializable]
    public class ClassInfo
    {
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public string ClassType { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Convert.ToInt32 turns a null session value into 0, so outside a request or before
        /// sign-in the creator is 0.
        /// </summary>
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public string Id { get; set; }
    }
}
