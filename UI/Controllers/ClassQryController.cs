/*
 * Serves the class completion report: an index page with class-type and state filters, a paged
 * JSON list, Excel exports, and drill-down pages for one class's users and a user's answers.
 * Listing and export use one shared BLL.ClassQry instance. ShowDet instead uses BLL.User, Class,
 * Subject and Teach to build a single score record for display.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    public class ClassQryController : Controller
    {
        #region 班级完成情况
        BLL.ClassQry bll = new BLL.ClassQry();

        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            // Each option's Value equals its Text, so the posted filter is the displayed string
            // itself, including the first placeholder entry.
            List<SelectListItem> items = new List<SelectListItem>();
            items.Add(new SelectListItem { Text = "请选择", Value = "请选择" });
            items.Add(new SelectListItem { Text = "行政班", Value = "行政班" });
            items.Add(new SelectListItem { Text = "课后班", Value = "课后班" });
            ViewBag.ClassTypeList = items;

            items = new List<SelectListItem>();
            items.Add(new SelectListItem { Text = "请选择", Value = "请选择" });
            items.Add(new SelectListItem { Text = "已完成", Value = "已完成" });
            items.Add(new SelectListItem { Text = "未完成", Value = "未完成" });
            ViewBag.StateList = items;

            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The total comes from a Page_TotalCount table in the same DataSet as the page rows,
            // and its first cell is read.
            int totalcount = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = totalcount, data = dt });
        }

        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            DataTable dt = bll.GetExportList(query);
            BLL.ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"), new string[] { "班级名称", "班级类型", "应评人次", "已评人次", "平均分", "创建人" }, new int[] { 20, 20, 20, 20, 20, 20 });


        }

        [GlobalFilter]
        public ActionResult ShowUser(string classId)
        {
            ViewData["ClassID"] = classId;
            return View();
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="classId"></param>
        [GlobalFilter]
        public void ExportAnswer(string classId)
        {
            DataTable dt = bll.GetExportAnswer(classId);

            // Eleven header titles and eleven widths are passed, one pair per exported answer
            // column.
            BLL.ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"), new string[] { "科目", "教师", "学生", "标题内容", "选项一内容", "选项二内容", "选项三内容", "选项四内容", "选项答案", "选项得分", "意见建议" }, new int[] { 10, 10, 20, 20, 12, 12, 12, 12, 12, 12, 20 });

        }

        [HttpPost]
        public string GetUserList(QueryInfo query)
        {
            DataTable dt = bll.GetUserList(query);
            // Unlike GetList, no count is sent, so the user list comes back as one unpaged block.
            return JsonConvert.SerializeObject(new { code = 0, msg = "", data = dt });
        }


        [GlobalFilter]
        public ActionResult ShowDet(string id, string classId, string subId,string teachId, string userId, string objtype)
        {

            // This local bll is a BLL.User and hides the controller's ClassQry field for the rest
            // of the method.
            BLL.User bll = new BLL.User();
            ClassScoreInfo model = new ClassScoreInfo();

            // Looks up a score by class, subject and user. If one exists, its ScoreID replaces
            // whatever id the request passed.
            model = bll.GetScoreModelByKey(null, Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId));
            if (model != null) { id = model.ScoreID.ToString(); }


            ClassScoreInfo sm = new ClassScoreInfo();
            // With an id, the stored score is loaded. Without one, a new record is filled from the
            // keys, and the class, subject and teacher names are fetched one by one; teachId is
            // used only in this branch.
            if (!string.IsNullOrEmpty(id))
            {
                sm = bll.GetScoreModel(null, Convert.ToInt32(id));
            }
            else
            {
                sm.ClassID = Convert.ToInt32(classId);
                sm.SubID = Convert.ToInt32(subId);
                sm.UserID = Convert.ToInt32(userId);
                sm.ClassName = new Class().GetModel(null, Convert.ToInt32(classId)).ClassName;
                sm.SubName = new Subject().GetModel(null, Convert.ToInt32(subId)).SubName;
                sm.TeachName = new Teach().GetModel(null, Convert.ToInt32(teachId)).TeachName;
            }

            // The disabled argument is passed to the answer lookup along with objtype, and the
            // result reaches the view through ViewBag.
            ViewBag.UserAnswer = bll.GetUserAnswerList(null, Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId), objtype, "disabled");

            return View(sm);
        }
        #endregion
    }
}
