/*
 * Defines an office row and the occupant, computer and phone rows below it, together with the two
 * lists. The children link in two ways: the occupant's UpperID is the office's LowerID, while
 * computers and phones point to their list's LowerID, which the office stores in its ComputersID
 * and PhonesID columns. Reading from the database or from XML, and inserting, all walk this tree
 * from the office down, each step using ids that the step before it set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace IdLibrary
{
    /// <summary>
    /// An office with its occupant, computers and phones.
    /// </summary>
    public class OfficeItem : IdRecord
    {
        public string RoomNumberValue { get; set; } = "";
        public OccupantItem OccupantValue { get; private set; } = new OccupantItem();
        public ComputerList ComputersValue { get; private set; } = new ComputerList();
        public PhoneList PhonesValue { get; private set; } = new PhoneList();

        /// <summary>
        /// ComputersID and PhonesID hold the lists' LowerIDs, which LoadChildren later uses to find
        /// the list items; the lists have no rows of their own.
        /// </summary>
        protected override string[] Columns { get { return new[] { "RoomNumber", "ComputersID", "PhonesID" }; } }
        protected override object[] Values
        {
            get { return new object[] { RoomNumberValue, ComputersValue.LowerIDValue, PhonesValue.LowerIDValue }; }
            set
            {
                RoomNumberValue = Convert.ToString(value[0]);
                ComputersValue.LowerIDValue = Convert.ToString(value[1]);
                PhonesValue.LowerIDValue = Convert.ToString(value[2]);
            }
        }

        protected override IEnumerable<IdItem> Children() { return new IdItem[] { OccupantValue, ComputersValue, PhonesValue }; }

        /// <summary>
        /// Reads the first office that aWhere selects, with its occupant, computers and phones.
        /// aWhere may name the values aArgs as @p0, @p1, ...
        /// </summary>
        public TriResult SqlSelectByWhere(string aTable, SqlConnection aConn, string aWhere, params object[] aArgs)
        {
            return SelectFirst(aTable, aConn, aWhere, aArgs);
        }

        internal override void LoadChildren(SqlConnection aConn)
        {
            // The occupant is looked up by this office's LowerID; a fresh OccupantItem is made
            // first so that a missing row leaves an empty occupant with a new GUID.
            OccupantValue = new OccupantItem { UpperIDValue = LowerIDValue };
            OccupantValue.SelectByUpperId(aConn);
            // The new lists keep the LowerID that Fill has just set from the row, so Load finds
            // their items. For example, ComputersID 'abc' loads every ComputerItem row whose
            // UpperID is 'abc'. Replacing the objects also drops items left over from earlier
            // reads.
            ComputersValue = new ComputerList { LowerIDValue = ComputersValue.LowerIDValue, UpperIDValue = LowerIDValue };
            ComputersValue.Load(aConn);
            PhonesValue = new PhoneList { LowerIDValue = PhonesValue.LowerIDValue, UpperIDValue = LowerIDValue };
            PhonesValue.Load(aConn);
        }

        protected override void ReadChildren(XElement aElement)
        {
            // An office without an OccupantItem element keeps its current occupant, and UpperID is
            // set after ReadXml so that it points at this office whatever the file says.
            XElement occupant = aElement.Element("OccupantItem");
            if (occupant != null) OccupantValue.ReadXml(occupant);
            OccupantValue.UpperIDValue = LowerIDValue;
            ComputersValue.UpperIDValue = LowerIDValue;
            // The lists' LowerIDs were already set by Fill from the ComputersID and PhonesID
            // attributes, or kept when those are absent, and AddItem links each read item to them.
            ComputersValue.ReadXml(aElement);
            PhonesValue.UpperIDValue = LowerIDValue;
            PhonesValue.ReadXml(aElement);
        }

        public override TriResult InsertRecord(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            // Inserts the office row, then the occupant, computers and phones; the first failure
            // stops the rest and is returned.
            TriResult result = base.InsertRecord(aTable, aConn, aTxn);
            if (result == TriResult.SUCCESS) result = OccupantValue.InsertRecord(OccupantValue.DefaultTable, aConn, aTxn);
            if (result == TriResult.SUCCESS) result = ComputersValue.InsertRecords(aConn, aTxn);
            if (result == TriResult.SUCCESS) result = PhonesValue.InsertRecords(aConn, aTxn);
            return result;
        }
    }

    /// <summary>
    /// The occupant of an office; an empty name while the office is vacant.
    /// </summary>
    public class OccupantItem : IdEditRecord
    {
        public string NameValue { get; set; } = "";
        public string EmployeeIDValue { get; set; } = "";

        protected override string[] Columns { get { return new[] { "Name", "EmployeeID" }; } }
        protected override object[] Values
        {
            get { return new object[] { NameValue, EmployeeIDValue }; }
            set
            {
                NameValue = Convert.ToString(value[0]);
                EmployeeIDValue = Convert.ToString(value[1]);
            }
        }

        internal void SelectByUpperId(SqlConnection aConn)
        {
            // The result is dropped, so NOT_FOUND or SQL_ERROR leaves this occupant as it was.
            SelectFirst(DefaultTable, aConn, "UpperID=@p0", UpperIDValue);
        }
    }

    public class ComputerItem : IdEditRecord
    {
        public int CpuValue { get; set; }
        public int RamValue { get; set; }
        public string OsVersionValue { get; set; } = "";

        protected override string[] Columns { get { return new[] { "Cpu", "Ram", "OsVersion" }; } }
        protected override object[] Values
        {
            get { return new object[] { CpuValue, RamValue, OsVersionValue }; }
            set
            {
                // Convert.ToInt32 accepts an int, a wider integer or a numeric string such as "8"
                // from XML; an empty or non-numeric string throws.
                CpuValue = Convert.ToInt32(value[0]);
                RamValue = Convert.ToInt32(value[1]);
                OsVersionValue = Convert.ToString(value[2]);
            }
        }
    }

    public class PhoneItem : IdEditRecord
    {
        public string ManufacturerValue { get; set; } = "";
        public string SerialNumberValue { get; set; } = "";

        protected override string[] Columns { get { return new[] { "Manufacturer", "SerialNumber" }; } }
        protected override object[] Values
        {
            get { return new object[] { ManufacturerValue, SerialNumberValue }; }
            set
            {
                ManufacturerValue = Convert.ToString(value[0]);
                SerialNumberValue = Convert.ToString(value[1]);
            }
        }
    }

    public class ComputerList : IdList<ComputerItem>
    {
        public int FindOsVersion(string aOsVersion)
        {
            // Returns the index of the first computer with exactly this OS version, or -1.
            return Find(item => item.OsVersionValue == aOsVersion);
        }
    }

    public class PhoneList : IdList<PhoneItem>
    {
        public int FindSerialNumber(string aSerialNumber)
        {
            return Find(item => item.SerialNumberValue == aSerialNumber);
        }
    }
}
