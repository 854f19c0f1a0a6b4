// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization), which no registry here
// serves: only the members that the site calls. The site registers no bundle.
namespace System.Web.Optimization
{
    public class BundleCollection
    {
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
