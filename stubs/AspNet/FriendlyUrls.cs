// Stand-in for Microsoft.AspNet.FriendlyUrls, which no registry here serves: only what the site uses.
// EnableFriendlyUrls registers the route "AspNet.FriendlyUrls.SwitchView", whose handler remembers the
// visitor's chosen view in a cookie and redirects to ReturnUrl. ViewSwitchModule (registered in
// Web.config) renders a page whose master is X.Master with X.Mobile.Master in the mobile view.
using System.IO;
using System.Web;
using System.Web.Routing;
using System.Web.UI;
using Microsoft.AspNet.FriendlyUrls.Resolvers;

namespace Microsoft.AspNet.FriendlyUrls
{
    public static class RouteCollectionExtensions
    {
        public static void EnableFriendlyUrls(this RouteCollection aRoutes)
        {
            aRoutes.Add("AspNet.FriendlyUrls.SwitchView",
                new Route("__FriendlyUrls_SwitchView/{newView}", new SwitchViewHandler()));
        }
    }

    internal class SwitchViewHandler : IRouteHandler, IHttpHandler
    {
        internal const string CookieName = "__FriendlyUrls_View";

        public IHttpHandler GetHttpHandler(RequestContext aContext) { return this; }
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext aContext)
        {
            string newView = (string)aContext.Request.RequestContext.RouteData.Values["newView"];
            aContext.Response.Cookies.Set(new HttpCookie(CookieName, newView) { HttpOnly = true });
            string returnUrl = aContext.Request.QueryString["ReturnUrl"];
            aContext.Response.Redirect(string.IsNullOrEmpty(returnUrl) ? "~/" : returnUrl, false);
        }
    }

    public class ViewSwitchModule : IHttpModule
    {
        public void Init(HttpApplication aApp)
        {
            aApp.PreRequestHandlerExecute += (sender, e) =>
            {
                HttpContext context = aApp.Context;
                Page page = context.Handler as Page;
                if (page == null || !WebFormsFriendlyUrlResolver.IsMobileView(new HttpContextWrapper(context))) return;
                page.PreInit += (s, a) =>
                {
                    if (page.MasterPageFile == null || !page.MasterPageFile.EndsWith(".Master")) return;
                    string mobile = page.MasterPageFile.Substring(0, page.MasterPageFile.Length - 7) + ".Mobile.Master";
                    if (File.Exists(context.Server.MapPath(mobile))) page.MasterPageFile = mobile;
                };
            };
        }

        public void Dispose() { }
    }
}

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public static class WebFormsFriendlyUrlResolver
    {
        /// <summary>
        /// True when the visitor chose Mobile through the SwitchView route, else when the browser is a mobile device.
        /// </summary>
        public static bool IsMobileView(HttpContextBase aContext)
        {
            HttpCookie chosen = aContext.Request.Cookies[SwitchViewHandler.CookieName];
            if (chosen != null) return chosen.Value == "Mobile";
            return aContext.Request.Browser != null && aContext.Request.Browser.IsMobileDevice;
        }
    }
}
