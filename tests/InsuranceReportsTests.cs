/*
 * Runs each insurance MI report class against a DataLib from StandIn, after seeding canned rows
 * under each procedure name the report is expected to call. Each test then checks three things:
 * the returned DataSet's name and table order, the exact EXECUTE text sent for each procedure, and
 * the ids the report loaded into its '#Temp…' tables. Across these reports, a chosen selection
 * view is passed as a temp-table name and an unchosen or empty one as ''. Policy-status rules
 * arrive as quoted comma lists. Every test builds its own DataLib, so commands and temp tables
 * from one test never reach another's assertions.
 */
using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Xunit;

namespace VMGold.Tests
{
    /// <summary>
    /// Each fact below pairs seeded procedures with one report and reads back what the report sent
    /// and returned.
    /// </summary>
    public class InsuranceReportsTests
    {
        /// <summary>The one command that ran this procedure.</summary>
        private static string Sent(DataLib dataLib, string procedure)
        {
            // The leading dot and trailing space stop a name such as spREPolicyFactSheet from also
            // matching spREPolicyFactSheetRider. Assert.Single fails the test if the procedure ran
            // zero times or more than once.
            return Assert.Single(StandIn.Calls(dataLib, "." + procedure + " ")).CommandText;
        }

        /// <summary>The six selection views of the MI pages, none chosen, then the given values.</summary>
        private static ProcessParameters WithViews(params object[] nameValues)
        {
            // All six views start as null. The pairs added below come later, and the expected
            // commands show that the report uses the added value for a view named again.
            ProcessParameters parameters = StandIn.Params("TempAgencyTable", null, "TempBranchTable", null, "TempSaleChnlTable", null,
                "TempInsurerTable", null, "TempCustomerGroupTable", null, "TempPolicyHolderTable", null);
            // Arguments are read as name, value pairs. An odd count throws on the missing value,
            // and a non-string name throws on the cast.
            for (int i = 0; i < nameValues.Length; i += 2) parameters.Add((string)nameValues[i], nameValues[i + 1]);
            return parameters;
        }

        /// <summary>Seeds each procedure with one row whose Source names it.</summary>
        private static void SeedEach(params string[] procedures)
        {
            // Every seeded row has PoliKey 11 and its own procedure name as Source, so a returned
            // table can be traced to the procedure that filled it.
            foreach (string procedure in procedures) StandIn.Seed(procedure, "PoliKey,Source", 11, procedure);
        }

        [Fact]
        public void PolicyFactSheetMIReturnsItsFourteenTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            string[] procedures = { "spREPolicyFactSheet", "spREPolicyFactSheetComboDeta", "spREPolicyFactSheetOfficeTel", "spREPolicyFactSheetResiTel",
                "spREPolicyFactSheetAddiInfo", "spREPolicyFactSheetRider", "spREPolicyFactSheetCashFlow", "spREPolicyFactSheetAnnuity",
                "spREPolicyFactSheetPremDepo", "spREPolicyFactSheetULIPTrans", "spREPolicyFactSheetFundLedger", "spRENavHistData" };
            SeedEach(procedures);
            // Fund ids 301 and 302 are expected to come back as the contents of TempFundIdTable,
            // which the NAV history call reads.
            StandIn.Seed("spREPolicyFactSheetUniqueFund", "FundID,FundName", 301, "Growth", 302, "Debt");

            // The Ids helpers use the column names the report reads, which differ in case and
            // spelling (LookUpID, LookupId, GrouID, LookUpId). The customer selection is an empty
            // list, not null.
            DataSet data = new PolicyFactSheetMI(dataLib).ProcessReportData(StandIn.Params(
                "TempAgencyTable", StandIn.Ids("LookUpID", 3), "TempBranchTable", null, "TempSaleChnlTable", null, "TempInsurerTable", null,
                "TempPolicyTable", StandIn.Ids("LookupId", 11, 12), "TempGroupTable", StandIn.Ids("GrouID", 5), "TempCustomerTable", StandIn.Ids("LookUpId")));

