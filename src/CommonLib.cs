/*
 * Puts lists of IDs into session #temp tables with one column, IDFld, so SQL run later on the same
 * connection can select from them, and drops those tables again. CreateTempTable first drops any
 * table of that name through the application database's spDropTempTable. It then creates the table
 * with a column type chosen from the view's ID column and inserts one parameterised row per view
 * row. All steps run on the caller's connection, so the table exists only in that session.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold
{
    /// <summary>
    /// Makes and drops the #temp tables of IDs (column IDFld) that the reports' procedures join.
    /// </summary>
    public class CommonLib
    {
        private string appDBName;
        private DataLib dataLibrary = null;

        public CommonLib(DataLib dataLib)
            : this(null, dataLib)
        {
        }

        public CommonLib(string appDBName, DataLib dataLib)
        {
            this.appDBName = appDBName;
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Resolved on first use from the database of DataLib's current connection, which the
        /// lookup opens if it is closed, then cached; an empty name counts as unset.
        /// </summary>
        private string AppDBName
        {
            get
            {
                if (this.appDBName == null || this.appDBName == "")
                {
                    this.appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                return this.appDBName;
            }
        }

        /// <summary>
        /// Drops then makes #tableName with the values of the view's idColumn in IDFld.
        /// </summary>
        /// <returns>The temp table's name as the procedures take it.</returns>
        public string CreateTempTable(IDbConnection conn, string tableName, DataView dataView, string idColumn)
        {
            DropTempTable(conn, tableName);
            Type idType = dataView.Table.Columns[idColumn].DataType;
            // Integral and decimal ID columns map to bigint, anything else to varchar(255); e.g.
            // an int LookUpID column gives IDFld bigint, a string column varchar(255).
            bool isNumber = idType == typeof(int) || idType == typeof(short) || idType == typeof(long)
                || idType == typeof(byte) || idType == typeof(decimal);
            using (IDbCommand cmd = NewCommand(conn))
            {
                cmd.CommandText = "CREATE TABLE #" + tableName + " (IDFld " + (isNumber ? "bigint" : "varchar(255)") + ")";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO #" + tableName + " (IDFld) VALUES (@IDFld)";
                foreach (DataRowView row in dataView)
                {
                    // Cleared per row so each INSERT binds exactly one @IDFld; an empty view
                    // leaves an empty table.
                    cmd.Parameters.Clear();
                    MF.DALCommonMI.AddParameter(cmd, "@IDFld", row[idColumn]);
                    cmd.ExecuteNonQuery();
                }
            }
            return "#" + tableName;
        }

        public void DropTempTable(IDbConnection conn, string tableName)
        {
            using (IDbCommand cmd = NewCommand(conn))
            {
                cmd.CommandText = "EXECUTE " + AppDBName + "." + DBSettings.DBObjectOwner + ".spDropTempTable '#" + tableName + "'";
                cmd.ExecuteNonQuery();
            }
        }

        private IDbCommand NewCommand(IDbConnection conn)
        {
            // Created through DataLib, which opens its own current connection first, then pointed
            // at conn so the statements reach the caller's session.
            IDbCommand cmd = dataLibrary.CreateCommand();
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 0;
            return cmd;
        }
    }
}
