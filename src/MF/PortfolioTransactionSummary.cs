/*
 * Produces the portfolio transaction summary report as a DataSet by running one of two stored
 * procedures against the application database. ProcessReportDataEx dispatches on a method name,
 * and GetPortfolioData does the work. GetPortfolioData reads the report options from
 * ProcessParameters and turns the branch, sales-channel, customer and distributor filter views,
 * plus any filter tables held in the session, into temporary tables on one connection. It then
 * fills the result from that same connection. A Format value of "1" selects the up-to-date
 * procedure with transaction and NAV cut-off dates; any other value selects the date-period
 * procedure, which first builds start, end and today NAV tables.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class PortfolioTransactionSummary
    {
        #region Class Level Variable Declarations
        /// <summary>
        /// DataLib given to the constructor; GetPortfolioData takes its connection, command and
        /// adapter from it, and the RestoreConnection action rewrites its DataSourceKey.
        /// </summary>
        private DataLib dataLibrary = null;
        private IDbConnection gConnection = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the given DataLib; no connection or command is created until a report method
        /// runs.
        /// </summary>
        internal PortfolioTransactionSummary(DataLib dataLib)
        {
            DALCommon gDALCommon = null;
            try
            {
                this.dataLibrary = dataLib;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region ProcessReportData()
        /// <summary>
        /// Returns null whatever it is given; report data comes from ProcessReportDataEx with the
        /// name "GetPortfolioData".
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Dispatches on an exact, case-sensitive methodName. "GetPortfolioData" returns the filled
        /// report DataSet, and "RestoreConnection" points the DataLib back at
        /// DBSettings.DBSourceKey and returns null. Any other name, including null, falls to the
        /// default case and throws the application Exception.
        /// </summary>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            try
            {
                switch (methodName)
                {
                    case "GetPortfolioData":
                        return GetPortfolioData(processParameters);

                    case "RestoreConnection":
                        // Later calls through this same DataLib then use the source key configured
                        // in DBSettings.
                        dataLibrary.DataSourceKey = DBSettings.DBSourceKey;
                        break;

                    default:
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.PortfolioTransactionSummary.ProcessReportDataEx() ");
                }
                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Works in four stages: read options from processParameters, rebuild the filter temp
        /// tables on one connection, add the parameters for the chosen stored procedure, and fill a
        /// DataSet whose first table is renamed for the caller. Parameters read through .Value
        /// without a null test (TempBranches, callByMail, Format, StartDate, EndDate and others)
        /// must be present or a NullReferenceException is thrown. Those tested against null first
        /// fall back to defaults.
        /// </summary>
        private DataSet GetPortfolioData(ProcessParameters processParameters)
        {
            DataSet portFolioTransactionDetailsLists;


            DataTable dataTable = null;
            DataView tempCustomer = null;
            DataView tempSaleChannel = null;
            DataView tempDistributor = null;

            DataView tempBranch = null;
            DALCommon gDALCommon = null;
            CommonLib commonLib = null;
            ProcessParameter dbNameKey = null;
            IDbConnection gConnection = null;
            IDbCommand gSQLCommand = null;
            IDbDataAdapter slqAdapter = null;
            IDbDataParameter[] parameter;
            bool tranPeriodCheck = false;
            bool isAsOnDateAvail = false;
            int callByMail = 0;
            string tempBranches = "";
            string tempSaleChannels = "";
            string tempDistributors = "";
            string tempCustomers = "";
            string appDBName = "";

            string schemeCode = "";
            string endDate = "";
            string startDate = "";

            string navUpToDate = "";
            string tranUptoDate = "";

            string orderBy = "";
            string sortOrder = "";
            byte activeOption = 0;
            bool IsNotRedeemed = false;
            int fundsOption = 0;
            int showPartialFolioNo = 0;

            try
            {
                gDALCommon = new DALCommon(dataLibrary);
                // With no "AppDBName" parameter the database name comes from DBSettings for the
                // DataLib's DBInUse; otherwise the supplied name is used and is also handed to
                // DALCommon and CommonLib. Either way it later prefixes the stored procedure name.
                dbNameKey = processParameters.Item("AppDBName");
                if (dbNameKey == null)
                {
                    commonLib = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                    gConnection = dataLibrary.GetConnection();

                }
                else
                {
                    appDBName = Convert.ToString(dbNameKey.Value);
                    gDALCommon.AppDBName = appDBName;
                    commonLib = new CommonLib(appDBName, dataLibrary);
                    gConnection = dataLibrary.GetConnection();
                }
                portFolioTransactionDetailsLists = new DataSet("portFolioTransactionSummaryDataset");

                tempBranch = (DataView)processParameters.Item("TempBranches").Value;
                tempSaleChannel = (DataView)processParameters.Item("TempSaleChannels").Value;
                tempCustomer = (DataView)processParameters.Item("TempCustomers").Value;
                tempDistributor = (DataView)processParameters.Item("TempDistributor").Value;

                // callByMail goes to every NAV temp-table build and to @callByMail;
                // activeFundsOnly is read as a byte and sent with DbType.Boolean in both branches.
                callByMail = Convert.ToInt16(processParameters.Item("callByMail").Value);
                activeOption = Convert.ToByte(processParameters.Item("activeFundsOnly").Value);

                // The "Format" value, not the "orderBy" parameter, decides the branch below: "1"
                // picks the up-to-date procedure and anything else the date-period one. "orderBy"
                // is read separately into sortOrder.
                orderBy = Convert.ToString(processParameters.Item("Format").Value);

                // Both dates are read as strings whichever branch runs; the period branch parses
                // them with Convert.ToDateTime under the current culture.
                startDate = processParameters.Item("StartDate").Value.ToString();


                endDate = processParameters.Item("EndDate").Value.ToString();

                // IsNotRedeemed stays false and fundsOption stays 0 when their parameters are
                // absent.
                if (processParameters.Item("IsNotRedeemed") != null)
                {
                    IsNotRedeemed = Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value);
                }
                if (processParameters.Item("FundCateID") != null)
                {
                    fundsOption = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                }

                // navUpToDate is set only when both NavUpTo and NavDateUpTo carry values. A null
                // here means the up-to-date branch builds no TempNavUpToData table.
                if (processParameters.Item("NavUpTo").Value != null)
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        navUpToDate = processParameters.Item("NavDateUpTo").Value.ToString();
                    }
                    else
                    {
                        navUpToDate = null;
                    }
                }
                else
                {
                    navUpToDate = null;
                }


                // Each non-empty filter view becomes a temp table keyed on LookUpID, created on
                // gConnection, the connection the stored procedure later runs on. A null or empty
                // view instead drops any table of that name left from an earlier run, so an old
                // filter does not linger.
                if (tempBranch != null && tempBranch.Count != 0)
                {
                    tempBranches = commonLib.CreateTempTable(gConnection, "TempBranches", tempBranch, "LookUpID");
                }
                else
                {
                    commonLib.DropTempTable(gConnection, "TempBranches");
                }
                if (tempSaleChannel != null && tempSaleChannel.Count != 0)
                {
                    tempSaleChannels = commonLib.CreateTempTable(gConnection, "TempSaleChannels", tempSaleChannel, "LookUpID");
                }
                else
                {
                    commonLib.DropTempTable(gConnection, "TempSaleChannels");
                }
                if (tempCustomer != null && tempCustomer.Count != 0)
                {
                    tempCustomers = commonLib.CreateTempTable(gConnection, "TempCustomers", tempCustomer, "LookUpID");
                }
                else
                {
                    commonLib.DropTempTable(gConnection, "TempCustomers");
                }
                if (tempDistributor != null && tempDistributor.Count != 0)
                {
                    tempDistributors = commonLib.CreateTempTable(gConnection, "TempDistributor", tempDistributor, "LookUpID");
                }
                else
                {
                    commonLib.DropTempTable(gConnection, "TempDistributor");
                }

                // Any failure in this block is caught and ignored, including running outside a web
                // request where HttpContext.Current is null, so the report proceeds without the
                // session filter tables.
                try
                {

                    // Each table in the session's "CommonFilterDataSet" is recreated as "Temp"
                    // plus its name, keyed on "ID"; for example, a session table named Funds
                    // becomes TempFunds. Dropping first replaces any copy from a previous report.
                    if (System.Web.HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet commonFilterDataSet = (DataSet)System.Web.HttpContext.Current.Session["CommonFilterDataSet"];

                        if (commonFilterDataSet != null)
                        {
                            string tempTableName = "";
                            foreach (DataTable table in commonFilterDataSet.Tables)
                            {
                                tempTableName = "Temp" + table.TableName;
                                commonLib.DropTempTable(gConnection, tempTableName);
                                commonLib.CreateTempTable(gConnection, tempTableName, table.DefaultView, "ID");
                            }
                        }
                    }

                }
                catch
                {
                }



                // One command on gConnection serves both branches, and only CommandText and the
                // parameters differ between them. A CommandTimeout of 0 lets the procedure run
                // with no time limit.
                gSQLCommand = dataLibrary.CreateCommand();
                gSQLCommand.Connection = gConnection;
                gSQLCommand.CommandType = CommandType.StoredProcedure;
                gSQLCommand.CommandTimeout = 0;

                // Up-to-date branch: runs spREPortfolioTransactionSummary with transaction and NAV
                // cut-off dates, sort order, partial folio setting and the IsNotRedeemed flag.
                if (orderBy == "1")
                {
                    if (processParameters.Item("tranPeriodCheck") != null)
                    {
                        tranPeriodCheck = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);

                    }
                    // TranDateUpTo is required in this branch; its string form is either a date or
                    // the literal text "Null".
                    tranUptoDate = processParameters.Item("TranDateUpTo").Value.ToString();
                    if (processParameters.Item("orderBy") != null)
                    {
                        sortOrder = Convert.ToString(processParameters.Item("orderBy").Value);
                    }
                    // This SqlParameter array only stages values, starting each at DBNull. The
                    // parameters actually sent are created from gSQLCommand and copy these values.
                    parameter = new IDbDataParameter[6];


                    parameter[0] = new SqlParameter("@callByMail", SqlDbType.Int);
                    parameter[0].Value = DBNull.Value;
                    parameter[1] = new SqlParameter("@tranDateUpTo", SqlDbType.DateTime);
                    parameter[1].Value = DBNull.Value;
                    parameter[2] = new SqlParameter("@navUpToDate", SqlDbType.DateTime);
                    parameter[2].Value = DBNull.Value;
                    parameter[3] = new SqlParameter("@showPartialFolioNo", SqlDbType.Int);
                    parameter[3].Value = DBNull.Value;

                    parameter[0].Value = callByMail;
                    parameter[4] = new SqlParameter("@orderBy", SqlDbType.VarChar);
                    parameter[4].Value = DBNull.Value;
                    parameter[5] = new SqlParameter("@IsNotRedeemed", SqlDbType.Bit);
                    parameter[5].Value = DBNull.Value;


                    //Transaction Date
                    if (tranUptoDate != "Null")
                    {
                        parameter[1].Value = tranUptoDate;
                    }
                    else
                    {
                        // When TranDateUpTo is the text "Null", this fixed fallback date is sent
                        // as @tranDateUpTo and is also what CreateTempNavUpToTable receives.
                        tranUptoDate = "1/2/1900";
                        parameter[1].Value = tranUptoDate;

                    }

                    // Clears any TempNavUpToData left from an earlier run before it is rebuilt
                    // below or left absent.
                    commonLib.DropTempTable(gConnection, "TempNavUpToData");

                    //Nav Date
                    if (navUpToDate != null)
                    {
                        parameter[2].Value = navUpToDate;
                        // The NAV table is built from the NAV and transaction cut-offs, callByMail
                        // and the customer filter view, on the same connection as the procedure.
                        gDALCommon.CreateTempNavUpToTable(gConnection, "TempNavUpToData", callByMail, navUpToDate, tranUptoDate, tempCustomer);

                    }
                    else
                    {
                        commonLib.DropTempTable(gConnection, "TempNavUpToData");
                    }

                    // showPartialFolioNo stays 0 when ShowPartialFolioNo is not given.
                    if (processParameters.Item("ShowPartialFolioNo") != null && processParameters.Item("ShowPartialFolioNo").Value != "")
                    {
                        showPartialFolioNo = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);
                    }
                    parameter[3].Value = showPartialFolioNo;
                    parameter[4].Value = sortOrder;
                    parameter[5].Value = IsNotRedeemed;

                    // The procedure name is fully qualified; for example, appDBName "ReportsDb"
                    // with object owner "dbo" gives
                    // "ReportsDb.dbo.spREPortfolioTransactionSummary".
                    schemeCode = appDBName + "." + DBSettings.DBObjectOwner + ".spREPortfolioTransactionSummary";


                    // Each parameter is created by the command itself, so it is of the DataLib's
                    // provider type. It is then given its name, value and type and added; these
                    // names are what the procedure binds to.
                    IDbDataParameter callByMailParam = gSQLCommand.CreateParameter();
                    callByMailParam.ParameterName = "@callByMail";
                    callByMailParam.Value = parameter[0].Value;
                    callByMailParam.DbType = DbType.Int32;
                    gSQLCommand.Parameters.Add(callByMailParam);
                    callByMailParam = null;

                    IDbDataParameter transDateParam = gSQLCommand.CreateParameter();
                    transDateParam.ParameterName = "@tranDateUpTo";
                    transDateParam.Value = parameter[1].Value;
                    transDateParam.DbType = DbType.DateTime;
                    gSQLCommand.Parameters.Add(transDateParam);
                    transDateParam = null;


                    IDbDataParameter navDateParam = gSQLCommand.CreateParameter();
                    navDateParam.ParameterName = "@navUpToDate";
                    navDateParam.Value = parameter[2].Value;
                    navDateParam.DbType = DbType.DateTime;
                    gSQLCommand.Parameters.Add(navDateParam);
                    navDateParam = null;

                    // @activeFundsOnly is the one parameter here not staged in the array; it takes
                    // activeOption directly.
                    IDbDataParameter activeFundparam = gSQLCommand.CreateParameter();
                    activeFundparam.ParameterName = "@activeFundsOnly";
                    activeFundparam.Value = activeOption;
                    activeFundparam.DbType = DbType.Boolean;
                    gSQLCommand.Parameters.Add(activeFundparam);


                    IDbDataParameter callByMailFolioParam = gSQLCommand.CreateParameter();
                    callByMailFolioParam.ParameterName = "@showPartialFolioNo";
                    callByMailFolioParam.Value = parameter[3].Value;
                    callByMailFolioParam.DbType = DbType.Int16;
                    gSQLCommand.Parameters.Add(callByMailFolioParam);
                    callByMailFolioParam = null;


                    IDbDataParameter orderbyParam = gSQLCommand.CreateParameter();
                    orderbyParam.ParameterName = "@orderby";
                    orderbyParam.Value = parameter[4].Value;
                    orderbyParam.DbType = DbType.String;
                    gSQLCommand.Parameters.Add(orderbyParam);
                    orderbyParam = null;

                    IDbDataParameter IsNotRedeemedParam = gSQLCommand.CreateParameter();
                    IsNotRedeemedParam.ParameterName = "@IsNotRedeemed";
                    IsNotRedeemedParam.Value = parameter[5].Value;
                    IsNotRedeemedParam.DbType = DbType.String;
                    gSQLCommand.Parameters.Add(IsNotRedeemedParam);
                    IsNotRedeemedParam = null;
                }
                else
                {
                    // Date-period branch: the three NAV tables are dropped first, so each
                    // CreateTempNavUpToTable below starts with nothing left from an earlier run.
                    commonLib.DropTempTable(gConnection, "TempStartPeriodNavData");
                    commonLib.DropTempTable(gConnection, "TempEndPeriodNavData");
                    commonLib.DropTempTable(gConnection, "TempAsOnTodayNavData");

                    // Start-period NAV is taken as of the day before startDate, so a start on the
                    // first of a month uses the last day of the previous month. End-period NAV
                    // uses endDate itself and the third table uses today. All three dates are
                    // formatted "dd/MMM/yyyy", whose month abbreviation follows the current
                    // culture.
                    DateTime tempDate = Convert.ToDateTime(startDate);
                    tempDate = tempDate.AddDays(-1);
                    navUpToDate = tempDate.ToString("dd/MMM/yyyy");
                    gDALCommon.CreateTempNavUpToTable(gConnection, "TempStartPeriodNavData", callByMail, navUpToDate);
                    gDALCommon.CreateTempNavUpToTable(gConnection, "TempEndPeriodNavData", callByMail, Convert.ToDateTime(endDate).ToString("dd/MMM/yyyy"));
                    gDALCommon.CreateTempNavUpToTable(gConnection, "TempAsOnTodayNavData", callByMail, DateTime.Now.ToString("dd/MMM/yyyy"));



                    // Only callByMail, the two dates, activeFundsOnly and, when set, fundCateID
                    // are passed. The sort order, redemption and partial folio options are not
                    // sent in this branch.
                    parameter = new IDbDataParameter[3];
                    parameter[0] = new SqlParameter("@callByMail", SqlDbType.Int);
                    parameter[0].Value = callByMail;
                    parameter[1] = new SqlParameter("@startDate", SqlDbType.DateTime);
                    parameter[1].Value = startDate;
                    parameter[2] = new SqlParameter("@endDate", SqlDbType.DateTime);
                    parameter[2].Value = endDate;

                    schemeCode = appDBName + "." + DBSettings.DBObjectOwner + ".spREPortfolioTransactionSummaryDatePeriod_new";

                    IDbDataParameter callByMailParam = gSQLCommand.CreateParameter();
                    callByMailParam.ParameterName = "@callByMail";
                    callByMailParam.Value = parameter[0].Value;
                    callByMailParam.DbType = DbType.Int32;
                    gSQLCommand.Parameters.Add(callByMailParam);
                    callByMailParam = null;

                    IDbDataParameter startDateParam = gSQLCommand.CreateParameter();
                    startDateParam.ParameterName = "@startDate";
                    startDateParam.Value = parameter[1].Value;
                    startDateParam.DbType = DbType.DateTime;
                    gSQLCommand.Parameters.Add(startDateParam);
                    startDateParam = null;

                    IDbDataParameter endDateParam = gSQLCommand.CreateParameter();
                    endDateParam.ParameterName = "@endDate";
                    endDateParam.Value = parameter[2].Value;
                    endDateParam.DbType = DbType.DateTime;
                    gSQLCommand.Parameters.Add(endDateParam);
                    endDateParam = null;

                    IDbDataParameter activeFundparam = gSQLCommand.CreateParameter();
                    activeFundparam.ParameterName = "@activeFundsOnly";
                    activeFundparam.Value = activeOption;
                    activeFundparam.DbType = DbType.Boolean;
                    gSQLCommand.Parameters.Add(activeFundparam);

                    // With FundCateID absent or 0, no @fundCateID parameter is added at all.
                    if (fundsOption != 0)
                    {
                        IDbDataParameter fundCateIDParam = gSQLCommand.CreateParameter();
                        fundCateIDParam.ParameterName = "@fundCateID";
                        fundCateIDParam.Value = fundsOption;
                        fundCateIDParam.DbType = DbType.Int32;
                        gSQLCommand.Parameters.Add(fundCateIDParam);
                    }

                }


                // CommandText is set once, after either branch has chosen schemeCode; the command
                // type is already StoredProcedure.
                gSQLCommand.CommandText = schemeCode;

                // Fill adds every result set the procedure returns as a table and only the first
                // is renamed, so a procedure that returns no result set makes Tables[0] throw.
                slqAdapter = dataLibrary.CreateDataAdapter();

                //Bind SelectCommand to SqlDataAdapter
                slqAdapter.SelectCommand = gSQLCommand;
                slqAdapter.Fill(portFolioTransactionDetailsLists);

                // DataSetName is set again to the same name given when the DataSet was
                // constructed.
                portFolioTransactionDetailsLists.DataSetName = "portFolioTransactionSummaryDataset";
                portFolioTransactionDetailsLists.Tables[0].TableName = "portFolioTransactionSummaryDataTable";

                return portFolioTransactionDetailsLists;
            }
            catch (SqlException)
            {
                // SQL, OLE DB and all other exceptions are rethrown unchanged, keeping their stack
                // traces.
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure: the command is disposed and the local references
                // are cleared.
                commonLib = null;
                tempBranch = null;
                tempSaleChannel = null;
                tempCustomer = null;
                tempDistributor = null;
                if (gSQLCommand != null)
                {
                    gSQLCommand.Dispose();
                    gSQLCommand = null;
                }
                if (slqAdapter != null)
                {
                    slqAdapter = null;
                }
            }
        }


    }
}