            Assert.Equal(new[] { "PolicyData", "AllModesData", "CustOffiAddrTeleTable", "CustResiAddrTeleTable", "AddiInfoData", "RiderData", "CashFlowData",
                "AnnuityData", "PremDepoData", "VMProMIFundMapp", "UlipTransData", "UniqueFundIDData", "REFundLedgerTable", "RENavHistData" }, StandIn.Names(data));
            // Drops the two tables no seeded procedure fills. The Source of each remaining table
            // must match the procedure in the same position, so a swapped table order fails here.
            Assert.Equal(procedures, StandIn.Names(data).Where(n => n != "VMProMIFundMapp" && n != "UniqueFundIDData")
                .Select(n => (string)data.Tables[n].Rows[0]["Source"]).ToArray());
            Assert.Equal(new object[] { "Growth", "Debt" }, StandIn.Column(data.Tables["UniqueFundIDData"], "FundName"));
            // The mapping table comes back with no rows.
            Assert.Equal(0, data.Tables["VMProMIFundMapp"].Rows.Count);

            // Agency, group and policy were chosen, so they appear as temp-table names. Group data
            // passed as TempGroupTable travels as '#TempGrouTable'. The other views, and the empty
            // customer list, go as ''.
            const string selection = "'#TempAgencyTable','','','#TempGrouTable','','','#TempPolicyTable'";
            // Equality here is exact, including the two spaces after the procedure name.
            Assert.Equal("EXECUTE VMGold.dbo.spREPolicyFactSheet  " + selection, Sent(dataLib, "spREPolicyFactSheet"));
            Assert.EndsWith(selection, Sent(dataLib, "spREPolicyFactSheetFundLedger"));
            // The residential telephone call takes only two arguments: the group table and ''.
            Assert.EndsWith("spREPolicyFactSheetResiTel  '#TempGrouTable',''", Sent(dataLib, "spREPolicyFactSheetResiTel"));
            Assert.EndsWith("spRENavHistData '#TempFundIdTable'", Sent(dataLib, "spRENavHistData"));
            Assert.Equal(new[] { 3 }, StandIn.TempIds(dataLib, "TempAgencyTable"));
            Assert.Equal(new[] { 11, 12 }, StandIn.TempIds(dataLib, "TempPolicyTable"));
            Assert.Equal(new[] { 301, 302 }, StandIn.TempIds(dataLib, "TempFundIdTable"));
            // An empty id list leaves no temp table behind.
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempCustomerTable"));
        }

        [Theory]
        [InlineData(true, "5,6,7")]
        [InlineData(false, "5,6,7,8")]
        public void PolicyCurrentStatusMIAsksForTheMembersPolicies(bool recordOnly, string statuses)
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spLifeInsuranceCRMCashFlowData", "PoliNo,PoliStat", "P-1", "In force", "P-2", "Paid up");

            // The apostrophe in FilterBy checks quoting: it must reach the command doubled, as
            // 'O''Neil'.
            DataSet data = new PolicyCurrentStatusMI(dataLib).ProcessReportData(
                StandIn.Params("GroupID", 5, "MembID", 9, "FilterBy", "O'Neil", "RecordOnly", recordOnly));

