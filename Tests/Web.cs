using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Hosting;
using System.Web.SessionState;
using Model;

namespace Tests
{
    /// <summary>
    /// A request with an ASP.NET session, as the program has one, for SessionInfo and the controllers.
    /// </summary>
    internal static class Web
    {
        static Web()
        {
            // With a request on hand, Mono reads settings as a web host does, and the tests host no
            // application whose Web.config it could read: the test configuration's connection string is
            // added to the settings that Mono then serves.
            string connection = ConfigurationManager.OpenExeConfiguration(typeof(Web).Assembly.Location).ConnectionStrings.ConnectionStrings["ConnectionString"].ConnectionString;
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            NewSession();
            ConnectionStringSettingsCollection settings = ConfigurationManager.ConnectionStrings;
            typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings.Add(new ConnectionStringSettings("ConnectionString", connection));
        }

        public static void NewSession()
        {
            Body = new MemoryStream();
            HttpContext context = new HttpContext(new Worker());
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
        }

        /// <summary>What the current request's response sent.</summary>
        public static MemoryStream Body { get; private set; }

        /// <summary>A request for the application's root, whose answer goes to Body.</summary>
        private class Worker : SimpleWorkerRequest
        {
            public Worker() : base("/", AppDomain.CurrentDomain.BaseDirectory, "", "", TextWriter.Null) { }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Body.Write(data, 0, length);
            }
        }

        /// <summary>A new session signed in as the seeded administrator Admin.</summary>
        public static void SignInAdmin()
        {
            SignIn(1, "Admin", 1);
        }

        public static void SignIn(int userId, string loginId, int type)
        {
            NewSession();
            SessionInfo.UserID = userId;
            SessionInfo.LoginID = loginId;
            SessionInfo.UserName = loginId;
            SessionInfo.Type = type.ToString();
            SessionInfo.IsAdmin = type == 1;
        }

        public static T Controller<T>(T controller) where T : Controller
        {
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
            return controller;
        }

        /// <summary>A name no other test uses, within varchar(30).</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }
    }
}
