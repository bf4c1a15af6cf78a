/*
 * Carries one menu row. A new menu starts with State 1 and takes the signed-in creator and the
 * current time; SetState later switches State to 0, as the tests show.
 */
using System;

namespace Model
{
    [Serializable]
    public class MenuInfo
    {
        public int MenuID { get; set; }
        public int ParentID { get; set; }
        public string MenuName { get; set; }
        public int Type { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }
        public int State { get; set; } = 1;
        public int Sort { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }
}
