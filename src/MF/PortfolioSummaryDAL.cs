/*
 * Builds the portfolio summary and XIRR transaction data sets for mutual fund reports by running
 * stored procedures on SQL Server. Callers go through ProcessReportDataEx, which uses the method
 * name to pick GetPortfolioData or GetXirrAmount, or to reset the DataLib's data source key. Both
 * data methods first choose a database name, either from an AppDBName parameter when one is given
 * or from the DataLib's database in use. GetPortfolioData loads filter lists into fixed-name temp
 * tables on the connection, may build a NAV temp table, runs the summary procedure with fixed and
 * optional parameters, names the result tables by position and may append a goal-mapped investment
 * table. The DataLib passed to the constructor is shared by every call on the instance.
 */
using System;
using System.Linq;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class PortfolioSummary
    {
        /// <summary>
        /// Set by the constructor. It supplies connections, commands, adapters and the database in
        /// use to every method here.
        /// </summary>
        private DataLib dataLibrary = null;
        private IDbConnection gConnection = null;
        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="datalib">instance of the DataLib.DataLib class used for database access.</param>
        internal PortfolioSummary(DataLib datalib)
        {
            DALCommon dalCommon = null;
            try
            {
                dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This function gets the data from database and Creates and fills a dataset with data
        /// </summary>
        /// <param name="processParameters">Instance of the ProcessParameters containing filter parameters for the dataset.</param>
        /// <returns>Instance of the DataSet containing the data for the dataset.</returns>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }

        /// <summary>
        /// This function gets the data from database and Creates and fills a dataset with data
        /// </summary>
        /// <param name="processParameters">Instance of the ProcessParameters containing filter parameters for the dataset.</param>
        /// <returns>Instance of the DataSet containing the data for the dataset.</returns>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            
            try
            {


                // Dispatches on the exact, case-sensitive method name. Any name not listed throws
                // the application exception.
                switch (methodName)
                {
                    case "GetPortfolioData":
                        return GetPortfolioData(processParameters);
                    case "GetXirrAmount":
                        return GetXirrAmount(processParameters);
                    case "RestoreConnection":
                        // Changes state on the shared DataLib: later calls through this instance
                        // use DBSettings.DBSourceKey as their data source key. No data set is
                        // returned.
                        dataLibrary.DataSourceKey = DBSettings.DBSourceKey;
                        return null;
                    default:
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.PortfolioSummary.ProcessReportDataEx() ");
                }

            }
            catch
            {
                // Rethrows unchanged; a bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// this function is used for fetch Portfolio Data
        /// </summary>
        /// <param name="processParameters">Instance of the ProcessParameters containing filter parameters for the dataset.</param>
        /// <returns></returns>
        private DataSet GetPortfolioData(ProcessParameters processParameters)
        {
            DataSet portfolioSummaryDataSet;
            DataTable portfolioSummaryDataTable = null;
            DataTable TempFolioDataTable = null;
            DataView tempBranchDataView = null;
            DataView tempSaleChannelDataView = null;
            DataView tempCustomerDataView = null;
            DataView tempDistributorDataView = null;
            DataView tempFolioDataView = null;
            DataView tempFundDataView = null;

            DALCommon _DalCommon = null;
            string sSQLString = null;
            CommonLib commonlib = null;
            string sTempBranchDataView = "";
            string sTempSaleChannelDataView = "";
            string sTempCustomerDataView = "";
            string sTempDistributorDataView = "";
            string sTempFolioDataView = "";
            string sTempFundDataView = "";
            // Despite its name, boolCallByMail holds the tranPeriodCheck flag. callByMail is the
            // value sent as @callByMail.
            Boolean boolCallByMail = false;
            int showPartialFolioNo = 0;
            char OrderBy = 'F';
            string sDBName;
            string TranDateUpTo = "";
            string NavDateUpTo = "";
            string GoalMappedInvest = "";
            string LatestNAVForAvLocComm = "";
            Int32 callByMail = 0;
            ProcessParameter appDBName = null;
            string dynDBInUse = "";
            IDbConnection connection = null;
            IDbCommand command = null;
            IDbDataAdapter adapter = null;
            IDbDataParameter[] parameters = null;
            try
            {
                _DalCommon = new DALCommon(dataLibrary);
                appDBName = processParameters.Item("AppDBName");
                // Without an AppDBName parameter the database comes from the DataLib's database in
                // use. With one, its value names the database for the procedure calls and is also
                // given to DALCommon and CommonLib. Both paths take the connection from the
                // DataLib.
                if (appDBName == null)
                {
                    commonlib = new CommonLib(dataLibrary);
                    dynDBInUse = DBSettings.AppDBName(dataLibrary.DBInUse);
                    connection = dataLibrary.GetConnection();
                }
                else
                {
                    dynDBInUse = Convert.ToString(appDBName.Value);
                    _DalCommon.AppDBName = dynDBInUse;
                    commonlib = new CommonLib(dynDBInUse, dataLibrary);
                    connection = dataLibrary.GetConnection();
                }
                // The parameter array has seven slots plus one each for FundCateID and
                // ignoreRedeemedUnits: neither gives 7, one gives 8 and both give 9. Slots 0 to 5
                // are fixed. The optional slots fill from slot 6 upward, with includeSummary last,
                // so when neither is present slot 6 stays null.
                if (processParameters.Item("FundCateID") == null)
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                        parameters = new IDbDataParameter[8];
                    else
                        parameters = new IDbDataParameter[7];
                }
                else
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                        parameters = new IDbDataParameter[9];
                    else
                        parameters = new IDbDataParameter[8];
                }
                // Every slot starts as DBNull. Slots 0 to 4 get real values further down and are
                // the only slots copied into the command. The command's optional parameters are
                // read again from processParameters.
                parameters[0] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.Int);
                parameters[0].Value = DBNull.Value;

                parameters[1] = new System.Data.SqlClient.SqlParameter("@tranDateUpTo", SqlDbType.DateTime);
                parameters[1].Value = DBNull.Value;
                parameters[2] = new System.Data.SqlClient.SqlParameter("@navUpToDate", SqlDbType.DateTime);
                parameters[2].Value = DBNull.Value;
                parameters[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);
                parameters[3].Value = DBNull.Value;
                parameters[4] = new System.Data.SqlClient.SqlParameter("@orderBy", SqlDbType.VarChar);
                parameters[4].Value = DBNull.Value;
                parameters[5] = new System.Data.SqlClient.SqlParameter("@IsNotRedeemed", SqlDbType.Bit);
                parameters[5].Value = DBNull.Value;
                if (processParameters.Item("FundCateID") != null)
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                    {
                        parameters[6] = new System.Data.SqlClient.SqlParameter("@FundCateID", SqlDbType.Int);
                        parameters[6].Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                        parameters[7] = new System.Data.SqlClient.SqlParameter("@ignoreRedeemedUnits", SqlDbType.Int);
                        parameters[7].Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);
                        parameters[8] = new System.Data.SqlClient.SqlParameter("@includeSummary", SqlDbType.Bit);
                        parameters[8].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[6] = new System.Data.SqlClient.SqlParameter("@FundCateID", SqlDbType.Int);
                        parameters[6].Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                        parameters[7] = new System.Data.SqlClient.SqlParameter("@includeSummary", SqlDbType.Bit);
                        parameters[7].Value = DBNull.Value;
                    }
                }
                else
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                    {
                        parameters[6] = new System.Data.SqlClient.SqlParameter("@ignoreRedeemedUnits", SqlDbType.Int);
                        parameters[6].Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);
                        parameters[7] = new System.Data.SqlClient.SqlParameter("@includeSummary", SqlDbType.Bit);
                        parameters[7].Value = DBNull.Value;
                    }
                }
                // These four items and callByMail must exist, because Value is read directly; the
                // views themselves may be null. A null callByMail value converts to 0. TempFolio
                // and TempFund are optional items.
                tempBranchDataView = (DataView)processParameters.Item("TempBranches").Value;
                tempSaleChannelDataView = (DataView)processParameters.Item("TempSaleChannels").Value;
                tempCustomerDataView = (DataView)processParameters.Item("TempCustomers").Value;
                tempDistributorDataView = (DataView)processParameters.Item("TempDistributor").Value;
                 
                callByMail =Convert.ToInt16(processParameters.Item("callByMail").Value);
                if (processParameters.Item("TempFolio") != null)
                {
                    tempFolioDataView = (DataView)processParameters.Item("TempFolio").Value;
                }
                if (processParameters.Item("TempFund") != null)
                {
                    tempFundDataView = (DataView)processParameters.Item("TempFund").Value;
                }

                // ShowPartialFolioNo and orderBy keep their defaults, 0 and 'F', when absent or
                // empty. An orderBy string must be exactly one character long for Convert.ToChar.
                if (processParameters.Item("ShowPartialFolioNo") != null && processParameters.Item("ShowPartialFolioNo").Value != "")
                    showPartialFolioNo = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);
                if (processParameters.Item("orderBy") != null && processParameters.Item("orderBy").Value != "")
                    OrderBy = Convert.ToChar(processParameters.Item("orderBy").Value);
                // The caller's TranDateUpTo becomes the cut-off only when tranPeriodCheck is true.
                // Otherwise today's date is used, formatted by
                // DateLibrary.ConvertDateToInternational.
                if (processParameters.Item("tranPeriodCheck") != null)
                {
                    boolCallByMail = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                }
                if (boolCallByMail)
                {
                    TranDateUpTo = processParameters.Item("TranDateUpTo").Value.ToString();
                }
                else
                {
                    TranDateUpTo = Bralerio.Shared.DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }
                // NavUpTo must exist as an item. NavDateUpTo is taken only when both values are
                // non-null. A null NavDateUpTo later means no NAV temp table is built and
                // @navUpToDate is sent as DBNull.
                if (processParameters.Item("NavUpTo").Value != null)
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        NavDateUpTo = Convert.ToString(processParameters.Item("NavDateUpTo").Value);
                    }
                    else
                        NavDateUpTo = null;
                }
                else
                    NavDateUpTo = null;

              
                // GoalMappedInvest stays null when the item or its value is missing, and that
                // skips the goal-mapped query at the end.
                if (processParameters.Item("IncludeMappInvestment") != null)
                {
                    if (processParameters.Item("IncludeMappInvestment").Value != null)
                    {
                        GoalMappedInvest = Convert.ToString(processParameters.Item("IncludeMappInvestment").Value);
                    }
                    else
                        GoalMappedInvest = null;
                }
                else
                    GoalMappedInvest = null;
                // Each of the six filter views is loaded into a temp table under a fixed name,
                // keyed on LookUpID, when it has rows. A null or empty view drops that name
                // instead. The names CreateTempTable returns are not passed to the procedure here.
                if (tempBranchDataView != null && tempBranchDataView.Count != 0)
                {
                    sTempBranchDataView = commonlib.CreateTempTable(connection, "TempBranches", tempBranchDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempBranches");
                }
                if (tempSaleChannelDataView != null && tempSaleChannelDataView.Count != 0)
                {
                    sTempSaleChannelDataView = commonlib.CreateTempTable(connection, "TempSaleChannels", tempSaleChannelDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempSaleChannels");
                }
                if (tempCustomerDataView != null && tempCustomerDataView.Count != 0)
                {
                    sTempCustomerDataView = commonlib.CreateTempTable(connection, "TempCustomers", tempCustomerDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempCustomers");
                }
                if (tempDistributorDataView != null && tempDistributorDataView.Count != 0)
                {
                    sTempDistributorDataView = commonlib.CreateTempTable(connection, "TempDistributor", tempDistributorDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempDistributor");
                }

                if (tempFolioDataView != null && tempFolioDataView.Count != 0)
                {
                    sTempFolioDataView = commonlib.CreateTempTable(connection, "TempFolio", tempFolioDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempFolio");
                }

                if (tempFundDataView != null && tempFundDataView.Count != 0)
                {
                    sTempFundDataView = commonlib.CreateTempTable(connection, "TempFund", tempFundDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempFund");
                }

                // Each table in the session's CommonFilterDataSet is rebuilt as a temp table named
                // Temp plus its table name, keyed on ID; for example, a table Scheme becomes
                // TempScheme, dropped first and then created. Any exception in this block is
                // swallowed, including one from running without an HTTP context or session, and
                // the report continues without these tables.
                try
                {
                    if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet commonFilterDataSet = (DataSet)HttpContext.Current.Session["CommonFilterDataSet"];
                        if (commonFilterDataSet != null)
                        {
                            string tblName = "";
                            foreach (DataTable dt in commonFilterDataSet.Tables)
                            {
                                tblName = "Temp" + dt.TableName;
                                commonlib.DropTempTable(connection, tblName);
                                commonlib.CreateTempTable(connection, tblName, dt.DefaultView, "ID");
                            }
                        }
                    }
                }
                catch { }

                // The values read above now go into the slots the command copies from. OrderBy is
                // a char and is sent through a string-typed parameter.
                parameters[0].Value = callByMail;
                parameters[3].Value = showPartialFolioNo;
                parameters[4].Value = OrderBy;
                // If the date holds the literal text Null, it is swapped for a fixed date string.
                // The goal-mapped query parses this value again later.
                if (TranDateUpTo != "Null")
                {
                    parameters[1].Value = TranDateUpTo;
                }
                else
                {
                    TranDateUpTo = "1/2/1900";
                    parameters[1].Value = TranDateUpTo;
                }
                // When LatestNAVDate is given it is reformatted as day, abbreviated month and year
                // text. Otherwise the NAV cut-off is reused, and that may be null.
                if (processParameters.Item("LatestNAVDate") != null)
                {
                    LatestNAVForAvLocComm = Convert.ToDateTime(processParameters.Item("LatestNAVDate").Value).ToString("dd/MMM/yyyy");
                }
                else
                {
                    LatestNAVForAvLocComm = NavDateUpTo;
                }
                // The NAV temp table is always dropped first, so a table from an earlier call on
                // this connection is not reused. It is rebuilt only when a NAV cut-off exists.
                commonlib.DropTempTable(connection, "TempNavUpToData");
                if (NavDateUpTo != null)
                {
                    parameters[2].Value = NavDateUpTo;
                    // CreateTempNavUpToTable receives the customer view itself, not its temp
                    // table, together with the mail flag, both cut-offs and the latest NAV date.
                    _DalCommon.CreateTempNavUpToTable(connection, "TempNavUpToData", callByMail, NavDateUpTo, TranDateUpTo, tempCustomerDataView, LatestNAVForAvLocComm);
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempNavUpToData");
                }

                // The procedure name is qualified with the chosen database and the object owner,
                // giving the form db.owner.spREPortfolioSummary.
                sDBName = dynDBInUse + "." + DBSettings.DBObjectOwner + ".spREPortfolioSummary";
                portfolioSummaryDataSet = new DataSet("REPortfolioSummaryData");

                command = dataLibrary.CreateCommand();
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                // A CommandTimeout of 0 lets the procedure run with no time limit.
                command.CommandTimeout = 0;
                // The five fixed parameters are always sent, copied from slots 0 to 4 with DbType
                // set explicitly. Any slot that was never set goes as DBNull.
                IDbDataParameter custParam = command.CreateParameter();
                custParam.ParameterName = "@callByMail";
                custParam.Value = parameters[0].Value;  //don't use here The value for the parameter is inside the param array 
                custParam.DbType = DbType.Int32;
                command.Parameters.Add(custParam);
                custParam = null;

                IDbDataParameter prodParam = command.CreateParameter();
                prodParam.ParameterName = "@tranDateUpTo";
                prodParam.Value = parameters[1].Value;
                prodParam.DbType = DbType.DateTime;
                command.Parameters.Add(prodParam);
                prodParam = null;

                IDbDataParameter navDateParam = command.CreateParameter();
                navDateParam.ParameterName = "@navUpToDate";
                navDateParam.Value = parameters[2].Value;
                navDateParam.DbType = DbType.DateTime;
                command.Parameters.Add(navDateParam);
                navDateParam = null;

                IDbDataParameter partialFolioParam = command.CreateParameter();
                partialFolioParam.ParameterName = "@showPartialFolioNo";
                partialFolioParam.Value = parameters[3].Value;
                partialFolioParam.DbType = DbType.Int32;
                command.Parameters.Add(partialFolioParam);
                partialFolioParam = null;

                IDbDataParameter orderByParam = command.CreateParameter();
                orderByParam.ParameterName = "@orderBy";
                orderByParam.Value = parameters[4].Value;
                orderByParam.DbType = DbType.String;
                command.Parameters.Add(orderByParam);
                orderByParam = null;

                // Each optional parameter below is added only when its item exists. An absent item
                // is left out of the call rather than sent as null.
                if (processParameters.Item("IsNotRedeemed") != null)
                {
                    IDbDataParameter isNotRedeemedParam = command.CreateParameter();
                    isNotRedeemedParam.ParameterName = "@IsNotRedeemed";
                    isNotRedeemedParam.Value = Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value);
                    isNotRedeemedParam.DbType = DbType.Boolean;
                    command.Parameters.Add(isNotRedeemedParam);
                    isNotRedeemedParam = null;
                }

                if (processParameters.Item("FundCateID") != null)
                {
                    IDbDataParameter FundCateIDParam = command.CreateParameter();
                    FundCateIDParam.ParameterName = "@FundCateID";
                    FundCateIDParam.Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                    FundCateIDParam.DbType = DbType.Int32;
                    command.Parameters.Add(FundCateIDParam);
                    FundCateIDParam = null;
                }

                if (processParameters.Item("ignoreRedeemedUnits") != null)
                {
                    IDbDataParameter ignoreRedeemedUnitsParam = command.CreateParameter();
                    ignoreRedeemedUnitsParam.ParameterName = "@ignoreRedeemedUnits";
                    ignoreRedeemedUnitsParam.Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);
                    ignoreRedeemedUnitsParam.DbType = DbType.Boolean;
                    command.Parameters.Add(ignoreRedeemedUnitsParam);
                    ignoreRedeemedUnitsParam = null;
                }
                if (processParameters.Item("WebApi") != null)
                {
                    IDbDataParameter WebApiParam = command.CreateParameter();
                    WebApiParam.ParameterName = "@WebApi";
                    WebApiParam.Value = Convert.ToBoolean(processParameters.Item("WebApi").Value);
                    WebApiParam.DbType = DbType.Boolean;
                    command.Parameters.Add(WebApiParam);
                    WebApiParam = null;
                }


                // GoalWise is sent as Int16, while the other optional flags here are sent as
                // booleans.
                if (processParameters.Item("GoalWise") != null)
                {
                    IDbDataParameter goalWiseParam = command.CreateParameter();
                    goalWiseParam.ParameterName = "@GoalWise";
                    goalWiseParam.Value = Convert.ToInt16(processParameters.Item("GoalWise").Value);
                    goalWiseParam.DbType = DbType.Int16;
                    command.Parameters.Add(goalWiseParam);
                    goalWiseParam = null;
                }

                if (processParameters.Item("IncludeSummary") != null)
                {
                    IDbDataParameter includeSummaryParam = command.CreateParameter();
                    includeSummaryParam.ParameterName = "@includeSummary";
                    includeSummaryParam.Value = Convert.ToBoolean(processParameters.Item("IncludeSummary").Value);
                    includeSummaryParam.DbType = DbType.Boolean;
                    command.Parameters.Add(includeSummaryParam);
                    includeSummaryParam = null;
                }
                // IsCalledFromCRMCenter feeds @isCalledFromCRMCenter here. The table naming below
                // reads a separate key, isCalledFromCRM.
                if (processParameters.Item("IsCalledFromCRMCenter") != null)
                {
                    IDbDataParameter includeSummaryParam = command.CreateParameter();
                    includeSummaryParam.ParameterName = "@isCalledFromCRMCenter";
                    includeSummaryParam.Value = Convert.ToBoolean(processParameters.Item("IsCalledFromCRMCenter").Value);
                    includeSummaryParam.DbType = DbType.Boolean;
                    command.Parameters.Add(includeSummaryParam);
                    includeSummaryParam = null;
                }
                if (processParameters.Item("IncludeSIPSummary") != null)
                {
                    IDbDataParameter includeSIPSummaryParam = command.CreateParameter();
                    includeSIPSummaryParam.ParameterName = "@includeSIPSummary";
                    includeSIPSummaryParam.Value = Convert.ToBoolean(processParameters.Item("IncludeSIPSummary").Value);
                    includeSIPSummaryParam.DbType = DbType.Boolean;
                    command.Parameters.Add(includeSIPSummaryParam);
                    includeSIPSummaryParam = null;
                }
                command.CommandText = sDBName;
                adapter = dataLibrary.CreateDataAdapter();
                adapter.SelectCommand = command;
                // Fill adds one table per result set, in order, and the next lines rename them by
                // position. Tables[0] must exist, or the renaming throws.
                adapter.Fill(portfolioSummaryDataSet);
                portfolioSummaryDataSet.DataSetName = "REPortfolioSummaryData";
                portfolioSummaryDataSet.Tables[0].TableName = "portFolioSummaryDataTable";
                // When IncludeSummary is true, the snapshot is result set 2 if isCalledFromCRM is
                // also true, and result set 1 otherwise. Each item is converted only when it is
                // present.
                if (processParameters.Item("IncludeSummary") != null && Convert.ToBoolean(processParameters.Item("IncludeSummary").Value) && processParameters.Item("isCalledFromCRM") != null && Convert.ToBoolean(processParameters.Item("isCalledFromCRM").Value))
                {
                    portfolioSummaryDataSet.Tables[2].TableName = "PortfolioSnapshot";
                }
                else if (processParameters.Item("IncludeSummary") != null && Convert.ToBoolean(processParameters.Item("IncludeSummary").Value))
                {
                    portfolioSummaryDataSet.Tables[1].TableName = "PortfolioSnapshot";
                }
                // The last table is renamed after the snapshot rename. So if the procedure returns
                // only two tables while IncludeSummary and IncludeSIPSummary are both true,
                // Tables[1] ends up named ActiveSIPSummary.
                if (processParameters.Item("IncludeSIPSummary") != null && Convert.ToBoolean(processParameters.Item("IncludeSIPSummary").Value))
                {
                    portfolioSummaryDataSet.Tables[portfolioSummaryDataSet.Tables.Count - 1].TableName = "ActiveSIPSummary";
                }

                // GoalMappedInvest must be True or False text for Convert.ToBoolean. The
                // goal-mapped table is appended after the renames above, so it is never the table
                // renamed ActiveSIPSummary.
                if (GoalMappedInvest != null && GoalMappedInvest != "" && Convert.ToBoolean(GoalMappedInvest))
                {
                    // The arguments are positional: mail flag, transaction cut-off, NAV cut-off or
                    // NULL, partial-folio flag, then IsNotRedeemed and ignoreRedeemedUnits as
                    // True/False text; both of those items must exist here. The dates are reparsed
                    // and written as day/abbreviated month/year, so TranDateUpTo must parse with
                    // Convert.ToDateTime.
                    sSQLString = "EXECUTE " + dynDBInUse + "." + DBSettings.DBObjectOwner
                         + ".spREPortfolioSummaryGoalMappedInvest " + callByMail.ToString() + ", '"
                         + Convert.ToDateTime(TranDateUpTo).ToString("dd/MMM/yyyy") + "'," + (string.IsNullOrEmpty(NavDateUpTo)
                         ? "NULL," : "'" + Convert.ToDateTime(NavDateUpTo).ToString("dd/MMM/yyyy") + "',") + showPartialFolioNo.ToString() + "," + Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value).ToString() + "," + Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value).ToString();
                    // The extra table is added under the name GoalWiseMappedInvests, after the
                    // stored procedure's tables.
                    portfolioSummaryDataTable = dataLibrary.GetDataTable(connection, sSQLString, "GoalWiseMappedInvests");
                    portfolioSummaryDataSet.Tables.Add(portfolioSummaryDataTable);

                }
                return portfolioSummaryDataSet;
            }
            catch (SqlException)
            {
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
            
                // Clearing portfolioSummaryDataSet does not affect the caller, because the return
                // value has already been taken. Of the objects here, only the command is disposed.
                commonlib = null;
                portfolioSummaryDataTable = null;
                portfolioSummaryDataSet = null;
                tempBranchDataView = null;
                tempSaleChannelDataView = null;
                tempCustomerDataView = null;
                tempDistributorDataView = null;
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }
                if (adapter != null)
                {
                    adapter = null;
                }
              }
        }


        /// <summary>
        /// this function is used for fetch  XirrAmount Data
        /// </summary>
        /// <param name="processParameters">Instance of the ProcessParameters containing filter parameters for the dataset.</param>
        /// <returns></returns>
        private DataSet GetXirrAmount(ProcessParameters processParameters)
        {

            string sSQLString = "";
            string dynDBInUse = "";
            ProcessParameter appDBName = null;
            DALCommon _DalCommon = null;
            IDbConnection connection = null;
            CommonLib commonlib = null;
            int FolioID;
            int FundID;
            int AMCID;
            DataSet dsXirrTransactionAmout;
            DataTable dtXirrTransactionAmout = null;
            try
            {
                _DalCommon = new DALCommon(dataLibrary);
                appDBName = processParameters.Item("AppDBName");
                connection = dataLibrary.GetConnection();
                // Chooses the database the same way as GetPortfolioData, but does not set
                // DALCommon's database name.
                if (appDBName == null)
                {
                    commonlib = new CommonLib(dataLibrary);
                    dynDBInUse = DBSettings.AppDBName(dataLibrary.DBInUse);
                    
                }
                else
                {
                    dynDBInUse = Convert.ToString(appDBName.Value);
                    
                    commonlib = new CommonLib(dynDBInUse, dataLibrary);
                    connection = dataLibrary.GetConnection();
                }

                // FolioID, FundID and AMCID are required. Each value is turned into text and
                // parsed, so a missing item throws and a non-numeric value throws FormatException.
                FolioID = Convert.ToInt32(processParameters.Item("FolioID").Value.ToString());
                FundID = Convert.ToInt32(processParameters.Item("FundID").Value.ToString());
                AMCID = Convert.ToInt32(processParameters.Item("AMCID").Value.ToString());



                // The arguments are positional in the order AMCID, FolioID, FundID, which differs
                // from the order they are read above. With AMCID 3, FolioID 10 and FundID 25 the
                // text ends with spXIRRTransactionGet 3 , 10 ,25.
                sSQLString = "EXECUTE " + dynDBInUse + "." + DBSettings.DBObjectOwner + ".spXIRRTransactionGet " + AMCID.ToString() + " , "
                    + FolioID.ToString() + " ," + FundID.ToString();


                // The single result table, REXirrTranAmouTable, is wrapped in a new data set named
                // REXirrTranAmouData.
                dtXirrTransactionAmout = dataLibrary.GetDataTable(connection, sSQLString, "REXirrTranAmouTable");


                dsXirrTransactionAmout = new DataSet("REXirrTranAmouData");
                dsXirrTransactionAmout.Tables.Add(dtXirrTransactionAmout);
                return dsXirrTransactionAmout;
            }
            catch (SqlException)
            {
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
                // Only local references are cleared here. The returned data set keeps its table.
                dtXirrTransactionAmout = null;
                commonlib = null;
                dsXirrTransactionAmout = null;
               
            }

        }
    }
}
