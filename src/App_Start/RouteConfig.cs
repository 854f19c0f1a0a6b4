using System.Web.Routing;
using Microsoft.AspNet.FriendlyUrls;

namespace LantaRex
{
    public static class RouteConfig
    {
        // Adds the friendly-URL routes, among them the view switch that ViewSwitcher links to.
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.EnableFriendlyUrls();
        }
    }
}
