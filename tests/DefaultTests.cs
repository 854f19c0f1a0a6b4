/*
 * Drives Default.aspx against the shared site: creating the sample database, listing the rooms,
 * showing each section of an office, following Modify to the editors, and refusing a postback with
 * a swapped anti-XSRF cookie. Every test but one starts a new Browser.
 * BeforeCreateDbTheListIsEmpty instead reads the page that the FirstPage fixture fetched while the
 * database was still empty. OpenOffice is the common entry for the editor tests: each of its posts
 * is built from the page the previous request returned.
 */
using System;
using System.Net;
using Xunit;

namespace LantaRex.Tests
{
    /// <summary>
    /// Sharing the "Site" collection makes xUnit run these tests one at a time with the other
    /// classes in it, and lets the constructor receive the shared FirstPage.
    /// </summary>
    [Collection("Site")]
    public class DefaultTests
    {
        private readonly FirstPage mFirstPage;

        public DefaultTests(FirstPage aFirstPage)
        {
            mFirstPage = aFirstPage;
        }

        /// <summary>
        /// Creates the sample database and picks a room and a section on Default.aspx.
        /// </summary>
        public static Browser OpenOffice(string aRoom, string aSection)
        {
            // Click posts CreateDbButton=x with the form's current fields, so the server sees that
            // button pressed and the sample rooms exist before a room is picked.
            Browser b = new Browser().Get("Default.aspx").Click("CreateDbButton");
            // Post finds the field whose name ends in $ListBox1 and sends the value of the option
            // whose text is aRoom. The section is then chosen on the page that came back.
            return b.Post(("ListBox1", aRoom)).Post(("RadioButtonList1", aSection));
        }

        [Fact]
        public void BeforeCreateDbTheListIsEmpty()
        {
            // This page was fetched when the collection fixture was created, before any test
            // clicked CreateDbButton.
            Browser b = mFirstPage.Browser;
            Assert.Equal(HttpStatusCode.OK, b.Status);
            Assert.Empty(b.Options("ListBox1"));
            Assert.Contains("No item selected", b.Html);
        }

        [Fact]
        public void CreateDbListsTheSampleRoomsAgainOnExistingTables()
        {
            Browser b = new Browser().Get("Default.aspx").Click("CreateDbButton");
            Assert.Equal(new[] { "101", "102", "103" }, b.Options("ListBox1"));
            // A second click runs against tables that already exist, and the list must still hold
            // the same three rooms, not duplicates.
            b.Click("CreateDbButton");
            Assert.Equal(new[] { "101", "102", "103" }, b.Options("ListBox1"));
            // A new Browser has no cookies or form state, so the rooms it sees come from the
            // database.
            Assert.Equal(new[] { "101", "102", "103" }, new Browser().Get("Default.aspx").Options("ListBox1"));
        }

        [Fact]
        public void PickingARoomShowsEachSectionOfThatOffice()
        {
            Browser b = OpenOffice("102", "General");
            Assert.Contains("General Section", b.Html);
            Assert.Contains("Occupant: Alan Turing", b.Html);
            Assert.Contains("Computers: 1", b.Html);
            Assert.Contains("Phones: 2", b.Html);
            // Post changes b in place and returns it, so the next assertion reads this same
            // Computers page. Room 101's Windows 10 must not show for room 102.
            Assert.Contains("Ubuntu 22.04", b.Post(("RadioButtonList1", "Computers")).Html);
            Assert.DoesNotContain("Windows 10", b.Html);
            Assert.Contains("YL-T46-0003", b.Post(("RadioButtonList1", "Phones")).Html);
            Assert.Contains("E1002", b.Post(("RadioButtonList1", "Occupant")).Html);
        }

        [Fact]
        public void VacantOfficeShowsNoComputersPhonesOrOccupant()
        {
            Browser b = OpenOffice("103", "Computers");
            Assert.Contains("No Computers", b.Html);
            Assert.Contains("No Phones", b.Post(("RadioButtonList1", "Phones")).Html);
            Assert.Contains("No Occupant", b.Post(("RadioButtonList1", "Occupant")).Html);
        }

        [Fact]
        public void ModifyGoesToTheEditorOfTheSection()
        {
            // The client follows the redirect, and Url holds the final address with the room and
            // the upper-case tab in the query.
            Browser b = OpenOffice("101", "Computers").Click("ModifyButton");
            Assert.EndsWith("/ListEditor.aspx?RoomNumber=101&Tab=COMPUTERS", b.Url.ToString());
            b = OpenOffice("101", "Occupant").Click("ModifyButton");
            Assert.EndsWith("/ItemEditor.aspx?RoomNumber=101&Tab=OCCUPANT", b.Url.ToString());
        }

        [Fact]
        public void PostbackWithAnotherAntiXsrfTokenIsRefused()
        {
            Browser b = new Browser().Get("Default.aspx").Click("CreateDbButton");
            // The form's token no longer matches this random cookie value, so the same button
            // click must now fail with a server error.
            b.Cookies.Add(Browser.Site, new Cookie("__AntiXsrfToken", Guid.NewGuid().ToString("N")));
            b.Click("CreateDbButton");
            Assert.Equal(HttpStatusCode.InternalServerError, b.Status);
            Assert.Contains("Validation of Anti-XSRF token failed.", b.Html);
        }
    }
}
