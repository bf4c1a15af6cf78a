/*
 * Serves the class management pages: an index view, a paged JSON list, a create-or-edit form,
 * single and batch deletion, score clearing, and Excel import and export. The data actions share
 * one BLL.Class instance and return its string reply unchanged. Import saves the upload to disk,
 * reads it into a DataSet and deletes the file, then checks every row. It calls bll.Import only
 * when no row failed; otherwise it builds an error workbook and returns a link to it.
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
    public class ClassController : Controller
    {
        [GlobalFilter("menu")]
        public ActionResult Index()
        {
            return View();
        }

        #region 班级
        /// <summary>
        /// Created once per controller instance. Every data action below goes through it, and the
        /// controller keeps no other state.
        /// </summary>
        BLL.Class bll = new BLL.Class();

        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            // The page table must belong to a DataSet that also holds a table named
            // Page_TotalCount, whose first cell is the total across all pages. If that table or
            // its row is missing, this line throws.
            int totalcount = Convert.ToInt32(dt.DataSet.Tables["Page_TotalCount"].Rows[0][0].ToString());
            // A code of 0 with an empty msg marks success, count gives the overall total for
            // paging, and data holds the current page's rows.
            return JsonConvert.SerializeObject(new { code = 0, msg = "", count = totalcount, data = dt });
        }

        [GlobalFilter]
        public ActionResult Edit(string id)
        {
            ClassInfo model = new ClassInfo();


            // An empty id opens a blank ClassInfo for a new class; a non-numeric id makes
            // Convert.ToInt32 throw a FormatException.
            if (!string.IsNullOrEmpty(id))
            {
                model = bll.GetModel(null, Convert.ToInt32(id));
            }
            return View(model);
        }

        [HttpPost, GlobalFilter]
        public string Edit(ClassInfo model)
        {
            return bll.AddOrEdit(model);
        }

        [HttpPost, GlobalFilter]
        public string Delete(int id)
        {
            return bll.DeleteClass(id);
        }

        [HttpPost, GlobalFilter]
        public string BatchDelete(string ids)
        {
            return bll.BatchDeleteClass(ids);
        }

        [HttpPost, GlobalFilter]
        public string ClearClassScore(int id)
        {
            // Clears scores for the one class given by id, while ClearAllScore below takes no key
            // at all.
            return bll.ClearClassScore(id);
        }

        [HttpPost, GlobalFilter]
        public string ClearAllScore()
        {
            return bll.ClearAllScore();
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
            // flag is shared by all rows and never reset in the loop, so one bad row anywhere
            // rejects the whole file and no rows are imported.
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
                    // A dash-free Guid gives a 32-character random name, and the upload's
                    // extension is kept in lower case, so Book1.XLSX is saved as a name ending in
                    // .xlsx.
                    uploadPath = uploadPath + Guid.NewGuid().ToString().Replace("-", "") + System.IO.Path.GetExtension(filedata.FileName).ToLower();
                    filedata.SaveAs(uploadPath);

                    // The saved copy is parsed and then deleted, so the checks below work only on
                    // the in-memory table.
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
                            // errdt is a full copy of the sheet plus a failure-reason column, so
                            // row i refers to the same data in both tables.
                            DataTable errdt = dt.Copy();
                            errdt.Columns.Add(new DataColumn("失败原因", typeof(string)));
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                string errmsg = "";
                                // Columns are matched by name on every row, so the checks work
                                // whatever the column order; columns with other names are not
                                // checked.
                                for (int j = 0; j < dt.Columns.Count; j++)
                                {
                                    if (dt.Columns[j].ColumnName == "班级名称" && dt.Rows[i][j].ToString().Trim() == "")
                                    {
                                        flag = false;
                                        errmsg += "；" + dt.Columns[j].ColumnName + "不允许为空";
                                    }
                                    // After trimming, the type must equal one of the two allowed
                                    // values exactly, so a blank type also fails.
                                    if (dt.Columns[j].ColumnName == "班级类型" && dt.Rows[i][j].ToString().Trim() != "行政班" && dt.Rows[i][j].ToString().Trim() != "课后班")
                                    {
                                        flag = false;
                                        errmsg += "；" + dt.Columns[j].ColumnName + "取值应为行政班或课后班";
                                    }
                                }
                                if (errmsg.Length > 0)
                                {
                                    // Each message starts with a full-width semicolon, and
                                    // Substring(1) drops the first one. A row with a blank name
                                    // and a bad type ends up as 班级名称不允许为空；班级类型取值应为行政班或课后班.
                                    errdt.Rows[i]["失败原因"] = errmsg.Substring(1);
                                }
                            }
                            if (flag)
                            {
                                // This runs only when every row passed. An empty string from
                                // bll.Import means success; any other text becomes the failure
                                // reason.
                                string resmsg = bll.Import(dt);
                                if (resmsg != "")
                                {
                                    result = "error";
                                    msg = "导入失败，失败原因：" + resmsg;
                                }
                            }
                            else
                            {
                                // The sheet's table name, with every $ removed, is passed as the
                                // error workbook's name. The returned string becomes the href of
                                // the download link in msg.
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
                // Any exception, such as a failure while reading the workbook, is turned into an
                // error reply that carries only the exception message.
                result = "error";
                msg = e.Message;
            }
            return JsonConvert.SerializeObject(new { result = result, msg = msg });
        }

        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            DataTable dt = bll.GetExportList(query);
            // The file name is the current time as a 14-digit yyyyMMddHHmmss stamp, and the header
            // titles and widths are passed by position. The action returns void, so ExportExcel
            // produces any download content.
            BLL.ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"), new string[] { "班级名称", "班级类型", "备注" }, new int[] { 20, 20, 20, 20 });
        }
        #endregion
    }
}
