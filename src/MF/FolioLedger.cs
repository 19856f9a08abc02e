/*
 * Builds the raw data set for the Folio Ledger report. FolioLedgerMaster is the report-engine
 * entry point: it wraps the DataLib it was given in a new FolioLedger and hands the parameters on.
 * FolioLedger.ProcessReportData reads the named report parameters and picks the application
 * database, checking any supplied name with DatabaseExists. It then stages temp tables for folios,
 * customer groups and NAV-up-to data on one connection, and runs spREFolioLedger, or
 * spREFolioLedgerAUMComp for a nonzero distributor, as a stored procedure on that same connection.
 * Staging must therefore finish before the command is filled, and the first returned table is
 * renamed folioLedgerTable.
 */
using System;
using System.Data;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// DAL Class for Folio Ledger Report containing methods that get data from the database.
    /// </summary>
    internal class FolioLedger
    {
        /// <summary>
        /// Shared data library that supplies the connection, commands and data adapter, and whose
        /// DBInUse selects the default application database.
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor.
        /// Intialization procedure.
        /// </summary>
        internal FolioLedger(DataLib datalib)
        {
            try
            {
                // Only stores the reference; nothing is checked here, so a null DataLib fails
                // later, at GetConnection inside ProcessReportData.
                dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method processes the passed report parameters and calls 
        /// database to get the report data.
        /// </summary>
        /// <param name="processParameters">ProcessParameters containing report parameters
        /// (name-value pair) values.</param>
        /// <returns>Folio Ledger Report.</returns>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            //Adding Temp nav up to date table to the database.              

            //Creating the data parameters required for the report spREFolioLedger
            string startDateString = "";
            string endDateString = "";

            // Stays 0 unless ShowPartialFolioNo is supplied; either way it is sent to the
            // procedure.
            int showPartialFolioNo = 0;
            // A value of 1 selects mail mode, which stages the customer group view from TempGroup
            // and can fetch folios itself; any other value uses the folio-only path.
            int callByMail;

            DataTable result = null;
            DataView tempFolioViewData;
            DataView tempGroupViewData = null;
            DataTable tempFolioTableData;
            DataView tempNavUpToViewData = null;
            // Holds the EXECUTE text for spREFolioID, used only in mail mode when no folios were
            // passed.
            string childerenDataCategory = "";
            string clientFolios = "";
            string folioIDs = "";
            // Remains null unless both NavUpTo and a non-null NavDateUpTo are supplied; while
            // null, @navUpToDate stays DBNull.
            string nAVDateToDateString = null;
            // When true, the start and end date strings are copied to the parameters exactly as
            // given, without the empty or "NULL" filtering.
            bool tranPeriodCheck;
            ProcessParameter processParameter = null;
            string AppDBName = "";
            IDbConnection conn = null;
            CommonLib commonForAvgCost = null;
            DALCommon spDataParam = null;
            IDbCommand cmd = null;
            IDbDataAdapter dataAdapter = null;


            try
            {
                // StartDate, EndDate, callByMail and tranPeriodCheck are dereferenced without the
                // null checks used for the optional parameters below, so every caller must supply
                // all four.
                startDateString = processParameters.Item("StartDate").Value.ToString();
                endDateString = processParameters.Item("EndDate").Value.ToString();

                // Convert.ToInt16 requires the value to fit in a short; for example "1" gives mail
                // mode.
                callByMail = Convert.ToInt16(processParameters.Item("callByMail").Value);

                tranPeriodCheck = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                if (callByMail == 1)
                {
                    // The value is cast to DataView, so in mail mode TempGroup must hold a
                    // DataView or null.
                    tempGroupViewData = (DataView)processParameters.Item("TempGroup").Value;
                }
                // Optional override of the target database; when absent the default application
                // database is used.
                processParameter = processParameters.Item("AppDBName");
                //Restrict data access to others db
                conn = dataLibrary.GetConnection();
                // With no override, the database name comes from DBSettings for the DataLib's
                // DBInUse, and CommonLib is built from the DataLib alone.
                if (processParameter == null)
                {
                    commonForAvgCost = new CommonLib(dataLibrary);
                    AppDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    // Convert.ToString turns a null value into an empty string, and an empty name
                    // skips the existence check below.
                    AppDBName = Convert.ToString(processParameter.Value);
                    // The name is later concatenated into SQL text, so it must name an existing
                    // database; an unknown name throws ArgumentException before any temp table is
                    // staged.
                    if (AppDBName.Length > 0 && !DatabaseExists(conn, AppDBName))
                        throw new ArgumentException("Unknown database name: " + AppDBName);
                    commonForAvgCost = new CommonLib(AppDBName, dataLibrary);
                }

                // ParamCount sizes paramArray: 12 slots normally, 13 when IsCustomerDesk is 1.
                // ParamsOptional marks whether slot 12 exists.
                int ParamCount=0;
                int ParamsOptional=0;

                // If IsCustomerDesk cannot be converted, for example "abc" raising
                // FormatException, the catch falls back to 12 slots and ParamsOptional stays 0.
                try
                {
                    if (processParameters.Item("IsCustomerDesk") != null)
                    {
                        if (Convert.ToInt32(processParameters.Item("IsCustomerDesk").Value) == 1)
                        {
                            ParamCount = 13;
                            ParamsOptional = 1;
                        }
                        else
                        {
                            ParamCount = 12;
                            ParamsOptional = 0;
                        }
                    }
                    else
                    {
                        ParamCount = 12;
                    }
                    
                } catch
                {
                    ParamCount = 12;
                }

                // paramArray is only a staging area for values; the command's own parameters are
                // created later from these values. A slot left as DBNull means "not supplied".
                IDataParameter[] paramArray = new IDataParameter[ParamCount];
                paramArray[0] = new SqlParameter("@startDate", SqlDbType.DateTime);
                paramArray[0].Value = System.DBNull.Value;

                paramArray[1] = new SqlParameter("@endDate", SqlDbType.DateTime);
                paramArray[1].Value = System.DBNull.Value;

                paramArray[2] = new SqlParameter("@navUpToDate", SqlDbType.DateTime);
                paramArray[2].Value = System.DBNull.Value;

                paramArray[3] = new SqlParameter("@showPartialFolioNo", SqlDbType.Int);
                paramArray[3].Value = System.DBNull.Value;

                paramArray[4] = new SqlParameter("@IsNotRedeemed", SqlDbType.Bit);
                paramArray[4].Value = System.DBNull.Value;

                paramArray[5] = new SqlParameter("@ignoreRedeemedFolio", SqlDbType.Bit);
                paramArray[5].Value = System.DBNull.Value;

                paramArray[6] = new SqlParameter("@considerReversalTransactions", SqlDbType.Bit);
                paramArray[6].Value = System.DBNull.Value;

                paramArray[7] = new SqlParameter("@FundID", SqlDbType.Int);
                paramArray[7].Value = System.DBNull.Value;

                paramArray[8] = new SqlParameter("@IsAccountStatement", SqlDbType.Bit);
                paramArray[8].Value = System.DBNull.Value;
                paramArray[9] = new SqlParameter("@isPostdatewise", SqlDbType.Bit);
                paramArray[9].Value = System.DBNull.Value;
                //AUM Distributor Selection
                paramArray[10] = new SqlParameter("@DistID", SqlDbType.Int);
                paramArray[10].Value = System.DBNull.Value;
                //To Pass View Parameter
                paramArray[11] = new SqlParameter("@CallFrom", SqlDbType.VarChar, 20);
                paramArray[11].Value = System.DBNull.Value;

                // Slot 12 exists only in the 13-element array, so it is filled only under this
                // flag.
                if (ParamsOptional == 1)
                {
                    paramArray[12] = new SqlParameter("@IsCustomerDesk", SqlDbType.Int);
                    paramArray[12].Value = System.DBNull.Value;
                }
                // Optional values are copied only when the parameter is present; otherwise their
                // slots keep DBNull.
                if (processParameters.Item("FundID") != null)
                    paramArray[7].Value = Convert.ToInt32(processParameters.Item("FundID").Value);

                if (processParameters.Item("IsAccountStatement") != null)
                    paramArray[8].Value = Convert.ToBoolean(processParameters.Item("IsAccountStatement").Value);
                if (processParameters.Item("isPostdatewise") != null)
                    paramArray[9].Value = Convert.ToBoolean(processParameters.Item("isPostdatewise").Value);

                if (processParameters.Item("ARN") != null)
                    paramArray[10].Value = Convert.ToInt32(processParameters.Item("ARN").Value);
                //To Pass View Parameter
                if (processParameters.Item("CallFrom") != null)
                    paramArray[11].Value = processParameters.Item("CallFrom").Value;
                if (ParamsOptional == 1)
                {
                    if (processParameters.Item("IsCustomerDesk") != null)
                        paramArray[12].Value = processParameters.Item("IsCustomerDesk").Value;
                }
                // Without tranPeriodCheck, an empty or "NULL" date string leaves its slot DBNull;
                // for example StartDate "NULL" yields a DBNull @startDate.
                if (tranPeriodCheck == true)
                {
                    paramArray[0].Value = startDateString;
                    paramArray[1].Value = endDateString;
                }
                else
                {
                    if (startDateString != "" && startDateString != "NULL")
                        paramArray[0].Value = startDateString;

                    if (endDateString != "" && endDateString != "NULL")
                        paramArray[1].Value = endDateString;
                }


                // The parsed value is only taken when the parameter is present; the assignment
                // below runs in every case, so @showPartialFolioNo is never DBNull.
                if (processParameters.Item("ShowPartialFolioNo") != null && processParameters.Item("ShowPartialFolioNo").Value != "")
                    showPartialFolioNo = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                    paramArray[3].Value = showPartialFolioNo;

                // TempFolio is required to be present, and its value is cast to DataView, which
                // may be null.
                tempFolioViewData = (DataView)processParameters.Item("TempFolio").Value;
                //Distinct folio rows passed to create temp table
                DataTable Result = null;
                // Keeps the first row of each FoliID group; for example rows with FoliID 5, 5 and
                // 7 become two rows, 5 and 7. Result stays null when the view is null or empty,
                // which also keeps CopyToDataTable from seeing an empty sequence.
                if (tempFolioViewData != null && tempFolioViewData.Count != 0)
                    Result = tempFolioViewData.ToTable().AsEnumerable()
                    .GroupBy(r => new { Col1 = r["FoliID"] })
                     .Select(g => g.OrderBy(r => r["FoliID"]).First())
                    .CopyToDataTable();

                //Dependent on the Val of the callByMail
                if (callByMail == 1)
                {
                    // Mail mode stages the customer group view as TempCustomers, keyed on
                    // LookUpID.
                    clientFolios = commonForAvgCost.CreateTempTable(conn, "TempCustomers", tempGroupViewData, "LookUpID");

                    // With no folios passed in mail mode, the folio list comes from spREFolioID,
                    // called with the callByMail value, and is staged as TempFolio. A non-empty
                    // view is staged as passed, not the de-duplicated Result.
                    if (tempFolioViewData == null || tempFolioViewData.Count == 0)
                    {
                        childerenDataCategory = "EXECUTE " + AppDBName + "." + DBSettings.DBObjectOwner + ".spREFolioID " + callByMail.ToString();

                        // The returned table is named folioTableData here and again on the next
                        // line.
                        tempFolioTableData = dataLibrary.GetDataTable(conn, childerenDataCategory, "folioTableData");
                        tempFolioTableData.TableName = "folioTableData";

                        folioIDs = commonForAvgCost.CreateTempTable(conn, "TempFolio", tempFolioTableData.DefaultView, "FoliID");
                    }

                    else folioIDs = commonForAvgCost.CreateTempTable(conn, "TempFolio", tempFolioViewData, "FoliID");
                }
                else
                {
                    // Outside mail mode, only the de-duplicated rows are staged. An empty
                    // selection drops TempFolio, so no folio table from earlier staging on this
                    // connection remains.
                    if (tempFolioViewData != null && tempFolioViewData.Count != 0)
                    {
                        folioIDs = commonForAvgCost.CreateTempTable(conn, "TempFolio", Result.DefaultView, "FoliID");                        
                    }
                    else {
                        commonForAvgCost.DropTempTable(conn, "TempFolio");
                    }
                }


                // NavDateUpTo is dereferenced without a null check, so whenever NavUpTo is present
                // NavDateUpTo must be present too.
                if (processParameters.Item("NavUpTo") != null)
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        nAVDateToDateString = processParameters.Item("NavDateUpTo").Value.ToString();
                        spDataParam = new DALCommon(dataLibrary);
                        // Turns "NULL" or null dates into empty strings before the end date is
                        // formatted below.
                        if (startDateString == "NULL" || startDateString == null) startDateString = "";
                        if (endDateString == "NULL" || endDateString == null) endDateString = "";
                        spDataParam.AppDBName = AppDBName;
                        // An empty end date uses the current date; otherwise EndDate is parsed and
                        // reformatted. Both are formatted dd/MMM/yyyy for CreateTempNAVTable,
                        // which also receives the unfiltered folio view.
                        spDataParam.CreateTempNAVTable(conn, "TempNavUpToData", callByMail, nAVDateToDateString,
                            endDateString == "" ? DateTime.Now.ToString("dd/MMM/yyyy") : Convert.ToDateTime(endDateString).ToString("dd/MMM/yyyy"), "", "",
                            null, tempFolioViewData, false);
                    }
                    else
                    {
                        // No NAV date: TempNavUpToData is dropped, so the procedure cannot pick up
                        // a table staged earlier.
                        nAVDateToDateString = null;
                        commonForAvgCost.DropTempTable(conn, "TempNavUpToData");
                    }
                }
                else
                {
                    // Same clean-up when NavUpTo is absent.
                    nAVDateToDateString = null;
                    commonForAvgCost.DropTempTable(conn, "TempNavUpToData");
                }

                // These three flags are converted with Convert.ToBoolean, so the values must be
                // boolean-like, for example true or "False".
                if (processParameters.Item("IsNotRedeemed") != null)
                {
                    paramArray[4].Value = Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value);
                }

                if (processParameters.Item("IgnoreRedeemedFolio") != null)
                {
                    paramArray[5].Value = Convert.ToBoolean(processParameters.Item("IgnoreRedeemedFolio").Value);
                }

                if (processParameters.Item("ConsiderReversalTransactions") != null)
                {
                    paramArray[6].Value = Convert.ToBoolean(processParameters.Item("ConsiderReversalTransactions").Value);
                }


                // The NAV date is passed as a string into a DateTime-typed parameter, so the
                // provider does the conversion.
                if (nAVDateToDateString != null)
                {
                    paramArray[2].Value = nAVDateToDateString;
                }


                // Default procedure name, qualified by database and owner; the ARN block below may
                // replace it.
                string SQL = AppDBName + "." + DBSettings.DBObjectOwner + ".spREFolioLedger";
                DataSet dataSet = new DataSet("folioLedgerDataSet");

                // The command uses the same connection that holds the staged temp tables. A
                // CommandTimeout of 0 means it waits with no time limit.
                cmd = dataLibrary.CreateCommand();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                IDbDataParameter myParameter;

                // The first four parameters are always added, even when their value is DBNull, so
                // the procedure receives @startDate, @endDate, @navUpToDate and
                // @showPartialFolioNo on every call.
                myParameter = cmd.CreateParameter();
                myParameter.ParameterName = "@startDate";
                myParameter.Value = paramArray[0].Value;
                myParameter.DbType = DbType.DateTime;                
                cmd.Parameters.Add(myParameter);
                myParameter = null;

                myParameter = cmd.CreateParameter();
                myParameter.ParameterName = "@endDate";
                myParameter.Value = paramArray[1].Value;
                myParameter.DbType = DbType.DateTime;
                cmd.Parameters.Add(myParameter);
                myParameter = null;


                myParameter = cmd.CreateParameter();
                myParameter.ParameterName = "@navUpToDate";
                myParameter.Value = paramArray[2].Value;
                myParameter.DbType = DbType.DateTime;
                cmd.Parameters.Add(myParameter);
                myParameter = null;

                myParameter = cmd.CreateParameter();
                myParameter.ParameterName = "@showPartialFolioNo";
                myParameter.Value = paramArray[3].Value;
                // Sent as Int16, matching the Convert.ToInt16 parse above.
                myParameter.DbType = DbType.Int16;
                cmd.Parameters.Add(myParameter);
                

                // From here on, a DBNull slot is omitted from the command entirely rather than
                // sent as NULL.
                if (!(paramArray[4].Value == System.DBNull.Value))
                {
                    myParameter = cmd.CreateParameter();
                    myParameter.ParameterName = "@IsNotRedeemed";
                    myParameter.Value = paramArray[4].Value;
                    myParameter.DbType = DbType.Boolean;
                    cmd.Parameters.Add(myParameter);
                    myParameter = null;
                }

                if (!(paramArray[5].Value == System.DBNull.Value))
                {
                    myParameter = cmd.CreateParameter();
                    myParameter.ParameterName = "@ignoreRedeemedFolio";
                    myParameter.Value = paramArray[5].Value;
                    myParameter.DbType = DbType.Boolean;
                    cmd.Parameters.Add(myParameter);
                    myParameter = null;
                }


                if (!(paramArray[6].Value == System.DBNull.Value))
                {
                    myParameter = cmd.CreateParameter();
                    myParameter.ParameterName = "@considerReversalTransactions";
                    myParameter.Value = paramArray[6].Value;
                    myParameter.DbType = DbType.Boolean;
                    cmd.Parameters.Add(myParameter);
                    myParameter = null;
                }
                // The presence checks repeat the conditions used when the slots were filled, so a
                // slot is added only if its parameter was supplied and its value is not DBNull.
                if (processParameters.Item("FundID") != null)
                {
                    if (!(paramArray[7].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@FundID";
                        myParameter.Value = paramArray[7].Value;
                        myParameter.DbType = DbType.Int32;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                }
                if (processParameters.Item("IsAccountStatement") != null)
                {
                    if (!(paramArray[8].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@isAccountStatement";
                        myParameter.Value = paramArray[8].Value;
                        myParameter.DbType = DbType.Boolean;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                }
                if (processParameters.Item("isPostdatewise") != null)
                {
                    if (!(paramArray[9].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@isPostdatewise";
                        myParameter.Value = paramArray[9].Value;
                        myParameter.DbType = DbType.Boolean;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                }
                //AUM Distributor Selection
                if (processParameters.Item("ARN") != null)
                {
                    if (!(paramArray[10].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@DistID";
                        myParameter.Value = paramArray[10].Value;
                        myParameter.DbType = DbType.Int32;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                    // A supplied, nonzero distributor switches the procedure to
                    // spREFolioLedgerAUMComp while keeping the same parameters; for example ARN
                    // "0" keeps spREFolioLedger and ARN 12 switches.
                    if ((paramArray[10].Value != System.DBNull.Value) && (Convert.ToString(paramArray[10].Value) != "0"))
                    {
                        SQL = AppDBName + "." + DBSettings.DBObjectOwner + ".spREFolioLedgerAUMComp";
                    }
                }

                // CallFrom is passed through unconverted as a string.
                if (processParameters.Item("CallFrom") != null)
                {
                    if (!(paramArray[11].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@CallFrom";
                        myParameter.Value = paramArray[11].Value;
                        myParameter.DbType = DbType.String;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                }
                // IsCustomerDesk is sent with its raw value, typed as a string.
                if (ParamsOptional == 1)
                {
                    if (!(paramArray[12].Value == System.DBNull.Value))
                    {
                        myParameter = cmd.CreateParameter();
                        myParameter.ParameterName = "@IsCustomerDesk";
                        myParameter.Value = paramArray[12].Value;
                        myParameter.DbType = DbType.String;
                        cmd.Parameters.Add(myParameter);
                        myParameter = null;
                    }
                }
                // CommandText is set only after the possible procedure switch above.
                cmd.CommandText = SQL;

                dataAdapter = dataLibrary.CreateDataAdapter();
                dataAdapter.SelectCommand = cmd;
                // Fill runs the procedure and adds its result sets as tables; the rename below
                // requires at least one result set.
                dataAdapter.Fill(dataSet);

                dataSet.DataSetName = "folioLedgerDataSet";
                dataSet.Tables[0].TableName = "folioLedgerTable";

                return dataSet;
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
                // Releases the command; the adapter reference is only cleared.
                commonForAvgCost = null;
                result = null;

                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }

                if (dataAdapter != null)
                {
                    dataAdapter = null;
                }
            }
        }

        /// <summary>
        /// Checks whether a database of this name exists on the server behind conn, using a
        /// parameterised SELECT DB_ID so the name is never placed in the SQL text.
        /// </summary>
        private bool DatabaseExists(IDbConnection conn, string dbName)
        {
            using (IDbCommand check = dataLibrary.CreateCommand())
            {
                check.Connection = conn;
                check.CommandType = CommandType.Text;
                check.CommandText = "SELECT DB_ID(@dbName)";
                IDbDataParameter nameParameter = check.CreateParameter();
                nameParameter.ParameterName = "@dbName";
                nameParameter.DbType = DbType.String;
                nameParameter.Value = dbName;
                check.Parameters.Add(nameParameter);
                object id = check.ExecuteScalar();
                // DB_ID returns NULL for an unknown name, so only a non-null, non-DBNull id counts
                // as existing.
                return id != null && id != System.DBNull.Value;
            }
        }
    }


    /// <summary>
    /// A class that implements the IProcessReportData interface.
    /// Invoked by the engine to process the report. It queries the 
    /// database for report data.
    /// </summary>
    public class FolioLedgerMaster : IProcessReportData
    {
        /// <summary>
        /// DataLib handed unchanged to each FolioLedger created for a request.
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor.
        /// Initializes the protected dataLibrary property.
        /// </summary>
        public FolioLedgerMaster(DataLib dataLib)
        {
            try
            {
                dataLibrary = dataLib;
            }
            catch
            {
                throw;

            }
        }

        /// <summary>
        /// Method that processes the report and returns the raw report data.
        /// </summary>
        /// <param name="processParameters">A dictionary representing the name value pair table
        /// containing the report parameters (name-value pairs).</param>
        /// <returns>A dataset consisting of report's raw data.</returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            //Using the FolioLedger object the data from the database is queried.
            FolioLedger folioLedger = null;
            try
            {
                // A fresh FolioLedger is built on every call, so no per-report state carries over
                // between calls.
                folioLedger = new FolioLedger(dataLibrary);
                return folioLedger.ProcessReportData(processParameters);

            }
            catch
            {
                throw;
            }
            finally
            {
                // Only the local reference is cleared; the DataLib stays with this master object.
                folioLedger = null;
            }
        }
    }
}
