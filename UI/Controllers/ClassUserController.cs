/*
 * Handles the students assigned to one class: listing, editing, deleting, exporting and
 * spreadsheet import, each delegated to a ClassUser business object kept in a field. Editing loads
 * the student's user record and stamps the class ID onto it before the view. Import saves the
 * upload under a random name, reads the first sheet into memory and removes the file. It then
 * checks every row for an account and an 11-character phone number. A single bad row sends the
 * whole upload to a downloadable error workbook instead of the business import.
 */
using BLL;
using Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace UI.Controllers
{
    /// <summary>
    /// 班级学生管理
    /// </summary>
    public class ClassUserController : Controller
    {
        ClassUser bll = new ClassUser();
        /// <summary>
        /// 班级学生管理-首页
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult Index(string classId)
        {
            ViewData["ClassID"] = classId;
            return View();
        }
        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public string GetList(QueryInfo query)
        {
            DataTable dt = bll.GetList(query);
            return JsonConvert.SerializeObject(new { code = 0, msg = "", data = dt });
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult Edit(string classId, string id)
        {
            User userBLL = new User();
            UserInfo model = new UserInfo();
            if (!string.IsNullOrEmpty(id))
            {
                // With an id, the existing user is loaded by that id alone; classId plays no part
                // in the lookup and is only copied onto the model afterwards.
                model = userBLL.GetModel(null, Convert.ToInt32(id));
            }
            // Set after the load so the saved form always targets the class in the URL, even when
            // adding a new student.
            model.ClassID = Convert.ToInt32(classId);
            return View(model);
        }
        [GlobalFilter]
        [HttpPost]
        public string Edit(UserInfo model)
        {
            return bll.AddOrEdit(model);
        }
        /// <summary>
        /// 单条删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string Delete(int classId, int id)
        {
            // The class ID travels with the user ID, and the business layer's message string is
            // returned unchanged.
            return bll.DeleteClassUser(classId, id);
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpPost]
        [GlobalFilter]
        public string BatchDelete(int classId, string ids)
        {
            return bll.BatchDeleteClassUser(classId, ids);
        }

        /// <summary>
        /// The JSON result carries flag and msg. Errors raised anywhere in the try block, including
        /// while saving or reading the upload, become flag 'error' with the exception message.
        /// </summary>
        [GlobalFilter]
        public string Import(string classId)
        {
            string flag = "success";
            string msg = "导入成功！";
            // Cleared by the first invalid row and never reset. Validation still runs over every
            // row to collect reasons, but the import itself is all or nothing.
            bool rowFlag = true;
            try
            {
                string filePath = Request.PhysicalApplicationPath + @"\upload\files\";
                HttpPostedFileBase file = Request.Files[0];
                if (file != null)
                {
                    //1、创建路径
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    //2、将数据文件保存到路径下
                    filePath = filePath + Guid.NewGuid().ToString().Replace("-", "") + Path.GetExtension(file.FileName).ToLower();
                    // The dash-free GUID name keeps parallel uploads apart, and the lowercased
                    // original extension stays on it.
                    file.SaveAs(filePath);
                    //3、读取表单数据，保存到数据表
                    DataSet ds = ExcelHelper.ExcelToDataSet(filePath);
                    //3、删除文件
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);//删除改变名称之后的文件
                    }
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        DataTable dtImport = ds.Tables[0];//第一个工作表的值
                        #region Excel数据验证
                        if (dtImport.Rows.Count > 0)
                        {
                            //dt追加错误原因列
                            DataTable dt = dtImport.Copy();
                            // This feedback copy gets an extra reason column. dtImport is left
                            // unchanged for the import call and shares row positions with this
                            // copy.
                            dt.Columns.Add(new DataColumn("失败原因", typeof(string)));

                            for (int rows = 0; rows < dtImport.Rows.Count; rows++)
                            {
                                string errorStr = "";
                                for (int cols = 0; cols < dtImport.Columns.Count; cols++)
                                {
                                    if (dtImport.Columns[cols].ColumnName == "帐号" && dtImport.Rows[rows][cols].ToString().Trim() == "")
                                    {
                                        rowFlag = false;
                                        errorStr += "；" + dtImport.Columns[cols].ColumnName + "不允许为空";
                                    }
                                    // The length test runs on trimmed text. A blank phone cell
                                    // therefore fails with the length message rather than an
                                    // empty-value message, and a 12-character value fails too.
                                    if (dtImport.Columns[cols].ColumnName == "手机号码" && dtImport.Rows[rows][cols].ToString().Trim().Length != 11)
                                    {
                                        rowFlag = false;
                                        errorStr += "；" + dtImport.Columns[cols].ColumnName + "长度应为11位";
                                    }
                                }
                                if (errorStr.Length > 0)
                                {
                                    // Substring(1) drops the leading '；', so two reasons read as
                                    // '帐号不允许为空；手机号码长度应为11位'.
                                    dt.Rows[rows]["失败原因"] = errorStr.Substring(1);
                                }
                            }
                            if (rowFlag)
                            {
                                // Reached only when every row passed; a non-empty return string is
                                // reported as the failure reason.
                                string Return = bll.Import(classId, dtImport);//导入到数据库
                                if (Return != "")
                                {
                                    flag = "error";
                                    msg = "导入失败，失败原因：" + Return;
                                }
                            }
                            else
                            {
                                // '$' is stripped from the sheet's TableName to form the error
                                // workbook's name, and the returned path becomes a link in msg.
                                string errorPath = ExcelHelper.SaveErrorExcel(dt, dtImport.TableName.Replace("$", ""));
                                flag = "error";
                                msg = "导入失败，点此 <a href='" + errorPath + "' style='color:blue'>下载错误反馈文件</a>";
                            }
                        }
                        else
                        {
                            flag = "error";
                            msg = "导入的Excel文件中无数据！";
                        }
                        #endregion
                    }
                    else
                    {
                        flag = "error";
                        msg = "数据导入失败，请检查！";
                    }
                }
            }
            catch (Exception ex)
            {
                flag = "error";
                msg = ex.Message;
            }

            return JsonConvert.SerializeObject(new { flag = flag, msg = msg });
        }
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [GlobalFilter]
        public void Export(QueryInfo query)
        {
            // Exports account, name, phone and remark captions, each 20 wide, under a file name
            // stamped with the current time.
            DataTable dt = bll.GetExportList(query);
            ExcelHelper.ExportExcel(dt, "sheet1", DateTime.Now.ToString("yyyyMMddHHmmss"),
                new string[] { "帐号", "姓名", "手机号码", "备注" }, new int[] { 20, 20, 20, 20 });
        }
    }
}
