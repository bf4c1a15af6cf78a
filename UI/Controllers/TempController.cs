/*
 * Manages the question bank through one shared BLL.Temp instance. It offers an index page with a
 * target-type filter, a paged JSON list, a create-or-edit form, single and batch deletion, and
 * moving an item up or down. Each data action returns the business layer's reply unchanged.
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
    public class TempController : Controller
    {
        #region 题库
        BLL.Temp bll = new BLL.Temp();

        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            // A placeholder comes first, followed by five target types. Each Value equals its
            // Text, so the filter posts the displayed string, including the placeholder.
            List<SelectListItem> items = new List<SelectListItem>();
            items.Add(new SelectListItem { Text = "请选择", Value = "请选择" });
            items.Add(new SelectListItem { Text = "学校", Value = "学校" });
            items.Add(new SelectListItem { Text = "班主任", Value = "班主任" });
            items.Add(new SelectListItem { Text = "班级教师", Value = "班级教师" });
            items.Add(new SelectListItem { Text = "课后教师", Value = "课后教师" });
            items.Add(new SelectListItem { Text = "食堂", Value = "食堂" });
            ViewBag.ObjTypeList = items;

            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The total for paging is the first cell of a Page_TotalCount table in the same
            // DataSet as the page rows.
            int totalcount = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = totalcount, data = dt });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            TempInfo model = new TempInfo();
            // An empty id opens a blank TempInfo for a new item; a non-numeric id makes
            // Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string Edit(Model.TempInfo model)
        {
            return bll.AddOrEdit(model);
        }

        /// <summary>
        /// 删除单条记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteTemp(id);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param> 
        /// <returns></returns>
        [HttpPost, GlobalFilter]
        public string BatchDelete(string ids)
        {
            return bll.BatchDeleteTemp(ids);
        }


        /// <summary>
        /// 上移
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string MoveUp(int id)
        {
            // Only the item id is sent, so the business layer decides how the new position is
            // chosen.
            return bll.MoveUp(id);
        }

        /// <summary>
        /// 下移
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string MoveDown(int id)
        {
            // Works like MoveUp in the other direction, and returns the business layer's reply
            // unchanged.
            return bll.MoveDown(id);
        }
        #endregion
    }
}
