/*
 * Carries one teacher row. ClassID and SubID also let it stand for a class–subject assignment, as
 * ClassSub.AddOrEdit and TeachController.SetClassEdit take it.
 */
using System;

namespace Model
{
    [Serializable]
    public class TeachInfo
    {
        public int TeachID { get; set; }
        public string TeachName { get; set; }
        public string Phone { get; set; }
        public string Remark { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public int ClassID { get; set; }
        public int SubID { get; set; }
    }
}
