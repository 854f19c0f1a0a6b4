using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using NLog;

namespace IdLibrary
{
    /// <summary>
    /// Result of a database or file operation.
    /// </summary>
    public enum TriResult : int { SUCCESS, NOT_FOUND, SQL_ERROR };

    /// <summary>
    /// Opens database connections and runs the SQL of the item classes.
    /// </summary>
    public static class IdLibrary
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // settings of the last OpenDbConnection, used by the item methods that take no connection
        private static string sDataSource;
        private static string sDbName;
        private static string sUserId;
        private static string sPassword;

        /// <summary>
        /// Returns an open connection, or null when it can't be opened.
        /// </summary>
        public static SqlConnection OpenDbConnection(string aDataSource, string aDbName, string aUserId, string aPassword)
        {
            sDataSource = aDataSource;
            sDbName = aDbName;
            sUserId = aUserId;
            sPassword = aPassword;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = aDataSource;
            builder.InitialCatalog = aDbName;
            builder.UserID = aUserId;
            builder.Password = aPassword;
            SqlConnection conn = new SqlConnection(builder.ConnectionString);
            try
            {
                conn.Open();
                return conn;
            }
            catch (Exception ex)
            {
                logger.Error("OpenDbConnection: '" + aDataSource + "', '" + aDbName + "' got ex: " + ex);
                conn.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Opens a connection with the data source of the last OpenDbConnection.
        /// </summary>
        internal static SqlConnection OpenDbConnection(string aDbName, string aUserId, string aPassword)
        {
            return OpenDbConnection(sDataSource, aDbName ?? sDbName, aUserId ?? sUserId, aPassword ?? sPassword);
        }

        public static bool AnyIdError(TriResult aResult)
        {
            return aResult != TriResult.SUCCESS;
        }

        /// <summary>
        /// Runs the action, turning an exception into SQL_ERROR.
        /// </summary>
        internal static TriResult Run(string aTitle, Func<TriResult> aAction)
        {
            try
            {
                return aAction();
            }
            catch (Exception ex)
            {
                logger.Error(aTitle + ": got ex: " + ex);
                return TriResult.SQL_ERROR;
            }
        }

        /// <summary>
        /// Builds a command whose values are the parameters @p0, @p1, ...
        /// </summary>
        private static SqlCommand Command(SqlConnection aConn, SqlTransaction aTxn, string aSql, object[] aArgs)
        {
            SqlCommand cmd = new SqlCommand(aSql, aConn, aTxn);
            for (int i = 0; i < aArgs.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, aArgs[i]);
            return cmd;
        }

        internal static int Execute(SqlConnection aConn, SqlTransaction aTxn, string aSql, params object[] aArgs)
        {
            using (SqlCommand cmd = Command(aConn, aTxn, aSql, aArgs))
                return cmd.ExecuteNonQuery();
        }

        internal static List<object[]> Query(SqlConnection aConn, string aSql, params object[] aArgs)
        {
            List<object[]> rows = new List<object[]>();
            using (SqlCommand cmd = Command(aConn, null, aSql, aArgs))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
