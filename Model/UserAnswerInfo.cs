/*
 * Carries one student's answer to one question for a class subject, keyed by ClassID, SubID,
 * UserID and TempID as GetAnswerModelByKey looks it up. The four UserOpt and UserSco pairs line up
 * with the question's four Opt and Sco pairs.
 */
using System;

namespace Model
{
    [Serializable]
    public class UserAnswerInfo
    {
        public int AnswerID { get; set; }
        public int ClassID { get; set; }
        public int SubID { get; set; }
        public int UserID { get; set; }
        public int TempID { get; set; }
        public string UserOpt1 { get; set; }
        public int UserSco1 { get; set; }
        public string UserOpt2 { get; set; }
        public int UserSco2 { get; set; }
        public string UserOpt3 { get; set; }
        public int UserSco3 { get; set; }
        public string UserOpt4 { get; set; }
        public int UserSco4 { get; set; }
        public string UserAdvice { get; set; }
    }
}
