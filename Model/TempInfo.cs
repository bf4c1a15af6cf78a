/*
 * Carries one question, which GetTempID finds by ObjType and title. It has up to four options,
 * each worth the score in the matching Sco field. In the tests, choosing Opt1 with Sco1 of 5 saves
 * a score of 5.
 */
using System;

namespace Model
{
    [Serializable]
    public class TempInfo
    {
        public int TempID { get; set; }
        public string ObjType { get; set; }
        public string TitleText { get; set; }
        public string QuesType { get; set; }
        public string Opt1 { get; set; }
        public int Sco1 { get; set; }
        public string Opt2 { get; set; }
        public int Sco2 { get; set; }
        public string Opt3 { get; set; }
        public int Sco3 { get; set; }
        public string Opt4 { get; set; }
        public int Sco4 { get; set; }
        public int CreateUserID { get; set; } = Convert.ToInt32(SessionInfo.UserID);
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }
}
