using System.Web.Optimization;

namespace LantaRex
{
    public class BundleConfig
    {
        // No page uses a script or style bundle, so none is registered.
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
