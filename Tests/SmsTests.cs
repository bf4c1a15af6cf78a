/*
 * Sends login details by SMS through UserController and reads back the state stored for each user,
 * plus the log under .run. Each test creates its own users with unique logins, and the constructor
 * signs in as the administrator.
 */
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Model;
using UI.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Texting a user the login and password, through the controller and the SMS gateway stand-in.
    /// </summary>
    public class SmsTests
    {
        public SmsTests()
        {
            Web.SignInAdmin();
        }

        /// <summary>
        /// Creates a user with the given phone and reads it back to get its UserID.
        /// </summary>
        private static UserInfo NewUser(string phone)
        {
            string login = Web.Unique("m");
            Assert.Equal("", new BLL.User().AddOrEdit(new UserInfo { LoginID = login, Phone = phone }));
            return new BLL.User().GetModelByLoginID(login);
        }

        /// <summary>
        /// The stored state is read from the MessState column of the list row for that login.
        /// </summary>
        private static object MessState(UserInfo user)
        {
            return new BLL.User().GetList(new QueryInfo { Key = user.LoginID }).Rows[0]["MessState"];
        }

        [Fact]
        public void SendMessTextsTheLoginAndThePassword()
        {
            UserInfo user = NewUser("13812345678");
            Assert.Equal("", Web.Controller(new UserController()).SendMess(user.UserID));
            Assert.Equal("发送成功", MessState(user));
            // The log sits two folders above the base directory in .run/sms.log.
            string log = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../.run/sms.log"));
            // The text carries the login and, as password, the last six characters of the login.
            Assert.Contains("13812345678 您的评价系统帐号为" + user.LoginID + "，密码为" + user.LoginID.Substring(user.LoginID.Length - 6), log);
        }

        [Fact]
        public void GatewayRefusalBecomesTheState()
        {
            UserInfo user = NewUser("");
            // Sending to an empty number still answers "", and the refusal is stored as the state.
            Assert.Equal("", Web.Controller(new UserController()).SendMess(user.UserID));
            Assert.Equal("手机号码为空", MessState(user));
        }

        [Fact]
        public void SmsToAllSetsEveryStateAndFreesEachConnection()
        {
            UserInfo valid = NewUser("13812345679"), empty = NewUser(""), invalid = NewUser("12345");
            HttpContext context = HttpContext.Current;
            // HttpContext.Current belongs to the calling thread, so it is handed to the worker
            // before AllMess runs there.
            Task<string> all = Task.Run(() =>
            {
                HttpContext.Current = context;
                return Web.Controller(new UserController()).AllMess();
            });
            // A one-minute limit turns a hang into a failure with this message.
            Assert.True(all.Wait(60000), "a message waits for a connection that an earlier one still holds");
            Assert.Equal("", all.Result);
            Assert.Equal("发送成功", MessState(valid));
            Assert.Equal("手机号码为空", MessState(empty));
            Assert.Equal("手机号格式不正确", MessState(invalid));
        }
    }
}
