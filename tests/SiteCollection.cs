using Xunit;

namespace LantaRex.Tests
{
    /// <summary>
    /// All tests share the site and its database, so they run one at a time. The first page is
    /// fetched before any test runs, while the database is still empty.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<FirstPage>
    {
    }

    public class FirstPage
    {
        public readonly Browser Browser = new Browser().Get("Default.aspx");
    }
}
