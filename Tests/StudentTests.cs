/*
 * Runs a student's home page, rating form and password change through HomeController and
 * UserController. The constructor creates a rated class as administrator and then signs in as the
 * class's student, so every test acts as that student. The ids from RatedClass fill the form
 * arguments and the expected strings.
 */
using System.Web.Mvc;
using Model;
using UI.Controllers;
using Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A student's pages, through the controllers as MVC calls them.
    /// </summary>
    public class StudentTests
    {
        /// <summary>
        /// Ids of the class, subject, teacher, student and question template that RatedClass
        /// created, shared by the test run on this instance.
        /// </summary>
        private readonly (int classId, int subId, int teachId, int userId, int tempId) c;
        private readonly string login;

        public StudentTests()
        {
            Web.SignInAdmin();
            // The class is built while signed in as administrator, then the student signs in with
            // role argument 2.
            c = DatabaseTests.RatedClass("课后班", "课后教师");
            login = new BLL.User().GetModel(null, c.userId).LoginID;
            Web.SignIn(c.userId, login, 2);
        }

        [Fact]
        public void HomeListsTheSubjectsToRate()
        {
            HomeController home = Web.Controller(new HomeController());
            home.DefaultM();
            // The class-subject menu stays empty, while the other menu holds a classsub call with
            // these ids and an empty first argument.
            Assert.Equal("[]", home.ViewBag.ClassSubMenu);
            Assert.Contains("classsub('','" + c.classId + "','" + c.subId + "','" + c.teachId + "','" + c.userId + "','课后教师')", (string)home.ViewBag.ServiSubMenu);
        }

        [Fact]
        public void RatingFormSavesAndReopensWithTheAnswers()
        {
            // A second question of type "意见建议" joins the template so the form holds two answers.
            Assert.Equal("", new BLL.Temp().AddOrEdit(new TempInfo { ObjType = "课后教师", TitleText = "a" + c.tempId, QuesType = "意见建议" }));
            int advice = new BLL.Temp().GetTempID(null, "课后教师", "a" + c.tempId);
            UserController user = Web.Controller(new UserController());
            ViewResult form = (ViewResult)user.ClassSub("", c.classId.ToString(), c.subId.ToString(), c.teachId.ToString(), c.userId.ToString(), "课后教师");
            // A student who hasn't rated yet gets a ClassScoreInfo with ScoreID 0, and the answer
            // HTML shows the template id read-only.
            Assert.Equal(0, ((ClassScoreInfo)form.Model).ScoreID);
            Assert.Contains("value='" + c.tempId + "' readonly>", (string)user.ViewBag.UserAnswer);

            // The arrays run in parallel, one slot per question: the first question takes
            // "checked" in the fourth array, and the advice question takes its text in the last.
            Assert.Equal("", user.ClassSub("0", c.classId.ToString(), c.subId.ToString(), c.userId.ToString(), new[] { c.tempId.ToString(), advice.ToString() }, new string[] { null, null },
                new string[] { null, null }, new[] { "checked", null }, new string[] { null, null }, new string[] { null, null }, new[] { null, "作业<少>一些" }));

            // A fresh controller reopens the form so nothing from the save call's ViewBag carries
            // over.
            form = (ViewResult)Web.Controller(new UserController()).ClassSub("", c.classId.ToString(), c.subId.ToString(), c.teachId.ToString(), c.userId.ToString(), "课后教师");
            ClassScoreInfo score = (ClassScoreInfo)form.Model;
            Assert.Equal(1, score.Score);
            Assert.Contains("value='checked' type='radio' checked", (string)form.ViewBag.UserAnswer);
            // The saved advice text comes back HTML-encoded inside the textarea.
            Assert.Contains(">作业&lt;少&gt;一些</textarea>", (string)form.ViewBag.UserAnswer);
            // After the rating, the class list for 课后班 carries the #07c160 colour.
            Assert.Contains("color: #07c160'>", new BLL.User().GetClassSubList("课后班"));
        }

        [Fact]
        public void PasswordChangeChecksTheOldPassword()
        {
            UserController user = Web.Controller(new UserController());
            Assert.Equal("原密码输入错误！", user.UpdatePassSelf("wrong", "new-secret"));
            // The starting password is the last six characters of the login.
            Assert.Equal("", user.UpdatePassSelf(login.Substring(login.Length - 6), "new-secret"));
            // The stored password equals DESEncrypt.Encrypt of the new one, so the check relies on
            // the same input always giving the same output.
            Assert.Equal(DESEncrypt.Encrypt("new-secret"), new BLL.User().GetModel(null, c.userId).Pwd);
        }
    }
}