            Assert.Equal("REPolicyStatusDataSet", data.DataSetName);
            Assert.Equal(new[] { "PolicyStatusData" }, StandIn.Names(data));
            Assert.Equal(new object[] { "In force", "Paid up" }, StandIn.Column(data.Tables[0], "PoliStat"));
            // GroupID and MembID go unquoted, while the filter and the status list are quoted.
            Assert.Equal("EXECUTE VMGold.dbo.spLifeInsuranceCRMCashFlowData 5,9,'O''Neil','" + statuses + "'",
                Sent(dataLib, "spLifeInsuranceCRMCashFlowData"));
        }

        [Fact]
        public void PremiumCalendarMIRunsTheCalendarOverTheSelection()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPremiumCalenderData", "PoliNo,DueMonth,Premium", "P-1", 4, 1200.5m, "P-2", 7, 800m);

            // IncludeRecord true and IncludeLapsed false give '3,5,6,7,4': 8 is dropped and 4 is
            // kept at the end.
            DataSet data = new PremiumCalendarMI(dataLib).ProcessReportData(WithViews("IncludeRecord", true, "IncludeLapsed", false, "FinancialYear", 2024,
                "TempBranchTable", StandIn.Ids("LookUpID", 2), "TempInsurerTable", StandIn.Ids("LookUpID", 4),
                "TempCustomerGroupTable", StandIn.Ids("GrouID", 5), "TempPolicyHolderTable", StandIn.Ids("LookUpId", 21, 22)));

            Assert.Equal("REpremCalenDataSet", data.DataSetName);
            Assert.Equal(new[] { "PremCalenData" }, StandIn.Names(data));
            Assert.Equal(new object[] { 1200.5m, 800m }, StandIn.Column(data.Tables[0], "Premium"));
            // Branch travels as '#TempSaleChnlBranchTable', policy holder as '#TempCustomerTable'
            // and customer group as '#TempGrouTable'. The financial year closes the list unquoted.
            Assert.Equal("EXECUTE VMGold.dbo.spREPremiumCalenderData '','#TempSaleChnlBranchTable','','#TempGrouTable','#TempCustomerTable','#TempInsurerTable','3,5,6,7,4',2024",
                Sent(dataLib, "spREPremiumCalenderData"));
            // Policy-holder ids land in TempCustomerTable, not in a table named after the view.
            Assert.Equal(new[] { 21, 22 }, StandIn.TempIds(dataLib, "TempCustomerTable"));
            Assert.Equal(new[] { 5 }, StandIn.TempIds(dataLib, "TempGrouTable"));
            // Agency was left null, so no agency temp table is made.
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempAgencyTable"));
        }

        // IncludeRecord leaves out status 8 (record only), IncludeLapsed leaves out status 4 (lapsed).
        [Theory]
        [InlineData(true, true, "3,5,6,7")]
        [InlineData(false, true, "3,5,6,7,8")]
        [InlineData(false, false, "3,5,6,7,8,4")]
        public void PremiumCalendarMIStatusListFollowsIncludeRecordAndIncludeLapsed(bool includeRecord, bool includeLapsed, string statuses)
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPremiumCalenderData", "PoliNo", "P-1");

            // All six views stay null, so only the two flags and the year vary between cases.
            new PremiumCalendarMI(dataLib).ProcessReportData(WithViews("IncludeRecord", includeRecord, "IncludeLapsed", includeLapsed, "FinancialYear", 2023));

            // Worked case: both flags false keeps 8 and appends 4, giving '3,5,6,7,8,4' ahead of
            // the unquoted 2023.
            Assert.EndsWith("'','','','','','','" + statuses + "',2023", Sent(dataLib, "spREPremiumCalenderData"));
        }

        [Fact]
        public void CashFlowChartMIWithoutCurrentFinYrSummaryReturnsDetailsAndPortfolio()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spRECashFlowChartData", "PoliNo,DueDate,Amount", "P-1", new DateTime(2024, 5, 1), 5000m);
            StandIn.Seed("spLifeInsurencePortFolioData", "PoliNo,SumAssured", "P-1", 250000m);

            DataSet data = new CashFlowChartMI(dataLib).ProcessReportData(WithViews("RecordOnly", false,
                "StartDate", new DateTime(2024, 4, 1), "EndDate", new DateTime(2025, 3, 31),
                "TempAgencyTable", StandIn.Ids("LookUpID", 3), "TempCustomerGroupTable", StandIn.Ids("GrouID", 5)));

            Assert.Equal("RECashFlowChartDataSet", data.DataSetName);
            Assert.Equal(new[] { "CashFlowDetails", "OutputData" }, StandIn.Names(data));
            Assert.Equal(5000m, data.Tables["CashFlowDetails"].Rows[0]["Amount"]);
            Assert.Equal(250000m, data.Tables["OutputData"].Rows[0]["SumAssured"]);
            // Dates are written as dd/MMM/yyyy, so 1 April 2024 becomes '01/Apr/2024'. RecordOnly
            // false adds status 8, and the flag itself closes the call unquoted as False.
            Assert.Equal("EXECUTE VMGold.dbo.spRECashFlowChartData '#TempAgencyTable','','','#TempGrouTable','','','01/Apr/2024','31/Mar/2025','5,6,7,8',False",
                Sent(dataLib, "spRECashFlowChartData"));
            // The portfolio call takes fewer view slots than the chart call but the same status
            // list.
            Assert.Equal("EXECUTE VMGold.dbo.spLifeInsurencePortFolioData '#TempAgencyTable','','#TempGrouTable','','','5,6,7,8'",
                Sent(dataLib, "spLifeInsurencePortFolioData"));
            // Without the summary flag, no command names the summary procedure.
            Assert.Empty(StandIn.Calls(dataLib, "SpGetCashFlowSummary"));
            Assert.Equal(new[] { 3 }, StandIn.TempIds(dataLib, "TempAgencyTable"));
        }

        // The summary sums Band1..Band6 per group; the chart gets a zero row for each band 1..5 a group lacks,
        // even when another group has that band (the mended filter).
        [Fact]
        public void CashFlowChartMICurrentFinYrSummarySumsBandsAndFillsEachGroupsMissingBands()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spRECashFlowChartData", "PoliNo", "P-1");
            StandIn.Seed("spLifeInsurencePortFolioData", "PoliNo", "P-1");
            // Group 1 has two rows, so its bands must be added together. Group 2 has one row,
            // which passes through unchanged.
            StandIn.Seed("SpGetCashFlowSummary", "GrouID,Band1,Band2,Band3,Band4,Band5,Band6",
                1, 100m, 10m, 0m, 0m, 0m, 1m,
                1, 50m, 5m, 0m, 0m, 0m, 2m,
                2, 7m, 0m, 0m, 4m, 0m, 0m);
            // Group 1 has chart bands 1 to 3, and group 2 has bands 1 and 4. Five zero rows should
            // therefore be added.
            StandIn.Seed("SpGetSummaryChartData", "GrouID,BandNo,Band,Amount",
                1, 1, "FY1", 150m, 1, 2, "FY2", 15m, 1, 3, "FY3", 1m,
                2, 1, "FY1", 7m, 2, 4, "3 to 5 Years", 4m);

            // Empty StartDate and EndDate strings are passed through as '' rather than formatted.
            DataSet data = new CashFlowChartMI(dataLib).ProcessReportData(WithViews("RecordOnly", true, "ShowCurrentFinYrSumOnly", true,
                "StartDate", "", "EndDate", ""));

            Assert.Equal(new[] { "CashFlowDetails", "OutputData", "CashFlowSummary", "CFSummary" }, StandIn.Names(data));
            // RecordOnly true shortens the list to '5,6,7', and the flag goes as True.
            Assert.EndsWith("'','','5,6,7',True", Sent(dataLib, "spRECashFlowChartData"));
            // The chart procedure gets six '' view slots and then the status list.
            Assert.EndsWith("SpGetSummaryChartData '','','','','','','5,6,7'", Sent(dataLib, "SpGetSummaryChartData"));

            DataTable summary = data.Tables["CashFlowSummary"];
            Assert.Equal(new object[] { 1, 2 }, StandIn.Column(summary, "GrouID"));
            // Group 1 Band1 is 100 + 50 = 150, and group 2 keeps its single 7.
            Assert.Equal(new object[] { 150m, 7m }, StandIn.Column(summary, "Band1"));
            Assert.Equal(new object[] { 15m, 0m }, StandIn.Column(summary, "Band2"));
            Assert.Equal(new object[] { 0m, 4m }, StandIn.Column(summary, "Band4"));
            // Group 1 Band6 is 1 + 2 = 3.
            Assert.Equal(new object[] { 3m, 0m }, StandIn.Column(summary, "Band6"));

            // Sorting by group and band makes the check independent of where the report places its
            // added rows.
            DataRow[] chart = data.Tables["CFSummary"].Select("", "GrouID, BandNo");
            // The five seeded rows plus five zero rows: group 1 lacks bands 4 and 5, and group 2
            // lacks 2, 3 and 5.
            Assert.Equal(new[] { "1:1:150", "1:2:15", "1:3:1", "1:4:0", "1:5:0", "2:1:7", "2:2:0", "2:3:0", "2:4:4", "2:5:0" },
                chart.Select(r => r["GrouID"] + ":" + r["BandNo"] + ":" + Convert.ToInt32(r["Amount"])).ToArray());
            DataRow filler = chart.Single(r => (int)r["GrouID"] == 2 && (int)r["BandNo"] == 2);
            // Only the start of the added label is checked, up to the space after FY2.
            Assert.StartsWith("FY2 ", (string)filler["Band"]);
            // An added band-5 row is labelled starting with "5 to 10 Years ".
            Assert.StartsWith("5 to 10 Years ", (string)chart.Single(r => (int)r["GrouID"] == 1 && (int)r["BandNo"] == 5)["Band"]);
        }

        [Fact]
        public void CashFlowDueMIPagesTheDueListAndWritesTheIntimationParagraphsBack()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Only the third row matches the IntiID 8 and Type 'F' that the query below names, and
            // its texts are the expected paragraphs.
            StandIn.Seed("UXIntiMast", "IntiID,Type,Introduction,Conclusion",
                3, "F", "Other letter", "Other end", 8, "L", "Label text", "Label end", 8, "F", "Dear client,", "With regards");
            StandIn.Seed("GetCashFlowData", "PoliNo,DueDate,Premium", "P-1", new DateTime(2024, 6, 1), 1200m, "P-2", new DateTime(2024, 9, 1), 800m);
            // IsIntimation is true and both paragraphs are empty, so the report must look them up.
            // The selected statuses 5 and 6 go to a temp table, not into the status slot.
            ProcessParameters parameters = WithViews("StartDate", new DateTime(2024, 4, 1), "EndDate", new DateTime(2025, 3, 31),
                "PageIndex", 2, "PageSize", 25, "WhereClauseCF", "PoliStat = 'A'", "TempPolicyHolderTable", StandIn.Ids("LookUpId", 21),
                "TempPolicyStatusTable", StandIn.Ids("LookUpID", 5, 6), "TempPolicyNumber", StandIn.Ids("LookUpID", 77),
                "IsIntimation", true, "ParagraphBefore", "", "ParagraphAfter", "");

            // The same parameters object is kept, because the report writes the looked-up
            // paragraphs back into it.
            DataSet data = new CashFlowDueMI(dataLib).ProcessReportData(parameters);

            Assert.Equal(new[] { "RECashFlowDueData" }, StandIn.Names(data));
            Assert.Equal(new object[] { "P-1", "P-2" }, StandIn.Column(data.Tables[0], "PoliNo"));
            Assert.Equal("Dear client,", parameters.Item("ParagraphBefore").Value);
            Assert.Equal("With regards", parameters.Item("ParagraphAfter").Value);
            Assert.Contains("From VMGold.dbo.UXIntiMast Where IntiID = 8 and Type = 'F'", Assert.Single(StandIn.Calls(dataLib, "UXIntiMast")).CommandText);
            // PageIndex and PageSize are sent quoted as '2' and '25'. The quotes in the where
            // clause are doubled, so PoliStat = 'A' becomes 'PoliStat = ''A'''. The status slot
            // stays '5,6,7,8' whatever was selected.
            Assert.Equal("EXECUTE VMGold.dbo.GetCashFlowData '','','','','#TempCustomerTable','','#TempPolicyNumber','5,6,7,8','01/Apr/2024','31/Mar/2025','2','25','PoliStat = ''A'''",
                Sent(dataLib, "GetCashFlowData"));
            Assert.Equal(new[] { 77 }, StandIn.TempIds(dataLib, "TempPolicyNumber"));
            // The status selection lands in a temp table named TempPolicyStatus.
            Assert.Equal(new[] { 5, 6 }, StandIn.TempIds(dataLib, "TempPolicyStatus"));
        }

        [Fact]
        public void ComprehensiveChartMIRunsItsFiveSectionsOverThePolicyStatuses()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // spREUniqueFundIDGet is seeded as well, so the fund lookup finds rows if the report
            // calls it.
            SeedEach("spREComprehensiveChartData", "spREComprehensiveChartCashFlowData", "spREComprehensiveChartRiderDetails",
                "spREComprehensiveChartPremCalData", "spREComprehensiveChartFundValuation", "spREUniqueFundIDGet");

            // Here TempPolicyStatus is sent as an inline list. StartDate and EndDate are strings
            // and are expected to appear verbatim.
            DataSet data = new ComprehensiveChartMI(dataLib).ProcessReportData(WithViews("TempSaleChnlTable", StandIn.Ids("LookUpID", 8),
                "TempCustomerGroupTable", StandIn.Ids("GrouID", 5), "CashFlowDate", new DateTime(2024, 6, 30),
                "TempPolicyStatus", StandIn.Ids("LookUpID", 5, 6), "CallFrom", "PremCal", "StartDate", "01-Apr-2024", "EndDate", "31-Mar-2025"));

            Assert.Equal("RECompreChartDataSet", data.DataSetName);
            // The sixth table, MembGrouMapp, is not filled from the seeded procedures, so only the
            // first five are traced by Source.
            Assert.Equal(new[] { "outputData", "CashFlowData", "RiderDetails", "PremiumCalendarData", "REFundValuationData", "MembGrouMapp" }, StandIn.Names(data));
            Assert.Equal(new object[] { "spREComprehensiveChartData", "spREComprehensiveChartCashFlowData", "spREComprehensiveChartRiderDetails",
                "spREComprehensiveChartPremCalData", "spREComprehensiveChartFundValuation" }, StandIn.Names(data).Take(5).Select(n => data.Tables[n].Rows[0]["Source"]).ToArray());
            // The sales-channel selection travels as '#TempSalesChannelTable', not under the
            // view's own name.
            Assert.Equal("EXECUTE VMGold.dbo.spREComprehensiveChartData '','#TempSalesChannelTable','','#TempGrouTable','','','5,6'",
                Sent(dataLib, "spREComprehensiveChartData"));
            // The cash-flow date is formatted dd/MMM/yyyy, so 30 June 2024 becomes '30/Jun/2024'.
            Assert.EndsWith("'5,6','30/Jun/2024'", Sent(dataLib, "spREComprehensiveChartCashFlowData"));
            Assert.EndsWith("'5,6','PremCal','01-Apr-2024','31-Mar-2025'", Sent(dataLib, "spREComprehensiveChartPremCalData"));
            // Fund valuation gets the six view slots and no status list.
            Assert.EndsWith("spREComprehensiveChartFundValuation '','#TempSalesChannelTable','','#TempGrouTable','',''", Sent(dataLib, "spREComprehensiveChartFundValuation"));
            Assert.Equal(new[] { 8 }, StandIn.TempIds(dataLib, "TempSalesChannelTable"));
        }

        [Fact]
        public void ComprehensiveChartMIWithoutStatusSelectionTakesStatusesOneToSeven()
        {
            DataLib dataLib = StandIn.NewDataLib();
            SeedEach("spREComprehensiveChartData", "spREComprehensiveChartCashFlowData", "spREComprehensiveChartRiderDetails",
                "spREComprehensiveChartPremCalData", "spREComprehensiveChartFundValuation", "spREUniqueFundIDGet");

            new ComprehensiveChartMI(dataLib).ProcessReportData(WithViews("CashFlowDate", new DateTime(2024, 6, 30), "TempPolicyStatus", null));

            // With TempPolicyStatus null, the status list becomes '1,2,3,4,5,6,7'.
            Assert.EndsWith("'','','','','','','1,2,3,4,5,6,7'", Sent(dataLib, "spREComprehensiveChartRiderDetails"));
            // CallFrom, StartDate and EndDate were never given, and each goes as ''.
            Assert.EndsWith("'1,2,3,4,5,6,7','','',''", Sent(dataLib, "spREComprehensiveChartPremCalData"));
        }

        [Fact]
        public void InsurerUlipFundValuationMIValuesThePoliciesFoundAndTheirFundsNavs()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // The PoliKey values 11 and 12 here are expected to fill TempPolicyTable, which the
            // next two procedures read.
            StandIn.Seed("spREFundValuation", "PoliKey,PoliNo,CustName", 11, "P-11", "Asha", 12, "P-12", "Ravi");
            StandIn.Seed("spREFundValuationData", "PoliKey,FundID,Units", 11, 301, 10.5m, 12, 302, 4m);
            // The fund list feeds TempFundIdTable, which the NAV history call then reads.
            StandIn.Seed("spREUniqueFundIDGet", "FundID", 301, 302);
            StandIn.Seed("spRENavHistData", "FundID,NavDate,Nav", 301, new DateTime(2024, 3, 28), 21.5m);

            DataSet data = new InsurerUlipFundValuationMI(dataLib).ProcessReportData(StandIn.Params("TempCustomerGroupTable", StandIn.Ids("GrouID", 5),
                "TempCustomerTable", null, "TempInsurerTable", StandIn.Ids("LookUpID", 4), "TempAgencyTable", null, "TempBranchTable", null, "TempSaleChnlTable", null));

            Assert.Equal("FundValuationDataSet", data.DataSetName);
            Assert.Equal(new[] { "REFundValCustomerData", "REFundValuationData", "RENavHistData" }, StandIn.Names(data));
            Assert.Equal(new object[] { "Asha", "Ravi" }, StandIn.Column(data.Tables["REFundValCustomerData"], "CustName"));
            Assert.Equal(new object[] { 10.5m, 4m }, StandIn.Column(data.Tables["REFundValuationData"], "Units"));
            Assert.Equal(21.5m, data.Tables["RENavHistData"].Rows[0]["Nav"]);
            // Only group and insurer were chosen, so every other view slot is ''.
            Assert.Equal("EXECUTE VMGold.dbo.spREFundValuation '','','','#TempGrouTable','','#TempInsurerTable'", Sent(dataLib, "spREFundValuation"));
            Assert.EndsWith("spREFundValuationData '#TempPolicyTable'", Sent(dataLib, "spREFundValuationData"));
            Assert.EndsWith("spREUniqueFundIDGet '#TempPolicyTable'", Sent(dataLib, "spREUniqueFundIDGet"));
            Assert.EndsWith("spRENavHistData '#TempFundIdTable'", Sent(dataLib, "spRENavHistData"));
            Assert.Equal(new[] { 11, 12 }, StandIn.TempIds(dataLib, "TempPolicyTable"));
            Assert.Equal(new[] { 301, 302 }, StandIn.TempIds(dataLib, "TempFundIdTable"));
        }

        [Fact]
        public void InsurerUlipFundValuationMIWithNoFundHoldingsSkipsTheNavHistory()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREFundValuation", "PoliKey,PoliNo", 11, "P-11");
            // Columns are given with no rows. An empty holdings result must stop the fund lookup
            // and the NAV history.
            StandIn.Seed("spREFundValuationData", "PoliKey,FundID");

            DataSet data = new InsurerUlipFundValuationMI(dataLib).ProcessReportData(StandIn.Params("TempCustomerGroupTable", null,
                "TempCustomerTable", null, "TempInsurerTable", null, "TempAgencyTable", null, "TempBranchTable", null, "TempSaleChnlTable", null));

            Assert.Equal(new[] { "REFundValCustomerData", "REFundValuationData" }, StandIn.Names(data));
            Assert.Empty(StandIn.Calls(dataLib, "spREUniqueFundIDGet"));
            Assert.Empty(StandIn.Calls(dataLib, "spRENavHistData"));
        }

        [Fact]
        public void InsurerUlipFundLedgerMIReturnsTheLedgerAndNavHistoryOfItsFunds()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Both ledger rows belong to policy 11 but to two different funds.
            StandIn.Seed("spREFundLedger", "PoliKey,FundID,TranDate,Units", 11, 301, new DateTime(2024, 5, 2), 12.25m, 11, 302, new DateTime(2024, 8, 2), 3m);
            StandIn.Seed("spREUniqueFundIDGet", "FundID", 301, 302);
            StandIn.Seed("spRENavHistData", "FundID,NavDate,Nav", 301, new DateTime(2024, 5, 2), 19.75m);

            DataSet data = new InsurerUlipFundLedgerMI(dataLib).ProcessReportData(StandIn.Params("TempPolicyTable", StandIn.Ids("LookupId", 11),
                "TempAgencyTable", null, "TempBranchTable", StandIn.Ids("LookUpID", 2), "TempSaleChnlTable", StandIn.Ids("LookUpID", 8),
                "TempInsurerTable", null, "TempPolicyHolderTable", StandIn.Ids("LookUpId", 21),
                "FromDate", new DateTime(2024, 4, 1), "ToDate", new DateTime(2025, 3, 31)));

            Assert.Equal("InsuUlipFundLedgerDataSet", data.DataSetName);
            Assert.Equal(new[] { "REFundLedgerTable", "RENavHistData" }, StandIn.Names(data));
            Assert.Equal(new object[] { 12.25m, 3m }, StandIn.Column(data.Tables["REFundLedgerTable"], "Units"));
            Assert.Equal(19.75m, data.Tables["RENavHistData"].Rows[0]["Nav"]);
            // Branch goes as '#TempSaleChnlBranchTable', sales channel as '#TempSalesChannelTable'
            // and policy holder as '#TempCustomerTable'. FromDate and ToDate are written as
            // dd/MMM/yyyy.
            Assert.Equal("EXECUTE VMGold.dbo.spREFundLedger '','#TempSaleChnlBranchTable','#TempSalesChannelTable','#TempCustomerTable','','#TempPolicyTable','01/Apr/2024','31/Mar/2025'",
                Sent(dataLib, "spREFundLedger"));
            Assert.EndsWith("spREUniqueFundIDGet '#TempPolicyTable'", Sent(dataLib, "spREUniqueFundIDGet"));
            Assert.EndsWith("spRENavHistData '#TempFundIdTable'", Sent(dataLib, "spRENavHistData"));
            Assert.Equal(new[] { 11 }, StandIn.TempIds(dataLib, "TempPolicyTable"));
            Assert.Equal(new[] { 301, 302 }, StandIn.TempIds(dataLib, "TempFundIdTable"));
        }
    }
}
