/*
 * Exercises ListEditor.aspx for computers and phones, reached through Default.aspx's Modify
 * button. Items are added, selected, modified and deleted by button clicks. Each result is checked
 * on the posted-back page and again from a new Browser loading the editor's URL, which can only
 * see what the server stored. Items are picked by option text, which Post maps to the option's
 * value.
 */
using Xunit;

namespace LantaRex.Tests
{
    [Collection("Site")]
    public class ListEditorTests
    {
        private static Browser OpenEditor(string aRoom, string aSection)
        {
            return DefaultTests.OpenOffice(aRoom, aSection).Click("ModifyButton");
        }

        [Fact]
        public void ComputersAreAddedModifiedAndDeleted()
        {
            Browser b = OpenEditor("101", "Computers");
            Assert.Contains("List Editor for COMPUTERS Section", b.Html);
            Assert.Equal(new[] { "Windows 10", "Windows 11" }, b.Options("ListBox1"));

            // ItemText1 to ItemText3 are the CPU, RAM and OS fields for computers. Their values
            // reappear in that order in Default.aspx's table.
            b.Click("AddButton", ("ItemText1", "6"), ("ItemText2", "12"), ("ItemText3", "Fedora 40"));
            Assert.Equal(new[] { "Windows 10", "Windows 11", "Fedora 40" }, b.Options("ListBox1"));
            Assert.Equal(new[] { "Windows 10", "Windows 11", "Fedora 40" }, new Browser().Get(b.Url.ToString()).Options("ListBox1"));

            // Selecting an item posts back and fills the text boxes with its stored values.
            b.Post(("ListBox1", "Fedora 40"));
            Assert.Equal("6", b.Value("ItemText1"));
            Assert.Equal("12", b.Value("ItemText2"));
            b.Click("ModifyButton", ("ItemText2", "24"), ("ItemText3", "Fedora 41"));
            Assert.Equal(new[] { "Windows 10", "Windows 11", "Fedora 41" }, new Browser().Get(b.Url.ToString()).Options("ListBox1"));

            Browser home = b.Click("ReturnButton");
            Assert.EndsWith("/Default.aspx", home.Url.ToString());
            home.Post(("ListBox1", "101")).Post(("RadioButtonList1", "Computers"));
            Assert.Matches("<td>6</td>\\s*<td>24</td>\\s*<td>Fedora 41</td>", home.Html);

            // After Return, the section is still Computers, so Modify reopens the computers editor
            // for room 101.
            b = home.Click("ModifyButton").Post(("ListBox1", "Windows 10")).Click("DeleteButton");
            Assert.Equal(new[] { "Windows 11", "Fedora 41" }, b.Options("ListBox1"));
            Assert.Equal(new[] { "Windows 11", "Fedora 41" }, new Browser().Get(b.Url.ToString()).Options("ListBox1"));
        }

        [Fact]
        public void SecondOfTwoComputersWithTheSameOsVersionStaysSelectedAndIsTheOneChanged()
        {
            Browser b = OpenEditor("102", "Computers");
            b.Click("AddButton", ("ItemText1", "1"), ("ItemText2", "2"), ("ItemText3", "Debian 12"));
            b.Click("AddButton", ("ItemText1", "3"), ("ItemText2", "4"), ("ItemText3", "Debian 12"));
            // Both new items are titled "Debian 12", so picking by text would match the first. The
            // third option's value (Ubuntu 22.04, Debian 12, Debian 12) is sent instead, and Post
            // sends it unchanged because no option's text equals it.
            b.Post(("ListBox1", b.OptionValues("ListBox1")[2]));
            Assert.Equal("3", b.Value("ItemText1"));
            b.Click("ModifyButton", ("ItemText2", "8"));
            Assert.Equal("8", b.Value("ItemText2"));
            b.Click("DeleteButton");
            Assert.Equal(new[] { "Ubuntu 22.04", "Debian 12" }, b.Options("ListBox1"));
            // Choosing "Debian 12" by text selects the first remaining one. Its CPU of 1 shows
            // that the delete removed the second item.
            Assert.Equal("1", new Browser().Get(b.Url.ToString()).Post(("ListBox1", "Debian 12")).Value("ItemText1"));
        }

        [Fact]
        public void PhonesAreAddedModifiedAndDeleted()
        {
            Browser b = OpenEditor("103", "Phones");
            Assert.Empty(b.Options("ListBox1"));
            // The editor's address is kept because b moves on to Default.aspx when Return is
            // clicked.
            string editor = b.Url.ToString();
            b.Click("AddButton", ("ItemText1", "Avaya"), ("ItemText2", "AV-9611-0004"));
            b.Post(("ListBox1", "AV-9611-0004")).Click("ModifyButton", ("ItemText1", "Snom"));
            Browser fresh = new Browser().Get(editor).Post(("ListBox1", "AV-9611-0004"));
            Assert.Equal("Snom", fresh.Value("ItemText1"));
            Assert.Contains("Snom", b.Click("ReturnButton").Post(("ListBox1", "103")).Post(("RadioButtonList1", "Phones")).Html);

            // fresh still has AV-9611-0004 selected, so Delete removes that phone.
            fresh.Click("DeleteButton");
            Assert.Empty(fresh.Options("ListBox1"));
            Assert.Empty(new Browser().Get(editor).Options("ListBox1"));
        }

        [Fact]
        public void CpuOrRamThatIsNotANumberIsStoredAsMinusOne()
        {
            Browser b = OpenEditor("102", "Computers");
            // Neither "fast" nor an empty string is a number, and both must come back as -1.
            b.Click("AddButton", ("ItemText1", "fast"), ("ItemText2", ""), ("ItemText3", "FreeBSD"));
            b = new Browser().Get(b.Url.ToString()).Post(("ListBox1", "FreeBSD"));
            Assert.Equal("-1", b.Value("ItemText1"));
            Assert.Equal("-1", b.Value("ItemText2"));
        }

        [Fact]
        public void TabThatNamesNoSectionLoadsNothingAndShowsNoButtons()
        {
            // Called only so the database and room 101 exist before the editor is opened directly.
            DefaultTests.OpenOffice("101", "General");
            Browser b = new Browser().Get("ListEditor.aspx?RoomNumber=101&Tab=DESKS");
            Assert.Empty(b.Options("ListBox1"));
            Assert.DoesNotContain("AddButton", b.Html);
            Assert.DoesNotContain("ModifyButton", b.Html);
            Assert.Contains("ReturnButton", b.Html);
        }
    }
}
