/*
 * Serves a web page that shows and edits the occupant of one office. Page_Init reads the settings
 * and the office named by the RoomNumber query value. Page_Load copies the occupant into the text
 * boxes on the first request, and ModifyButton_Click writes the boxes back as an UPDATE of the
 * occupant row, found by its LowerID. Failures are written to the log and not shown on the page.
 */
using System;
using System.Web.UI.WebControls;

using System.Data.SqlClient;

using IdLibrary;

using NLog;

namespace LantaRex
{
    /// <summary>
    /// Code-behind for the item editor, which edits the occupant of the office that Default.aspx
    /// names in the query string. Each request reads the office from the database in Page_Init.
    /// </summary>
    public class _ItemEditor : System.Web.UI.Page
    {
        /// <summary>
        /// This must match the table the occupants are stored in, which OccupantItem creates under
        /// its class name.
        /// </summary>
        public const string DEFT_OCCUPANT_TABLE = "OccupantItem";

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is null until Page_Init reads the office; handlers that read it then throw into
        /// their own catch blocks.
        /// </summary>
        private OfficeItem mOfficeItem;

        // members read from web.config
        private string mDataSource;
        private string mDbUserId;
        private string mDbUserPassword;
        private string mDbName;

        // page controls
        protected Button ReturnButton;
        protected Label ItemTitleLabel;
        protected TextBox NameText;
        protected TextBox EmployeeIDText;
        protected Button ModifyButton;

        /// <summary>
        /// A missing or empty setting gives aDefault.
        /// </summary>
        private static string ReadSetting(string aKey, string aDefault)
        {
            string value = System.Web.Configuration.WebConfigurationManager.AppSettings[aKey];
            return (value == null || value.Length < 1) ? aDefault : value;
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            try
            {
                mDataSource = ReadSetting("DataSource", @"localhost\SQLExpress");
                mDbUserId = ReadSetting("DbUserId", "OfficeDemoUser");
                mDbUserPassword = ReadSetting("DbUserPassword", "officeDemo");
                mDbName = ReadSetting("DbName", "OfficeDemo");

                // get parms passed in from calling page
                string roomNumber = Request.QueryString["RoomNumber"];
                // The label includes query-string values, hence the HTML encoding; it is set
                // before the room check so it shows even when the office can't be read.
                ItemTitleLabel.Text = Server.HtmlEncode("Item Editor for " + Request.QueryString["Tab"] + " Section of Room " + roomNumber);
                if (roomNumber == null || roomNumber.Length < 1)
                {
                    logger.Error("Page_Init: No Room Number");
                    return;
                }

                // This call also stores the data source, database, user and password as
                // IdLibrary's last settings, and UpdateRecordByLowerId later takes its data source
                // from them.
                SqlConnection conn = IdLibrary.IdLibrary.OpenDbConnection(mDataSource, mDbName, mDbUserId, mDbUserPassword);
                if (conn == null)
                {
                    logger.Error("Page_Init: Can't open connection to database '" + mDbName + "'");
                    return;
                }
                OfficeItem office = new OfficeItem();
                // Reads the first office whose RoomNumber equals the query value, with its
                // occupant, computers and phones. The connection is closed right away because the
                // update opens its own.
                TriResult result = office.SqlSelectByWhere("OfficeItem", conn, "RoomNumber=@p0", roomNumber);
                conn.Close();
                if (result != TriResult.SUCCESS)
                {
                    logger.Error("Page_Init: Failed to read office '" + roomNumber + "', result=" + result);
                    return;
                }
                mOfficeItem = office;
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
                // On postback the text boxes keep what the user typed.
                if (!Page.IsPostBack)
                {
                    NameText.Text = mOfficeItem.OccupantValue.NameValue;
                    EmployeeIDText.Text = mOfficeItem.OccupantValue.EmployeeIDValue;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("Page_Load: Got ex: " + ex);
            }
        }

        protected void ModifyButton_Click(object sender, EventArgs e)
        {
            try
            {
                OccupantItem occupant = mOfficeItem.OccupantValue;
                occupant.NameValue = NameText.Text;
                occupant.EmployeeIDValue = EmployeeIDText.Text;
                // Only Name and EmployeeID are written. A result of NOT_FOUND, for example when no
                // occupant row existed and LoadChildren left an occupant with a fresh GUID, is
                // only logged.
                TriResult result = occupant.UpdateRecordByLowerId(DEFT_OCCUPANT_TABLE, mDbName, mDbUserId, mDbUserPassword);
                logger.Info("ModifyButton_Click: Update by LowerID '" + occupant.LowerIDValue + "' got result=" + result);
            }
            catch (System.Exception ex)
            {
                logger.Error("ModifyButton_Click: got ex: " + ex);
            }
        }

        /// <summary>
        /// Passing false lets the request finish normally instead of ending the response at once.
        /// </summary>
        protected void ReturnButton_Click(object sender, EventArgs e)
        {
            // redirect to calling page
            Response.Redirect("Default.aspx", false);
        }
    }
}
