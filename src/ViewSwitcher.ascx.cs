/*
 * Builds a link for switching between the desktop and mobile views of the current page, returning
 * to the raw requested URL afterwards.
 */
using System;
using System.Web;
using System.Web.Routing;
using System.Web.UI;
using Microsoft.AspNet.FriendlyUrls.Resolvers;

namespace LantaRex
{
    public partial class ViewSwitcher : UserControl
    {
        protected string CurrentView { get; private set; }
        protected string AlternateView { get; private set; }
        protected string SwitchUrl { get; private set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            var isMobileView = WebFormsFriendlyUrlResolver.IsMobileView(new HttpContextWrapper(this.Context));
            CurrentView = isMobileView ? "Mobile" : "Desktop";
            AlternateView = isMobileView ? "Desktop" : "Mobile";

            const string routeName = "AspNet.FriendlyUrls.SwitchView";
            RouteBase route = RouteTable.Routes[routeName];
            // Without the friendly-URL switch route registered, the control hides itself and
            // SwitchUrl stays null.
            if (route == null)
            {
                this.Visible = false;
            }
            else
            {
                var url = this.GetRouteUrl(routeName, new { newView = AlternateView });
                url = url + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl);
                
                SwitchUrl = url;
            }
        }
    }
}
