using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace IdLibrary
{
    /// <summary>
    /// A floor and its offices, kept in the tables FloorItem, OfficeItem, OccupantItem, ComputerItem
    /// and PhoneItem.
    /// </summary>
    public class FloorItem : IdRecord
    {
        public OfficeList OfficesValue { get; private set; } = new OfficeList();

        protected override string[] Columns { get { return new[] { "OfficesID" }; } }
        protected override object[] Values
        {
            get { return new object[] { OfficesValue.LowerIDValue }; }
            set { OfficesValue.LowerIDValue = Convert.ToString(value[0]); }
        }

        protected override IEnumerable<IdItem> Children() { return new IdItem[] { OfficesValue }; }

        // a record of each table that the floor is kept in; the floor's own table is named by the caller
        private static IdRecord[] AllTables()
        {
            return new IdRecord[] { new FloorItem(), new OfficeItem(), new OccupantItem(), new ComputerItem(), new PhoneItem() };
        }

        public static TriResult DropTable(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            return IdLibrary.Run("FloorItem.DropTable", () =>
            {
                foreach (IdRecord record in AllTables())
                    IdLibrary.Execute(aConn, aTxn, "DROP TABLE IF EXISTS " + (record is FloorItem ? aTable : record.DefaultTable));
                return TriResult.SUCCESS;
            });
        }

        public static TriResult CreateTable(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            return IdLibrary.Run("FloorItem.CreateTable", () =>
            {
                foreach (IdRecord record in AllTables())
                    record.CreateOwnTable(record is FloorItem ? aTable : record.DefaultTable, aConn, aTxn);
                return TriResult.SUCCESS;
            });
        }

        public override TriResult InsertRecord(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            TriResult result = base.InsertRecord(aTable, aConn, aTxn);
            return result != TriResult.SUCCESS ? result : OfficesValue.InsertRecords(aConn, aTxn);
        }

        /// <summary>
        /// Reads the floor from this item's LowerID, with everything under it.
        /// </summary>
        public TriResult SqlSelectByLowerId(string aTable, SqlConnection aConn)
        {
            return SelectFirst(aTable, aConn, "LowerID=@p0", LowerIDValue);
        }

        internal override void LoadChildren(SqlConnection aConn)
        {
            OfficesValue = new OfficeList { LowerIDValue = OfficesValue.LowerIDValue, UpperIDValue = LowerIDValue };
            OfficesValue.Load(aConn);
        }

        /// <summary>
        /// Reads the floor from an XML file whose elements are named after the item classes and
        /// whose attributes after their fields.
        /// </summary>
        public bool ReadFile(string aPath)
        {
            try
            {
                ReadXml(XDocument.Load(aPath).Root);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("FloorItem.ReadFile: '" + aPath + "' got ex: " + ex);
                return false;
            }
        }

        protected override void ReadChildren(XElement aElement)
        {
            OfficesValue.UpperIDValue = LowerIDValue;
            OfficesValue.ReadXml(aElement);
        }
    }

    public class OfficeList : IdList<OfficeItem>
    {
        public int FindRoomNumber(string aRoomNumber)
        {
            return Find(item => item.RoomNumberValue == aRoomNumber);
        }
    }
}
