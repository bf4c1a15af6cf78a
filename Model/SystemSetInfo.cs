/*
 * Carries one settings row named by Item. The tests keep the SMS template of MessSet in Col3 and
 * the registration code of SoftReg in Col2.
 */
using System;

namespace Model
{
    [Serializable]
    public class SystemSetInfo
    {
        public string Item { get; set; }
        public string Col1 { get; set; }
        public string Col2 { get; set; }
        public string Col3 { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
    }
}
