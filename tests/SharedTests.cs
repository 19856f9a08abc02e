using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold;
using Bralerio.Shared.DataAccess;
using Xunit;

namespace VMGold.Tests
{
    public class SharedTests
    {
        [Fact]
        public void CommonLibMakesFillsAndDropsTempTable()
        {
            DataLib dataLib = StandIn.NewDataLib();
            CommonLib commonLib = new CommonLib(dataLib);
            IDbConnection connection = dataLib.GetConnection();

            Assert.Equal("#TempCustomers", commonLib.CreateTempTable(connection, "TempCustomers", StandIn.Ids("LookUpID", 7, 9), "LookUpID"));
            Assert.Equal(new[] { 7, 9 }, StandIn.TempIds(dataLib, "TempCustomers"));

            commonLib.DropTempTable(connection, "TempCustomers");
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempCustomers"));
        }
    }
}
