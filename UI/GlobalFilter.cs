/*
 * Runs before each decorated action to turn off browser and proxy caching and to redirect requests
 * with no session user ID to ../Home/ReturnTo. When built with "menu", it also blocks users whose
 * menu list has no entry for the requested /controller/action URL. The mode string is its only
 * state.
 */
using System;
using System.Web.Mvc;
using BLL;
using Model;
using System.Data;
using System.Web;

namespace UI
{
    public class GlobalFilter : ActionFilterAttribute
    {
        private string _type;

        public GlobalFilter()
        {
        }

        public GlobalFilter(string Type )
        {
            _type = Type;
        }

        /// <summary>
        /// Named form of the constructor's argument: Param = "menu" turns on the menu check.
        /// </summary>
        public string Param
        {
            get { return _type; }
            set { _type = value; }
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            /*禁用代理缓存：代理请求需求，不使用代理缓存*/
            filterContext.HttpContext.Response.CacheControl = "no-cache";
            /*禁用代理缓存 和 浏览器缓存*/
            filterContext.HttpContext.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            filterContext.HttpContext.Response.Headers.Set("Pragma", "no-cache");
            // An Expires value of -1 marks the response as already stale.
            filterContext.HttpContext.Response.Headers.Set("Expires", "-1");

            if (SessionInfo.UserID != null)
            {
                var routeValue = filterContext.RouteData.Values;
                /*是否需要验证菜单权限*/
                if (_type == "menu")
                {
                    // For example, HelpController.Index yields /Help/Index as the query Url.
                    string url = string.Format("/{0}/{1}", routeValue["controller"], routeValue["action"]);
                    DataTable dt = new BLL.UserMenu().GetUserMenuList(new Model.QueryInfo { Url = url });
                    if (dt.Rows.Count == 0)
                    {
                        // Setting Result skips the action, so this message is sent instead of its
                        // view.
                        filterContext.Result = new ContentResult() { Content = "<div style='padding:20px'><strong>您没有访问此功能的权限，请联系管理员！</strong></div>" };
                    }
                }
            }
            else
            {
                // The path is relative, so from /Help/Index it resolves to /Home/ReturnTo.
                filterContext.Result = new RedirectResult("../Home/ReturnTo");
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
