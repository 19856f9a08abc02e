using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;
using Xunit;

namespace VMGold.Tests
{
    /// <summary>
    /// The rules of DataLib and CommonLib that every report rests on.
    /// </summary>
    public class SharedTests
    {
        [Fact]
        public void TempTableIsOnTheConnectionTheNextProcedureRunsOn()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Seeds a result set named after the procedure, with one FundID column and the single
            // value 3, which the call below must return.
            StandIn.Seed("spREGainLoss", "FundID", 3);
            CommonLib commonLib = new CommonLib(dataLib);

            // The name goes in without '#' and comes back with it, and the IDs 7 and 9 land in the
            // table's IDFld column.
            string name = commonLib.CreateTempTable(dataLib.GetConnection(), "TempCustomers", StandIn.Ids("LookUpID", 7, 9), "LookUpID");
            DataSet result = dataLib.ExecuteDataset(CommandType.StoredProcedure, "VMGold.dbo.spREGainLoss");

            Assert.Equal("#TempCustomers", name);
            Assert.Equal(new[] { 7, 9 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(3, result.Tables[0].Rows[0]["FundID"]);
            // The test expects four recorded commands before the procedure call, so the temp
            // table's setup adds exactly four commands to this connection.
            Assert.Equal(CommandType.StoredProcedure, StandIn.Connection(dataLib).Commands[4].CommandType);

            DataTable codes = new DataTable();
            codes.Columns.Add("ID", typeof(string));
            // The apostrophe shows that string IDs reach the temp table unchanged and, by the last
            // assertion, never appear in any command text.
            codes.Rows.Add("O'Neil");
            commonLib.CreateTempTable(dataLib.GetConnection(), "TempAgent", codes.DefaultView, "ID");
            Assert.Equal("O'Neil", StandIn.Connection(dataLib).TempTables.Tables["TempAgent"].Rows[0]["IDFld"]);
            Assert.DoesNotContain(StandIn.Connection(dataLib).Commands, c => c.CommandText.Contains("Neil"));
        }

        [Fact]
        public void TempTableIsRemadeEmptyAndDroppedHarmlessly()
        {
            DataLib dataLib = StandIn.NewDataLib();
            CommonLib commonLib = new CommonLib("VMGold", dataLib);
            IDbConnection connection = dataLib.GetConnection();

            // Dropping a table that does not exist yet must not throw.
            commonLib.DropTempTable(connection, "TempFolio");
            commonLib.CreateTempTable(connection, "TempFolio", StandIn.Ids("FoliID", 1), "FoliID");
            // Creating the table again with no IDs must leave it empty rather than keep the row
            // with ID 1.
            commonLib.CreateTempTable(connection, "TempFolio", StandIn.Ids("FoliID"), "FoliID");
            Assert.Empty(StandIn.TempIds(dataLib, "TempFolio"));

            commonLib.DropTempTable(connection, "TempFolio");
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempFolio"));
            // The first recorded command comes from the drop before any create, and it names the
            // database given to this CommonLib constructor.
            Assert.Equal("EXECUTE VMGold.dbo.spDropTempTable '#TempFolio'", StandIn.Connection(dataLib).Commands[0].CommandText);
        }

        [Fact]
        public void DataSourceKeySwitchesConnectionAndBack()
        {
            DataLib dataLib = StandIn.NewDataLib();
            IDbConnection appConnection = dataLib.GetConnection();
            new CommonLib(dataLib).CreateTempTable(appConnection, "TempFund", StandIn.Ids("LookUpID", 4), "LookUpID");

            // Another key gives a separate connection, and switching back returns the first
            // connection with its temp table still in place.
            dataLib.DataSourceKey = "VMGSys_OleDB";
            IDbConnection oleDbConnection = dataLib.GetConnection();
            Assert.NotSame(appConnection, oleDbConnection);
            Assert.Contains("SQLOLEDB", oleDbConnection.ConnectionString);

            dataLib.DataSourceKey = "VMGSys";
            Assert.Same(appConnection, dataLib.GetConnection());
            Assert.Equal(new[] { 4 }, StandIn.TempIds(dataLib, "TempFund"));

            dataLib.DataSourceKey = "NoSuchSource";
            // An unknown key makes GetConnection throw the library's own exception type.
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => dataLib.GetConnection());
        }

        [Fact]
        public void ClosedConnectionIsReopened()
        {
            DataLib dataLib = StandIn.NewDataLib();
            IDbConnection connection = dataLib.GetConnection();
            // After a close, GetConnection hands back the same object, opened again.
            connection.Close();

            Assert.Same(connection, dataLib.GetConnection());
            Assert.Equal(ConnectionState.Open, connection.State);
            Assert.Equal("VMGold", dataLib.DBInUse);
        }

        [Fact]
        public void SameParametersServeTwoCalls()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spFirst", "A", 1);
            StandIn.Seed("spSecond", "B", 2);
            // One parameter array serves two calls, and the second call must still see @grouID
            // with the value 5.
            IDataParameter[] parameters = { new SqlParameter("@grouID", 5) };

            dataLib.ExecuteDataset(CommandType.StoredProcedure, "spFirst", parameters);
            dataLib.ExecuteDataset(CommandType.StoredProcedure, "spSecond", parameters);

            Assert.Equal(5, StandIn.Calls(dataLib, "spSecond")[0].Parameters["@grouID"]);
        }

        [Fact]
        public void SeveralResultSetsComeBackAsTablesInOrder()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spAvailableRedemptionsGet_NEW", "FoliID", 10, 11);
            // A table named with the ".2" suffix becomes the procedure's second result set.
            StandIn.Seed("spAvailableRedemptionsGet_NEW.2", "Total", 2.5m);

            DataSet result = dataLib.ExecuteDataset(dataLib.GetConnection(), CommandType.Text, "EXECUTE VMGold.dbo.spAvailableRedemptionsGet_NEW 1");
            // GetDataTable keeps only the first result set, names it as given and returns it
            // outside any DataSet.
            DataTable first = dataLib.GetDataTable(dataLib.GetConnection(), "EXEC VMGold.dbo.spAvailableRedemptionsGet_NEW 1", "Redemptions");

            Assert.Equal(2, result.Tables.Count);
            Assert.Equal(2, result.Tables[0].Rows.Count);
            Assert.Equal(2.5m, result.Tables[1].Rows[0]["Total"]);
            Assert.Equal("Redemptions", first.TableName);
            Assert.Null(first.DataSet);
        }
    }
}
