/*
 * Drives the import and export actions of several controllers with workbooks built in memory, then
 * checks the database rows, the JSON answers and the workbooks that come back. Each test starts
 * signed in as the administrator through the constructor. Keys from Web.Unique keep the rows each
 * run adds apart from those of earlier runs, and the assertions filter on those keys.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Model;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using UI.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Import and export on the screens, through the controllers and the OLE DB stand-in.
    /// </summary>
    public class ExcelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test begins signed in as the
        /// administrator.
        /// </summary>
        public ExcelTests()
        {
            Web.SignInAdmin();
        }

        [Fact]
        public void ImportAddsTheStudentsOfAClass()
        {
            // The class comes from DatabaseTests.RatedClass, and its classId is the target of
            // every class import below.
            var c = DatabaseTests.RatedClass("行政班", "班级教师");
            string key = Web.Unique("");
            // Upload.Post puts a one-sheet workbook behind the controller's request, with the
            // first array as the header row, and hands the same controller back so Import runs on
            // it at once.
            JObject answer = JObject.Parse(Upload.Post(new ClassUserController(),
                new[] { "帐号", "姓名", "手机号码", "备注" },
                new[] { "a" + key, "甲", "13600000001", "" },
                new[] { "b" + key, "乙", "13600000002", "转入" }).Import(c.classId.ToString()));
            Assert.Equal("success", (string)answer["flag"]);
            DataTable students = new BLL.ClassUser().GetList(new QueryInfo { ClassID = c.classId.ToString() });
            // Only logins ending in this run's key are kept, so other students in the class don't
            // disturb the comparison.
            Assert.Equal(new[] { "a" + key, "b" + key }, students.Rows.Cast<DataRow>().Select(r => (string)r["LoginID"]).Where(l => l.EndsWith(key)).OrderBy(l => l));

            // A row that the database refuses, here another user's student or teacher, takes back the rows before it.
            Web.SignIn(999, "other", 1);
            // An empty string from AddOrEdit means the row was saved; these rows belong to user
            // 999, not to the administrator.
            Assert.Equal("", new BLL.User().AddOrEdit(new UserInfo { LoginID = "o" + key }));
            Assert.Equal("", new BLL.Teach().AddOrEdit(new TeachInfo { TeachName = "o" + key }));
            Web.SignInAdmin();
            JObject refused = JObject.Parse(Upload.Post(new ClassUserController(), new[] { "帐号", "姓名", "手机号码", "备注" },
                new[] { "c" + key, "丙", "13600000003", "" }, new[] { "o" + key, "丁", "13600000004", "" }).Import(c.classId.ToString()));
            Assert.Equal("error", (string)refused["flag"]);
            // Worked count: the student RatedClass placed in the class plus a and b make 3, so c,
            // imported before the refused row, is not kept.
            Assert.Equal(3, DatabaseTests.Count("select count(*) from ClassUser where ClassID=@p0", c.classId));
            refused = JObject.Parse(Upload.Post(new ClassSubController(), new[] { "班级科目", "教师姓名", "手机号码", "备注" },
                new[] { "s" + key, "t" + key, "13600000005", "" }, new[] { "s2" + key, "o" + key, "", "" }).Import(c.classId.ToString()));
            Assert.Equal("error", (string)refused["flag"]);
            // Likewise the class keeps only its one subject, and subject s, imported before the
            // row naming teacher o, is taken back.
            Assert.Equal(1, DatabaseTests.Count("select count(*) from ClassSub where ClassID=@p0", c.classId));
            // The cleanup runs as user 999, the owner of both rows; an empty answer means each
            // delete went through.
            Web.SignIn(999, "other", 1);
            Assert.Equal("", new BLL.User().DeleteUser(new BLL.User().GetModelByLoginID("o" + key).UserID));
            Assert.Equal("", new BLL.Teach().DeleteTeach(new BLL.Teach().GetTeachID(null, "o" + key)));
        }

        [Fact]
        public void ImportRefusesBadRowsWithAWorkbookOfReasons()
        {
            // The user import answers with state and message keys, while the class, teacher and
            // class-subject imports answer with flag and msg.
            JObject users = JObject.Parse(Upload.Post(new UserController(),
                new[] { "帐号", "姓名", "手机号码", "备注" }, new[] { "", "甲", "13600000001", "" }, new[] { "x1", "乙", "136", "" }).Import());
            Assert.Equal("error", (string)users["state"]);
            // The error workbook's link is pulled from the href in the message, and it is a
            // backslash path under the application root.
            string link = System.Text.RegularExpressions.Regex.Match((string)users["message"], "href='([^']*)'").Groups[1].Value;
            Assert.StartsWith("\\Content\\upload\\error\\", link);
            // Backslashes become slashes before the link is joined to the physical application
            // path, so File.OpenRead finds the saved workbook.
            string path = HttpContext.Current.Request.PhysicalApplicationPath + link.Replace('\\', '/');
            ISheet reasons;
            using (FileStream stream = File.OpenRead(path))
            {
                reasons = WorkbookFactory.Create(stream).GetSheetAt(0);
            }
            // Column 4 follows the four uploaded columns and holds the reason: row 1 for the empty
            // account, row 2 for the three-digit phone number.
            Assert.Equal("失败原因", reasons.GetRow(0).GetCell(4).StringCellValue);
            Assert.Equal("帐号不允许为空", reasons.GetRow(1).GetCell(4).StringCellValue);
            Assert.Equal("手机号码长度应为11位", reasons.GetRow(2).GetCell(4).StringCellValue);
            // The row with the short phone number is not saved.
            Assert.Null(new BLL.User().GetModelByLoginID("x1"));

            JObject classes = JObject.Parse(Upload.Post(new ClassController(), new[] { "班级名称", "班级类型", "备注" }, new[] { "c1", "兴趣班", "" }).Import());
            Assert.Contains("下载错误反馈文件", (string)classes["msg"]);
            JObject teachers = JObject.Parse(Upload.Post(new TeachController(), new[] { "教师姓名", "手机号码", "备注" }, new[] { "", "13600000001", "" }).Import());
            Assert.Contains("下载错误反馈文件", (string)teachers["msg"]);
            // A workbook with a header row and no data rows gets the no-data message rather than
            // an error workbook.
            JObject empty = JObject.Parse(Upload.Post(new ClassUserController(), new[] { "帐号", "姓名", "手机号码", "备注" }).Import("1"));
            Assert.Equal("导入的Excel文件中无数据！", (string)empty["msg"]);
            // Without Upload.Post the request carries no file, and the message must not contain "
            // at ", so no stack trace text reaches the answer.
            string noFile = (string)JObject.Parse(Web.Controller(new ClassSubController()).Import("1"))["msg"];
            Assert.DoesNotContain(" at ", noFile);
        }

        [Fact]
        public void ExportAnswersAWorkbookOfTheListedRows()
        {
            string key = Web.Unique("");
            new BLL.User().AddOrEdit(new UserInfo { LoginID = "e" + key, UserName = "导出", Phone = "13600000009" });
            // Export writes the workbook to the response, and Web.Body collects those bytes for
            // reading back.
            Web.Controller(new UserController()).Export(new QueryInfo { Key = key });
            ISheet sheet = WorkbookFactory.Create(new MemoryStream(Web.Body.ToArray())).GetSheetAt(0);
            Assert.Equal(new[] { "帐号", "姓名", "手机号码", "备注" }, sheet.GetRow(0).Cells.Select(cell => cell.StringCellValue));
            Assert.Equal(new[] { "e" + key, "导出", "13600000009", "" }, sheet.GetRow(1).Cells.Select(cell => cell.StringCellValue));
            // LastRowNum is zero-based, so 1 means the header plus the single user whose key
            // matches.
            Assert.Equal(1, sheet.LastRowNum);
            DataTable dt = new BLL.User().GetExportList(new QueryInfo { Key = key });
            // ExcelHelper.GetExcelStream, fed the same export list, builds a workbook of the same
            // header-plus-one-row shape.
            Assert.Equal(1, WorkbookFactory.Create(BLL.ExcelHelper.GetExcelStream(dt, "sheet1")).GetSheetAt(0).LastRowNum);
        }
    }
}
