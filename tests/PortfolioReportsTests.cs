/*
 * Drives the MF portfolio reports (summary, exposure, transaction summary, presentation,
 * consolidated and comprehensive charts, goalwise portfolio) through their report entry points,
 * each test over a fresh DataLib. Helpers build the filter parameter sets that every page sends
 * and pull single recorded commands off the connection. Tests then assert the returned table names
 * and rows, the procedure's bound parameters, the filter temp tables, and the SQL text that fills
 * each NAV temp table. One test hosts an ASP.NET application domain so that a session-held common
 * filter can be read during a report call. The last test checks that unknown method names, and an
 * AppDBName carrying a second statement, throw before any command is recorded.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using SqlServerStandIn;
using Xunit;

namespace VMGold.Tests
{
    public class PortfolioReportsTests
    {
        /// <summary>A date as the reports write it into their SQL text.</summary>
        private static string D(int year, int month, int day)
        {
            // The "/" in this format is the culture's date separator and MMM the culture's month
            // abbreviation, so the expected text follows the current culture.
            return new DateTime(year, month, day).ToString("dd/MMM/yyyy");
        }

        /// <summary>The INSERT ... SELECT that DALCommon runs to fill a NAV temp table.</summary>
        private static string NavInsert(DataLib dataLib, string table)
        {
            // Single throws if no recorded command, or more than one, starts with this insert, so
            // each NAV table must be filled exactly once per run. The trailing space stops a table
            // name from matching a longer name that shares its prefix.
            return StandIn.Connection(dataLib).Commands
                .Single(c => c.CommandText.TrimStart().StartsWith("INSERT INTO #" + table + " ")).CommandText;
        }

        private static RecordedCommand ProcedureCall(DataLib dataLib, string procedure)
        {
            // Calls can match several recorded commands for one name. Only the one with
            // CommandType.StoredProcedure is taken, and there must be exactly one.
            return StandIn.Calls(dataLib, procedure).Single(c => c.CommandType == CommandType.StoredProcedure);
        }

        /// <summary>The filter parameters every portfolio summary page hands in.</summary>
        private static ProcessParameters SummaryParams(params object[] more)
        {
            // Every filter key the summary reads is present with null or zero, and the pairs in
            // more are appended after them. The tests repeat keys such as TempBranches and NavUpTo
            // and expect the later value to win.
            return StandIn.Params(new object[] { "TempBranches", null, "TempSaleChannels", null, "TempCustomers", null,
                "TempDistributor", null, "callByMail", 0, "NavUpTo", null }.Concat(more).ToArray());
        }

        /// <summary>
        /// Passes branch and customer selections with a NAV date, then checks the summary's bound
        /// parameters, its filter temp tables and its NAV insert.
        /// </summary>
        [Fact]
        public void PortfolioSummaryGetsPortfolioDataOverFilterAndNavTempTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioSummary", "FundName,Units,MarketValue", "Alpha Equity", 120.5m, 15000m, "Beta Debt", 40m, 4200m);
            ProcessParameters pp = SummaryParams("TempBranches", StandIn.Ids("LookUpID", 3), "TempCustomers", StandIn.Ids("LookUpID", 11, 12),
                "NavUpTo", true, "NavDateUpTo", "31-Mar-2024", "ShowPartialFolioNo", 1, "orderBy", "S");

            DataSet ds = new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Equal("REPortfolioSummaryData", ds.DataSetName);
            Assert.Equal(new[] { "portFolioSummaryDataTable" }, StandIn.Names(ds));
            // ItemArray compares the whole second row, so columns come back in seeded order with
            // their decimal values intact.
            Assert.Equal(new object[] { "Beta Debt", 40m, 4200m }, ds.Tables[0].Rows[1].ItemArray);
            RecordedCommand call = ProcedureCall(dataLib, "spREPortfolioSummary");
            Assert.Equal("VMGold.dbo.spREPortfolioSummary", call.CommandText);
            Assert.Equal(0, call.Parameters["@callByMail"]);
            Assert.Equal("31-Mar-2024", call.Parameters["@navUpToDate"]);
            Assert.Equal(1, call.Parameters["@showPartialFolioNo"]);
            // orderBy is given as the string "S" but must be bound as the char 'S'.
            Assert.Equal('S', call.Parameters["@orderBy"]);
            Assert.Equal(new[] { 3 }, StandIn.TempIds(dataLib, "TempBranches"));
            Assert.Equal(new[] { 11, 12 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempSaleChannels"));
            // no LatestNAVDate: the NAV date is the latest, so the NAVs come from UMFundRetu, per member
            string navInsert = NavInsert(dataLib, "TempNavUpToData");
            Assert.Contains("UMFundRetu", navInsert);
            // The NAV date text is rewritten into the form D builds before it goes into the SQL,
            // rather than copied as given.
            Assert.Contains("CurrNAVDate <= '" + D(2024, 3, 31) + "'", navInsert);
            // The double space before IN is part of the exact text. In the summary, the customer
            // selection filters on member IDs.
            Assert.Contains("F.MembID  IN ( SELECT IDFld FROM #TempCustomers)", navInsert);
        }

        /// <summary>
        /// Checks that the XIRR method writes its arguments into the command text and that
        /// RestoreConnection resets the data source key.
        /// </summary>
        [Fact]
        public void PortfolioSummaryGetsXirrAmountAndRestoresConnection()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spXIRRTransactionGet", "TranDate,Amount", new DateTime(2023, 4, 1), -5000m, new DateTime(2024, 3, 31), 5600m);
            PortfolioSummaryMaster master = new PortfolioSummaryMaster(dataLib);

            DataSet ds = master.ProcessReportDataEx(StandIn.Params("FolioID", 501, "FundID", 77, "AMCID", 9), "GetXirrAmount");

            Assert.Equal("REXirrTranAmouData", ds.DataSetName);
            Assert.Equal(new[] { "REXirrTranAmouTable" }, StandIn.Names(ds));
            Assert.Equal(new[] { -5000m, 5600m }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (decimal)r["Amount"]));
            // The arguments appear as AMCID 9, FolioID 501, FundID 77, which differs from the
            // order the parameters were passed in.
            Assert.Equal("EXECUTE VMGold.dbo.spXIRRTransactionGet 9 , 501 ,77", StandIn.Calls(dataLib, "spXIRRTransactionGet").Single().CommandText);

            // The key is set to an OleDB-suffixed value first, so RestoreConnection has something
            // to undo. The call itself returns null.
            dataLib.DataSourceKey = "VMGSys_OleDB";
            Assert.Null(master.ProcessReportDataEx(new ProcessParameters(), "RestoreConnection"));
            Assert.Equal("VMGSys", dataLib.DataSourceKey);
        }

        /// <summary>
        /// The exposure report runs the same summary procedure, here with only the default filters.
        /// </summary>
        [Fact]
        public void PortfolioExposureRunsPortfolioSummaryWithoutNavDate()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioSummary", "FundName,MarketValue", "Gamma Gilt", 980m);

            DataSet ds = new PortfolioExposureDALMaster(dataLib).ProcessReportDataEx(SummaryParams(), "GetPortfolioData");

            Assert.Equal(new[] { "portFolioSummaryDataTable" }, StandIn.Names(ds));
            Assert.Equal(980m, ds.Tables[0].Rows[0]["MarketValue"]);
            RecordedCommand call = ProcedureCall(dataLib, "spREPortfolioSummary");
            // With NavUpTo null, no NAV date is bound and no temp table at all is built. orderBy
            // defaults to 'F' when it is not given.
            Assert.Equal(DBNull.Value, call.Parameters["@navUpToDate"]);
            Assert.Equal('F', call.Parameters["@orderBy"]);
            Assert.Empty(StandIn.Connection(dataLib).TempTables.Tables);
        }

        /// <summary>
        /// Three result sets are seeded, and the first is always named portFolioSummaryDataTable.
        /// In these rows, IncludeSummary names the second table PortfolioSnapshot, unless
        /// isCalledFromCRM is true, which moves that name to the third. IncludeSIPSummary names the
        /// third ActiveSIPSummary. Any other table keeps its default Table1 or Table2 name.
        /// </summary>
        [Theory]
        [InlineData(true, null, true, "PortfolioSnapshot,ActiveSIPSummary")]
        [InlineData(true, true, false, "Table1,PortfolioSnapshot")]
        [InlineData(true, false, false, "PortfolioSnapshot,Table2")]
        [InlineData(false, null, true, "Table1,ActiveSIPSummary")]
        public void PortfolioSummaryNamesSnapshotAndSipSummaryTables(bool includeSummary, bool? calledFromCRM, bool includeSIPSummary, string names)
        {
            DataLib dataLib = StandIn.NewDataLib();
            // The keys with .2 and .3 supply the second and third result sets, which the check on
            // Tables[2] relies on.
            StandIn.Seed("spREPortfolioSummary", "Part", "holdings");
            StandIn.Seed("spREPortfolioSummary.2", "Part", "second");
            StandIn.Seed("spREPortfolioSummary.3", "Part", "third");
            ProcessParameters pp = SummaryParams("IncludeSummary", includeSummary, "IncludeSIPSummary", includeSIPSummary);
            // isCalledFromCRM is added only when the row gives a value, so the null rows test the
            // key being absent.
            if (calledFromCRM != null) pp.Add("isCalledFromCRM", calledFromCRM.Value);

            DataSet ds = new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Equal(("portFolioSummaryDataTable," + names).Split(','), StandIn.Names(ds));
            Assert.Equal("third", ds.Tables[2].Rows[0]["Part"]);
            RecordedCommand call = ProcedureCall(dataLib, "spREPortfolioSummary");
            Assert.Equal(includeSummary, call.Parameters["@includeSummary"]);
            Assert.Equal(includeSIPSummary, call.Parameters["@includeSIPSummary"]);
        }

        /// <summary>Runs in an ASP.NET application domain, in a request whose session holds the page's common filter.</summary>
        public class CommonFilterRunner : MarshalByRefObject
        {
            /// <summary>
            /// Builds a request context with an in-process session and stores Scheme and AMC ID
            /// tables under CommonFilterDataSet. It then runs the summary and returns each expected
            /// temp table's IDs as text, or "none". The result is a string because it must cross
            /// back to the test's domain.
            /// </summary>
            public string RunPortfolioSummary()
            {
                // SimpleWorkerRequest needs an application domain made by ApplicationHost, which
                // is why this code runs inside one.
                HttpContext context = new HttpContext(new SimpleWorkerRequest("/Report.aspx", "", TextWriter.Null));
                SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                    new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                // Setting HttpContext.Current makes the session reachable to code that reads it
                // statically during the report call.
                HttpContext.Current = context;
                DataTable scheme = StandIn.Ids("ID", 401, 402).Table, amc = StandIn.Ids("ID", 9).Table;
                // The table names matter: the result string looks for TempScheme and TempAMC,
                // built from the Scheme and AMC tables.
                scheme.TableName = "Scheme";
                amc.TableName = "AMC";
                DataSet filter = new DataSet();
                filter.Tables.AddRange(new[] { scheme, amc });
                context.Session["CommonFilterDataSet"] = filter;
                DataLib dataLib = StandIn.NewDataLib();
                StandIn.Seed("spREPortfolioSummary", "FundName", "Alpha Equity");

                new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(SummaryParams(), "GetPortfolioData");

                return string.Join(";", new[] { "TempScheme", "TempAMC" }.Select(t =>
                    StandIn.Connection(dataLib).TempTables.Tables.Contains(t) ? string.Join(",", StandIn.TempIds(dataLib, t)) : "none"));
            }
        }

        [Fact]
        public void PortfolioSummaryMakesATempTableOfEachCommonFilterTable()
        {
            // Copies the test config as web.config and every DLL into site/bin, so ApplicationHost
            // can load the runner and the report assemblies in a new ASP.NET domain.
            string bin = AppDomain.CurrentDomain.BaseDirectory, site = Path.Combine(bin, "site");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            File.Copy(Path.Combine(bin, "VMGold.Tests.dll.config"), Path.Combine(site, "web.config"), true);
            foreach (string dll in Directory.GetFiles(bin, "*.dll"))
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)), true);

            CommonFilterRunner runner = (CommonFilterRunner)ApplicationHost.CreateApplicationHost(typeof(CommonFilterRunner), "/", site);

            // Scheme IDs 401,402 and AMC ID 9 must come back. "none" on either side would mean
            // that filter table was not turned into a temp table.
            Assert.Equal("401,402;9", runner.RunPortfolioSummary());
        }

        /// <summary>
        /// Checks that IncludeMappInvestment adds the goal-mapped investment table and that the
        /// goal procedure receives its arguments as text.
        /// </summary>
        [Fact]
        public void PortfolioSummaryAddsGoalMappedInvestments()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioSummary", "FundName", "Alpha Equity");
            StandIn.Seed("spREPortfolioSummaryGoalMappedInvest", "GoalName,Invested", "Retirement", 250000m);
            // IncludeMappInvestment is the string "true", not a bool, and it still switches the
            // extra table on.
            ProcessParameters pp = SummaryParams("IncludeMappInvestment", "true", "IsNotRedeemed", true, "ignoreRedeemedUnits", false,
                "FundCateID", 4, "tranPeriodCheck", true, "TranDateUpTo", "15-Jan-2024");

            DataSet ds = new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Equal(new[] { "portFolioSummaryDataTable", "GoalWiseMappedInvests" }, StandIn.Names(ds));
            Assert.Equal(250000m, ds.Tables["GoalWiseMappedInvests"].Rows[0]["Invested"]);
            // Compared with the goalwise call below, the third argument is NULL because no
            // NavDateUpTo is given, and the fourth is 0 because ShowPartialFolioNo is absent. The
            // bools are written as True and False, and there is no trailing 1.
            Assert.Equal("EXECUTE VMGold.dbo.spREPortfolioSummaryGoalMappedInvest 0, '" + D(2024, 1, 15) + "',NULL,0,True,False",
                StandIn.Calls(dataLib, "spREPortfolioSummaryGoalMappedInvest").Single().CommandText);
            RecordedCommand call = ProcedureCall(dataLib, "spREPortfolioSummary");
            Assert.Equal("15-Jan-2024", call.Parameters["@tranDateUpTo"]);
            Assert.Equal(4, call.Parameters["@FundCateID"]);
            Assert.Equal(true, call.Parameters["@IsNotRedeemed"]);
            Assert.Equal(false, call.Parameters["@ignoreRedeemedUnits"]);
        }

        /// <summary>The parameters of a transaction summary page; Format "1" is the as-on-date report.</summary>
        private static ProcessParameters TransactionParams(string format, params object[] more)
        {
            // Like SummaryParams, plus activeFundsOnly, Format and empty StartDate/EndDate, so
            // each key the transaction report reads exists; tests override these by repeating
            // keys.
            return StandIn.Params(new object[] { "TempBranches", null, "TempSaleChannels", null, "TempCustomers", null,
                "TempDistributor", null, "callByMail", 0, "activeFundsOnly", 0, "Format", format, "StartDate", "", "EndDate", "",
                "NavUpTo", null }.Concat(more).ToArray());
        }

        [Fact]
        public void PortfolioTransactionSummaryGetsAsOnDateData()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioTransactionSummary", "FundName,Purchases,Redemptions", "Alpha Equity", 10000m, 2500m);
            // TranDateUpTo is the literal text "Null", and activeFundsOnly is overridden with the
            // bool true.
            ProcessParameters pp = TransactionParams("1", "TempCustomers", StandIn.Ids("LookUpID", 21, 22), "TempDistributor", StandIn.Ids("LookUpID", 5),
                "callByMail", 1, "activeFundsOnly", true, "TranDateUpTo", "Null", "NavUpTo", true, "NavDateUpTo", "29-Feb-2024",
                "orderBy", "N", "IsNotRedeemed", true);

            DataSet ds = new PortfolioTransactionSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Equal("portFolioTransactionSummaryDataset", ds.DataSetName);
            Assert.Equal(new[] { "portFolioTransactionSummaryDataTable" }, StandIn.Names(ds));
            Assert.Equal(new object[] { "Alpha Equity", 10000m, 2500m }, ds.Tables[0].Rows[0].ItemArray);
            RecordedCommand call = ProcedureCall(dataLib, "spREPortfolioTransactionSummary");
            Assert.Equal("VMGold.dbo.spREPortfolioTransactionSummary", call.CommandText);
            Assert.Equal(1, call.Parameters["@callByMail"]);
            Assert.Equal("1/2/1900", call.Parameters["@tranDateUpTo"]); // the "Null" sentinel
            Assert.Equal("29-Feb-2024", call.Parameters["@navUpToDate"]);
            // The bool true must be bound as the byte 1.
            Assert.Equal((byte)1, call.Parameters["@activeFundsOnly"]);
            // This parameter is named @orderby in lower case, unlike the summary's @orderBy, and
            // its value stays a string.
            Assert.Equal("N", call.Parameters["@orderby"]);
            Assert.Equal(true, call.Parameters["@IsNotRedeemed"]);
            Assert.Equal(new[] { 21, 22 }, StandIn.TempIds(dataLib, "TempCustomers"));
            Assert.Equal(new[] { 5 }, StandIn.TempIds(dataLib, "TempDistributor"));
            string navInsert = NavInsert(dataLib, "TempNavUpToData");
            // Here the NAV insert uses @tranDateUpTo as a bound parameter instead of embedding the
            // date, and it receives the same converted value as the procedure.
            Assert.Contains("T.TranDate <= @tranDateUpTo", navInsert);
            Assert.Equal("1/2/1900", StandIn.Calls(dataLib, "INSERT INTO #TempNavUpToData").Single().Parameters["@tranDateUpTo"]);
            // In this report the customer IDs filter on G.GrouID, where the summary filtered on
            // F.MembID.
            Assert.Contains("G.GrouID  IN ( SELECT IDFld FROM #TempCustomers)", navInsert);
        }

        /// <summary>
        /// Format "2" switches to the date-period procedure and three NAV temp tables instead of
        /// TempNavUpToData.
        /// </summary>
        [Fact]
        public void PortfolioTransactionSummaryPeriodBuildsStartEndAndTodayNavTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioTransactionSummaryDatePeriod_new", "FundName,OpeningValue,ClosingValue", "Beta Debt", 4000m, 4300m);
            ProcessParameters pp = TransactionParams("2", "StartDate", "01-Apr-2023", "EndDate", "31-Mar-2024", "FundCateID", 3);

            DataSet ds = new PortfolioTransactionSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Equal(new[] { "portFolioTransactionSummaryDataTable" }, StandIn.Names(ds));
            Assert.Equal(4300m, ds.Tables[0].Rows[0]["ClosingValue"]);
            // Calls matches the period procedure by its shared prefix; CommandText confirms that
            // the _new variant ran.
            RecordedCommand call = StandIn.Calls(dataLib, "spREPortfolioTransactionSummary").Single();
            Assert.Equal("VMGold.dbo.spREPortfolioTransactionSummaryDatePeriod_new", call.CommandText);
            Assert.Equal("01-Apr-2023", call.Parameters["@startDate"]);
            Assert.Equal("31-Mar-2024", call.Parameters["@endDate"]);
            Assert.Equal(3, call.Parameters["@fundCateID"]);
            // The start-period NAV table is cut at the day before StartDate, while the end-period
            // table uses EndDate itself.
            Assert.Contains("NAVDATE <= '" + D(2023, 3, 31) + "'", NavInsert(dataLib, "TempStartPeriodNavData"));
            Assert.Contains("NAVDATE <= '" + D(2024, 3, 31) + "'", NavInsert(dataLib, "TempEndPeriodNavData"));
            // The as-on-today table is cut at the current date, written in the same format.
            Assert.Contains("NAVDATE <= '" + DateTime.Now.ToString("dd/MMM/yyyy") + "'", NavInsert(dataLib, "TempAsOnTodayNavData"));
            Assert.False(StandIn.Connection(dataLib).TempTables.Tables.Contains("TempNavUpToData"));
        }

        /// <summary>
        /// AppDBName must redirect both the NAV source table and the temp-table drop to the named
        /// database, and no command may name VMGold.
        /// </summary>
        [Fact]
        public void PortfolioTransactionSummaryBuildsNavTableFromGivenAppDatabase()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioTransactionSummary", "FundName", "Alpha Equity");
            ProcessParameters pp = TransactionParams("1", "AppDBName", "VMArchive", "TranDateUpTo", "31-Dec-2023",
                "NavUpTo", true, "NavDateUpTo", "31-Dec-2023");

            new PortfolioTransactionSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolioData");

            Assert.Contains("FROM VMArchive.dbo.UMNAV A", NavInsert(dataLib, "TempNavUpToData"));
            Assert.Contains(StandIn.Connection(dataLib).Commands, c => c.CommandText == "EXECUTE VMArchive.dbo.spDropTempTable '#TempNavUpToData'");
            Assert.DoesNotContain(StandIn.Connection(dataLib).Commands, c => c.CommandText.Contains("VMGold."));
        }

        /// <summary>
        /// Temp-table names are passed as quoted text arguments in a fixed order: customer, branch,
        /// sub-broker, then OrderBy. A given selection becomes '#Name', and the null branch
        /// selection becomes an empty string.
        /// </summary>
        [Fact]
        public void PortfolioPresentationRunsOverItsTempTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioPresentation", "CustomerName,TotalValue", "R. Mehta", 725000m);
            ProcessParameters pp = StandIn.Params("TempCustomerTable", StandIn.Ids("LookUpID", 31, 32), "TempBranchesTable", null,
                "TempSubBrokerTable", StandIn.Ids("LookUpID", 8), "OrderBy", "Name");

            DataSet ds = new PortfolioPresentationMaster(dataLib).ProcessReportData(pp);

            Assert.Equal("REPortfolioPresentationDataSet", ds.DataSetName);
            Assert.Equal(new[] { "REPortfolioPresentationTable" }, StandIn.Names(ds));
            Assert.Equal(725000m, ds.Tables[0].Rows[0]["TotalValue"]);
            Assert.Equal("EXECUTE VMGold.dbo.spREPortfolioPresentation '#TempCustomerTable','','#TempSubBrokerTable','Name'",
                StandIn.Calls(dataLib, "spREPortfolioPresentation").Single().CommandText);
            Assert.Equal(new[] { 31, 32 }, StandIn.TempIds(dataLib, "TempCustomerTable"));
            Assert.Equal(new[] { 8 }, StandIn.TempIds(dataLib, "TempSubBrokerTable"));
        }

        /// <summary>
        /// Seeds the four procedures the consolidated MF data is built from, in the order their
        /// tables are expected in the result.
        /// </summary>
        private static void SeedConsolidated()
        {
            StandIn.Seed("spREConsolidatedMain", "GrouName,MembName", "Mehta Family", "R. Mehta");
            StandIn.Seed("spREPortfolioSummary", "FundName,MarketValue", "Alpha Equity", 15000m);
            StandIn.Seed("spREGainLoss", "FundName,GainLoss", "Alpha Equity", 1800m);
            StandIn.Seed("spRESipData", "FundName,SIPAmount", "Alpha Equity", 2000m);
        }

        /// <summary>
        /// GetMFData builds one data set from four procedures. The MFMembID IDs in TempGroupDetail
        /// are expected to end up in TempCustomers.
        /// </summary>
        [Fact]
        public void ConsolidatedInvestChartGetsFourMFTables()
        {
            DataLib dataLib = StandIn.NewDataLib();
            SeedConsolidated();
            ProcessParameters pp = StandIn.Params("TempGroup", StandIn.Ids("GrouID", 2), "TempGroupDetail", StandIn.Ids("MFMembID", 41, 42));

            DataSet ds = new ConsolidatedInvestChartSqlServerDalMaster(dataLib).ProcessReportDataEx(pp, "GetMFData");

            Assert.Equal("MFDataSet", ds.DataSetName);
            Assert.Equal(new[] { "GroupDetailDataTable", "portFolioSummaryDataTable", "REGainLossTable", "SIPDataTable" }, StandIn.Names(ds));
            Assert.Equal("Mehta Family", ds.Tables[0].Rows[0]["GrouName"]);
            Assert.Equal(1800m, ds.Tables[2].Rows[0]["GainLoss"]);
            Assert.Equal(2000m, ds.Tables[3].Rows[0]["SIPAmount"]);
            Assert.Equal("EXECUTE VMGold.dbo.spREConsolidatedMain 0", StandIn.Calls(dataLib, "spREConsolidatedMain").Single().CommandText);
            // Only the text up to the opening quote of the next argument is compared for the
            // summary and gain-loss calls.
            Assert.StartsWith("EXECUTE VMGold.dbo.spREPortfolioSummary 0 ,'", StandIn.Calls(dataLib, "spREPortfolioSummary").Single().CommandText);
            Assert.StartsWith("EXECUTE VMGold.dbo.spREGainLoss 0, '", StandIn.Calls(dataLib, "spREGainLoss").Single().CommandText);
            Assert.Equal(new[] { 41, 42 }, StandIn.TempIds(dataLib, "TempCustomers"));
        }

        /// <summary>
        /// GetLICData and GetSSData must return named but empty data sets without touching the
        /// connection. The group and VMPro methods each send one text command.
        /// </summary>
        [Fact]
        public void ConsolidatedInvestChartGetsGroupAndVMProDataAndEmptyLICAndSSSets()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spConsolidatedMappedData", "MFMembID,LIMembID", 41, 900);
            StandIn.Seed("GetVMProSMAndIMDataForReport", "Product,Value", "Shares", 51000m);
            ConsolidatedInvestChartSqlServerDalMaster master = new ConsolidatedInvestChartSqlServerDalMaster(dataLib);
            ProcessParameters filters = StandIn.Params("TempBranches", null, "TempSaleChannels", null);

            DataSet lic = master.ProcessReportDataEx(filters, "GetLICData");
            DataSet ss = master.ProcessReportDataEx(filters, "GetSSData");
            Assert.Equal("LICDataSet", lic.DataSetName);
            Assert.Equal("SSDataSet", ss.DataSetName);
            Assert.Empty(lic.Tables);
            Assert.Empty(ss.Tables);
            Assert.Empty(StandIn.Connection(dataLib).Commands);

            DataSet group = master.ProcessReportDataEx(StandIn.Params("GroupID", 7), "GetGroupData");
            // The group code has padding spaces and an apostrophe. The expected text shows it
            // trimmed with the apostrophe doubled, so " G'01 " is sent as 'G''01'.
            DataSet vmPro = master.ProcessReportDataEx(StandIn.Params("MFGrouCode", " G'01 "), "GetVMProSSAndIMData");

            Assert.Equal(900, group.Tables[0].Rows[0]["LIMembID"]);
            Assert.Equal(51000m, vmPro.Tables[0].Rows[0]["Value"]);
            // Exactly these two commands are recorded, in call order, which also shows that the
            // LIC and SS calls added none.
            Assert.Equal(new[] { "EXECUTE VMGold.dbo.spConsolidatedMappedData 7", "EXECUTE VMGold.dbo.GetVMProSMAndIMDataForReport 'G''01'" },
                StandIn.Connection(dataLib).Commands.Select(c => c.CommandText));
        }

        /// <summary>
        /// The comprehensive chart must return the same four tables. With null group selections,
        /// the first command recorded is the drop of TempCustomers.
        /// </summary>
        [Fact]
        public void ComprehensivePortfolioChartRunsConsolidatedInvestChart()
        {
            DataLib dataLib = StandIn.NewDataLib();
            SeedConsolidated();

            DataSet ds = new ComprehensivePortfolioChartMaster(dataLib).ProcessReportDataEx(
                StandIn.Params("TempGroup", null, "TempGroupDetail", null), "GetMFData");

            Assert.Equal(new[] { "GroupDetailDataTable", "portFolioSummaryDataTable", "REGainLossTable", "SIPDataTable" }, StandIn.Names(ds));
            Assert.Equal(15000m, ds.Tables[1].Rows[0]["MarketValue"]);
            Assert.Equal("EXECUTE VMGold.dbo.spDropTempTable '#TempCustomers'", StandIn.Connection(dataLib).Commands[0].CommandText);
        }

        /// <summary>
        /// Checks both goalwise entry points and the NAV source chosen when the NAV date falls
        /// before LatestNAVDate.
        /// </summary>
        [Fact]
        public void GoalwisePortfolioGetsGoalMappedInvestments()
        {
            DataLib dataLib = StandIn.NewDataLib();
            StandIn.Seed("spREPortfolioSummaryGoalMappedInvest", "GoalName,Invested,CurrentValue", "Education", 300000m, 342000m);
            ProcessParameters pp = StandIn.Params("callByMail", 0, "TempCustomers", StandIn.Ids("LookUpID", 51), "ShowPartialFolioNo", 2,
                "TranDateUpTo", "30-Jun-2024", "NavDateUpTo", "28-Jun-2024", "LatestNAVDate", "30-Jun-2024",
                "IsNotRedeemed", false, "ignoreRedeemedUnits", true);
            GoalwisePortfolioMaster master = new GoalwisePortfolioMaster(dataLib);

            DataSet ds = master.ProcessReportData(pp);

            Assert.Equal("GoalwisePortfolioDataSet", ds.DataSetName);
            Assert.Equal(new[] { "GoalwisePortfolioData" }, StandIn.Names(ds));
            Assert.Equal(new object[] { "Education", 300000m, 342000m }, ds.Tables[0].Rows[0].ItemArray);
            // The positional arguments are 0, the transaction date and NAV date both written via
            // D, ShowPartialFolioNo 2, IsNotRedeemed False, ignoreRedeemedUnits True, then a
            // trailing 1.
            Assert.Equal("EXECUTE VMGold.dbo.spREPortfolioSummaryGoalMappedInvest 0, '" + D(2024, 6, 30) + "','" + D(2024, 6, 28) + "',2,False,True,1",
                StandIn.Calls(dataLib, "spREPortfolioSummaryGoalMappedInvest").Single().CommandText);
            Assert.Equal(new[] { 51 }, StandIn.TempIds(dataLib, "TempCustomers"));
            // the NAV date is before the latest NAV date: NAVs up to it come from UMNAV
            string navInsert = NavInsert(dataLib, "TempNavUpToData");
            // The spacing in "dbo. UMNAV  A" is part of the exact text expected.
            Assert.Contains("FROM VMGold.dbo. UMNAV  A", navInsert);
            // The insert binds TranDateUpTo, not NavDateUpTo, as @tranDateUpTo.
            Assert.Equal("30-Jun-2024", StandIn.Calls(dataLib, "INSERT INTO #TempNavUpToData").Single().Parameters["@tranDateUpTo"]);

            // The Ex entry with GetGoalwisePortfolio must give the same single table as the plain
            // entry.
            Assert.Equal(new[] { "GoalwisePortfolioData" }, StandIn.Names(master.ProcessReportDataEx(pp, "GetGoalwisePortfolio")));
        }

        /// <summary>
        /// An AppDBName holding a semicolon and a second statement must make the consolidated chart
        /// throw before any command is recorded. Unknown method names must throw on each Ex entry.
        /// </summary>
        [Fact]
        public void PortfolioReportsRefuseUnknownMethodAndUnsafeAppDBName()
        {
            DataLib dataLib = StandIn.NewDataLib();
            ProcessParameters pp = StandIn.Params("AppDBName", "VMGold;DROP TABLE UMFolio", "TempGroup", null, "TempGroupDetail", null);

            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new ConsolidatedInvestChartSqlServerDalMaster(dataLib).ProcessReportDataEx(pp, "GetMFData"));
            Assert.Empty(StandIn.Connection(dataLib).Commands);

            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new PortfolioSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolio"));
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new PortfolioTransactionSummaryMaster(dataLib).ProcessReportDataEx(pp, "GetPortfolio"));
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new ConsolidatedInvestChartSqlServerDalMaster(dataLib).ProcessReportDataEx(pp, "GetMF"));
        }
    }
}
