/*
 * Runs the life-insurance CRM reports and the product fact sheet against DataLibs from StandIn and
 * checks their DataSets and the EXECUTE texts sent. A seed named with a ".2" suffix supplies a
 * procedure's second result set, which the reports return as a second table. Further tests cover
 * the status lists chosen by record and lapsed flags, and the per-group band summaries and added
 * zero rows. They also check connection state after the digital handbook, and brochure files
 * decrypted to disk on the fact-sheet path.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;
using Xunit;

namespace VMGold.Tests
{
    /// <summary>
    /// Each test starts from a new DataLib and asserts on the command texts recorded for it.
    /// </summary>
    public class LifeInsuranceReportsTests
    {
        /// <summary>
        /// Unlike a single-call check, this returns every matching command text in run order, so an
        /// empty array shows a procedure never ran.
        /// </summary>
        private static string[] Texts(DataLib dataLib, string procedure)
        {
            return StandIn.Calls(dataLib, procedure).Select(c => c.CommandText).ToArray();
        }

        [Fact]
        public void InsuranceSummaryNamesSummaryAndLapsedPolicies()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spGetInsuranceSummary", "PolicyNo,SumAssured", "P-1", 500000m, "P-2", 250000m);
            // The ".2" seed is expected to come back as the LapsedPolicesData table.
            StandIn.Seed("spGetInsuranceSummary.2", "PolicyNo,LapsedOn", "P-9", new DateTime(2023, 5, 1));

            DataSet data = new InsuranceSummaryMI(dataLib).ProcessReportData(StandIn.Params("GroupID", 12, "MembID", 34));

            Assert.Equal("ReInsuranceSummaryDataset", data.DataSetName);
            Assert.Equal(new[] { "InsuranceSummary", "LapsedPolicesData" }, StandIn.Names(data));
            Assert.Equal(250000m, data.Tables["InsuranceSummary"].Rows[1]["SumAssured"]);
            Assert.Equal("P-9", data.Tables["LapsedPolicesData"].Rows[0]["PolicyNo"]);
            // Exactly one call is expected, with both ids unquoted.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spGetInsuranceSummary 12,34" }, Texts(dataLib, "spGetInsuranceSummary"));
        }

        [Fact]
        public void DigitalHandbookClosesConnectionAndNextReportOnSameDataLibStillRuns()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spLIDigitalHandbook", "GrouName", "Sharma Family");
            StandIn.Seed("spLIDigitalHandbook.2", "PolicyNo,Premium", "P-1", 1200m);
            StandIn.Seed("spGetInsuranceSummary", "PolicyNo", "P-1");
            StandIn.Seed("spGetInsuranceSummary.2", "PolicyNo", "P-9");
            // The connection is captured before the run so its state can be read after each
            // report.
            StandInConnection connection = StandIn.Connection(dataLib);

            DataSet data = new LIDigitalHandbook(dataLib).ProcessReportData(StandIn.Params("GrouID", 5));
            // The handbook report is expected to leave the connection closed.
            Assert.Equal(ConnectionState.Closed, connection.State);

            // The handbook's tables keep their default names, Table and Table1.
            Assert.Equal(new[] { "Table", "Table1" }, StandIn.Names(data));
            Assert.Equal("Sharma Family", data.Tables[0].Rows[0]["GrouName"]);
            Assert.Equal(1200m, data.Tables[1].Rows[0]["Premium"]);
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLIDigitalHandbook 5" }, Texts(dataLib, "spLIDigitalHandbook"));

            // A second report on the same DataLib must still run after the close and leave the
            // connection open.
            DataSet next = new InsuranceSummaryMI(dataLib).ProcessReportData(StandIn.Params("GroupID", 5, "MembID", 0));

            Assert.Equal("P-9", next.Tables["LapsedPolicesData"].Rows[0]["PolicyNo"]);
            Assert.Equal(ConnectionState.Open, connection.State);
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spGetInsuranceSummary 5,0" }, Texts(dataLib, "spGetInsuranceSummary"));
        }

        [Fact]
        public void CrmSearchesAPageOfClients()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spLifeInsuCRM", "GrouID,GrouName", 7, "O'Brien", 8, "O'Neil");

            // SearchContext "O'" checks quoting: its single quote must be doubled in the command.
            DataSet data = new LifeInsurenceCRMMI(dataLib).ProcessReportData(
                StandIn.Params("SearchBy", 2, "SearchContext", "O'", "PageSize", 20, "PageNumber", 3));

            Assert.Equal("RECRMDataSet", data.DataSetName);
            Assert.Equal(new[] { "CRMData" }, StandIn.Names(data));
            Assert.Equal(new object[] { 7, 8 }, data.Tables["CRMData"].Rows.Cast<DataRow>().Select(r => r["GrouID"]).ToArray());
            // SearchBy, PageSize and PageNumber go unquoted.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuCRM 2,'O''',20,3" }, Texts(dataLib, "spLifeInsuCRM"));
        }

        // CallFrom brings LookupType along; PolicyStatus may be absent (its read is guarded).
        [Theory]
        [InlineData(false, "EXECUTE VMGold.dbo.spRECRMLifeInsurencePortFolioData 4,9,'ULIP','','',''")]
        [InlineData(true, "EXECUTE VMGold.dbo.spRECRMLifeInsurencePortFolioData 4,9,'ULIP','Dashboard','Ins','1,2'")]
        public void CrmPortfolioSendsFilterCallerAndStatus(bool fromDashboard, string expected)
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spRECRMLifeInsurencePortFolioData", "PolicyNo,Status", "P-1", "In Force");
            var pp = StandIn.Params("GroupID", 4, "MembID", 9, "FilterBy", "ULIP");
            if (fromDashboard)
            {
                pp.Add("CallFrom", "Dashboard");
                pp.Add("LookupType", "Ins");
                pp.Add("PolicyStatus", "1,2");
            }

            DataSet data = new LifeInsurenceCRMPortFolioMI(dataLib).ProcessReportData(pp);

            Assert.Equal(new[] { "OutputData" }, StandIn.Names(data));
            Assert.Equal("In Force", data.Tables["OutputData"].Rows[0]["Status"]);
            Assert.Equal(new[] { expected }, Texts(dataLib, "spRECRMLifeInsurencePortFolioData"));
        }

        private static DataSet PremiumCalendar(DataLib dataLib, bool includeRecord, bool includeLapsed)
        {
            // The first result set becomes PremCalenData and the ".2" seed becomes PolicyDetails.
            StandIn.Seed("spLifeInsuranceCRMPremiumCalenderData", "PolicyNo,Apr,May", "P-1", 1000m, 0m);
            StandIn.Seed("spLifeInsuranceCRMPremiumCalenderData.2", "PolicyNo,Insurer", "P-1", "LIC");
            // StartDate and EndDate are passed as strings and appear verbatim. FinancialYear does
            // not appear in the command.
            return new LifeInsuranceCRMPremiumCalendarMI(dataLib).ProcessReportData(StandIn.Params(
                "GroupID", 4, "MembID", 9, "FilterBy", "All", "IncludeRecord", includeRecord, "IncludeLapsed", includeLapsed,
                "FinancialYear", 2024, "StartDate", "01-Apr-2024", "EndDate", "31-Mar-2025"));
        }

        [Fact]
        public void CrmPremiumCalendarNamesCalendarAndPolicies()
        {
            DataLib dataLib = StandIn.NewDataLib();

            DataSet data = PremiumCalendar(dataLib, false, false);

            Assert.Equal("REpremCalenDataSet", data.DataSetName);
            Assert.Equal(new[] { "PremCalenData", "PolicyDetails" }, StandIn.Names(data));
            Assert.Equal(1000m, data.Tables["PremCalenData"].Rows[0]["Apr"]);
            Assert.Equal("LIC", data.Tables["PolicyDetails"].Rows[0]["Insurer"]);
            // Both flags false gives the full list '3,5,6,7,8,4'.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuranceCRMPremiumCalenderData 4,9,'All','01-Apr-2024','31-Mar-2025','3,5,6,7,8,4'" },
                Texts(dataLib, "spLifeInsuranceCRMPremiumCalenderData"));
        }

        // IncludeRecord keeps status 8 out of the excluded list, IncludeLapsed keeps 4 out.
        [Theory]
        [InlineData(true, false, "'3,5,6,7,4'")]
        [InlineData(false, true, "'3,5,6,7,8'")]
        [InlineData(true, true, "'3,5,6,7'")]
        public void CrmPremiumCalendarStatusListFollowsIncludeRecordAndIncludeLapsed(bool includeRecord, bool includeLapsed, string statuses)
        {
            DataLib dataLib = StandIn.NewDataLib();

            PremiumCalendar(dataLib, includeRecord, includeLapsed);

            // Single also fails if the procedure ran more than once.
            Assert.EndsWith("'31-Mar-2025'," + statuses, Texts(dataLib, "spLifeInsuranceCRMPremiumCalenderData").Single());
        }

        private static DataLib SeedCashFlow()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // The heading row fills CashFlowDetails, and the ".2" seed fills CashFlowDetailsData.
            StandIn.Seed("spLifeInsuranceCRMCashFlowData", "Heading", "Cash flow of Sharma Family");
            StandIn.Seed("spLifeInsuranceCRMCashFlowData.2", "PolicyNo,Year,Amount", "P-1", 2025, 50000m);
            StandIn.Seed("spRECRMLifeInsurencePortFolioData", "PolicyNo", "P-1");
            return dataLib;
        }

        [Fact]
        public void CrmCashFlowChartReturnsDetailsAndPortfolio()
        {
            DataLib dataLib = SeedCashFlow();

            DataSet data = new LifeInsuranceCashFlowChartMI(dataLib).ProcessReportData(StandIn.Params(
                "GroupID", 4, "MembID", 9, "FilterBy", "All", "RecordOnly", false,
                "StartDate", new DateTime(2024, 4, 1), "EndDate", new DateTime(2034, 3, 31)));

            Assert.Equal(new[] { "CashFlowDetails", "CashFlowDetailsData", "OutputData" }, StandIn.Names(data));
            Assert.Equal(50000m, data.Tables["CashFlowDetailsData"].Rows[0]["Amount"]);
            Assert.Equal("P-1", data.Tables["OutputData"].Rows[0]["PolicyNo"]);
            // RecordOnly false sends the list exactly as '5,7,6,8'. The dates are written
            // dd/MMM/yyyy.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuranceCRMCashFlowData 4,9,'All','5,7,6,8','01/Apr/2024','31/Mar/2034'" },
                Texts(dataLib, "spLifeInsuranceCRMCashFlowData"));
            // The portfolio here is called with only group, member and filter.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spRECRMLifeInsurencePortFolioData 4,9,'All'" }, Texts(dataLib, "spRECRMLifeInsurencePortFolioData"));
            // No command containing "Summary" ran, because ShowCurrentFinYrSumOnly was not set.
            Assert.Empty(Texts(dataLib, "Summary"));
        }

        // Summary: Band1..Band6 summed per group; chart: each group gets a zero row for each of its own missing bands 1-5.
        [Fact]
        public void CrmCashFlowSummarySumsBandsPerGroupAndFillsEachGroupsMissingBands()
        {
            DataLib dataLib = SeedCashFlow();
            // Group 1 totals: 150, 200, 30, 0, 5 and 11. Group 2's single row stays as seeded.
            StandIn.Seed("spLifeInsuranceCRMGetCashFlowSummary", "GrouID,Band1,Band2,Band3,Band4,Band5,Band6",
                1, 100m, 200m, 0m, 0m, 0m, 10m,
                1, 50m, 0m, 30m, 0m, 5m, 1m,
                2, 7m, 0m, 0m, 9m, 0m, 0m);
            // Group 1 has chart bands 1 to 3, and group 2 has bands 1 and 4.
            StandIn.Seed("spLifeInsuranceCRMGetSummaryChartData", "GrouID,BandNo,Band,Amount",
                1, 1, "FY1", 300m, 1, 2, "FY2", 200m, 1, 3, "FY3", 30m,
                2, 1, "FY1", 7m, 2, 4, "3 to 5 Years", 9m);

            DataSet data = new LifeInsuranceCashFlowChartMI(dataLib).ProcessReportData(StandIn.Params(
                "GroupID", 4, "MembID", 0, "FilterBy", "All", "RecordOnly", true,
                "StartDate", "", "EndDate", "", "ShowCurrentFinYrSumOnly", true));

            Assert.Equal(new[] { "CashFlowDetails", "CashFlowDetailsData", "OutputData", "CashFlowSummary", "CFSummary" }, StandIn.Names(data));
            DataTable summary = data.Tables["CashFlowSummary"];
            Assert.Equal(2, summary.Rows.Count);
            Assert.Equal(new[] { 150m, 200m, 30m, 0m, 5m, 11m }, Enumerable.Range(1, 6).Select(b => summary.Rows[0]["Band" + b]).Cast<decimal>().ToArray());
            Assert.Equal(new[] { 7m, 0m, 0m, 9m, 0m, 0m }, Enumerable.Range(1, 6).Select(b => summary.Rows[1]["Band" + b]).Cast<decimal>().ToArray());

            // Zero-amount rows, sorted, are exactly the added rows, since no seeded chart row has
            // a zero amount.
            DataRow[] fillers = data.Tables["CFSummary"].Select("Amount = 0", "GrouID, BandNo");
            Assert.Equal(new[] { "1:4", "1:5", "2:2", "2:3", "2:5" }, fillers.Select(r => r["GrouID"] + ":" + r["BandNo"]).ToArray());
            // Index 2 is group 2 band 2, and index 4 is group 2 band 5.
            Assert.StartsWith("FY2 ", fillers[2]["Band"].ToString());
            Assert.StartsWith("5 to 10 Years ", fillers[4]["Band"].ToString());
            // Five seeded rows plus five added rows.
            Assert.Equal(10, data.Tables["CFSummary"].Rows.Count);
            // RecordOnly true gives '5,6,7', and the empty dates go as ''.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuranceCRMCashFlowData 4,0,'All','5,6,7','',''" }, Texts(dataLib, "spLifeInsuranceCRMCashFlowData"));
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuranceCRMGetCashFlowSummary 4,0,'All','5,6,7'" }, Texts(dataLib, "spLifeInsuranceCRMGetCashFlowSummary"));
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spLifeInsuranceCRMGetSummaryChartData 4,0,'All','5,6,7'" }, Texts(dataLib, "spLifeInsuranceCRMGetSummaryChartData"));
        }

        /// <summary>Seeds every procedure of the fact sheet; products are ProdID, ProdName, BrocName triples.</summary>
        private static void SeedProductSheet(bool userCashFlow, params object[] products)
        {
            foreach (string procedure in new[] { "spREProductFactSheet", "spREProductCompetition" })
                StandIn.Seed(procedure, "ProdID,ProdName,BrocName", products.Length > 0 ? products : new object[] { 11, "Jeevan Anand", null });
            foreach (string procedure in new[] { "spREProductPremiumMode", "spREProductCompetPremium", "spREProductRider", "spREProductCompetRider",
                "spREProductMortalityCharge", "spREProductGroup", "spREProductFund", "spREProductAddiInfo", "spREProductPremAlloCharge", "spREProductAdminoCharge" })
                StandIn.Seed(procedure, "ProdID,Item", 11, procedure.Substring(11));
            // Rule ids 7 and 8 are expected to give one cash-flow call each.
            StandIn.Seed("spREProductCashFlowRule", "CashFlowRuleId", 7, 8);
            // The byte and float types let the tests check that column types survive into
            // CashFlowData.
            object[] row = { 7, "Survival benefit", (byte)5, 2.5f, 11 };
            // With userCashFlow false, the user procedure returns no rows, which should push the
            // report to the master data.
            StandIn.Seed("spREProductCashFlowDataUser", "CashFlowRuleId,CashFlowRuleName,AmouReceFromYear,AmtExpePer,ProdID", userCashFlow ? row : new object[0]);
            StandIn.Seed("spREProductCashFlowDataMaster", "CashFlowRuleId,CashFlowRuleName,AmouReceFromYear,AmtExpePer,ProdID", 7, "Maturity", (byte)20, 100f, 11);
        }

        [Fact]
        public void ProductFactSheetSnapshotTakesUserCashFlowData()
        {
            DataLib dataLib = StandIn.NewDataLib();
            SeedProductSheet(true);

            // ReportType 1 selects the fact-sheet procedures. The product selection is expected in
            // a temp table named TempProdTable.
            DataSet data = new ProductFactSheetMI(dataLib).ProcessReportData(StandIn.Params(
                "TempInsurerTable", StandIn.Ids("LookUpID", 3, 4), "TempProductTable", StandIn.Ids("LookUpID", 11),
                "BrochurePath", "", "DecryptedPath", "", "ReportType", (byte)1));

            Assert.Equal("FactSheetDataSet", data.DataSetName);
            Assert.Equal(new[] { "ProductData", "PremModesData", "RiderData", "MortalityCharges", "ProductGroup", "FundData",
                "ProdAddiInfoData", "PremiumAllocationCharges", "PolicyAdminCharges", "CashFlowData" }, StandIn.Names(data));
            Assert.Equal("Jeevan Anand", data.Tables["ProductData"].Rows[0]["ProdName"]);
            Assert.Equal("MortalityCharge", data.Tables["MortalityCharges"].Rows[0]["Item"]);
            Assert.Equal(new[] { 3, 4 }, StandIn.TempIds(dataLib, "TempInsurerTable"));
            Assert.Equal(new[] { 11 }, StandIn.TempIds(dataLib, "TempProdTable"));
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spREProductFactSheet '#TempInsurerTable','#TempProdTable'" }, Texts(dataLib, "spREProductFactSheet"));
            // This prefix covers every competition procedure, and none of them may run on this
            // track.
            Assert.Empty(Texts(dataLib, "spREProductCompet"));
            // One call per rule id. The master procedure is never reached, because the user
            // procedure returned rows.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spREProductCashFlowDataUser 7", "EXECUTE VMGold.dbo.spREProductCashFlowDataUser 8" },
                Texts(dataLib, "spREProductCashFlowDataUser"));
            Assert.Empty(Texts(dataLib, "spREProductCashFlowDataMaster"));
            DataTable cashFlow = data.Tables["CashFlowData"];
            // The seed does not vary by argument, so both rules return the same user row.
            Assert.Equal(new[] { "Survival benefit", "Survival benefit" }, cashFlow.Rows.Cast<DataRow>().Select(r => r["CashFlowRuleName"]).ToArray());
            Assert.Equal((byte)5, cashFlow.Rows[0]["AmouReceFromYear"]);
        }

        // No product chosen: the temp table is only dropped and '' goes to the procedures;
        // a rule without user cash-flow data falls back to the master data.
        [Fact]
        public void ProductFactSheetCompetitionTrackFallsBackToMasterCashFlowData()
        {
            DataLib dataLib = StandIn.NewDataLib();
            SeedProductSheet(false);

            // ReportType 2 selects the competition procedures, and the product list is empty.
            DataSet data = new ProductFactSheetMI(dataLib).ProcessReportData(StandIn.Params(
                "TempInsurerTable", StandIn.Ids("LookUpID", 3), "TempProductTable", StandIn.Ids("LookUpID"),
                "BrochurePath", "", "DecryptedPath", "", "ReportType", (byte)2));

            // The competition track has no MortalityCharges table, so it returns nine tables.
            Assert.Equal(new[] { "ProductData", "PremModesData", "RiderData", "ProductGroup", "FundData",
                "ProdAddiInfoData", "PremiumAllocationCharges", "PolicyAdminCharges", "CashFlowData" }, StandIn.Names(data));
            Assert.Equal("CompetRider", data.Tables["RiderData"].Rows[0]["Item"]);
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempProdTable"));
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spREProductCompetition '#TempInsurerTable',''" }, Texts(dataLib, "spREProductCompetition"));
            Assert.Empty(Texts(dataLib, "spREProductFactSheet"));
            // The user procedure returned nothing for either rule, so the master procedure is
            // called once per rule.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spREProductCashFlowDataMaster 7", "EXECUTE VMGold.dbo.spREProductCashFlowDataMaster 8" },
                Texts(dataLib, "spREProductCashFlowDataMaster"));
            DataTable cashFlow = data.Tables["CashFlowData"];
            Assert.Equal(new[] { "Maturity", "Maturity" }, cashFlow.Rows.Cast<DataRow>().Select(r => r["CashFlowRuleName"]).ToArray());
            Assert.Equal(100f, cashFlow.Rows[1]["AmtExpePer"]);
        }

        [Fact]
        public void ProductFactSheetDecryptsTheBrochuresItsProductsName()
        {
            DataLib dataLib = StandIn.NewDataLib();
            // Product 13 has no brochure, so no file should be written for it.
            SeedProductSheet(true, 11, "Jeevan Anand", "anand.pdf", 12, "Jeevan Labh", "labh.pdf", 13, "Term Plan", null);
            string folder = Path.Combine(Path.GetTempPath(), "brochures-" + Guid.NewGuid().ToString("N"));
            // A trailing separator is added because the report's paths are built by appending the
            // file name directly.
            string brochures = Directory.CreateDirectory(Path.Combine(folder, "enc")).FullName + Path.DirectorySeparatorChar;
            string decrypted = Directory.CreateDirectory(Path.Combine(folder, "dec")).FullName + Path.DirectorySeparatorChar;
            // the brochures as the product encrypts them: its own Security class and the report's key
            Type security = typeof(ProductFactSheetMI).Assembly.GetType("Bralerio.Shared.Security");
            // The encryption method and the KEY field are non-public, so reflection reaches them;
            // the key is used as the report holds it.
            MethodInfo encrypt = security.GetMethod("EncryptFile256", BindingFlags.NonPublic | BindingFlags.Instance);
            object key = typeof(ProductFactSheetMI).GetField("KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string[] names = { "anand.pdf", "labh.pdf" };
            foreach (string name in names)
            {
                File.WriteAllText(Path.Combine(folder, name), "%PDF brochure of " + name + new string('x', 1500));
                // Passing true to CreateInstance allows a non-public constructor to be used.
                encrypt.Invoke(Activator.CreateInstance(security, true), new[] { key, Path.Combine(folder, name), brochures + name });
            }
            // This stale copy is longer than the decrypted brochure, so the byte comparison below
            // only passes if decryption replaces the whole file.
            File.WriteAllText(decrypted + "labh.pdf", "a stale copy that is longer than the brochure itself" + new string('y', 3000));

            new ProductFactSheetMI(dataLib).ProcessReportData(StandIn.Params(
                "TempInsurerTable", null, "TempProductTable", StandIn.Ids("LookUpID", 11, 12, 13),
                "BrochurePath", brochures, "DecryptedPath", decrypted, "ReportType", (byte)1));

            // Only the two named brochures appear; nothing is written for the product without one.
            Assert.Equal(names, Directory.GetFiles(decrypted).Select(Path.GetFileName).OrderBy(n => n));
            foreach (string name in names)
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, name)), File.ReadAllBytes(decrypted + name));
            Directory.Delete(folder, true);
        }
    }
}
