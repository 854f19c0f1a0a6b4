/*
 * Opens the occupant editor for a taken room (101) and a vacant one (103) and saves a new
 * occupant. A new Browser then checks the stored name on the editor, and Default.aspx's Occupant
 * section is checked too.
 */
using Xunit;

namespace LantaRex.Tests
{
    [Collection("Site")]
    public class ItemEditorTests
    {
        [Theory]
        [InlineData("101", "Ada Lovelace")]
        [InlineData("103", "")]
        public void OccupantIsSavedAndShownOnDefault(string aRoom, string aName)
        {
            Browser b = DefaultTests.OpenOffice(aRoom, "Occupant").Click("ModifyButton");
            Assert.Equal(aName, b.Value("NameText"));
            b.Click("ModifyButton", ("NameText", "Grace Hopper"), ("EmployeeIDText", "E2001"));
            Assert.Equal("Grace Hopper", new Browser().Get(b.Url.ToString()).Value("NameText"));
            b.Click("ReturnButton").Post(("ListBox1", aRoom)).Post(("RadioButtonList1", "Occupant"));
            Assert.Matches("<td>Grace Hopper</td>\\s*<td>E2001</td>", b.Html);
        }
    }
}
