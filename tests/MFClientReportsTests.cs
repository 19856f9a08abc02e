/*
 * Checks the MF client report classes and DALCommon through their public entry points, using the
 * StandIn helpers, which return seeded result sets and record each command sent. Each test builds
 * a fresh DataLib, seeds rows under a procedure or command name, runs ProcessReportDataEx with a
 * method name or ProcessReportData, then checks both the returned DataSet and the recorded
 * commands. Seed takes a comma-separated column list followed by the row values laid out flat:
 * "FoliID,FundID,Gain", 4, 18, 120.5m, 6, 21, -3.25m makes two rows of three values. Id lists go
 * in as DataViews and are expected to land in # temp tables held on the connection. The DALCommon
 * tests pin the SQL text that the NAV temp-table helpers build for each overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using SqlServerStandIn;
using Xunit;

namespace VMGold.Tests
{
    /// <summary>
    /// The MF client reports (issue 4), run from their public classes against the stand-in.
    /// </summary>
    public class MFClientReportsTests
    {
        /// <summary>
        /// Single makes the test fail when no recorded command, or more than one, matches the
        /// fragment, so a passing lookup also proves the procedure ran exactly once.
        /// </summary>
        private static RecordedCommand Call(DataLib dataLib, string procedure)
        {
            return StandIn.Calls(dataLib, procedure).Single();
        }

        /// <summary>The INSERT ... SELECT that fills #TempNavUpToData, the last one sent.</summary>
        private static string NavInsert(DataLib dataLib)
        {
            // Last is needed because a DataLib can send this insert several times, as the overload
            // test does six times, and assertions must read the text of the most recent call.
            return StandIn.Calls(dataLib, "INSERT INTO #TempNavUpToData").Last().CommandText;
        }

        /// <summary>
        /// Reads the parameters of that same latest insert, so text and parameters describe one
        /// call.
        /// </summary>
        private static Dictionary<string, object> NavParameters(DataLib dataLib)
        {
            return StandIn.Calls(dataLib, "INSERT INTO #TempNavUpToData").Last().Parameters;
        }

        /// <summary>
        /// True only when the report code created that temp table on the connection; tests use it
        /// to prove that a table was or was not built.
        /// </summary>
        private static bool HasTemp(DataLib dataLib, string table)
        {
            return StandIn.Connection(dataLib).TempTables.Tables.Contains(table);
        }

        [Fact]
        public void GainLossMasterGetsComprehensiveGainLoss()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Two rows, so the Gain column assertion also checks that row order from the procedure
            // is kept.
            StandIn.Seed("uspGainLossForComprehensive_new", "FoliID,FundID,Gain", 4, 18, 120.5m, 6, 21, -3.25m);

            DataSet result = new GainLossMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "TempBranches", null, "TempSaleChannels", null, "TempDistributor", null,
                "TempCustomers", StandIn.Ids("LookUpID", 7, 9), "TempFolio", StandIn.Ids("LookUpID", 4),
                "callByMail", 0, "tranPeriodCheck", true, "TranDateUpTo", "31-Mar-2024",
                "NavUpTo", true, "NavDateUpTo", "28-Mar-2024", "IsNotRedeemed", true, "orderBy", "F"), "GetGainLossData");

            Assert.Equal(new object[] { 120.5m, -3.25m }, StandIn.Column(result.Tables["REGainLossTable"], "Gain"));
            RecordedCommand call = Call(dataLib, "uspGainLossForComprehensive_new");
            Assert.Equal(CommandType.StoredProcedure, call.CommandType);
            Assert.Equal("VMGold.dbo.uspGainLossForComprehensive_new", call.CommandText);
            // Expected as 0 here because only a customer list is given, with no group list;
            // compare the group-wise SIP case, which expects 1.
            Assert.Equal(0, call.Parameters["@isGroupWise"]);
            Assert.Equal("31-Mar-2024", call.Parameters["@tranDateUpTo"]);
            Assert.Equal("28-Mar-2024", call.Parameters["@navUpToDate"]);
            Assert.Equal(true, call.Parameters["@IsNotRedeemed"]);
            // The orderBy string arrives as a single char, so only its first character reaches
            // @sort.
            Assert.Equal('F', call.Parameters["@sort"]);
            // The ids from the LookUpID column are copied into #TempCustomers in the order given.
            Assert.Equal(new[] { 7, 9 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(new[] { 4 }, StandIn.TempIds(dataLib, "TempFolio"));
            Assert.False(HasTemp(dataLib, "TempFund"));
            Assert.True(HasTemp(dataLib, "TempNavUpToData"));
            Assert.Contains("F.MembID  IN ( SELECT IDFld FROM #TempCustomers)", NavInsert(dataLib));
            Assert.Contains("T.TranDate <= @tranDateUpTo", NavInsert(dataLib));
            Assert.Equal("31-Mar-2024", NavParameters(dataLib)["@tranDateUpTo"]);
        }

        [Theory]
        [InlineData(true, "TempNavUpToData")]
        [InlineData(false, "vwNAVLatest")]
        public void GainLossMIGetsLedgerFundPoliciesAndNavHistory(bool navUpTo, string navSource)
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREGainLossLedgerTable", "PolicyID,Gain", 1, 10.5m);
            // Two fund/policy rows; their count reappears later as @UniqueFundPolicyCount.
            StandIn.Seed("spREGainLossUniqueFundPolicyDataTable", "FundID,PolicyID", 18, 1, 21, 1);
            StandIn.Seed("spREGainLossNavHistData", "FundID,NAV", 18, 12.3456m);

            DataSet result = new GainLossMI(dataLib).ProcessReportDataEx(StandIn.Params(
                "TempCustomers", StandIn.Ids("LookUpID", 7), "callByMail", 1, "ShowLicData", false,
                "tranPeriodCheck", true, "TranDateUpTo", new DateTime(2024, 3, 31),
                "NavUpTo", navUpTo, "NavDateUpTo", "28-Mar-2024"), "GetGainLossData");

            // Tables are expected in call order: ledger, then unique fund policies, then NAV
            // history.
            Assert.Equal(new[] { "REGainLossLedgerTable", "UniqueFundPolicyData", "RENavHistData" },
                StandIn.Names(result));
            Assert.Equal(new object[] { 18, 21 }, StandIn.Column(result.Tables["UniqueFundPolicyData"], "FundID"));
            Assert.Equal(new object[] { 12.3456m }, StandIn.Column(result.Tables["RENavHistData"], "NAV"));
            RecordedCommand ledger = Call(dataLib, "spREGainLossLedgerTable");
            // The DateTime passed as TranDateUpTo reaches @TransDate as a string of day, short
            // month name and year joined by slashes, unlike GainLossMaster, which passes its
            // hyphenated string through unchanged.
            Assert.Equal("31/Mar/2024", ledger.Parameters["@TransDate"]);
            // The integer callByMail is sent to this procedure as the string "1".
            Assert.Equal("1", ledger.Parameters["@callByMail"]);
            RecordedCommand navHistory = Call(dataLib, "spREGainLossNavHistData");
            Assert.Equal(navSource, navHistory.Parameters["@navSource"]);
            // Equals the two rows seeded for UniqueFundPolicyData, so the NAV history call must
            // come after that query and reuse its row count.
            Assert.Equal(2, navHistory.Parameters["@UniqueFundPolicyCount"]);
            Assert.Equal(new[] { 7 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(navUpTo, HasTemp(dataLib, "TempNavUpToData"));
        }

        [Fact]
        public void ShortTermGainLossMasterGetsGainsWithItsTempTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREShortLongTermGains", "FoliID,STGain", 4, 310.75m);
            DataTable redemption = new DataTable();
            redemption.Columns.Add("FoliID", typeof(int));
            redemption.Columns.Add("FundID", typeof(int));
            redemption.Columns.Add("RedeemAmount", typeof(decimal));
            redemption.Rows.Add(4, 18, 2500.5m);
            redemption.Rows.Add(6, 21, 100m);

            DataSet result = new ShortTermGainLossMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "callByMail", 0, "StartDate", new DateTime(2023, 4, 1), "EndDate", new DateTime(2024, 3, 31),
                "FundCateID", 3, "TempCustomers", StandIn.Ids("LookUpID", 7, 9), "TempFunds", StandIn.Ids("LookUpID", 18),
                "TempProvisionalRedemption", redemption.DefaultView), "GetMainShortTermGLData");

            // Without TaxableLT or ChkTranDeta, exactly one table comes back, named
            // ShortTermGainLossTable.
            Assert.Equal("ShortTermGainLossTable", result.Tables.Cast<DataTable>().Single().TableName);
            Assert.Equal(new object[] { 310.75m }, StandIn.Column(result.Tables[0], "STGain"));
            RecordedCommand call = Call(dataLib, "spREShortLongTermGains");
            Assert.Equal("VMGold.dbo.spREShortLongTermGains", call.CommandText);
            Assert.Equal(0, call.Parameters["@callByMail"]);
            // DateTime start and end dates are sent as day-shortmonth-year strings joined by
            // hyphens.
            Assert.Equal("01-Apr-2023", call.Parameters["@financialStartDate"]);
            Assert.Equal("31-Mar-2024", call.Parameters["@financialEndDate"]);
            // FundCateID is passed straight through as @fundCateID.
            Assert.Equal(3, call.Parameters["@fundCateID"]);
            Assert.Equal(new[] { 7, 9 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(new[] { 18 }, StandIn.TempIds(dataLib, "TempFunds"));
            DataTable landed = StandIn.Connection(dataLib).TempTables.Tables["TempProvisionalRedemption"];
            Assert.Equal(new object[] { 4, 6 }, StandIn.Column(landed, "FoliID"));
            Assert.Equal(new object[] { 18, 21 }, StandIn.Column(landed, "FundID"));
            Assert.Equal(new object[] { 2500.5m, 100m }, StandIn.Column(landed, "RedeemAmount"));
        }

        [Fact]
        public void ShortTermGainLossTaxableLTTakesWealthProcedureAndChkTranDetaAddsTransactions()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREShortLongTermGains_Wealth", "FoliID,LTGain", 4, 90m);
            StandIn.Seed("spRETranDetaCaptGain", "TranID,Units", 501, 12.5m);

            // TempCustomers is null here, so no customer filter table is expected, while TaxableLT
            // and ChkTranDeta each change what is run.
            DataSet result = new ShortTermGainLossMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "callByMail", 1, "StartDate", new DateTime(2023, 4, 1), "EndDate", new DateTime(2024, 3, 31),
                "TempCustomers", null, "TaxableLT", true, "ChkTranDeta", true), "GetMainShortTermGLData");

            // ChkTranDeta adds a second table, RETranDetaCaptGain, after the main gains table.
            Assert.Equal(new[] { "ShortTermGainLossTable", "RETranDetaCaptGain" }, StandIn.Names(result));
            Assert.Equal(new object[] { 90m }, StandIn.Column(result.Tables[0], "LTGain"));
            Assert.Equal(new object[] { 501 }, StandIn.Column(result.Tables[1], "TranID"));
            // The fragment also matches the plain spREShortLongTermGains name, so Single passing
            // proves that TaxableLT replaced that procedure with the _Wealth one rather than
            // running both.
            Assert.Equal("VMGold.dbo.spREShortLongTermGains_Wealth", Call(dataLib, "spREShortLongTerm").CommandText);
            RecordedCommand details = Call(dataLib, "spRETranDetaCaptGain");
            // The transaction-detail call keeps callByMail as an int and reuses the financial end
            // date.
            Assert.Equal(1, details.Parameters["@callByMail"]);
            Assert.Equal("31-Mar-2024", details.Parameters["@financialEndDate"]);
        }

        [Fact]
        public void ShortTermGainLossGetsTotalInwardsAndExitLoad()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREShortLongTermInwards", "FoliID,TotalInward", 4, 15000m);
            StandIn.Seed("spGetExitLoadPerc", "ExitLoadPerc", 1.0m);
            ShortTermGainLossMaster master = new ShortTermGainLossMaster(dataLib);

            DataSet inwards = master.ProcessReportDataEx(StandIn.Params("FolioID", "4"), "GetTotalInwardData");
            DataSet exitLoad = master.ProcessReportDataEx(StandIn.Params("FundID", 18, "DayDiff", 200,
                "RedeemDate", new DateTime(2024, 3, 31), "OldFundID", null,
                "PurcDate", new DateTime(2023, 9, 13), "PurcOldFundID", 12), "GetExitLoadPerc");

            Assert.Equal(new object[] { 15000m }, StandIn.Column(inwards.Tables["RETotalInwardTable"], "TotalInward"));
            Assert.Equal(new object[] { 1.0m }, StandIn.Column(exitLoad.Tables["ExitLoadData"], "ExitLoadPerc"));
            Assert.Equal("EXECUTE VMGold.dbo.spREShortLongTermInwards 4", Call(dataLib, "spREShortLongTermInwards").CommandText);
            // The arguments run FundID, DayDiff, RedeemDate, PurcDate, then the null OldFundID as
            // 0, then PurcOldFundID 12; both dates are written with slashes and single quotes.
            Assert.Equal("EXECUTE VMGold.dbo.spGetExitLoadPerc 18,200,'31/Mar/2024','13/Sep/2023',0,12",
                Call(dataLib, "spGetExitLoadPerc").CommandText);
        }

        [Fact]
        public void ProvisionalRedemptionMasterGetsRedemptionData()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spGetProvRedemptionData", "FoliID,FundID,RedeemableUnits", 4, 18, 120.125m);

            DataSet result = new ProvisionalRedemptionMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "callByMail", 1, "StartDate", new DateTime(2023, 4, 1), "EndDate", new DateTime(2024, 3, 31),
                "ShowPartialFolioNo", 1, "TempCustomers", StandIn.Ids("LookUpID", 3)), "GetProvisionalRedemption");

            Assert.Equal(new object[] { 120.125m }, StandIn.Column(result.Tables[0], "RedeemableUnits"));
            RecordedCommand call = Call(dataLib, "spGetProvRedemptionData");
            Assert.Equal("VMGold.dbo.spGetProvRedemptionData", call.CommandText);
            // Exactly these four parameters, in this order: the customer list is used only through
            // #TempCustomers and is never a parameter.
            Assert.Equal(new[] { "@callByMail", "@financialStartDate", "@financialEndDate", "@showPartialFolioNo" }, call.Parameters.Keys);
            Assert.Equal("01-Apr-2023", call.Parameters["@financialStartDate"]);
            Assert.Equal(1, call.Parameters["@showPartialFolioNo"]);
            Assert.Equal(new[] { 3 }, StandIn.TempIds(dataLib, "TempCustomers"));
        }

        [Fact]
        public void SIPValuationMasterGetsInwardsAndSIPMaster()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spPortfolioDetailTransactions_new", "FoliID,Units", 4, 33.5m);
            StandIn.Seed("spGetSIPMaster", "SystematicID,Amount", 55, 5000m);

            DataSet result = new SIPValuationMaster(dataLib).ProcessReportDataEx(StandIn.Params(
                "IsGroupWise", 1, "NAVDateUpto", "28-Mar-2024", "TransactionDateUpto", "31-Mar-2024",
                "SystematicID", 55, "TempCustomers", StandIn.Ids("LookUpID", 2, 5)), "GetSIPValuationData");

            // The DataSet name is fixed by the report, independent of the two tables inside it.
            Assert.Equal("REPortfolioDetailData", result.DataSetName);
            Assert.Equal(new object[] { 33.5m }, StandIn.Column(result.Tables["InwardTable"], "Units"));
            Assert.Equal(new object[] { 5000m }, StandIn.Column(result.Tables["SIPMasterTable"], "Amount"));
            RecordedCommand inwards = Call(dataLib, "spPortfolioDetailTransactions_new");
            Assert.Equal(1, inwards.Parameters["@isGroupWise"]);
            Assert.Equal("28-Mar-2024", inwards.Parameters["@navDateUpto"]);
            // TransactionDateUpto is given as a string but is expected as a DateTime parameter,
            // while navDateUpto stays the string it was given.
            Assert.Equal(new DateTime(2024, 3, 31), inwards.Parameters["@transactionDateUpto"]);
            Assert.Equal(55, inwards.Parameters["@SystematicID"]);
            RecordedCommand sipMaster = Call(dataLib, "spGetSIPMaster");
            Assert.Equal(new DateTime(2024, 3, 31), sipMaster.Parameters["@transUpto"]);
            // reportBasis is not among the inputs and is expected to default to 0.
            Assert.Equal(0, sipMaster.Parameters["@reportBasis"]);
            Assert.Equal(new[] { 2, 5 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.True(HasTemp(dataLib, "TempNavUpToData"));
            // IsGroupWise 1 switches the NAV insert filter from member to group ids.
            Assert.Contains("G.GrouID  IN ( SELECT IDFld FROM #TempCustomers)", NavInsert(dataLib));
        }

        [Fact]
        public void FolioLedgerMasterChecksDatabaseAndTakesEachFolioOnce()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Two ledger rows across two folios, so the Amount column shows both rows are returned
            // in order.
            StandIn.Seed("spREFolioLedger", "FoliID,TranDate,Amount", 4, new DateTime(2023, 5, 2), 1000m, 6, new DateTime(2023, 6, 1), 250m);

            DataSet result = new FolioLedgerMaster(dataLib).ProcessReportData(StandIn.Params(
                "StartDate", "01-Apr-2023", "EndDate", "31-Mar-2024", "callByMail", 0, "tranPeriodCheck", true,
                "AppDBName", "VMGold", "TempFolio", StandIn.Ids("FoliID", 4, 4, 6),
                "NavUpTo", true, "NavDateUpTo", "28-Mar-2024", "IsNotRedeemed", false));

            Assert.Equal("folioLedgerDataSet", result.DataSetName);
            Assert.Equal(new object[] { 1000m, 250m }, StandIn.Column(result.Tables["folioLedgerTable"], "Amount"));
            // The AppDBName is looked up through DB_ID with @dbName before the ledger runs.
            Assert.Equal("VMGold", Call(dataLib, "DB_ID").Parameters["@dbName"]);
            RecordedCommand call = Call(dataLib, "spREFolioLedger");
            Assert.Equal("VMGold.dbo.spREFolioLedger", call.CommandText);
            Assert.Equal("01-Apr-2023", call.Parameters["@startDate"]);
            Assert.Equal("31-Mar-2024", call.Parameters["@endDate"]);
            Assert.Equal("28-Mar-2024", call.Parameters["@navUpToDate"]);
            Assert.Equal(false, call.Parameters["@IsNotRedeemed"]);
            Assert.Equal(new[] { 4, 6 }, StandIn.TempIds(dataLib, "TempFolio"));
            // The NAV insert for the ledger filters on folio ids via T.FoliID rather than
            // customers.
            Assert.Contains("T.FoliID IN ( SELECT IDFld FROM #TempFolio)", NavInsert(dataLib));
        }

        [Fact]
        public void FolioLedgerGroupWithoutFoliosTakesThemFromSpREFolioID()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // These rows are the folio ids returned for the group when no folio list is given.
            StandIn.Seed("spREFolioID", "FoliID", 11, 12);
            StandIn.Seed("spREFolioLedger", "FoliID", 11);

            DataSet result = new FolioLedgerMaster(dataLib).ProcessReportData(StandIn.Params(
                "StartDate", "NULL", "EndDate", "NULL", "callByMail", 1, "tranPeriodCheck", false,
                "TempGroup", StandIn.Ids("LookUpID", 3), "TempFolio", null));

            Assert.Equal(new object[] { 11 }, StandIn.Column(result.Tables["folioLedgerTable"], "FoliID"));
            // The trailing space in the fragment keeps it from matching any other command that
            // starts with this name; callByMail 1 is put inline.
            Assert.Equal("EXECUTE VMGold.dbo.spREFolioID 1", Call(dataLib, "spREFolioID ").CommandText);
            Assert.Equal(new[] { 3 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(new[] { 11, 12 }, StandIn.TempIds(dataLib, "TempFolio"));
            // A StartDate given as the text "NULL" is expected to reach @startDate as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Call(dataLib, "spREFolioLedger").Parameters["@startDate"]);
        }

        [Fact]
        public void FolioLedgerRefusesUnknownDatabase()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREFolioLedger", "FoliID", 4);

            ArgumentException refused = Assert.Throws<ArgumentException>(() => new FolioLedgerMaster(dataLib).ProcessReportData(StandIn.Params(
                "StartDate", "01-Apr-2023", "EndDate", "31-Mar-2024", "callByMail", 0, "tranPeriodCheck", true,
                "AppDBName", "Payroll", "TempFolio", StandIn.Ids("FoliID", 4))));

            Assert.Equal("Unknown database name: Payroll", refused.Message);
            // The refusal happens before any ledger call and before #TempFolio is created, so
            // nothing is left half-built.
            Assert.Empty(StandIn.Calls(dataLib, "spREFolioLedger"));
            Assert.False(HasTemp(dataLib, "TempFolio"));
        }

        /// <summary>
        /// The first result set is seeded under the bare procedure name and each further set under
        /// name plus ".n"; two sets give two named tables, four give four.
        /// </summary>
        [Theory]
        [InlineData(2, "calcAvgCostOnFIFOBasis,ELSSRedemptionsAvailableTable")]
        [InlineData(4, "calcAvgCostOnFIFOBasis,ELSSRedemptionsAvailableTable,TransTable,LastCBUnitsTable")]
        public void ELSSRedemptionsAvailableMasterNamesItsResultSets(int resultSets, string tables)
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spAvailableRedemptionsGet_NEW", "AvgCost", 21.5m);
            // Starts at 2 because set 1 is the bare-name seed above; with resultSets 2 only one
            // extra set is seeded.
            for (int i = 2; i <= resultSets; i++)
            {
                StandIn.Seed("spAvailableRedemptionsGet_NEW." + i, "FoliID,Units", i, 10m * i);
            }

            DataSet result = new ELSSRedemptionsAvailableMaster(dataLib).ProcessReportData(StandIn.Params(
                "membID", 12, "TransactionDate", "31-Mar-2024", "ShowPartialFolioNo", 1));

            Assert.Equal(tables.Split(','), StandIn.Names(result));
            Assert.Equal(new object[] { 21.5m }, StandIn.Column(result.Tables[0], "AvgCost"));
            // Set 2 is seeded with Units 10m times 2, giving 20m, which shows that the second
            // result set is named ELSSRedemptionsAvailableTable.
            Assert.Equal(new object[] { 20m }, StandIn.Column(result.Tables["ELSSRedemptionsAvailableTable"], "Units"));
            // membID and ShowPartialFolioNo appear inline, with the date in single quotes.
            Assert.Equal("EXECUTE VMGold.dbo.spAvailableRedemptionsGet_NEW 12,18,'31-Mar-2024',1",
                Call(dataLib, "spAvailableRedemptionsGet_NEW").CommandText);
        }

        [Fact]
        public void LongTermMasterForAllFundsListsAvailableRedemptions()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spAvailableRedemptionsPaging_new", "FoliID,LTUnits", 4, 75.25m);

            // fundID and folioID of 0 select the all-funds path, which runs the paging procedure
            // with ShowPartialFolioNo inline.
            DataSet result = new LongTermMaster(dataLib).ProcessReportData(StandIn.Params(
                "TransactionFrom", "01-Apr-2023", "TransactionUpTo", "31-Mar-2024", "fundID", 0, "folioID", 0,
                "TempCustomers", StandIn.Ids("LookUpID", 7), "ShowPartialFolioNo", 1, "whereClause", null));

            Assert.Equal(new object[] { 75.25m }, StandIn.Column(result.Tables["LongTermTable"], "LTUnits"));
            Assert.Equal("EXECUTE VMGold.dbo.spAvailableRedemptionsPaging_new 1", Call(dataLib, "spAvailableRedemptionsPaging_new").CommandText);
            Assert.Equal(new[] { 7 }, StandIn.TempIds(dataLib, "TempCustomers"));
        }

        [Fact]
        public void LongTermMasterForOneFundGetsAbsoluteReturn()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREFolioDetailsGet", "AbsReturn", 12.75m);

            // A non-zero fund and folio select the single-fund path instead.
            DataSet result = new LongTermMaster(dataLib).ProcessReportData(StandIn.Params(
                "TransactionFrom", "01-Apr-2023", "TransactionUpTo", "31-Mar-2024", "fundID", 18, "folioID", 4));

            Assert.Equal(1, result.Tables.Count);
            Assert.Equal(new object[] { 12.75m }, StandIn.Column(result.Tables["AbsReturnTable"], "AbsReturn"));
            // The folio id comes before the fund id in the argument list, followed by the quoted
            // up-to date.
            Assert.Equal("EXECUTE VMGold.dbo.spREFolioDetailsGet 4,18,'31-Mar-2024'", Call(dataLib, "spREFolioDetailsGet").CommandText);
            Assert.Empty(StandIn.Calls(dataLib, "spAvailableRedemptionsPaging_new"));
        }

        [Fact]
        public void DALCommonNavUpToOverloadsFilterTransactionsTheirWay()
        {
            DataLib dataLib = StandIn.NewDataLib();
            IDbConnection conn = dataLib.GetConnection();
            DALCommon dal = new DALCommon(dataLib);
            DataView ids = StandIn.Ids("LookUpID", 7);

            // The trailing true selects group-wise filtering, so the customer ids are matched
            // against G.GrouID.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "31-Mar-2024", ids, true);
            Assert.Contains("AND  G.GrouID IN ( SELECT IDFld FROM #TempCustomers)", NavInsert(dataLib));
            // Without the flag the same ids filter by member on F.MembID.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "31-Mar-2024", ids);
            Assert.Contains("AND  F.MembID  IN ( SELECT IDFld FROM #TempCustomers)", NavInsert(dataLib));
            // With no id list and no transaction date, no customer filter is written and
            // @tranDateUpTo falls back to today in dd-MMM-yyyy, invariant culture.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024");
            Assert.DoesNotContain("#TempCustomers", NavInsert(dataLib));
            Assert.Equal(DateTime.Now.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture), NavParameters(dataLib)["@tranDateUpTo"]);
            // Passing from and to dates plus ids selects a date range with a folio filter through
            // #TempFolio, and both dates go in as parameters.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "01-Apr-2023", "31-Mar-2024", StandIn.Ids("LookUpID", 4));
            Assert.Contains("T.TranDate Between @fromDate AND @toDate AND T.FoliID IN ( SELECT IDFld FROM #TempFolio)", NavInsert(dataLib));
            Assert.Equal(new object[] { "01-Apr-2023", "31-Mar-2024" }, new[] { NavParameters(dataLib)["@fromDate"], NavParameters(dataLib)["@toDate"] });
            // The NAV date is written into the UMNAV subquery as a quoted literal with slashes,
            // not as a parameter.
            Assert.Contains("MAX(NAVDATE) AS NAVDATE FROM VMGold.dbo.UMNAV WHERE NAVDATE <= '28/Mar/2024'", NavInsert(dataLib));
            // When the last argument matches the NAV date, the current NAV columns are read from
            // UMFundRetu.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "31-Mar-2024", ids, "28-Mar-2024");
            Assert.Contains("A.CurrNAVDate As NAVDATE,A.CurrNAV As NAV,C.CurrNAV as PREVNAV FROM VMGold.dbo. UMFundRetu  A", NavInsert(dataLib));
            // A different last date switches the source back to UMNAV history columns.
            dal.CreateTempNavUpToTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "31-Mar-2024", ids, "29-Mar-2024");
            Assert.Contains("A.NAVDate As NAVDATE,A.NAV As NAV,C.NAV as PREVNAV FROM VMGold.dbo. UMNAV  A", NavInsert(dataLib));

            Assert.Equal(6, StandIn.Calls(dataLib, "CREATE TABLE #TempNavUpToData").Count);
            Assert.Equal(new[] { "FUNDID", "NAVDATE", "NAV", "PREVNAV" },
                StandIn.Connection(dataLib).TempTables.Tables["TempNavUpToData"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void DALCommonPreviousNavIsTheLastNavBeforeTheNavDate()
        {
            DataLib dataLib = StandIn.NewDataLib();
            IDbConnection conn = dataLib.GetConnection();
            DALCommon dal = new DALCommon(dataLib);

            dal.CreateTempNAVTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "", "", "", null, null, false);
            // The previous NAV row B is joined on an earlier date, so B holds the latest NAV
            // before A's date.
            Assert.Contains("AS B ON A.FUNDID = B.FundId AND A.NAVDATE < B.NAVDATE", NavInsert(dataLib));
            Assert.Contains("AND A.NAVDATE = B.NAVDATE LEFT JOIN(", NavInsert(dataLib)); // a fund with no earlier NAV stays
            // The extra trailing date, matching the NAV date, switches the join to use
            // CurrNAVDate.
            dal.CreateTempNAVTable(conn, "TempNavUpToData", 0, "28-Mar-2024", "", "", "", null, null, false, "28-Mar-2024");
            Assert.Contains("AS B ON A.FUNDID = B.FundId AND A.CurrNAVDate < B.NAVDATE", NavInsert(dataLib));
            Assert.Contains("AND A.CurrNAVDate = B.NAVDATE LEFT JOIN(", NavInsert(dataLib));
        }

        [Fact]
        public void DALCommonSwitchesToOleDBAndGainLossRestoresConnection()
        {
            DataLib dataLib = StandIn.NewDataLib();
            IDbConnection sqlConnection = dataLib.GetConnection();
            DALCommon dal = new DALCommon(dataLib);
            GainLossMaster gainLoss = new GainLossMaster(dataLib);

            // When given a connection, the same object comes back and only DataSourceKey switches
            // to the OleDB key.
            Assert.Same(sqlConnection, dal.CreateOleDBConnection(sqlConnection));
            Assert.Equal("VMGSys_OleDB", dataLib.DataSourceKey);
            // RestoreConnection returns null and sets the key back to VMGSys.
            Assert.Null(gainLoss.ProcessReportDataEx(new ProcessParameters(), "RestoreConnection"));
            Assert.Equal("VMGSys", dataLib.DataSourceKey);

            // Given null, a new connection is opened with the SQLOLEDB provider, separate from the
            // SQL connection.
            IDbConnection oleDb = dal.CreateOleDBConnection(null);
            Assert.Equal("VMGSys_OleDB", dataLib.DataSourceKey);
            Assert.NotSame(sqlConnection, oleDb);
            Assert.Equal(ConnectionState.Open, oleDb.State);
            Assert.Contains("Provider=SQLOLEDB", oleDb.ConnectionString);
            // After restoring, GetConnection hands back the first SQL connection object again.
            gainLoss.ProcessReportDataEx(new ProcessParameters(), "RestoreConnection");
            Assert.Same(sqlConnection, dataLib.GetConnection());
        }

        [Fact]
        public void UnknownMethodNameRaisesAppServicesException()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Each of these five report classes is checked against the same unknown method name.
            IProcessReportDataEx[] reports =
            {
                new GainLossMaster(dataLib), new GainLossMI(dataLib), new ShortTermGainLossMaster(dataLib),
                new ProvisionalRedemptionMaster(dataLib), new SIPValuationMaster(dataLib)
            };

            foreach (IProcessReportDataEx report in reports)
            {
                // Each class is expected to raise the AppServices Exception type, not a general
                // one, for a method name it does not handle.
                Bralerio.AppServices.Exception.Exception error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(
                    () => report.ProcessReportDataEx(new ProcessParameters(), "GetEverything"));
                Assert.StartsWith("Parameter missing or invalid", error.Message);
            }
        }
    }
}
