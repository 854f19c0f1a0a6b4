using System;
using System.Web;
using System.Web.Optimization;
using System.Web.Routing;

namespace LantaRex
{
    public class Global : HttpApplication
    {
        // Called when application comes alive
        void Application_Start(object sender, EventArgs e)
        {
            // Code that runs on application startup
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            AuthConfig.RegisterOpenAuth();
            // ViewSwitcher looks up its route in this table. If the friendly-URL switch route is
            // not registered, the switcher hides itself.
            RouteConfig.RegisterRoutes(System.Web.Routing.RouteTable.Routes);
        }

        // Called when application dies
        void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown

        }
        // Called when exception gets thrown
        void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs

        }
    }
}
