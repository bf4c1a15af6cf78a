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
        public ExcelTests()
        {
            Web.SignInAdmin();
        }

        [Fact]
        public void ImportAddsTheStudentsOfAClass()
        {
            var c = DatabaseTests.RatedClass("行政班", "班级教师");
            string key = Web.Unique("");
            JObject answer = JObject.Parse(Upload.Post(new ClassUserController(),
                new[] { "帐号", "姓名", "手机号码", "备注" },
                new[] { "a" + key, "甲", "13600000001", "" },
                new[] { "b" + key, "乙", "13600000002", "转入" }).Import(c.classId.ToString()));
            Assert.Equal("success", (string)answer["flag"]);
            DataTable students = new BLL.ClassUser().GetList(new QueryInfo { ClassID = c.classId.ToString() });
            Assert.Equal(new[] { "a" + key, "b" + key }, students.Rows.Cast<DataRow>().Select(r => (string)r["LoginID"]).Where(l => l.EndsWith(key)).OrderBy(l => l));
        }

        [Fact]
        public void ImportRefusesBadRowsWithAWorkbookOfReasons()
        {
            JObject users = JObject.Parse(Upload.Post(new UserController(),
                new[] { "帐号", "姓名", "手机号码", "备注" }, new[] { "", "甲", "13600000001", "" }, new[] { "x1", "乙", "136", "" }).Import());
            Assert.Equal("error", (string)users["state"]);
            string link = System.Text.RegularExpressions.Regex.Match((string)users["message"], "href='([^']*)'").Groups[1].Value;
            string path = HttpContext.Current.Request.PhysicalApplicationPath + link.Substring(1).Replace('\\', '/');
            ISheet reasons;
            using (FileStream stream = File.OpenRead(path))
            {
                reasons = WorkbookFactory.Create(stream).GetSheetAt(0);
            }
            Assert.Equal("失败原因", reasons.GetRow(0).GetCell(4).StringCellValue);
            Assert.Equal("帐号不允许为空", reasons.GetRow(1).GetCell(4).StringCellValue);
            Assert.Equal("手机号码长度应为11位", reasons.GetRow(2).GetCell(4).StringCellValue);
            Assert.Null(new BLL.User().GetModelByLoginID("x1"));

            JObject classes = JObject.Parse(Upload.Post(new ClassController(), new[] { "班级名称", "班级类型", "备注" }, new[] { "c1", "兴趣班", "" }).Import());
            Assert.Contains("下载错误反馈文件", (string)classes["msg"]);
            JObject teachers = JObject.Parse(Upload.Post(new TeachController(), new[] { "教师姓名", "手机号码", "备注" }, new[] { "", "13600000001", "" }).Import());
            Assert.Contains("下载错误反馈文件", (string)teachers["msg"]);
            JObject empty = JObject.Parse(Upload.Post(new ClassUserController(), new[] { "帐号", "姓名", "手机号码", "备注" }).Import("1"));
            Assert.Equal("导入的Excel文件中无数据！", (string)empty["msg"]);
        }

        [Fact]
        public void ExportAnswersAWorkbookOfTheListedRows()
        {
            string key = Web.Unique("");
            new BLL.User().AddOrEdit(new UserInfo { LoginID = "e" + key, UserName = "导出", Phone = "13600000009" });
            Web.Controller(new UserController()).Export(new QueryInfo { Key = key });
            ISheet sheet = WorkbookFactory.Create(new MemoryStream(Web.Body.ToArray())).GetSheetAt(0);
            Assert.Equal(new[] { "帐号", "姓名", "手机号码", "备注" }, sheet.GetRow(0).Cells.Select(cell => cell.StringCellValue));
            Assert.Equal(new[] { "e" + key, "导出", "13600000009", "" }, sheet.GetRow(1).Cells.Select(cell => cell.StringCellValue));
            Assert.Equal(1, sheet.LastRowNum);
        }
    }
}
