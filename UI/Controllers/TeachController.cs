/*
 * Manages teachers and their class-subject assignments. Teacher records go through a shared
 * BLL.Teach instance, while saving an assignment goes through a separate BLL.ClassSub instance.
 * SetClass opens the assignment page for one teacher, GetClassList fills its table, and
 * SetClassEdit loads the teacher with the chosen class and subject. Import reads an uploaded Excel
 * sheet and rejects the whole file if any row has a blank teacher name. Otherwise it passes the
 * table to the business layer.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    public class TeachController : Controller
    {
        #region 教师
        BLL.Teach bll = new BLL.Teach();
        /// <summary>
        /// Used only by the SetClassEdit post; deleting assignments still goes through bll.
        /// </summary>
        BLL.ClassSub classsubbll = new BLL.ClassSub();


        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The total for paging is the first cell of a Page_TotalCount table in the same
            // DataSet; if it is missing, this line throws.
            int totalcount = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = totalcount, data = dt });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            TeachInfo model = new TeachInfo();
            // An empty id gives a blank TeachInfo for a new teacher; a non-numeric id makes
            // Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string Edit(Model.TeachInfo model)
        {
            return bll.AddOrEdit(model);
        }

        [GlobalFilter]
        public ActionResult SetClass(string id)
        {
            // The view receives the teacher id through ViewData; nothing is loaded here.
            ViewData["TeachID"] = id;
            return View();
        }

        [HttpPost]
        public string GetClassList(QueryInfo query)
        {
            DataTable dt = bll.GetClassList(query);
            // No count is returned, so the assignment list is not paged.
            return JsonConvert.SerializeObject(new { code = 0, msg = "", data = dt });
        }

        [GlobalFilter]
        public ActionResult SetClassEdit(string teachId, string classId, string subId)
        {
            // teachId must be numeric. The teacher record itself is reused to carry the
            // assignment's class and subject.
            TeachInfo model = bll.GetModel(null, Convert.ToInt32(teachId));
            // Class and subject are copied only when both are given, which selects an existing
            // assignment. If either is missing, the form shows whatever ClassID and SubID the
            // loaded record already holds.
            if (!string.IsNullOrEmpty(classId) && !string.IsNullOrEmpty(subId))
            {
                model.ClassID = Convert.ToInt32(classId);
                model.SubID = Convert.ToInt32(subId);
            }

            // The dropdowns list every class and subject, with Id as the value and ClassName or
            // SubName as the text.
            ViewBag.ClassList = new SelectList(new Class().GetModelList(), "Id", "ClassName");
            ViewBag.SubList = new SelectList(new Subject().GetModelList(), "Id", "SubName");

            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string SetClassEdit(Model.TeachInfo model)
        {
            // The posted TeachInfo is saved as an assignment through ClassSub, not as a teacher
            // record.
            return classsubbll.AddOrEdit(model);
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
            return bll.DeleteTeach(id);
        }


        /// <summary>
        /// 删除单条记录
        /// </summary>
        /// <param name="teachId"></param>
        /// <param name="classId"></param>
        /// <param name="subId"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string DeleteClass(int teachId, int classId, int subId)
        {
            // An assignment is identified by teacher, class and subject together, so all three are
            // needed to remove one.
            return bll.DeleteClass(teachId, classId, subId);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param> 
        /// <returns></returns>
        [HttpPost, GlobalFilter]
        public string BatchDelete(string ids)
        {
            return bll.BatchDeleteTeach(ids);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="teachId"></param>
        /// <param name="classids"></param>
        /// <param name="subids"></param>
        /// <returns></returns>
        [HttpPost, GlobalFilter]
        public string BatchDeleteClass(int teachId, string classids, string subids)
        {
            // The class and subject id strings are passed unchanged, together with the single
            // teacher id.
            return bll.BatchDeleteClass(teachId, classids, subids);
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public string Import()
        {
            // The reply starts as success, and each failure branch overwrites both result and msg.
            string result = "success";
            string msg = "导入成功！";
            // flag is shared by all rows and never reset, so one blank name anywhere rejects the
            // whole file and no rows are imported.
            bool flag = true;
            try
            {
                string uploadPath = Request.PhysicalApplicationPath + "\\upload\\files\\";
                HttpPostedFileBase filedata = Request.Files[0];
                if (filedata != null)
                {
                    if (!System.IO.Directory.Exists(uploadPath))
                    {
                        System.IO.Directory.CreateDirectory(uploadPath);
                    }
                    // The random name is a dash-free Guid plus the upload's lower-cased extension,
                    // so uploads do not share a file name.
                    uploadPath = uploadPath + Guid.NewGuid().ToString().Replace("-", "") + System.IO.Path.GetExtension(filedata.FileName).ToLower();
                    filedata.SaveAs(uploadPath);

                    // The workbook is parsed and then its saved copy is deleted, so the checks use
                    // only the in-memory table.
                    DataSet ds = BLL.ExcelHelper.ExcelToDataSet(uploadPath);
                    if (System.IO.File.Exists(uploadPath))
                    {
                        System.IO.File.Delete(uploadPath);
                    }
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        if (dt.Rows.Count > 0)
                        {
                            // The copy gets an extra failure-reason column, so the error workbook
                            // matches the upload row for row at the same index i.
                            DataTable errdt = dt.Copy();
                            errdt.Columns.Add(new DataColumn("失败原因", typeof(string)));
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                string errmsg = "";
                                for (int j = 0; j < dt.Columns.Count; j++)
                                {
                                    // Only the teacher-name column is checked: a cell that is
                                    // empty or only whitespace fails. Every other column passes
                                    // without checks.
                                    if (dt.Columns[j].ColumnName == "教师姓名" && dt.Rows[i][j].ToString().Trim() == "")
                                    {
                                        flag = false;
                                        errmsg += "；" + dt.Columns[j].ColumnName + "不允许为空";
                                    }
                                }
                                if (errmsg.Length > 0)
                                {
                                    // Substring(1) removes the leading full-width semicolon, so a
                                    // row with a blank name gets just 教师姓名不允许为空.
                                    errdt.Rows[i]["失败原因"] = errmsg.Substring(1);
                                }
                            }

                            if (flag)
                            {
                                // This runs only when every row passed. An empty string means
                                // success; any other text is shown as the failure reason.
                                string resmsg = bll.Import(dt);
                                if (resmsg != "")
                                {
                                    result = "error";
                                    msg = "导入失败，失败原因：" + resmsg;
                                }
                            }
                            else
                            {
                                // The table name with every $ removed is used to name the error
                                // workbook, and the returned string becomes the link's href.
                                string str = BLL.ExcelHelper.SaveErrorExcel(errdt, dt.TableName.Replace("$", ""));
                                result = "error";
                                msg = "导入失败，点此 <a href='" + str + "' style='color:blue'>下载错误反馈文件</a>";
                            }
                        }
                        else
                        {
                            result = "error";
                            msg = "导入的Excel文件中无数据！";
                        }
                    }
                    else
                    {
                        result = "error";
                        msg = "数据导入失败，请检查！";
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception, such as a failure to read the workbook, becomes an error reply
                // that carries only the exception message.
                result = "error";
                msg = e.Message;
            }
            return JsonConvert.SerializeObject(new { result = result, msg = msg });
        }

        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            DataTable dt = bll.GetExportList(query);
            // Three header titles and three widths are passed by position, and the file name is a
            // 14-digit timestamp.
            BLL.ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"), new string[] { "教师姓名", "手机号码", "备注" }, new int[] { 20, 20, 20 });
        }
        #endregion
    }
}
