/*
 * Runs five MF list report classes through their ProcessReportData and ProcessReportDataEx entry
 * points, each over a fresh DataLib from StandIn.NewDataLib. Each test seeds result rows by
 * procedure name and runs one report. It then checks the returned data set and table names, the
 * rows, the temp tables left on the connection, and the recorded commands with their text, command
 * type and named parameters. Selection tables are expected to become temp tables of IDs, while
 * null or empty selections are dropped. The last test checks that method-name dispatch is exact
 * and that the unused entry point returns null or throws.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;
using Xunit;

namespace VMGold.Tests
{
    /// <summary>
    /// The MF list reports (mail IDs, asset allocation, activity, mailing labels, PAN letters)
    /// run as a report page calls them, against the stand-in.
    /// </summary>
    public class MFListReportsTests
    {
        /// <summary>
        /// Passes four selections in the shapes a page can send: a filled ID table, a one-row
        /// table, null, and an ID table with no rows. Only the first two may end up as temp tables.
        /// The null one only triggers a drop, and the empty one must remove the table already left
        /// on the connection.
        /// </summary>
        [Fact]
        public void GetMailDataFillsGivenSelectionsDropsTheOthersAndReadsGroupMails()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // The rows are seeded in group order 3 then 8, and the EMail assertion below expects
            // that same order back.
            StandIn.Seed("spGroupEmailGet", "GrouID,GrouName,EMail",
                3, "Shah family", "shah@example.com",
                8, "Rao HUF", "rao@example.com");
            // a distributor selection left on the connection by an earlier run
            new CommonLib(dataLib).CreateTempTable(dataLib.GetConnection(), "TempDistributor", StandIn.Ids("LookUpID", 99), "LookUpID");

            // GetMailData is the name ProcessReportDataEx dispatches on. TempDistributor is a
            // LookUpID table with no rows, which must remove the table holding ID 99 created
            // above.
            DataSet result = new GetMailIDMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "TempGrouTable", StandIn.Ids("GrouID", 3, 8),
                "TempBranches", StandIn.Ids("LookUpID", 11),
                "TempSaleChannels", null,
                "TempDistributor", StandIn.Ids("LookUpID")), "GetMailData");

            Assert.Equal("REMailIDData", result.DataSetName);
            // Assert.Single requires exactly one table, so the report adds nothing beside the
            // procedure result.
            DataTable mails = Assert.Single(result.Tables.Cast<DataTable>());
            Assert.Equal("REMailIDTable", mails.TableName);
            Assert.Equal(new object[] { "shah@example.com", "rao@example.com" }, StandIn.Column(mails, "EMail"));
            // The group and branch selections are expected as temp tables holding exactly the
            // passed IDs, in the given order.
            Assert.Equal(new[] { 3, 8 }, StandIn.TempIds(dataLib, "TempGrouTable"));
            Assert.Equal(new[] { 11 }, StandIn.TempIds(dataLib, "TempBranches"));
            // null and empty selections are dropped, so no stale IDs reach the procedure
            DataSet temps = StandIn.Connection(dataLib).TempTables;
            Assert.False(temps.Tables.Contains("TempSaleChannels"));
            Assert.False(temps.Tables.Contains("TempDistributor"));
            // Exactly one drop is recorded for the null sale-channel selection, so the report
            // issues it only once.
            Assert.Single(StandIn.Calls(dataLib, "spDropTempTable '#TempSaleChannels'"));
            // The procedure is run as plain EXECUTE text with no arguments, so the selections
            // reach it only through the temp tables on the same connection.
            Assert.Equal("EXECUTE VMGold.dbo.spGroupEmailGet", Assert.Single(StandIn.Calls(dataLib, "spGroupEmailGet")).CommandText);
        }

        /// <summary>
        /// Runs the summary and details methods on one AssetAllocationDAL. Each must send its own
        /// named parameters, and a key missing from the input must be sent as DBNull.
        /// </summary>
        [Fact]
        public void AssetAllocationSummaryAndDetailsSendTheirKeysAndNullForAbsentOnes()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spGetAssetAllocationSummary", "FundCateID,CateName,Amount",
                1, "Equity", 60000m,
                2, "Debt", 40000m);
            StandIn.Seed("spGetAssetAllocationDetails", "FundCateID,SchemeName,Amount",
                1, "Alpha Equity Fund", 60000m);
            AssetAllocationDAL report = new AssetAllocationDAL(dataLib);

            // GrouID is passed as the string "12", but the recorded call expects the integer 12,
            // so the report converts it before binding. The details call uses the key MembId, and
            // that spelling reaches the parameter name.
            DataSet summary = report.ProcessReportDataEx(StandIn.Params("GrouID", "12", "MembID", 34), "GetAssetAllocationSummary");
            DataSet details = report.ProcessReportDataEx(StandIn.Params("MembId", 34), "GetAssetAllocationDetails");

            Assert.Equal(new object[] { "Equity", "Debt" }, StandIn.Column(Assert.Single(summary.Tables.Cast<DataTable>()), "CateName"));
            Assert.Equal(new object[] { "Alpha Equity Fund" }, StandIn.Column(Assert.Single(details.Tables.Cast<DataTable>()), "SchemeName"));

            RecordedCommand summaryCall = Assert.Single(StandIn.Calls(dataLib, "spGetAssetAllocationSummary"));
            // Unlike the mail report, these run as stored-procedure commands with bound
            // parameters, so CommandText is only the qualified procedure name.
            Assert.Equal(CommandType.StoredProcedure, summaryCall.CommandType);
            Assert.Equal("VMGold.dbo.spGetAssetAllocationSummary", summaryCall.CommandText);
            Assert.Equal(12, summaryCall.Parameters["@GrouID"]);
            Assert.Equal(34, summaryCall.Parameters["@MembID"]);

            RecordedCommand detailsCall = Assert.Single(StandIn.Calls(dataLib, "spGetAssetAllocationDetails"));
            Assert.Equal("VMGold.dbo.spGetAssetAllocationDetails", detailsCall.CommandText);
            Assert.Equal(34, detailsCall.Parameters["@MembId"]);
            // FundCateID is not in the details input, yet the parameter is still sent, with
            // DBNull.Value, rather than left out.
            Assert.Equal(DBNull.Value, detailsCall.Parameters["@FundCateID"]);
        }

        /// <summary>
        /// Gives the nine activity arguments in mixed types and checks the order and types in which
        /// they are bound.
        /// </summary>
        [Fact]
        public void ActivityReportSendsItsNineArgumentsByName()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spActivityReportGet", "ActivityDate,GrouName,Activity",
                new DateTime(2010, 4, 5), "Shah family", "Review meeting");

            // GroupID is passed as a string, while Month, Year, RMID and RatingId are integers;
            // the date keys are lower case.
            DataSet result = new ActivityReportMaster(dataLib).ProcessReportData(StandIn.Params(
                "GroupID", "7", "Month", 4, "Year", 2010, "fromdate", "01-Apr-2010", "todate", "30-Apr-2010",
                "Mode", "M", "RMID", 5, "Flag", "A", "RatingId", 2));

            Assert.Equal(new object[] { "Review meeting" }, StandIn.Column(Assert.Single(result.Tables.Cast<DataTable>()), "Activity"));
            RecordedCommand call = Assert.Single(StandIn.Calls(dataLib, "spActivityReportGet"));
            Assert.Equal(CommandType.Text, call.CommandType);
            Assert.Equal("EXECUTE VMGold.dbo.spActivityReportGet @GroupId,@Month,@Year,@FromDate,@ToDate,@Mode,@RMID,@Flag,@RatingId", call.CommandText);
            // The command is EXECUTE text with placeholders, so the names array must match the
            // placeholder list position by position. The expected values show the conversions: "7"
            // becomes the integer 7, while 4, 2010, 5 and 2 are sent as the strings "4", "2010",
            // "5" and "2".
            string[] names = { "@GroupId", "@Month", "@Year", "@FromDate", "@ToDate", "@Mode", "@RMID", "@Flag", "@RatingId" };
            Assert.Equal(new object[] { 7, "4", "2010", "01-Apr-2010", "30-Apr-2010", "M", "5", "A", "2" }, names.Select(n => call.Parameters[n]).ToArray());
        }

        /// <summary>
        /// Checks that the label report builds TempCustomers from the selection and binds its three
        /// options.
        /// </summary>
        [Fact]
        public void MailingLabelListsTheSelectedCustomers()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spMailingList", "CustID,CustName,Address1,City",
                21, "A. Shah", "12 Hill Road", "Pune",
                22, "B. Rao", "4 Lake View", "Nashik");

            // IsGroupWise comes in as the string "1" and is bound as the integer 1. RepoOptType is
            // sent under the different parameter name @optSelType.
            DataSet result = new MailingLabelMaster(dataLib).ProcessReportData(StandIn.Params(
                "IsGroupWise", "1", "AddressType", 2, "RepoOptType", "C", "TempCustomers", StandIn.Ids("LookUpID", 21, 22)));

            Assert.Equal("MailingListData", result.DataSetName);
            DataTable labels = Assert.Single(result.Tables.Cast<DataTable>());
            Assert.Equal("MailingListTable", labels.TableName);
            Assert.Equal(new object[] { "Pune", "Nashik" }, StandIn.Column(labels, "City"));
            Assert.Equal(new[] { 21, 22 }, StandIn.TempIds(dataLib, "TempCustomers"));
            RecordedCommand call = Assert.Single(StandIn.Calls(dataLib, "spMailingList"));
            Assert.Equal(CommandType.StoredProcedure, call.CommandType);
            Assert.Equal("VMGold.dbo.spMailingList", call.CommandText);
            Assert.Equal(1, call.Parameters["@IsGroupWise"]);
            Assert.Equal(2, call.Parameters["@AddressType"]);
            Assert.Equal("C", call.Parameters["@optSelType"]);
        }

        /// <summary>
        /// Runs the label report twice on one connection. The first call leaves a TempCustomers
        /// table. The second call, with no parameters, must remove that table and send every option
        /// as DBNull.
        /// </summary>
        [Fact]
        public void MailingLabelWithoutOptionsSendsNullsAndDropsTheEarlierCustomers()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spMailingList", "CustID,CustName", 21, "A. Shah");
            MailingLabelMaster report = new MailingLabelMaster(dataLib);
            report.ProcessReportData(StandIn.Params("TempCustomers", StandIn.Ids("LookUpID", 21)));

            // TempCustomers is absent here, not null, and the earlier table is still expected to
            // be dropped.
            DataSet result = report.ProcessReportData(StandIn.Params());

            Assert.Equal("MailingListTable", result.Tables[0].TableName);
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempCustomers"));
            // The procedure ran once per call; Last picks the second call, whose parameters are
            // the ones checked.
            RecordedCommand call = StandIn.Calls(dataLib, "spMailingList").Last();
            Assert.All(new[] { "@IsGroupWise", "@AddressType", "@optSelType" }, n => Assert.Equal(DBNull.Value, call.Parameters[n]));
        }

        /// <summary>
        /// Folio selections arrive under the key TempFolio with a FoliID column but are expected in
        /// a temp table named TempFoliTbl.
        /// </summary>
        [Fact]
        public void PANRegistrationLetterReadsLettersForTheSelectedFolios()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPANRegiLettGet", "FoliID,InveName,PANNo",
                501, "A. Shah", "ABCPS1234K",
                502, "B. Rao", "BCDPR5678L");

            DataSet result = new PANRegistrationLetterDALMaster(dataLib).ProcessReportData(StandIn.Params(
                "TempFolio", StandIn.Ids("FoliID", 501, 502)));

            Assert.Equal("REPANRegiData", result.DataSetName);
            DataTable letters = Assert.Single(result.Tables.Cast<DataTable>());
            Assert.Equal("REPANRegiTbl", letters.TableName);
            Assert.Equal(new object[] { "ABCPS1234K", "BCDPR5678L" }, StandIn.Column(letters, "PANNo"));
            Assert.Equal(new[] { 501, 502 }, StandIn.TempIds(dataLib, "TempFoliTbl"));
            // The mixed-case "Execute" is part of the exact text expected.
            Assert.Equal("Execute VMGold.dbo.spREPANRegiLettGet", Assert.Single(StandIn.Calls(dataLib, "spREPANRegiLettGet")).CommandText);
        }

        /// <summary>
        /// With an empty folio table, the procedure must be the only command recorded, with no
        /// temp-table create or drop.
        /// </summary>
        [Fact]
        public void PANRegistrationLetterWithNoFoliosOnlyRunsTheProcedure()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPANRegiLettGet", "FoliID,InveName,PANNo", 501, "A. Shah", "ABCPS1234K");

            DataSet result = new PANRegistrationLetterDALMaster(dataLib).ProcessReportData(StandIn.Params(
                "TempFolio", StandIn.Ids("FoliID")));

            // The seeded row still comes back, so the procedure runs even when no folios are
            // selected.
            Assert.Single(result.Tables["REPANRegiTbl"].Rows);
            RecordedCommand only = Assert.Single(StandIn.Connection(dataLib).Commands);
            Assert.Equal("Execute VMGold.dbo.spREPANRegiLettGet", only.CommandText);
        }

        /// <summary>
        /// Unknown names and names that differ only in case must throw the application exception.
        /// The entry point a class does not use returns null or throws NotSupportedException.
        /// </summary>
        [Fact]
        public void MethodDispatchRejectsUnknownNamesAndLeavesTheOtherEntryAsWritten()
        {
            DataLib dataLib = StandIn.NewDataLib();

            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new GetMailIDMaster(dataLib).ProcessReportDataEx(StandIn.Params(), "GetMailIDs"));
            // method names are matched exactly
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new AssetAllocationDAL(dataLib).ProcessReportDataEx(StandIn.Params(), "getAssetAllocationSummary"));
            // AssetAllocationDAL supports only ProcessReportDataEx; its plain entry throws
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new AssetAllocationDAL(dataLib).ProcessReportData(StandIn.Params()));
            // GetMailIDMaster's plain entry and MailingLabelMaster's Ex entry return null instead
            // of throwing, even with a method name another class accepts.
            Assert.Null(new GetMailIDMaster(dataLib).ProcessReportData(StandIn.Params()));
            Assert.Null(new MailingLabelMaster(dataLib).ProcessReportDataEx(StandIn.Params(), "GetMailData"));
            // None of the five calls recorded a command, so every rejection happens before any SQL
            // is sent.
            Assert.Empty(StandIn.Connection(dataLib).Commands);
        }
    }
}
