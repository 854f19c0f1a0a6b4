/*
 * Loads one floor of offices from SQL Server at page init, lists its room numbers in ListBox1 and
 * renders details for the selected office as HTML in one table cell, with RadioButtonList1 acting
 * as four tabs. Page_Init reads settings, sets the process working directory, binds dataCell and
 * fills mFloorItem; it runs on every request, so the floor is reloaded on each postback. Page_Load
 * on the first request, and the list and tab change handlers on postbacks, all redraw through
 * LoadDisplayFromMembers: refill the list, restore the selection from the "CurrentListIndex" view
 * state entry, then set the buttons and fill the cell. The create button reloads the floor from
 * sampleFloor.xml, rebuilds the FloorItem table from it and redraws. The modify button hands the
 * selected room and tab to an editor page.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web;
using IdLibrary;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LantaRex
{
    public partial class _Default : Page 
    {
        public const bool READ_FROM_FILE = false;
        /// <summary>
        /// Values 0 to 3 follow the positions of the RadioButtonList1 items as read by
        /// GetCurrentTab, and their names are sent as the Tab query value by ModifyButton_Click.
        /// </summary>
        public enum TabEntry : int {GENERAL,COMPUTERS,PHONES,OCCUPANT};

        /// <summary>
        /// One logger shared by all page instances, named after this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Floor for the current request, set in Page_Init and replaced by LoadOfficeListFromFile
        /// when the create button is used. LoadOfficeListFromDb assigns a new FloorItem before it
        /// opens the connection, so a failed load leaves an unfilled object here rather than null.
        /// </summary>
        private FloorItem mFloorItem;
        /// <summary>
        /// Cell 1 of row 1 of Table1, bound in Page_Init; all rendered sections and error messages
        /// are written to its Text.
        /// </summary>
        private TableCell dataCell;
        /// <summary>
        /// These five settings are filled by ReadWebConfig, each with a fallback, before Page_Init
        /// uses them.
        /// </summary>
        private string mWebSiteBaseDir;
        private string mDataSource;
        private string mDbUserId;
        private string mDbUserPassword;
        private string mDbName;

        protected Button CreateDbButton;
        protected Label ReadFromLabel;
        protected Table Table1;
        protected RadioButtonList RadioButtonList1;
        protected ListBox ListBox1;
        protected Button AddButton;
        protected Button ModifyButton;
        protected Button DeleteButton;

        /// <summary>
        /// Updates button visibility first, then picks a renderer by tab; each renderer replaces
        /// dataCell.Text completely. For example, a selected room with the second radio item
        /// checked goes to FillComputersCell.
        /// </summary>
        private void FillDataCell()
        {
            SetButtonVisible();
            TabEntry tabId = GetCurrentTab();
            OfficeItem office = GetCurrentlySelectedOffice();

            if (office == null)
            {
                // Clearing the selection keeps the list from showing a room that could not be
                // matched to an office in mFloorItem.
                ListBox1.ClearSelection();
                dataCell.Text = "No item selected";
                return;
            }

            switch (tabId)
            {
            case TabEntry.GENERAL:
                FillGeneralCell(office);
                break;
            case TabEntry.COMPUTERS:
                FillComputersCell(office);
                break;
            case TabEntry.PHONES:
                FillPhonesCell(office);
                break;
            case TabEntry.OCCUPANT:
                FillOccupantCell(office);
                break;
            default:
                dataCell.Text = "Unknown Section " + tabId.ToString();
                break;
            }
        }

        /// <summary>
        /// Expects OccupantValue, ComputersValue and PhonesValue to be set, since it reads them
        /// with no null test. It shows the occupant's name and the two counts as paragraphs.
        /// </summary>
        private void FillGeneralCell(OfficeItem office)
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine("<h1>");
            str.AppendLine("General Section");
            str.AppendLine("</h1>");

            str.AppendLine("<p>");
            // HtmlEncode makes characters such as < and & in the data show as text inside the
            // markup built here; the other renderers encode every data field the same way.
            str.AppendLine("Occupant: " + HttpUtility.HtmlEncode(office.OccupantValue.NameValue));
            str.AppendLine("</p>");

            str.AppendLine("<p>");
            str.AppendLine("Computers: " + office.ComputersValue.GetCount());
            str.AppendLine("</p>");

            str.AppendLine("<p>");
            str.AppendLine("Phones: " + office.PhonesValue.GetCount());
            str.AppendLine("</p>");
            dataCell.Text = str.ToString();
        }

        /// <summary>
        /// With a null or empty computer list the cell gets only the heading and "No Computers";
        /// otherwise it gets a three-column table with one row per computer.
        /// </summary>
        private void FillComputersCell(OfficeItem office)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine("<h1>");
            str.AppendLine("Computers Section");
            str.AppendLine("</h1>");

            // The || short-circuits, so GetCount is only called when ComputersValue is not null.
            if (office.ComputersValue == null || (office.ComputersValue.GetCount() < 1)) {
                str.AppendLine("<p>");
                str.AppendLine("No Computers");
                str.AppendLine("</p>");
                dataCell.Text = str.ToString();
                return;
            }

            str.AppendLine("<table>");
            str.AppendLine("<col style=\"width:80\">");
            str.AppendLine("<col style=\"width:80\">");
            str.AppendLine("<col>");
            str.AppendLine("<thead>");
            str.AppendLine("<tr>");
            // The nonbreaking-space entities pad the header text away from the next column.
            str.AppendLine("<th>CPU&nbsp&nbsp&nbsp</th>");
            str.AppendLine("<th>RAM&nbsp&nbsp&nbsp</th>");
            str.AppendLine("<th>OS</th>");
            str.AppendLine("</tr>");
            str.AppendLine("</thead>");
            str.AppendLine("<tbody>");

            foreach (ComputerItem item in office.ComputersValue)
            {
                str.AppendLine("<tr>");
                str.AppendLine("<td>" + HttpUtility.HtmlEncode(item.CpuValue) + "</td>");
                str.AppendLine("<td>" + HttpUtility.HtmlEncode(item.RamValue) + "</td>");
                str.AppendLine("<td>" + HttpUtility.HtmlEncode(item.OsVersionValue) + "</td>");
                str.AppendLine("</tr>");
            }

            str.AppendLine("</tbody>");
            str.AppendLine("</table>");

            dataCell.Text = str.ToString();
        }

        /// <summary>
        /// Same pattern as FillComputersCell with two columns: a null or empty phone list gives "No
        /// Phones", otherwise one row per phone.
        /// </summary>
        private void FillPhonesCell(OfficeItem office)
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine("<h1>");
            str.AppendLine("Phones Section");
            str.AppendLine("</h1>");

            if (office.PhonesValue == null || (office.PhonesValue.GetCount() < 1)) {
                str.AppendLine("<p>");
                str.AppendLine("No Phones");
                str.AppendLine("</p>");
                dataCell.Text = str.ToString();
                return;
            }

            str.AppendLine("<table>");
            str.AppendLine("<col style=\"width:80\">");
            str.AppendLine("<col>");
            str.AppendLine("<thead>");
            str.AppendLine("<tr>");
            str.AppendLine("<th>MFG&nbsp&nbsp&nbsp</th>");
            str.AppendLine("<th>SERIAL</th>");
            str.AppendLine("</tr>");
            str.AppendLine("</thead>");
            str.AppendLine("<tbody>");

            foreach (PhoneItem item in office.PhonesValue)
            {
                str.AppendLine("<tr>");
                str.AppendLine("<td>" + HttpUtility.HtmlEncode(item.ManufacturerValue) + "</td>");
                str.AppendLine("<td>" + HttpUtility.HtmlEncode(item.SerialNumberValue) + "</td>");
                str.AppendLine("</tr>");
            }

            str.AppendLine("</tbody>");
            str.AppendLine("</table>");

            dataCell.Text = str.ToString();
        }

        /// <summary>
        /// An occupant whose name is empty counts as no occupant; otherwise a one-row table with
        /// name and employee ID is rendered.
        /// </summary>
        private void FillOccupantCell(OfficeItem office)
        {
            StringBuilder str = new StringBuilder();

            
            str.AppendLine("<h1>");
            str.AppendLine("Occupant Section");
            str.AppendLine("</h1>");

            // The null test runs before NameValue.Length because || short-circuits, so a missing
            // occupant shows "No Occupant" instead of throwing.
            if (office.OccupantValue == null || (office.OccupantValue.NameValue.Length < 1)) {
                str.AppendLine("<p>");
                str.AppendLine("No Occupant");
                str.AppendLine("</p>");
                dataCell.Text = str.ToString();
                return;
            }

            str.AppendLine("<table>");
            str.AppendLine("<col style=\"width:80\">");
            str.AppendLine("<col>");
            str.AppendLine("<thead>");
            str.AppendLine("<tr>");
            str.AppendLine("<th>NAME&nbsp&nbsp&nbsp</th>");
            str.AppendLine("<th>EMPLOYEE ID</th>");
            str.AppendLine("</tr>");

            str.AppendLine("</thead>");
            str.AppendLine("<tbody>");
            str.AppendLine("<tr>");
            str.AppendLine("<td>" + HttpUtility.HtmlEncode(office.OccupantValue.NameValue) + "</td>");
            str.AppendLine("<td>" + HttpUtility.HtmlEncode(office.OccupantValue.EmployeeIDValue) + "</td>");
            str.AppendLine("</tr>");

            str.AppendLine("</tbody>");
            str.AppendLine("</table>");


            dataCell.Text = str.ToString();
        }

        /// <summary>
        /// The relative file name resolves against the process working directory, which Page_Init
        /// sets to mWebSiteBaseDir. mFloorItem is replaced only after a successful read, so a
        /// failed read leaves the floor loaded from the database in place.
        /// </summary>
        private bool LoadOfficeListFromFile()
        {
            string cwd = Directory.GetCurrentDirectory();
            logger.Info("LoadOfficeListFromFile:1: Reading XML file from '" + cwd + "'");

            bool ok = false;
            FloorItem newFloor = new FloorItem();
            ok = newFloor.ReadFile("sampleFloor.xml");
            if (!ok) {
                logger.Error("LoadOfficeListFromFile: Failed to read in sampleFloor");
                return false;
            }

            // Debug
            newFloor.Logit(NLog.LogLevel.Info, "", "After read:");

            // Success
            mFloorItem = newFloor;
            return true;
        }

        /// <summary>
        /// Finds the floor row in the "FloorItem" table by a fixed LowerIDValue and returns true
        /// only when the select reports TriResult.SUCCESS; a failed connection or select returns
        /// false after logging.
        /// </summary>
        private bool LoadOfficeListFromDb(string aDbName)
        {
            logger.Info("LoadOfficeListFromDb:1: Reading floor from database");

            mFloorItem = new FloorItem();
            // Fixed key for the one floor row this page reads.
            mFloorItem.LowerIDValue = "5158126c-373d-417d-b23d-85a91ba352ef";

            logger.Info("");
            TriResult result;
            SqlConnection conn = IdLibrary.IdLibrary.OpenDbConnection(mDataSource, aDbName, mDbUserId, mDbUserPassword);
            if (conn == null)
            {
                logger.Error("LoadOfficeListFromDb: Can't open connection to database '" + aDbName + "'");
                return false;
            }

            result = mFloorItem.SqlSelectByLowerId("FloorItem", conn);
            // The connection is closed before the result is checked, so both the success and
            // failure paths release it.
            conn.Close();
            if (result != TriResult.SUCCESS) {
                logger.Error("LoadOfficeListFromDb: Failed to read floor from database");
                return false;
            }

            // Debug
            mFloorItem.Logit(NLog.LogLevel.Info, "", "After read:");
            return true;
        }

        /// <summary>
        /// Valid stored indexes run from -1 (no selection) to Items.Count - 1, and anything else is
        /// logged and treated as -1. Example: with 3 rooms and a stored value of 5, the index
        /// becomes -1 and the selection is cleared. The stored value is an OfficesValue index used
        /// as a list index, which works because FillListWithOffices adds rooms in OfficesValue
        /// order.
        /// </summary>
        private void SetListSelectionFromViewState()
        {
            int curListIdx = GetCurrentListIndexFromViewState();

            logger.Info("SetListSelectionFromViewState: ListBox.Count=" + ListBox1.Items.Count + ", curListIdx=" + curListIdx);
            if (curListIdx < -1 || curListIdx >= ListBox1.Items.Count) {
                logger.Warn("SetListSelectionFromViewState: Invalid curListIdx=" + curListIdx + " converted to -1");
                curListIdx = -1;
            }

            if (curListIdx >= 0)
                ListBox1.SelectedIndex = curListIdx;
            else
                ListBox1.ClearSelection();

            logger.Info("SetListSelectionFromViewState: returning success");
        }

        /// <summary>
        /// Rebuilds the list on every redraw with room numbers as both text and value, then
        /// restores the selection; it always returns true.
        /// </summary>
        private bool FillListWithOffices()
        {
            ListBox1.Items.Clear();

            // List position i must match OfficesValue index i, since the view state entry is
            // written from one and read back as the other.
            foreach (OfficeItem item in mFloorItem.OfficesValue)
            {
                ListBox1.Items.Add(item.RoomNumberValue);
            }

            SetListSelectionFromViewState();
            return true;
        }

        /// <summary>
        /// Identify current tab, using RadioButtonList
        /// </summary>
        private TabEntry GetCurrentTab()
        {
            // With fewer than four items the tab is GENERAL. Items are checked from the highest
            // index down, and when none is selected the result is GENERAL.
            if (RadioButtonList1.Items.Count < 4) return TabEntry.GENERAL;
            if (RadioButtonList1.Items[3].Selected) return TabEntry.OCCUPANT;
            if (RadioButtonList1.Items[2].Selected) return TabEntry.PHONES;
            if (RadioButtonList1.Items[1].Selected) return TabEntry.COMPUTERS;
            return TabEntry.GENERAL;
        }

        /// <summary>
        /// Retrieve office that is currently selected in the list
        /// </summary>
        private OfficeItem GetCurrentlySelectedOffice()
        {
            // A negative SelectedIndex means nothing is selected. Otherwise the selected room
            // number is mapped back to an office through FindRoomNumber, and an unmatched room
            // gives null.
            if (ListBox1.SelectedIndex < 0) return null;
            int listIdx = mFloorItem.OfficesValue.FindRoomNumber(ListBox1.SelectedValue);
            if (listIdx < 0) return null;
            return mFloorItem.OfficesValue[listIdx];
        }

        /// <summary>
        /// Add and Delete stay hidden in every case. Modify shows only when an office is selected
        /// and the tab is COMPUTERS, PHONES or OCCUPANT, the same tabs for which ModifyButton_Click
        /// redirects.
        /// </summary>
        private void SetButtonVisible()
        {
            TabEntry tabId = GetCurrentTab();
            OfficeItem office = GetCurrentlySelectedOffice();

            if (office == null)
            {
                AddButton.Visible = false;
                ModifyButton.Visible = false;
                DeleteButton.Visible = false;
                return;
            }

            switch (tabId)
            {
            case TabEntry.GENERAL:
                AddButton.Visible = false;
                ModifyButton.Visible = false;
                DeleteButton.Visible = false;
                break;
            case TabEntry.COMPUTERS:
                AddButton.Visible = false;
                ModifyButton.Visible = true;
                DeleteButton.Visible = false;
                break;
            case TabEntry.PHONES:
                AddButton.Visible = false;
                ModifyButton.Visible = true;
                DeleteButton.Visible = false;
                break;
            case TabEntry.OCCUPANT:
                AddButton.Visible = false;
                ModifyButton.Visible = true;
                DeleteButton.Visible = false;
                break;
            default:
                AddButton.Visible = false;
                ModifyButton.Visible = false;
                DeleteButton.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Drops the FloorItem table and creates a new one.
        /// 
        /// Inserts the sample floor item.
        /// </summary>
        private bool CreateDatabase(string aDbName)
        {
            // Runs three steps on one connection, each in its own transaction: drop the table,
            // create it, insert mFloorItem. mFloorItem must already be loaded, which
            // CreateDbButton_Click does first. Any failed step writes a message to dataCell, rolls
            // back its open transaction, closes the connection and returns false.
            TriResult result;
            SqlConnection conn = null;
            SqlTransaction txn = null;

            try
            {
                //
                // FloorItem
                //

                // Debug
                logger.Info("CreateDatabase:2: Doing OpenDb");

                try
                {
                    conn = IdLibrary.IdLibrary.OpenDbConnection(mDataSource, aDbName, mDbUserId, mDbUserPassword);
                    if (conn == null)
                    {
                        dataCell.Text = "Can't open connection to database '" + aDbName + "'";
                        logger.Error("CreateDatabase: Can't open connection to database '" + aDbName + "'");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    dataCell.Text = "Open DB got ex: " + ex;
                    logger.Error("CreateDatabase: Open DB got ex: " + ex);
                    return false;
                }
                logger.Info("CreateDatabase:3: initial DropTable");
                try
                {
                    // The drop is committed on its own, so the create step that follows works on a
                    // database where the table is already gone.
                    txn = conn.BeginTransaction();
                    result = FloorItem.DropTable("FloorItem", conn, txn);
                    // An error from the drop is only logged, so a database that has no FloorItem
                    // table yet still goes on to the create step.
                    if (IdLibrary.IdLibrary.AnyIdError(result))
                    {
                        logger.Info("CreateDatabase: Initial drop of 'FloorItem' returned " + result + ", ignore");
                    }
                    else
                    {
                        logger.Info("CreateDatabase: Initial drop of 'FloorItem' returned " + result);
                    }

                    // Setting txn to null after Commit tells the catch blocks that there is
                    // nothing left to roll back.
                    txn.Commit(); txn = null;
                }
                catch (Exception ex)
                {
                    dataCell.Text = "DropTable got ex: " + ex;
                    logger.Error("CreateDatabase: DropTable got ex: " + ex);
                    if (txn != null) { txn.Rollback(); txn = null; }
                    conn.Close();
                    return false;
                }
                logger.Info("CreateDatabase:4: Doing CreateTable");

                try
                {
                    txn = conn.BeginTransaction();
                    result = FloorItem.CreateTable("FloorItem", conn, txn);
                    logger.Info("CreateDatabase: CreateTable returned " + result);
                    if (IdLibrary.IdLibrary.AnyIdError(result))
                    {
                        dataCell.Text = "Create of 'FloorItem' failed";
                        logger.Info("CreateDatabase: Create of 'FloorItem' failed (Cnt=" + result + ")");
                        txn.Rollback(); txn = null;
                        conn.Close();
                        return false;
                    }

                    logger.Info("CreateDatabase: Create of 'FloorItem' success");
                    txn.Commit(); txn = null;
                }
                catch (Exception ex)
                {
                    dataCell.Text = "CreateTable got ex: " + ex;
                    logger.Error("CreateDatabase: CreateTable got ex: " + ex);
                    if (txn != null) { txn.Rollback(); txn = null; }
                    conn.Close();
                    return false;
                }
                logger.Info("CreateDatabase:5: Doing InsertRecord");

                try
                {
                    // This transaction stays open after the try block and is committed below once
                    // the insert has reported no error.
                    txn = conn.BeginTransaction();

                    result = mFloorItem.InsertRecord("FloorItem", conn, txn);
                    if (IdLibrary.IdLibrary.AnyIdError(result))
                    {
                        dataCell.Text = "Insert record 1 for 'FloorItem' failed";
                        logger.Info("CreateDatabase: Insert record 1 for 'FloorItem' failed (Cnt=" + result + ")");
                        txn.Rollback(); txn = null;
                        conn.Close();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    dataCell.Text = "CreateTable got ex: " + ex;
                    logger.Error("CreateDatabase: CreateTable got ex: " + ex);
                    if (txn != null) { txn.Rollback(); txn = null; }
                    conn.Close();
                    return false;
                }

                txn.Commit(); txn = null;
                conn.Close();

                // Debug
                logger.Info("CreateDatabase:6: return success");
                return true;
            }
            catch (Exception ex)
            {
                dataCell.Text = "CreateDatabase got ex: " + ex;
                logger.Error("CreateDatabase: got ex: " + ex);
                if (txn != null) { txn.Rollback(); txn = null; }
                conn.Close();
                return false;
            }
        }

        /// <summary>
        /// Read web.config
        /// </summary>
        private void ReadWebConfig()
        {
            // Each of the five appSettings keys falls back to a default when it is missing or
            // empty. Page_Init calls this first, because the connection and directory steps read
            // these fields.
            mWebSiteBaseDir = System.Web.Configuration.WebConfigurationManager.AppSettings["WebSiteBaseDir"];
            if (mWebSiteBaseDir == null || mWebSiteBaseDir.Length < 1)
                mWebSiteBaseDir = "C:\\inetpub\\wwwroot\\LantaRex";

            mDataSource = System.Web.Configuration.WebConfigurationManager.AppSettings["DataSource"];
            if (mDataSource == null || mDataSource.Length < 1)
                mDataSource = "localhost\\SQLExpress";

            mDbUserId = System.Web.Configuration.WebConfigurationManager.AppSettings["DbUserId"];
            if (mDbUserId == null || mDbUserId.Length < 1)
                mDbUserId = "OfficeDemoUser";

            mDbUserPassword = System.Web.Configuration.WebConfigurationManager.AppSettings["DbUserPassword"];
            if (mDbUserPassword == null || mDbUserPassword.Length < 1)
                mDbUserPassword = "<db-password>";

            mDbName = System.Web.Configuration.WebConfigurationManager.AppSettings["DbName"];
            if (mDbName == null || mDbName.Length < 1)
                mDbName = "OfficeDemo";
        }

        /// <summary>
        /// Creates data for the web page, if it doesn't already exist.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, because page fields are not kept between
            // requests; mFloorItem and dataCell are rebuilt here each time. Exceptions are logged
            // and not rethrown, so the page still renders.
            try
            {
                ReadWebConfig();
                // This changes the working directory for the whole process, and the relative
                // sampleFloor.xml path depends on it.
                Directory.SetCurrentDirectory(mWebSiteBaseDir);

                // Debug
                string dir = Directory.GetCurrentDirectory();
                logger.Info("Page_Init: CurrentDirectory='" + dir + "'");

                // Table1 needs at least two rows, and that row at least two cells; otherwise the
                // indexer throws and the exception is caught and logged below.
                TableRow row = Table1.Rows[1];
                dataCell = row.Cells[1];
                ReadFromLabel.Text = "Data is read from SQL database";
                if (!LoadOfficeListFromDb(mDbName))
                {
                    dataCell.Text = "Error reading offices";
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Page_Init: Got ex: " + ex);
            }
        }

        /// <summary>
        /// Populates the controls when the web page is loaded normally (not from PostBack).
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request draws from here. On postbacks the change and click handlers
            // call LoadDisplayFromMembers themselves, after Page_Init has reloaded the floor.
            try
            {
                if (!Page.IsPostBack)
                {
                    LoadDisplayFromMembers();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Page_Load: Got ex: " + ex);
            }
        }

        /// <summary>
        /// The order matters: FillListWithOffices restores the list selection, and FillDataCell
        /// then reads that selection to find the office to show.
        /// </summary>
        private void LoadDisplayFromMembers()
        {
            if (!FillListWithOffices())
            {
                dataCell.Text = "Error loading list box";
                return;
            }

            FillDataCell();
        }

        /// <summary>
        /// A tab change keeps the selected room because the redraw restores the selection from view
        /// state; the index read here is only logged.
        /// </summary>
        protected void RadioButtonList1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("RadioButtonList1_SelectedIndexChanged: curListIdx=" + curListIdx);

            LoadDisplayFromMembers();
        }

        /// <summary>
        /// Retrieve 'CurrentListIndex' from page view state, and convert accordingly.
        /// 
        /// Returns 'CurrentListIndex' value from page view state, or -1.
        /// </summary>
        private int GetCurrentListIndexFromViewState()
        {
            // A missing entry is passed to ConvertToInt as the text "null", with -1 as the
            // fallback value.
            string viewState = this.ViewState["CurrentListIndex"] != null ? this.ViewState["CurrentListIndex"].ToString() : "null";
            int curListIdx = Utilities.ConvertToInt(viewState, -1);
            logger.Info("GetCurrentListIndexFromViewState: viewState='" + viewState + "', returning curIdx=" + curListIdx);
            return curListIdx;
        }

        /// <summary>
        /// Saves the newly selected room's OfficesValue index in view state, so later redraws can
        /// select it again. A room not found in the floor removes the entry and clears the
        /// selection before the redraw.
        /// </summary>
        protected void ListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("ListBox1_SelectedIndexChanged: curListIdx=" + curListIdx);

            // Example: with rooms "101", "102" and "103" in that order, selecting "102" gives
            // index 1, which is stored as "1"; the next redraw selects list item 1 again.
            int listIdx = mFloorItem.OfficesValue.FindRoomNumber(ListBox1.SelectedValue);
            if (listIdx < 0)
            {
                this.ViewState["CurrentListIndex"] = null;
                SetListSelectionFromViewState();
            }
            else
            {
                this.ViewState["CurrentListIndex"] = listIdx.ToString();
            }

            curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("ListBox1_SelectedIndexChanged:2: after change, curListIdx=" + curListIdx);

            LoadDisplayFromMembers();
        }

        /// <summary>
        /// Reads the floor from the XML file into mFloorItem, rebuilds the database table with it
        /// and redraws. On an XML failure the floor from Page_Init stays in place. CreateDatabase
        /// writes its own error text to dataCell, so its failure path here just returns.
        /// </summary>
        protected void CreateDbButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("CreateDbButton_Click: start");

                bool ok = LoadOfficeListFromFile();
                if (!ok) {
                    dataCell.Text = "Failed to read in XML file";
                    return;
                }

                ok = CreateDatabase(mDbName);
                if (!ok) return;

                LoadDisplayFromMembers();

                // Success
                logger.Info("CreateDbButton_Click: returning successfully");
            }
            catch (Exception ex)
            {
                dataCell.Text = "CreateDbButton_Click got ex: " + ex;
                logger.Error("CreateDbButton_Click: got ex: " + ex);
            }
        }

        /// <summary>
        /// Every tab case is empty; GetCurrentTab only returns the four named values, so the
        /// default branch's message is not reached from here.
        /// </summary>
        protected void AddButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("AddButton_Click: start");
                TabEntry tabId = GetCurrentTab();

                switch (tabId)
                {
                case TabEntry.GENERAL:
                    break;
                case TabEntry.COMPUTERS:
                    break;
                case TabEntry.PHONES:
                    break;
                case TabEntry.OCCUPANT:
                    break;
                default:
                    dataCell.Text = "Unknown Section " + tabId.ToString();
                    break;
                }

                // Success
                logger.Info("AddButton_Click: returning successfully");
            }
            catch (Exception ex)
            {
                dataCell.Text = "AddButton_Click got ex: " + ex;
                logger.Error("AddButton_Click: got ex: " + ex);
            }
        }

        /// <summary>
        /// Needs a selected office. COMPUTERS and PHONES go to ListEditor.aspx and OCCUPANT goes to
        /// ItemEditor.aspx, each with a query such as RoomNumber=101&amp;Tab=COMPUTERS; the GENERAL
        /// tab does nothing.
        /// </summary>
        protected void ModifyButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("ModifyButton_Click: start");
                TabEntry tabId = GetCurrentTab();

                OfficeItem office = GetCurrentlySelectedOffice();
                if (office == null) {
                    dataCell.Text = "No item selected";
                    return;
                }

                switch (tabId)
                {
                case TabEntry.GENERAL:
                    break;
                case TabEntry.COMPUTERS:
                    // Response.Redirect with only a URL ends the response by aborting the thread.
                    // The "returning successfully" log line is therefore not reached after a
                    // redirect, and the ThreadAbortException catch below absorbs the abort.
                    Response.Redirect("ListEditor.aspx?" +
                        "RoomNumber=" + office.RoomNumberValue + "&" +
                        "Tab=" + tabId.ToString());
                    break;
                case TabEntry.PHONES:
                    Response.Redirect("ListEditor.aspx?" +
                        "RoomNumber=" + office.RoomNumberValue + "&" +
                        "Tab=" + tabId.ToString());
                    break;
                case TabEntry.OCCUPANT:
                    Response.Redirect("ItemEditor.aspx?" +
                        "RoomNumber=" + office.RoomNumberValue + "&" +
                        "Tab=" + tabId.ToString());
                    break;
                default:
                    dataCell.Text = "Unknown Section " + tabId.ToString();
                    break;
                }

                // Success
                logger.Info("ModifyButton_Click: returning successfully");
            }
            catch (System.Threading.ThreadAbortException)
            {
                // The Redirect() will cause an exception to be thrown;
                // Catch it here so it doesn't corrupt logging file.
            }
            catch (Exception ex)
            {
                dataCell.Text = "ModifyButton_Click got ex: " + ex;
                logger.Error("ModifyButton_Click: got ex: " + ex);
            }
        }

        /// <summary>
        /// SetButtonVisible hides this button on every tab, and every tab case here is empty.
        /// </summary>
        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("DeleteButton_Click: start");
                TabEntry tabId = GetCurrentTab();

                switch (tabId)
                {
                case TabEntry.GENERAL:
                    break;
                case TabEntry.COMPUTERS:
                    break;
                case TabEntry.PHONES:
                    break;
                case TabEntry.OCCUPANT:
                    break;
                default:
                    dataCell.Text = "Unknown Section " + tabId.ToString();
                    break;
                }

                // Success
                logger.Info("DeleteButton_Click: returning successfully");
            }
            catch (Exception ex)
            {
                dataCell.Text = "DeleteButton_Click got ex: " + ex;
                logger.Error("DeleteButton_Click: got ex: " + ex);
            }
        }
    }
}
