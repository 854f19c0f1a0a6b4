/*
 * Checks the view switcher, which swaps Default.aspx between desktop and mobile layouts, and that
 * MyInlineCode.aspx serves its form. FollowSwitch takes the first link whose href contains
 * SwitchView and decodes entities such as &amp; in it. It then gets that address on the same
 * Browser, resolved against the current Url.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace LantaRex.Tests
{
    [Collection("Site")]
    public class ViewTests
    {
        private static Browser FollowSwitch(Browser aBrowser)
        {
            return aBrowser.Get(WebUtility.HtmlDecode(Regex.Match(aBrowser.Html, "<a href=\"([^\"]*SwitchView[^\"]*)\"").Groups[1].Value));
        }

        [Fact]
        public void ViewSwitcherChangesBetweenDesktopAndMobileMasters()
        {
            Browser b = new Browser().Get("Default.aspx").Click("CreateDbButton");
            Assert.Contains("Desktop view", b.Html);
            Assert.Contains("Switch to Mobile", b.Html);

            // FollowSwitch changes b in place, so b now holds the page reached after the switch,
            // which must be Default.aspx in its mobile view.
            FollowSwitch(b);
            Assert.EndsWith("/Default.aspx", b.Url.ToString());
            Assert.Contains("LantaRex Mobile", b.Html);
            Assert.Contains("Mobile view", b.Html);
            Assert.Contains("Alan Turing", b.Post(("ListBox1", "102")).Html);

            FollowSwitch(b);
            Assert.DoesNotContain("LantaRex Mobile", b.Html);
            Assert.Contains("Desktop view", b.Html);
        }

        [Fact]
        public void MyInlineCodeOpensWithItsForm()
        {
            Browser b = new Browser().Get("MyInlineCode.aspx");
            Assert.Equal(HttpStatusCode.OK, b.Status);
            Assert.Contains("id=\"form1\"", b.Html);
        }
    }
}
