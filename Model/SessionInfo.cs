/*
 * Wraps HttpContext.Current.Session with typed properties, each stored under a key equal to its
 * own name. Reads go through Get, which returns null when there is no current request or no
 * session. In that case the model defaults see a null UserID, the string properties read null, and
 * IsAdmin reads false. Writes go through Set, which needs a current request with a session.
 */
using System.Web;

namespace Model
{
    /// <summary>
    /// The signed-in user, kept in the ASP.NET session.
    /// </summary>
    public static class SessionInfo
    {
        public static object UserID
        {
            get { return Get("UserID"); }
            set { Set("UserID", value); }
        }

        public static string LoginID
        {
            get { return (string)Get("LoginID"); }
            set { Set("LoginID", value); }
        }

        public static string UserName
        {
            get { return (string)Get("UserName"); }
            set { Set("UserName", value); }
        }

        public static string Type
        {
            get { return (string)Get("Type"); }
            set { Set("Type", value); }
        }

        public static bool IsAdmin
        {
            // The as bool? cast turns a missing or non-bool value into null, and ?? turns that
            // into false.
            get { return Get("IsAdmin") as bool? ?? false; }
            set { Set("IsAdmin", value); }
        }

        private static object Get(string key)
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[key];
        }

        private static void Set(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }
    }
}
