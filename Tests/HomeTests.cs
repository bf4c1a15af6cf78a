/*
 * Calls HomeController's sign-in and registration actions and runs GlobalFilter by hand, checking
 * the codes each answer carries and what the session holds afterwards. The Login helper seeds the
 * session's verification code before each sign-in, so the test controls which code matches. A
 * final reflection pass checks that the data-changing actions of several controllers carry
 * GlobalFilter.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Model;
using Newtonsoft.Json.Linq;
using UI;
using UI.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sign-in, teacher registration and the menu check, through the controllers as MVC calls them.
    /// </summary>
    public class HomeTests
    {
        /// <summary>
        /// Seeds "ab3k" as the session's verification code on a fresh controller and returns the
        /// parsed JSON answer.
        /// </summary>
        private static JObject Login(string loginId, string pwd, string vercode)
        {
            HomeController home = Web.Controller(new HomeController());
            home.Session["verifyCode"] = "ab3k";
            return JObject.Parse(home.Login(loginId, pwd, vercode));
        }

        [Fact]
        public void LoginChecksTheCaptchaThePasswordAndTheAccountState()
        {
            // A new session ensures no earlier sign-in is still in place when UserID is checked.
            Web.NewSession();
            // A wrong code gives "1" even with the right password.
            Assert.Equal("1", (string)Login("Admin", "admin123", "xxxx")["msg"]);
            // The code matches regardless of case, but a wrong password gives "2" and leaves no
            // user in the session.
            Assert.Equal("2", (string)Login("Admin", "wrong", "AB3K")["msg"]);
            Assert.Null(SessionInfo.UserID);
            // A controller whose session was never seeded answers "1" even for the correct code.
            Assert.Equal("1", (string)JObject.Parse(Web.Controller(new HomeController()).Login("Admin", "admin123", "ab3k"))["msg"]);

            // "AB3K" against the seeded "ab3k" succeeds with "4" and type "1", and the
            // administrator becomes user 1 in the session.
            JObject ok = Login("Admin", "admin123", "AB3K");
            Assert.Equal("4", (string)ok["msg"]);
            Assert.Equal("1", (string)ok["type"]);
            Assert.Equal(1, SessionInfo.UserID);
            Assert.True(SessionInfo.IsAdmin);

            string login = Web.Unique("d");
            Assert.Equal("", new BLL.User().AddOrEdit(new UserInfo { LoginID = login }));
            // The new user's password is the last six characters of the login, so the sign-in
            // below gets past the password and reaches the state check.
            new BLL.User().SetState(new BLL.User().GetModelByLoginID(login).UserID, 0);
            Web.NewSession();
            // The right password for a user in state 0 gives "3", and nothing is stored in the
            // session.
            Assert.Equal("3", (string)Login(login, login.Substring(login.Length - 6), "ab3k")["msg"]);
            Assert.Null(SessionInfo.UserID);
        }

        [Fact]
        public void TeacherRegistersWithAnIdNumberAndSignsIn()
        {
            Web.NewSession();
            HomeController home = Web.Controller(new HomeController());
            // An 18-character number with a wrong check digit is refused; the same number ending
            // in X registers and answers "1", and a second registration finds it taken.
            Assert.Equal("[帐号]验证无效，请重新输入！", home.Regist("110105194912310021", "secret"));
            Assert.Equal("1", home.Regist("11010519491231002X", "secret"));
            Assert.Equal("帐号[11010519491231002X]已存在，请重新输入！", home.Regist("11010519491231002X", "secret"));

            JObject ok = Login("11010519491231002X", "secret", "ab3k");
            Assert.Equal("4", (string)ok["msg"]);
            // The registered teacher signs in with type "6".
            Assert.Equal("6", (string)ok["type"]);
        }

        /// <summary>
        /// Builds the context MVC passes to an action filter before HelpController.Index, with the
        /// route values and a reflected descriptor of that method.
        /// </summary>
        private static ActionExecutingContext HelpIndex()
        {
            HelpController help = Web.Controller(new HelpController());
            help.RouteData.Values["controller"] = "Help";
            help.RouteData.Values["action"] = "Index";
            ActionDescriptor action = new ReflectedActionDescriptor(typeof(HelpController).GetMethod("Index"), "Index", new ReflectedControllerDescriptor(typeof(HelpController)));
            return new ActionExecutingContext(help.ControllerContext, action, new Dictionary<string, object>());
        }

        [Fact]
        public void MenuFilterRefusesAPageWithoutAMenuRowAndSendsStrangersToLogin()
        {
            Web.SignInAdmin();
            ActionExecutingContext granted = HelpIndex();
            // A null Result lets the action run; the filter gets "menu" through the constructor
            // here and through Param below.
            new GlobalFilter("menu").OnActionExecuting(granted);
            Assert.Null(granted.Result);

            Web.SignIn(999, "student", 2);
            ActionExecutingContext refused = HelpIndex();
            new GlobalFilter { Param = "menu" }.OnActionExecuting(refused);
            // User 999, signed in with role argument 2, gets a content result carrying the
            // no-permission text instead of the page.
            Assert.Contains("您没有访问此功能的权限", ((ContentResult)refused.Result).Content);

            Web.NewSession();
            ActionExecutingContext stranger = HelpIndex();
            new GlobalFilter().OnActionExecuting(stranger);
            // With no one signed in, even a filter without a parameter redirects to
            // ../Home/ReturnTo.
            Assert.Equal("../Home/ReturnTo", ((RedirectResult)stranger.Result).Url);

            // Every action that changes data carries the filter, so a stranger changes nothing.
            foreach (System.Type controller in new[] { typeof(DepartmentController), typeof(DictController), typeof(MenuController), typeof(SubjectController), typeof(TeachController), typeof(TempController), typeof(UserController), typeof(UsersController) })
            {
                foreach (System.Reflection.MethodInfo action in controller.GetMethods())
                {
                    // A public POST action returning string counts as data-changing unless its
                    // name starts with Get or UpdatePass; IsDefined with false looks only at
                    // attributes on the method itself.
                    if (action.IsDefined(typeof(HttpPostAttribute), false) && action.ReturnType == typeof(string) && !action.Name.StartsWith("Get") && !action.Name.StartsWith("UpdatePass"))
                    {
                        // The failure message names the controller and action that lack the
                        // filter.
                        Assert.True(action.IsDefined(typeof(GlobalFilter), false), controller.Name + "." + action.Name);
                    }
                }
            }
        }
    }
}
