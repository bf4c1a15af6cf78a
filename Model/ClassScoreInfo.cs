/*
 * Holds one student's rating of a subject taught in a class, keyed by ClassID, SubID and UserID.
 * The tests read Score, State and TeachName back from it.
 */
using System;

namespace Model
{
    [Serializable]
    public class ClassScoreInfo
    {
        public int ScoreID { get; set; }
        public int ClassID { get; set; }
        public int SubID { get; set; }
        public int UserID { get; set; }
        public double Score { get; set; }
        public int State { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public string ClassName { get; set; }
        public string SubName { get; set; }
        public string TeachName { get; set; }
    }
}
