/*
 * Serves a page that edits the computers or phones of one office, chosen by the RoomNumber and Tab
 * query values. On every request Page_Init reads settings, parses the tab and loads the office
 * record from SQL Server. On first load Page_Load fills the list box with each item's identifier
 * and fills four label and text-box rows with the selected item's fields. The Add, Modify and
 * Delete handlers change both the database record and the in-memory list, then rebuild the
 * display. The selected position survives postbacks in the CurrentListIndex view-state entry, and
 * list position i is taken to be item i of the office's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using System.Data.SqlClient;


using IdLibrary;

using NLog;

namespace LantaRex
{
    /// <summary>
    /// ASP.NET creates a new instance for each request, so every member below starts empty and is
    /// filled by Page_Init before Page_Load or any click handler runs.
    /// </summary>
    public class _ListEditor : System.Web.UI.Page
    {
        public const bool READ_FROM_FILE = false;       // false to read from database

        /// <summary>
        /// Table names passed to the insert, update and delete calls on the items, one per editable
        /// tab.
        /// </summary>
        public const string DEFT_COMPUTER_TABLE = "ComputerItem";
        public const string DEFT_PHONE_TABLE = "PhoneItem";

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Office loaded for mRoomNumber; its ComputersValue and PhonesValue lists back every
        /// lookup, index and edit on this page.
        /// </summary>
        private OfficeItem mOfficeItem;

        private string mRoomNumber;
        /// <summary>
        /// Parsed from the Tab query value; it picks which list every method works on, and GENERAL
        /// and OCCUPANT allow no editing.
        /// </summary>
        private _Default.TabEntry mCurrentTab;
        private ComputerList mComputers;
        private PhoneList mPhones;

        // members read from web.config
        string mWebSiteBaseDir;
        /// <summary>
        /// mDataSource is only used to open the connection in LoadOfficeFromDb, while the item
        /// insert and update calls get the database name and credentials.
        /// </summary>
        private string mDataSource;
        private string mDbUserId;
        private string mDbUserPassword;
        private string mDbName;

        // page controls
        protected Button ReturnButton;
        protected Table Table1;
        protected Label ListTitleLabel;
        /// <summary>
        /// One entry per item: the text is the item's identifier (OS version for computers, serial
        /// number for phones) and the value is its position.
        /// </summary>
        protected ListBox ListBox1;
        protected Label ItemLabel1;
        /// <summary>
        /// The four label and text-box rows hold the current item's fields; rows a tab does not use
        /// are hidden.
        /// </summary>
        protected TextBox ItemText1;
        protected Label ItemLabel2;
        protected TextBox ItemText2;
        protected Label ItemLabel3;
        protected TextBox ItemText3;
        protected Label ItemLabel4;
        protected TextBox ItemText4;
        protected Button AddButton;
        protected Button ModifyButton;
        protected Button DeleteButton;

        #region Methods

        //***************************************************
        #region Methods: data cell actions

        private void FillDataCell()
        {
            // Buttons are set first so they match the current selection whether or not an item is
            // found.
            SetButtonVisible();
            object curItem = GetCurrentlySelectedItem();
            switch (mCurrentTab)
            {
                case _Default.TabEntry.GENERAL:
                    break;
                case _Default.TabEntry.COMPUTERS:
                    // With no valid selection, a fresh item's values are shown, so the rows start
                    // from its defaults when the user fills them in for Add.
                    if (curItem == null) curItem = new ComputerItem();
                    FillComputersCell((ComputerItem)curItem);
                    break;
                case _Default.TabEntry.PHONES:
                    if (curItem == null) curItem = new PhoneItem();
                    FillPhonesCell((PhoneItem)curItem);
                    break;
                case _Default.TabEntry.OCCUPANT:
                    break;
                default:
                    logger.Error("FillDataCell: Unknown Section " + mCurrentTab.ToString());
                    break;
            }
        }
        private void FillComputersCell(ComputerItem aCi)
        {
            // Rows 1 to 3 carry CPU, RAM and OS version in the order that InputComputerCell reads
            // them back; row 4 is hidden.
            SetLabel(1, "CPU:", aCi.CpuValue.ToString(), true);
            SetLabel(2, "RAM:", aCi.RamValue.ToString(), true);
            SetLabel(3, "OsVersion:", aCi.OsVersionValue, true);
            SetLabel(4, "notused:", "notused", false);
        }
        private void FillPhonesCell(PhoneItem aPi)
        {
            // Phones use only rows 1 and 2, and InputPhoneCell reads them in this order.
            SetLabel(1, "MFG:", aPi.ManufacturerValue, true);
            SetLabel(2, "SERIAL:", aPi.SerialNumberValue, true);
            SetLabel(3, "notused:", "notused", false);
            SetLabel(4, "notused:", "notused", false);
        }
        //
        //---------------------------------------------------
        //
        private bool UpdateDataCell()
        {
            bool result = true;
            // Update needs a selected item; GENERAL and OCCUPANT leave result true without
            // changes, and an unknown tab returns false.
            object curItem = GetCurrentlySelectedItem();
            if(curItem == null)
            {
                logger.Error("UpdateDataCell: No item selected");
                return false;
            }
            switch (mCurrentTab)
            {
                case _Default.TabEntry.GENERAL:
                    break;
                case _Default.TabEntry.COMPUTERS:
                    result = UpdateComputersCell((ComputerItem)curItem, DEFT_COMPUTER_TABLE);
                    break;
                case _Default.TabEntry.PHONES:
                    result = UpdatePhonesCell((PhoneItem)curItem, DEFT_PHONE_TABLE);
                    break;
                case _Default.TabEntry.OCCUPANT:
                    break;
                default:
                    logger.Error("UpdateDataCell: Unknown Section " + mCurrentTab.ToString());
                    return false;
            }
            return result;
        }
        /// <summary>
        /// Copies the text boxes into the selected item, then updates the row whose LowerID
        /// matches. The in-memory item already holds the new values if the update fails or throws;
        /// it is replaced by the next request's reload.
        /// </summary>
        private bool UpdateComputersCell(ComputerItem aCi, string aTableName)
        {
            try
            {
                InputComputerCell(aCi);
                TriResult result = aCi.UpdateRecordByLowerId(aTableName, mDbName, mDbUserId, mDbUserPassword);
                if (result != TriResult.SUCCESS)
                {
                    logger.Error("UpdateComputersCell: Update by LowerID '" + 
                        aCi.LowerIDValue + "' got result=" + result);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("UpdateComputersCell: got ex=" + ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same steps as UpdateComputersCell, for the manufacturer and serial number of a phone.
        /// </summary>
        private bool UpdatePhonesCell(PhoneItem aPi, string aTableName)
        {
            try
            {
                InputPhoneCell(aPi);
                TriResult result = aPi.UpdateRecordByLowerId(aTableName, mDbName, mDbUserId, mDbUserPassword);
                if (result != TriResult.SUCCESS)
                {
                    logger.Error("UpdatePhonesCell: Update by LowerID '" + 
                        aPi.LowerIDValue + "' got result=" + result);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("UpdatePhonesCell: got ex=" + ex);
                return false;
            }
            return true;
        }
        //
        //---------------------------------------------------
        //
        private bool AddDataCell()
        {
            bool result = true;
            // Add needs no selection; GENERAL and OCCUPANT add nothing and report true.
            switch (mCurrentTab)
            {
                case _Default.TabEntry.GENERAL:
                    break;
                case _Default.TabEntry.COMPUTERS:
                    result = AddComputersCell(DEFT_COMPUTER_TABLE);
                    break;
                case _Default.TabEntry.PHONES:
                    result = AddPhonesCell(DEFT_PHONE_TABLE);
                    break;
                case _Default.TabEntry.OCCUPANT:
                    break;
                default:
                    logger.Error("AddDataCell: Unknown Section " + mCurrentTab.ToString());
                    return false;
            }
            return result;
        }
        /// <summary>
        /// The new row gets a fresh GUID as LowerID, and its UpperID is the LowerID of the office's
        /// computer list, which ties it to that list. It joins the in-memory list only after the
        /// insert succeeds, so a failed insert leaves list and table unchanged, and the rebuilt
        /// list box shows it last.
        /// </summary>
        private bool AddComputersCell(string aTableName)
        {
            TriResult result;

            string newId = Guid.NewGuid().ToString();
            ComputerItem newCi;

            try
            {
                newCi = new ComputerItem();

                newCi.LowerIDValue = newId;
                newCi.UpperIDValue = mOfficeItem.ComputersValue.LowerIDValue;
                InputComputerCell(newCi);

                result = newCi.InsertRecord(aTableName, mDbName, mDbUserId, mDbUserPassword);
                if (result != TriResult.SUCCESS)
                {
                    logger.Error("AddComputersCell: InsertRecord '" + 
                        newCi.LowerIDValue + "' got result=" + result);
                    return false;
                }
                mOfficeItem.ComputersValue.AddItem(newCi);
            }
            catch (System.Exception ex)
            {
                logger.Error("AddComputersCell: got ex=" + ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same steps as AddComputersCell, linked through the office's phone list.
        /// </summary>
        private bool AddPhonesCell(string aTableName)
        {
            TriResult result;

            string newId = Guid.NewGuid().ToString();
            PhoneItem newPi;

            try
            {
                newPi = new PhoneItem();

                newPi.LowerIDValue = newId;
                newPi.UpperIDValue = mOfficeItem.PhonesValue.LowerIDValue;
                InputPhoneCell(newPi);

                result = newPi.InsertRecord(aTableName, mDbName, mDbUserId, mDbUserPassword);
                if (result != TriResult.SUCCESS)
                {
                    logger.Error("AddPhonesCell: InsertRecord '" + 
                        newPi.LowerIDValue + "' got result=" + result);
                    return false;
                }
                mOfficeItem.PhonesValue.AddItem(newPi);
            }
            catch (System.Exception ex)
            {
                logger.Error("AddPhonesCell: got ex=" + ex);
                return false;
            }
            return true;
        }
        //
        //---------------------------------------------------
        //
        private void InputComputerCell(ComputerItem aCi)
        {
            // Labels are read but ignored. CPU and RAM text is converted with -1 as the fallback
            // passed to ConvertToInt; the OS version is stored as typed.
            string label;
            string text;
            GetLabel(1, out label, out text);
            aCi.CpuValue = Utilities.ConvertToInt(text, -1);
            GetLabel(2, out label, out text);
            aCi.RamValue = Utilities.ConvertToInt(text, -1);
            GetLabel(3, out label, out text);
            aCi.OsVersionValue = text;
        }
        private void InputPhoneCell(PhoneItem aPi)
        {
            string label;
            string text;
            // Only rows 1 and 2 are read; rows 3 and 4 are hidden on the phones tab.
            GetLabel(1, out label, out text);
            aPi.ManufacturerValue = text;
            GetLabel(2, out label, out text);
            aPi.SerialNumberValue = text;
        }
        #endregion // Methods: data cell actions

        //***************************************************
        #region Methods

        private bool LoadOfficeFromDb(string aDbName)
        {
            // Replaces mOfficeItem with a new office before connecting, so even after a failure it
            // refers to an empty office rather than null.
            logger.Info("LoadOfficeFromDb:1: Reading office '" + mRoomNumber + "' from database");
            mOfficeItem = new OfficeItem();
            logger.Info("");
            TriResult result;

            SqlConnection conn = IdLibrary.IdLibrary.OpenDbConnection(mDataSource, aDbName, mDbUserId, mDbUserPassword);
            if (conn == null)
            {
                logger.Error("LoadOfficeFromDb: Can't open connection to database '" + aDbName + "'");
                return false;
            }

            // Single quotes in the room number are doubled so the value stays inside the SQL
            // literal, for example 1'A becomes RoomNumber='1''A'.
            result = mOfficeItem.SqlSelectByWhere(
                "OfficeItem",
                conn,
                "RoomNumber='" + mRoomNumber.Replace("'", "''") + "'");
            // Closed straight after the select, before the result is checked, so the connection is
            // released on success and on failure.
            conn.Close();
            if (result != TriResult.SUCCESS)
            {
                logger.Error("LoadOfficeFromDb: Failed to read office from database");
                return false;
            }

            mOfficeItem.Logit(NLog.LogLevel.Info, "", "After read:");
            return true;
        }
        /// <summary>
        /// Restores the list-box selection from view state after the list is rebuilt; -1 means no
        /// selection.
        /// </summary>
        private void SetListSelectionFromViewState()
        {
            int curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("SetListSelectionFromViewState: ListBox.Count=" + ListBox1.Items.Count +
                ", curListIdx=" + curListIdx);
            // Out-of-range values are reset to -1, for example a stored 5 with three entries, or a
            // stored 2 after a delete has left two entries.
            if (curListIdx < -1 || curListIdx >= ListBox1.Items.Count)
            {
                logger.Warn("SetListSelectionFromViewState: Invalid curListIdx=" + curListIdx +
                    " converted to -1");
                curListIdx = -1;
            }

            if (curListIdx >= 0)
                ListBox1.SelectedIndex = curListIdx;
            else
                ListBox1.ClearSelection();
            logger.Info("SetListSelectionFromViewState: returning success");
        }

        /// <summary>
        /// Returns the list's own lookup result for the identifier text, and -1 on tabs other than
        /// COMPUTERS and PHONES.
        /// </summary>
        private int FindItem(string aValue)
        {
            switch (mCurrentTab)
            {
                case _Default.TabEntry.COMPUTERS:
                    return mOfficeItem.ComputersValue.FindOsVersion(aValue);
                case _Default.TabEntry.PHONES:
                    return mOfficeItem.PhonesValue.FindSerialNumber(aValue);
            }
            return -1;
        }

        /// <summary>
        /// Gives the item whose identifier matches aValue, or null when there is none or the tab
        /// has no list.
        /// </summary>
        private object GetItem(string aValue)
        {
            int idx;
            switch (mCurrentTab)
            {
                case _Default.TabEntry.COMPUTERS:
                    idx = mOfficeItem.ComputersValue.FindOsVersion(aValue);
                    if (idx >= 0) return mOfficeItem.ComputersValue[idx];
                    break;
                case _Default.TabEntry.PHONES:
                    idx = mOfficeItem.PhonesValue.FindSerialNumber(aValue);
                    if (idx >= 0) return mOfficeItem.PhonesValue[idx];
                    break;
            }
            return null;
        }

        /// <summary>
        /// True only when the current tab's list has one or more items; other tabs give false.
        /// </summary>
        private bool IsAtLeastOneItem()
        {
            switch (mCurrentTab)
            {
                case _Default.TabEntry.COMPUTERS:
                    if (mOfficeItem.ComputersValue.GetCount() < 1) return false;
                    return true;
                case _Default.TabEntry.PHONES:
                    if (mOfficeItem.PhonesValue.GetCount() < 1) return false;
                    return true;
            }
            return false;
        }

        private bool FillListWithIdentifiers()
        {
            // The list is rebuilt from the in-memory office data. List position i matches item i
            // only because the items are added in collection order. Each entry's value is its
            // position, so that two items with the same identifier can each be selected.
            ListBox1.Items.Clear();
            if (mCurrentTab == _Default.TabEntry.COMPUTERS)
                foreach (ComputerItem curCi in mOfficeItem.ComputersValue)
                {
                    ListBox1.Items.Add(new ListItem(curCi.OsVersionValue, ListBox1.Items.Count.ToString()));
                }
            else if (mCurrentTab == _Default.TabEntry.PHONES)
                foreach (PhoneItem curPi in mOfficeItem.PhonesValue)
                {
                    ListBox1.Items.Add(new ListItem(curPi.SerialNumberValue, ListBox1.Items.Count.ToString()));
                }
            // Clear dropped the selection, so it is reapplied from the saved index.
            SetListSelectionFromViewState();

            return true;
        }

        /// <summary>
        /// return item based on selection from ListBox
        /// </summary>
        /// <returns></returns>
        private object GetCurrentlySelectedItem()
        {
            // The item is taken at the selected position, which the selected text must still match.
            int curIdx = GetCurrentlySelectedIndex();
            // ElementAtOrDefault gives null when the position is past the end of the list, and any
            // tab other than COMPUTERS reads the phones list.
            if (curIdx < 0) return null;
            if (mCurrentTab == _Default.TabEntry.COMPUTERS) return mOfficeItem.ComputersValue.ElementAtOrDefault(curIdx);
            return mOfficeItem.PhonesValue.ElementAtOrDefault(curIdx);
        }

        /// <summary>
        /// return selected index based on ListBox selection and item valid test
        /// </summary>
        /// <returns></returns>
        private int GetCurrentlySelectedIndex()
        {
            object curItem;
            if (ListBox1.SelectedIndex < 0) return -1;
            // The selected text must match some item, which need not be the one at this position.
            // With two computers both named Win10 at 0 and 1, selecting entry 1 returns 1.
            curItem = GetItem(ListBox1.SelectedItem.Text);
            if (curItem == null) return -1;

            return ListBox1.SelectedIndex;
        }


        /// <summary>
        /// Add is always shown on the two editable tabs; Modify and Delete appear only when
        /// GetCurrentlySelectedIndex finds a valid selection. Other tabs hide all three.
        /// </summary>
        private void SetButtonVisible()
        {
            int curIdx = GetCurrentlySelectedIndex();

            switch (mCurrentTab)
            {
                case _Default.TabEntry.COMPUTERS:
                case _Default.TabEntry.PHONES:
                    // always allow Add
                    AddButton.Visible = true;

                    if (curIdx >= 0)
                    {
                        // can Update or Delete if item is selected
                        ModifyButton.Visible = true;
                        DeleteButton.Visible = true;
                    }
                    else
                    {
                        // assume no list items to modify or delete
                        ModifyButton.Visible = false;
                        DeleteButton.Visible = false;
                    }
                    break;
                default:
                    AddButton.Visible = false;
                    ModifyButton.Visible = false;
                    DeleteButton.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Removes the selected item from the in-memory list first, then deletes its row by
        /// LowerID. A failed removal or delete is logged and does not stop the other step.
        /// </summary>
        private void DeleteCurrentItem()
        {
            ComputerItem curCi;
            PhoneItem curPi;
            TriResult result = TriResult.SUCCESS;
            int listIdx;

            // An empty list returns before any lookup, leaving data unchanged.
            if (ListBox1.Items.Count < 1)
            {
                logger.Info("DeleteCurrentItem: list is empty, returning");
                return;
            }
            listIdx = GetCurrentlySelectedIndex();
            if (listIdx < 0)
            {
                logger.Error("DeleteCurrentItem: Can't find current selection");
                return;
            }
            mOfficeItem.Logit(NLog.LogLevel.Info, "", "DeleteCurrentItem:1: listIdx=" + listIdx);
            switch (mCurrentTab)
            {
                case _Default.TabEntry.COMPUTERS:
                    // The index is clamped to the last item, for example a selection of 3 with
                    // three computers becomes 2.
                    if(listIdx >= mOfficeItem.ComputersValue.GetCount())
                        listIdx = mOfficeItem.ComputersValue.GetCount() - 1;
                    curCi= mOfficeItem.ComputersValue[listIdx];
                    if (!mOfficeItem.ComputersValue.RemoveAt(listIdx))
                        logger.Error("DeleteCurrentItem: COMPUTERS: Unable to remove listIdx=" + 
                        listIdx + ", continuing");
                    // Unlike insert and update, the delete call is given only the table name.
                    result = curCi.DeleteRecordByLowerId(DEFT_COMPUTER_TABLE);
                    break;
                case _Default.TabEntry.PHONES:
                    if(listIdx >= mOfficeItem.PhonesValue.GetCount())
                        listIdx = mOfficeItem.PhonesValue.GetCount() - 1;
                   curPi = mOfficeItem.PhonesValue[listIdx];
                    if (!mOfficeItem.PhonesValue.RemoveAt(listIdx))
                        logger.Error("DeleteCurrentItem: PHONES: Unable to remove listIdx=" + 
                        listIdx + ", continuing");
                    result = curPi.DeleteRecordByLowerId(DEFT_PHONE_TABLE);
                    break;
            }
            if (result != TriResult.SUCCESS)
            {
                logger.Error("DeleteCurrentItem: Failed to remove " + mCurrentTab + " listIdx=" + listIdx);
            }

            mOfficeItem.Logit(NLog.LogLevel.Info, "", "DeleteCurrentItem:returning:");
        }

        /// <summary>
        /// aIdx 2 to 4 pick that row; any other value, such as 1, 0 or 5, picks row 1. The label
        /// and its text box share the same visibility.
        /// </summary>
        private void SetLabel(int aIdx, string aLabel, string aText, bool aIsVisible)
        {
            Label itemLabel;
            TextBox itemText;
            switch (aIdx)
            {
                case 2:
                    itemLabel = ItemLabel2;
                    itemText = ItemText2;
                    break;
                case 3:
                    itemLabel = ItemLabel3;
                    itemText = ItemText3;
                    break;
                case 4:
                    itemLabel = ItemLabel4;
                    itemText = ItemText4;
                    break;
                default:
                    itemLabel = ItemLabel1;
                    itemText = ItemText1;
                    break;
            }
            itemLabel.Text = aLabel;
            itemLabel.Visible = aIsVisible;
            itemText.Text = aText;
            itemText.Visible = aIsVisible;
        }
        /// <summary>
        /// Uses the same row mapping as SetLabel, so the same index reads back what SetLabel wrote.
        /// </summary>
        private void GetLabel(int aIdx, out string aLabel, out string aText)
        {
            Label itemLabel;
            TextBox itemText;
            switch (aIdx)
            {
                case 2:
                    itemLabel = ItemLabel2;
                    itemText = ItemText2;
                    break;
                case 3:
                    itemLabel = ItemLabel3;
                    itemText = ItemText3;
                    break;
                case 4:
                    itemLabel = ItemLabel4;
                    itemText = ItemText4;
                    break;
                default:
                    itemLabel = ItemLabel1;
                    itemText = ItemText1;
                    break;
            }
            aLabel = itemLabel.Text;
            aText = itemText.Text;
        }
        /// <summary>
        /// Each setting falls back to a built-in default when its key is missing or empty; no other
        /// check is made on the values.
        /// </summary>
        private void ReadWebConfig()
        {
            mWebSiteBaseDir = System.Web.Configuration.WebConfigurationManager.AppSettings["WebSiteBaseDir"];
            if (mWebSiteBaseDir == null || mWebSiteBaseDir.Length < 1)
                mWebSiteBaseDir = "C:\\inetpub\\wwwroot\\LantaRex";  // path under IIS

            mDataSource = System.Web.Configuration.WebConfigurationManager.AppSettings["DataSource"];
            if (mDataSource == null || mDataSource.Length < 1)
                mDataSource = @"localhost\SQLExpress";  // default as of 2017-01-30

            mDbUserId = System.Web.Configuration.WebConfigurationManager.AppSettings["DbUserId"];
            if (mDbUserId == null || mDbUserId.Length < 1)
                mDbUserId = "OfficeDemoUser";

            mDbUserPassword = System.Web.Configuration.WebConfigurationManager.AppSettings["DbUserPassword"];
            if (mDbUserPassword == null || mDbUserPassword.Length < 1)
                mDbUserPassword = "officeDemo";

            mDbName = System.Web.Configuration.WebConfigurationManager.AppSettings["DbName"];
            if (mDbName == null || mDbName.Length < 1)
                mDbName = "OfficeDemo";
        }

        #endregion // Methods

        //***************************************************
        #region Methods: Event handlers
        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, so the office is read fresh from the
            // database before any click handler uses it.
            try
            {
                // read web.config; set mWebSiteBaseDir, mDataSource, mDbUserId, mDbUserPassword, mDbName
                ReadWebConfig();

                // set current working directory when running under IIS
                System.IO.Directory.SetCurrentDirectory(mWebSiteBaseDir);

                string workingDir = System.IO.Directory.GetCurrentDirectory();
                logger.Info("Page_Init: CurrentDirectory='" + workingDir + "'");

                ListBox1.Items.Clear();

                mComputers = null;
                mPhones = null;

                // get parms passed in from calling page
                mRoomNumber = Request.QueryString["RoomNumber"];
                logger.Info("Page_Init: RoomNumber='" +
                    (mRoomNumber == null ? "null" : mRoomNumber) + "'");
                // An early return here and below leaves the office not loaded, but Page_Load and
                // the click handlers still run on this request.
                if (mRoomNumber == null || mRoomNumber.Length < 1)
                {
                    mRoomNumber = "";
                    logger.Error("Page_Init: No Room Number");
                    return;
                }
                string tabName = Request.QueryString["Tab"];
                logger.Info("Page_Init: tabName='" +
                    (tabName == null ? "null" : tabName) + "'");
                if (tabName == null || tabName.Length < 1)
                {
                    tabName = "";
                    logger.Error("Page_Init: No Tab value");
                    return;
                }
                try
                {
                    // Enum.Parse is case-sensitive, so PHONES parses but phones throws. A numeric
                    // string also parses without error, and an undefined number reaches the
                    // default branches of the switches.
                    mCurrentTab = (_Default.TabEntry)Enum.Parse(typeof(_Default.TabEntry), tabName);
                    logger.Info("Page_Init: mCurrentTab=" + mCurrentTab);
                }
                catch (Exception)
                {
                    logger.Error("Page_Init: Invalid Tab value '" + tabName + "'");
                    tabName = "";
                    return;
                }
                // The title shows the tab text exactly as given in the query string.
                ListTitleLabel.Text = "List Editor for " + tabName + " Section";

                // load data from database
                if (!LoadOfficeFromDb(mDbName))
                {
                    logger.Error("Page_Init: Error reading office");
                    return;
                }


                // populate our local data components from mOfficeItem
                mComputers = mOfficeItem.ComputersValue;
                mPhones = mOfficeItem.PhonesValue;
            }
            catch (System.Exception ex)
            {
                logger.Error("Page_Init: Got ex: " + ex);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only the first load fills the display here; on postbacks each click handler
                // rebuilds it after making its change.
                if (!Page.IsPostBack)
                {
                    LoadDisplayFromMembers();
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("Page_Load: Got ex: " + ex);
            }
        }

        private void LoadDisplayFromMembers()
        {
            // The list is filled before the data cell because FillDataCell reads the selection
            // that FillListWithIdentifiers restores.
            if (!FillListWithIdentifiers())
            {
                logger.Error("LoadDisplayFromMembers: Error loading list box");
            }
            else
                FillDataCell();
        }

        protected void ReturnButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("ReturnButton_Click: start");

                // redirect to calling page
                Response.Redirect("Default.aspx");

                // Response.Redirect ends the request by throwing ThreadAbortException, so this
                // line runs only if Redirect returns.
                logger.Error("ReturnButton_Click: fell through Redirect!");
            }
            catch (System.Threading.ThreadAbortException)
            {
                // trapped from Response.Redirect
            }
            catch (System.Exception ex)
            {
                logger.Error("ReturnButton_Click: got ex: " + ex);
            }
        }

        protected void ListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // save selected value in ViewState
            int curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("ListBox1_SelectedIndexChanged: curListIdx=" + curListIdx);

            // The list-box position is saved, which is also the item's index in the office list.
            int selIdx = GetCurrentlySelectedIndex();
            if (selIdx < 0)
            {
                // An unmatched selection clears the saved index and the list-box selection, so the
                // rows show a new item's defaults.
                ViewState["CurrentListIndex"] = null;
                SetListSelectionFromViewState();
            }
            else
            {
                // Saved before LoadDisplayFromMembers because that call clears the list and
                // reselects from this value.
                ViewState["CurrentListIndex"] = selIdx.ToString();
            }
            curListIdx = GetCurrentListIndexFromViewState();
            logger.Info("ListBox1_SelectedIndexChanged:2: after change, curListIdx=" + curListIdx);
            LoadDisplayFromMembers();
        }

        /// <summary>
        /// When nothing is stored, the text null is passed to ConvertToInt with -1 as the fallback.
        /// </summary>
        private int GetCurrentListIndexFromViewState()
        {
            string idxString = ViewState["CurrentListIndex"] != null ?
                ViewState["CurrentListIndex"].ToString() : "null";
            int curIdx = Utilities.ConvertToInt(idxString, -1);
            logger.Info("GetCurrentListIndexFromViewState: viewState='" + idxString +
                "', returning curIdx=" + curIdx);

            return curIdx;
        }

        /// <summary>
        /// The add result is only logged; the display is rebuilt either way and keeps the saved
        /// selection.
        /// </summary>
        protected void AddButton_Click(object sender, EventArgs e)
        {
            bool result = true;

            try
            {
                logger.Info("AddButton_Click: start");

                // update db and office nodes from user input
                result = AddDataCell();

                // display office data
                LoadDisplayFromMembers();


                logger.Info("AddButton_Click: returning, result=" + result);
            }
            catch (System.Exception ex)
            {
                logger.Error("AddButton_Click: got ex: " + ex);
            }
        }
        /// <summary>
        /// Modify changes the selected item, and the saved index keeps it selected after the
        /// rebuild.
        /// </summary>
        protected void ModifyButton_Click(object sender, EventArgs e)
        {
            bool result = true;

            try
            {
                logger.Info("ModifyButton_Click: start");

                // update db and office nodes from user input
                result = UpdateDataCell();

                // display office data
                LoadDisplayFromMembers();


                logger.Info("ModifyButton_Click: returning, result=" + result);
            }
            catch (System.Exception ex)
            {
                logger.Error("ModifyButton_Click: got ex: " + ex);
            }
        }

        /// <summary>
        /// The saved index is not changed by a delete. Deleting entry 0 of three selects the item
        /// that moved into position 0, while deleting entry 2 leaves index 2 past the end, so the
        /// selection is cleared.
        /// </summary>
        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("DeleteButton_Click: start");

                // update db and office nodes from user input
                DeleteCurrentItem();

                // display office data
                LoadDisplayFromMembers();

                logger.Info("DeleteButton_Click: returning successfully");
            }
            catch (System.Exception ex)
            {
                logger.Error("DeleteButton_Click: got ex: " + ex);
            }
        }

        #endregion // Methods: Event handlers
        //***************************************************
        #endregion // Methods
    }
}
