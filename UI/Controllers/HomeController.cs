/*
 * Handles sign-in, registration, sign-out and the landing pages of a web app. The POST Login
 * checks a code held in session, looks the user up by name and encrypted password, fills
 * SessionInfo and writes an operation log entry. The GET Login, Default and DefaultM actions later
 * read SessionInfo to choose a page or show the user's name. Default loads summary counts and
 * seven days of operation counts into ViewBag. GetLeftMenu builds menu HTML, and Logout clears the
 * session identity and sends the top window back to the login page.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Model;
using Newtonsoft.Json;
using Utility;
using BLL;

namespace UI.Controllers
{
    public class HomeController : Controller
    {
        User userbll = new User();
        OperLog logbll = new OperLog();
        UserMenu umbll = new UserMenu();
        UserQry userQrybll = new UserQry();
        TeachQry teachqrybll = new TeachQry();
        ClassQry classqrybll = new ClassQry();
        /// <summary>
        /// A second OperLog instance: logbll is used only to add log entries, and this one only to
        /// count them in Default.
        /// </summary>
        OperLog operqrybll = new OperLog();

        public void VerifyCode() {
            // The POST Login compares the submitted code with Session["verifyCode"], and this
            // action is the caller of the code generator shown here.
            BLL.VerifyCode.CreateVerifyCode();
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="pwd"></param>
        /// <param name="vercode"></param>
        /// <returns></returns>
        [HttpPost]
        public string Login(string loginId,string pwd,string vercode) {
            string msg="";//1验证码错误，2密码错误，3账号不可用，4登录成功
            string type = "";
            // Only the input is lower-cased, so a match needs the stored code to be lower case
            // already. A missing session value gives "1" and nothing is logged.
            if(Session["verifyCode"]!=null && vercode.ToLower()==Session["verifyCode"].ToString()) {
                // Clearing the code makes each generated code good for one attempt, whether or not
                // the password is then right.
                Session["verifyCode"] = null;
                // The password is encrypted before the lookup, so the stored value is compared in
                // its encrypted form.
                var modelObj = userbll.GetModelByName(loginId,DESEncrypt.Encrypt(pwd));
                OperLogInfo operLog = new OperLogInfo();
                if(modelObj!=null) {
                    // A State of 1 is the only value that lets the user in; any other value
                    // returns "3".
                    if(modelObj.State==1) {
                        SessionInfo.UserID = modelObj.UserID;
                        SessionInfo.LoginID = modelObj.LoginID;
                        SessionInfo.UserName = modelObj.UserName;
                        SessionInfo.Type = modelObj.Type.ToString();
                        // Type 1 marks an admin. The GET Login also uses it to choose between
                        // Default and DefaultM.
                        SessionInfo.IsAdmin = modelObj.Type == 1 ? true : false;                       
                        operLog.UserID = modelObj.UserID;
                        operLog.Describe = "帐号["+ loginId +"]登录成功！";
                        type = modelObj.Type.ToString();
                        msg = "4";
                    }
                    else {
                        operLog.Describe = "帐号[" + loginId + "]登录失败，该帐号已被禁用！";
                        msg = "3";
                    }                      
                    
                }
                else {
                    operLog.Describe = "帐号[" + loginId + "]登录失败，用户名或密码错误！";
                    msg = "2";
                }
                // Every outcome after the code check is logged with the login name and client IP;
                // UserID is set only on success.
                operLog.LoginID = loginId;
                operLog.IP = Request.UserHostAddress;
                operLog.OperType = 4;
                operLog.MenuName = "登录";             
                logbll.Add(null,operLog);
            }
            else {
                msg = "1";
            }
            // For example, a successful admin login returns {"msg":"4","type":"1"}, and type stays
            // empty on every failure.
            return JsonConvert.SerializeObject(new { msg=msg, type=type });
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="loginId"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        [HttpPost]
        public string Regist(string loginId, string pwd) {         
            UserInfo model = new UserInfo();
            model.LoginID = loginId;
            model.Pwd = pwd;
            string msg = "";
            msg = userbll.Regist(model);
            // An empty string from Regist becomes "1"; any other text is passed back to the caller
            // unchanged.
            if(msg=="")
            {
                msg = "1";
            }
            return msg;
        }

        /// <summary>
        /// 系统首页
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult Default() {
            string theme = "theme-black";
            // A theme cookie overrides the default theme.
            if(Request.Cookies["theme"]!=null) {
                theme = Request.Cookies["theme"].Value;
            }
            ViewBag.UserName = SessionInfo.UserName;
            ViewBag.Theme = theme;
            ViewBag.UserSubmi = userQrybll.UserSubmi(null);
            ViewBag.UserCount = userQrybll.UserCount(null);
            ViewBag.TeachSubmi = teachqrybll.TeachSubmi(null);
            ViewBag.TeachCount = teachqrybll.TeachCount(null);
            ViewBag.ClassSubmi = classqrybll.ClassSubmi(null);
            ViewBag.ClassCount = classqrybll.ClassCount(null);

            //历史记录
            ViewBag.OperDate1 = DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd");
            // Each date label pairs with the OperData value of the same number, covering today and
            // the six days before it.
            ViewBag.OperDate2 = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd");
            ViewBag.OperDate3 = DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd");
            ViewBag.OperDate4 = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");
            ViewBag.OperDate5 = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd");
            ViewBag.OperDate6 = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            ViewBag.OperDate7 = DateTime.Now.Date.ToString("yyyy-MM-dd");
            ViewBag.OperData1 = operqrybll.OperCount(null, DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"));
            ViewBag.OperData2 = operqrybll.OperCount(null, DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"));
            ViewBag.OperData3 = operqrybll.OperCount(null, DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd"));
            ViewBag.OperData4 = operqrybll.OperCount(null, DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
            ViewBag.OperData5 = operqrybll.OperCount(null, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
            ViewBag.OperData6 = operqrybll.OperCount(null, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            ViewBag.OperData7 = operqrybll.OperCount(null, DateTime.Now.ToString("yyyy-MM-dd"));

            return View();
        }

        /// <summary>
        /// 移动系统首页
        /// </summary>
        /// <returns></returns>
        [GlobalFilter]
        public ActionResult DefaultM() {
            string theme = "theme-black";
            if (Request.Cookies["theme"] != null) {
                theme = Request.Cookies["theme"].Value;
            }
            ViewBag.UserName = SessionInfo.UserName;
            ViewBag.Theme = theme;
            // Sub-lists for two class categories, fetched through new User instances rather than
            // userbll.
            ViewBag.ClassSubMenu = new User().GetClassSubList("行政班");
            ViewBag.ServiSubMenu = new User().GetClassSubList("课后班");
            return View();
        }

        /// <summary>
        /// 风格切换
        /// </summary>
        /// <returns></returns>
        public ActionResult Theme() {
            return View();
        }

        /// <summary>
        /// 获取左侧菜单
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public string GetLeftMenu(QueryInfo query) {
            string html = "<li class='layui-nav-item'><a href='../Home/Default'><i class='layui-icon layui-icon-home'></i><cite>&nbsp;&nbsp;首页</cite></a></li>";
            QueryInfo query2 = new QueryInfo();
            // An empty query is passed, so the menu table does not depend on the request; only
            // ParentID is read from it.
            var dtable = umbll.GetUserMenuList(query2);
            // int.Parse throws when ParentID is null or not a number.
            html += umbll.GetLeftMenu(int.Parse(query.ParentID),dtable,0);
            return html;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        public ActionResult Login() {
            // A user who is already signed in skips the form and goes to the page for their type.
            if(SessionInfo.UserID!=null) {
                if(SessionInfo.Type=="1") {
                    return RedirectToAction("Default","Home");
                }
                else {
                    return RedirectToAction("DefaultM","Home");
                }               
            }
            return View();
        }

        /// <summary>
        /// 注销
        /// </summary>
        /// <returns></returns>
        public ActionResult Logout() {
            // After this, UserID is null, so the GET Login shows the form again.
            SessionInfo.UserID = null;
            SessionInfo.UserName = null;
            SessionInfo.LoginID = null;
            // Setting top.location leaves any enclosing frame as well, so the whole window shows
            // the login page.
            return Content("<script>top.location.href='../Home/Login';</script>");
        }

        public ActionResult ReturnTo() {
            // The same redirect as Logout, but the session is left as it is.
            return Content("<script>top.location.href='../Home/Login';</script>");
        }
    }
}
