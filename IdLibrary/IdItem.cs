/*
 * Maps a tree of items onto SQL tables and XML. Each IdRecord is one row made of LowerID, UpperID
 * and the columns its subclass names, and each IdList holds records whose UpperID is the list's
 * own LowerID. Subclasses give Columns and Values in the same order, and the SELECT, INSERT,
 * UPDATE, table creation and XML reading below pair them by index. A read fills the item's own row
 * first, then calls LoadChildren or ReadChildren so that the children can use the ids just set.
 * IdEditRecord opens its own connection from the settings that IdLibrary.OpenDbConnection last
 * stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using NLog;

namespace IdLibrary
{
    /// <summary>
    /// An item or list with its own id (LowerID) and its parent's id (UpperID).
    /// </summary>
    public abstract class IdItem
    {
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A new item gets a fresh GUID string as its id; Fill replaces it with the stored value
        /// when an item is read.
        /// </summary>
        public string LowerIDValue { get; set; } = Guid.NewGuid().ToString();
        public string UpperIDValue { get; set; } = "";

        /// <summary>
        /// Writes this item and its children to the log.
        /// </summary>
        public void Logit(LogLevel aLevel, string aIndent, string aTitle)
        {
            // Each level of children is indented two more spaces and gets an empty title, and
            // Describe appends ", Column=value" pairs.
            logger.Log(aLevel, aIndent + aTitle + " " + GetType().Name + ": LowerID=" + LowerIDValue +
                ", UpperID=" + UpperIDValue + Describe());
            foreach (IdItem child in Children())
                child.Logit(aLevel, aIndent + "  ", "");
        }

        protected virtual string Describe() { return ""; }
        protected virtual IEnumerable<IdItem> Children() { return new IdItem[0]; }
    }

    /// <summary>
    /// An item kept as one row of its table (named after its class): LowerID, UpperID, then Columns.
    /// </summary>
    public abstract class IdRecord : IdItem
    {
        /// <summary>
        /// Columns and Values must have the same length and order, because Columns[i] is always
        /// paired with Values[i]; the Values setter receives only the column values, without the
        /// two ids.
        /// </summary>
        protected abstract string[] Columns { get; }
        protected abstract object[] Values { get; set; }

        protected override string Describe()
        {
            // Values is read once here because each get builds a new array.
            object[] values = Values;
            return string.Concat(Columns.Select((c, i) => ", " + c + "=" + values[i]));
        }

        /// <summary>
        /// The table name is the class name, so an OfficeItem lives in the table OfficeItem.
        /// </summary>
        internal string DefaultTable { get { return GetType().Name; } }

        internal void CreateOwnTable(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            object[] values = Values;
            // Column types come from the runtime types of the current values: an int gives INT and
            // anything else gives NVARCHAR(255). For example, a ComputerItem gets Cpu INT, Ram
            // INT, OsVersion NVARCHAR(255).
            IdLibrary.Execute(aConn, aTxn, "CREATE TABLE " + aTable +
                " (LowerID NVARCHAR(64) PRIMARY KEY, UpperID NVARCHAR(64)" +
                string.Concat(Columns.Select((c, i) => ", " + c + (values[i] is int ? " INT" : " NVARCHAR(255)"))) + ")");
        }

        /// <summary>
        /// Sets LowerID, UpperID and the columns from a row in that order.
        /// </summary>
        internal void Fill(object[] aRow)
        {
            // aRow must hold the two ids and then one value per column, in the order SelectSql
            // selects them; Convert.ToString turns a database null into an empty string.
            LowerIDValue = Convert.ToString(aRow[0]);
            UpperIDValue = Convert.ToString(aRow[1]);
            Values = aRow.Skip(2).ToArray();
        }

        /// <summary>
        /// Sets the fields from the element's attributes of the same names, and reads the children.
        /// </summary>
        internal void ReadXml(XElement aElement)
        {
            // Current values act as defaults. A missing attribute casts to a null string, so ??
            // keeps row[i] and the field is unchanged. Attribute values arrive as strings, so the
            // Values setter converts them; for example, Cpu="4" becomes 4.
            object[] row = new object[] { LowerIDValue, UpperIDValue }.Concat(Values).ToArray();
            string[] names = new[] { "LowerID", "UpperID" }.Concat(Columns).ToArray();
            Fill(names.Select((n, i) => (object)(string)aElement.Attribute(n) ?? row[i]).ToArray());
            // Children are read after Fill so that ReadChildren can give them this item's LowerID
            // as read from the file.
            ReadChildren(aElement);
        }

        protected virtual void ReadChildren(XElement aElement) { }
        internal virtual void LoadChildren(SqlConnection aConn) { }

        internal string SelectSql(string aTable, string aWhere)
        {
            // The selected column order is the one Fill expects; aWhere is inserted as it stands,
            // so its values go in as @p0, @p1 ... arguments to Query.
            return "SELECT LowerID, UpperID, " + string.Join(", ", Columns) + " FROM " + aTable + " WHERE " + aWhere;
        }

        /// <summary>
        /// Fills this item and its children from the first row that aWhere selects.
        /// </summary>
        protected TriResult SelectFirst(string aTable, SqlConnection aConn, string aWhere, params object[] aArgs)
        {
            // Run turns an exception from the query, Fill or LoadChildren into SQL_ERROR. When
            // several rows match, only the first is used; no match gives NOT_FOUND and leaves the
            // item as it was.
            return IdLibrary.Run(GetType().Name + ".Select", () =>
            {
                List<object[]> rows = IdLibrary.Query(aConn, SelectSql(aTable, aWhere), aArgs);
                if (rows.Count < 1) return TriResult.NOT_FOUND;
                Fill(rows[0]);
                LoadChildren(aConn);
                return TriResult.SUCCESS;
            });
        }

        /// <summary>
        /// Inserts this item's row, and its children's rows in their own tables.
        /// </summary>
        public virtual TriResult InsertRecord(string aTable, SqlConnection aConn, SqlTransaction aTxn)
        {
            return IdLibrary.Run(GetType().Name + ".InsertRecord", () =>
            {
                // Parameters follow the order LowerID, UpperID, then Values; an OccupantItem with
                // two columns, for example, uses @p0 to @p3. Children are not inserted here, so
                // subclasses override this method to add them.
                IdLibrary.Execute(aConn, aTxn, "INSERT INTO " + aTable + " (LowerID, UpperID, " + string.Join(", ", Columns) +
                    ") VALUES (" + string.Join(", ", Enumerable.Range(0, Columns.Length + 2).Select(i => "@p" + i)) + ")",
                    new object[] { LowerIDValue, UpperIDValue }.Concat(Values).ToArray());
                return TriResult.SUCCESS;
            });
        }
    }

    /// <summary>
    /// A record that a page inserts, updates or deletes on its own, through the data source of the
    /// last IdLibrary.OpenDbConnection.
    /// </summary>
    public abstract class IdEditRecord : IdRecord
    {
        /// <summary>
        /// Runs the base InsertRecord without a transaction, so the row is committed as soon as the
        /// INSERT succeeds.
        /// </summary>
        public TriResult InsertRecord(string aTable, string aDbName, string aUserId, string aPassword)
        {
            return OnConnection(aDbName, aUserId, aPassword, conn => InsertRecord(aTable, conn, null));
        }

        public TriResult UpdateRecordByLowerId(string aTable, string aDbName, string aUserId, string aPassword)
        {
            // The columns take @p0 to @p(n-1) and LowerID takes @pn, matching Values followed by
            // LowerID; an OccupantItem gives Name=@p0, EmployeeID=@p1 WHERE LowerID=@p2. Zero
            // affected rows gives NOT_FOUND.
            return OnConnection(aDbName, aUserId, aPassword, conn => IdLibrary.Run(GetType().Name + ".UpdateRecordByLowerId",
                () => IdLibrary.Execute(conn, null, "UPDATE " + aTable + " SET " +
                    string.Join(", ", Columns.Select((c, i) => c + "=@p" + i)) + " WHERE LowerID=@p" + Columns.Length,
                    Values.Concat(new object[] { LowerIDValue }).ToArray()) > 0 ? TriResult.SUCCESS : TriResult.NOT_FOUND));
        }

        public TriResult DeleteRecordByLowerId(string aTable)
        {
            // Passing null for all three reuses the database, user and password of the last
            // OpenDbConnection.
            return OnConnection(null, null, null, conn => IdLibrary.Run(GetType().Name + ".DeleteRecordByLowerId",
                () => IdLibrary.Execute(conn, null, "DELETE FROM " + aTable + " WHERE LowerID=@p0", LowerIDValue) > 0 ?
                    TriResult.SUCCESS : TriResult.NOT_FOUND));
        }

        /// <summary>
        /// A null argument falls back to the stored setting, and the open call stores the result
        /// again as the new last settings. A failed open gives SQL_ERROR, and the using block
        /// disposes the connection whether the action returns or throws.
        /// </summary>
        private static TriResult OnConnection(string aDbName, string aUserId, string aPassword, Func<SqlConnection, TriResult> aAction)
        {
            SqlConnection conn = IdLibrary.OpenDbConnection(aDbName, aUserId, aPassword);
            if (conn == null) return TriResult.SQL_ERROR;
            using (conn) return aAction(conn);
        }
    }

    /// <summary>
    /// A list of records, whose LowerID is the UpperID of each of them.
    /// </summary>
    public abstract class IdList<T> : IdItem, IEnumerable<T> where T : IdRecord, new()
    {
        private List<T> mItems = new List<T>();

        public int GetCount() { return mItems.Count; }
        public T this[int aIdx] { get { return mItems[aIdx]; } }
        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// The list's LowerID overwrites any UpperID the item had, which keeps the link that Load
        /// and the database rely on.
        /// </summary>
        public void AddItem(T aItem)
        {
            aItem.UpperIDValue = LowerIDValue;
            mItems.Add(aItem);
        }

        /// <summary>
        /// An out-of-range index gives false instead of throwing.
        /// </summary>
        public bool RemoveAt(int aIdx)
        {
            if (aIdx < 0 || aIdx >= mItems.Count) return false;
            mItems.RemoveAt(aIdx);
            return true;
        }

        /// <summary>
        /// Gives the index of the first match, or -1 when none matches.
        /// </summary>
        protected int Find(Func<T, bool> aMatch)
        {
            return mItems.FindIndex(item => aMatch(item));
        }

        protected override IEnumerable<IdItem> Children() { return mItems; }

        internal void ReadXml(XElement aParent)
        {
            // Only direct child elements named after the item class are read, such as ComputerItem
            // under an OfficeItem element. AddItem runs after ReadXml, so any UpperID attribute in
            // the file is replaced by the list's LowerID.
            foreach (XElement element in aParent.Elements(typeof(T).Name))
            {
                T item = new T();
                item.ReadXml(element);
                AddItem(item);
            }
        }

        /// <summary>
        /// Loads the records whose UpperID is this list's LowerID, with their children.
        /// </summary>
        internal void Load(SqlConnection aConn)
        {
            // The template only supplies the table name and the column list, and the list's
            // LowerID is @p0. Rows are added without AddItem, so each keeps its stored UpperID,
            // and items already in the list remain.
            T template = new T();
            foreach (object[] row in IdLibrary.Query(aConn, template.SelectSql(template.DefaultTable, "UpperID=@p0"), LowerIDValue))
            {
                T item = new T();
                item.Fill(row);
                item.LoadChildren(aConn);
                mItems.Add(item);
            }
        }

        internal TriResult InsertRecords(SqlConnection aConn, SqlTransaction aTxn)
        {
            // Stops at the first item that fails and returns its result; rows inserted before it
            // are not undone here. The list itself has no row.
            foreach (T item in mItems)
            {
                TriResult result = item.InsertRecord(item.DefaultTable, aConn, aTxn);
                if (result != TriResult.SUCCESS) return result;
            }
            return TriResult.SUCCESS;
        }
    }
}
