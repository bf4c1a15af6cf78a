/*
 * Backs the teacher-evaluation query pages: an index with class and status filters, and a paged
 * list whose total comes from a second table in the same DataSet. It also provides Excel exports
 * of summaries and of one teacher's answers, a per-teacher student list, and a read-only detail
 * view. ShowDet first looks for an existing score by class, subject and student. When one is found
 * its ScoreID drives the load; otherwise a blank model is filled with names looked up from the
 * class, subject and teacher IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using Newtonsoft.Json;

namespace UI.Controllers
{
    /// <summary>
    /// 教师评价查询
    /// </summary>
    public class TeachQryController : Controller
    {
        TeachQry bll = new TeachQry();
        /// <summary>
        /// 教师评价查询-列表
        /// </summary>
        /// <returns></returns>
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            ViewBag.ClassList = new SelectList(new BLL.Class().GetModelList(), "Id", "ClassName");//班级
            List<SelectListItem> StateList = new List<SelectListItem>();
            // The placeholder carries '请选择' as its value rather than an empty string.
            StateList.Add(new SelectListItem { Text = "请选择", Value = "请选择" });
            StateList.Add(new SelectListItem { Text = "已完成", Value = "已完成" });
            StateList.Add(new SelectListItem { Text = "未完成", Value = "未完成" });
            ViewBag.StateList = StateList;//状态
            return View();
        }
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // Needs the business call to return dt inside a DataSet that also holds a
            // 'Page_TotalCount' table. The first cell of that table is the total row count for
            // paging; for example, '57' becomes 57.
            int count = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = count, data = dt });
        }

        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            DataTable dt = bll.GetExportList(query);
            ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"),
                new string[] { "教师姓名", "应评人次", "已评人次", "平均分", "创建人" }, new int[] { 20, 20, 20, 20, 20 });
        }

        /// <summary>
        /// 学生评价
        /// </summary>
        /// <param name="teachId"></param>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult ShowUser(string teachId)
        {
            ViewData["TeachID"] = teachId;
            return View();
        }

        [GlobalFilter]
        public void ExportAnswer(string teachId)
        {
            DataTable dt = bll.GetExportAnswer(teachId);
            ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"),
                new string[] { "班级名称", "科目", "学生", "标题内容", "选项一内容", "选项二内容", "选项三内容", "选项四内容", "选项答案", "选项得分", "意见建议" }, new int[] { 20, 10, 20, 20, 12, 12, 12, 12, 12, 12, 20 });
        }

        [HttpPost]
        public string GetUserList(QueryInfo query)
        {
            DataTable dt = bll.GetUserList(query);
            return JsonConvert.SerializeObject(new { code = 0, msg = "", data = dt });
        }
        /// <summary>
        /// 评价详情
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult ShowDet(string id, string classId, string subId, string teachId, string userId, string objtype)
        {
            User userBLL = new User();
            ClassScoreInfo scoreModel = new ClassScoreInfo();
            // A score found here overrides any id passed in; with no score and no id, the else
            // branch builds a new model.
            scoreModel = userBLL.GetScoreModelByKey(null, Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId));
            if (scoreModel != null)
            {
                id = scoreModel.ScoreID.ToString();
            }
            #region 加载评价数据
            ClassScoreInfo model = new ClassScoreInfo();
            if (!string.IsNullOrEmpty(id))
            {
                model = userBLL.GetScoreModel(null, Convert.ToInt32(id));
            }
            else
            {
                model.ClassID = Convert.ToInt32(classId);
                model.SubID = Convert.ToInt32(subId);
                model.UserID = Convert.ToInt32(userId);
                model.ClassName = new BLL.Class().GetModel(null, Convert.ToInt32(classId)).ClassName;
                model.SubName = new BLL.Subject().GetModel(null, Convert.ToInt32(subId)).SubName;
                // teachId is used only here, to fill TeachName when no score record exists yet.
                model.TeachName = new BLL.Teach().GetModel(null, Convert.ToInt32(teachId)).TeachName;
            }
            // Answers load by class, subject and student on both paths, with objtype and the
            // literal 'disabled' passed straight through.
            ViewBag.UserAnswer = userBLL.GetUserAnswerList(null, Convert.ToInt32(classId), Convert.ToInt32(subId), Convert.ToInt32(userId), objtype, "disabled");
            #endregion
            return View(model);
        }
    }
}
