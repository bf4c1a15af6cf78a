/*
 * Carries one operation log row. OperDate takes the construction time, while UserID and LoginID
 * start empty and are filled by the caller.
 */
using System;

namespace Model
{
    [Serializable]
    public class OperLogInfo
    {
        public int LogID { get; set; }
        public int UserID { get; set; }
        public string LoginID { get; set; }
        public string MenuName { get; set; }
        public int OperType { get; set; }
        public string Describe { get; set; }
        public string IP { get; set; }
        public DateTime OperDate { get; set; } = DateTime.Now;
    }
}
