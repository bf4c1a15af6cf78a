/*
 * Carries a screen's search and paging options to the data layer. A null or empty filter string
 * leaves its condition off, as in RoleUser.GetList. OrderField and OrderBy name a sort column and
 * direction such as a.LoginID and desc. Page and Limit pick one page: Page 2 with Limit 1 gives
 * the second row.
 */
using System;

namespace Model
{
    [Serializable]
    public class QueryInfo
    {
        public string Key { get; set; }
        public string KeyName { get; set; }
        public string UserID { get; set; }
        public string ClassID { get; set; }
        public string SubID { get; set; }
        public string TeachID { get; set; }
        public string TempID { get; set; }
        public string MenuID { get; set; }
        public string RoleID { get; set; }
        public string KeyID { get; set; }
        public string ParentID { get; set; }
        public string Url { get; set; }
        public string State { get; set; }
        public string MessState { get; set; }
        public string OrderField { get; set; }
        public string OrderBy { get; set; }
        public int Page { get; set; }
        public int Limit { get; set; }
    }
}
