/*
 * Produces the gain/loss report data set by staging filter lists as temporary tables on a
 * connection from the data library, then running a stored procedure. ProcessReportDataEx
 * dispatches on a method name: "GetGainLossData" builds the report and "RestoreConnection" resets
 * the data library's source key. Both report builders follow the same order. They resolve the
 * application database name, create or drop a temporary table for each filter view, optionally
 * build a NAV-up-to table, and fill a DataSet. They then rename its first table to
 * "REGainLossTable". Staging has to finish before the procedure runs, because the parameters only
 * carry scalar values and the filter lists travel in the temporary tables.
 */
using System;
using System.Data;

using Bralerio.AppServices.Exception;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Report data-access class that holds one DataLib and uses it for connections, commands,
    /// adapters and the active data source key.
    /// </summary>
    internal class GainLoss
    {
        /// <summary>
        /// Set once by the constructor and shared by every method here, including the data source
        /// key that "RestoreConnection" overwrites.
        /// </summary>
        DataLib dataLibrary = null;
        IDbConnection gConnection = null;
        /// <summary>
        /// Stores the supplied data library; the catch rethrows unchanged, so any exception reaches
        /// the caller as is.
        /// </summary>
        internal GainLoss(DataLib datalib)
        {   DALCommon cmn = null ;
            try
            {
                this.dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null without reading the parameters; the report itself is produced through
        /// ProcessReportDataEx.
        /// </summary>
        internal System.Data.DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }
        /// <summary>
        /// Picks the operation by exact, case-sensitive method name. A null or unknown name falls
        /// to the default branch and throws.
        /// </summary>
        internal System.Data.DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            switch( methodName )
            {
                case "GetGainLossData":
                    return this.GetGainLossData(processParameters);
                // Puts the data library back on the configured DBSettings.DBSourceKey. It returns
                // null, so callers get no data set for this name.
                case "RestoreConnection":
                    this.dataLibrary.DataSourceKey = DBSettings.DBSourceKey;
                    return null;
                // Any name not matched above, including null, raises the application exception
                // with a fixed message.
                default:
                    throw new AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.GainLoss.ProcessReportDataEx() ");

            }
            
        
        }

        /// <summary>
        /// Builds the gain/loss report through spREGainLoss by adding provider parameters one by
        /// one to a command it creates itself. A local array first collects the scalar values with
        /// DBNull defaults, and those values are then copied onto the command.
        /// </summary>
        private System.Data.DataSet GetGainLossData1(ProcessParameters processParameters)
        {
            DataSet GainLossData;

            DataView tempBranches = null;
            DataView tempSaleChannels = null;
            DataView tempCustomers = null;
            DataView tempDistributor = null;
            DataView tempFolioNo = null;
            DataView tempFundName = null;

            String customerLookupIDTable = "";
            String saleChannelLookupIDTable = "";
            String TBLookupIDTable = "";
            String DistLookupIDTable = "";
            String TempTransDateUpTo = "";
            String navDateUpTo = "";
            String folioLookupIDTable = "";
            String fundLookupIDTable = "";

            int callByMail = 0;
            int showPartialFolioNo = 0;
            bool tranPeriodCheck = false;
            bool isDetail = false;

         

            IDbConnection lconnection = null;

            ProcessParameter appDB = null;
            string localAppDB = "";
            CommonLib cmn = null;
 
            IDbDataParameter[] commandParameters = null;
            DALCommon cmnDAL = null;
            IDbCommand lCommand = null;
            IDbDataAdapter lDataAdapter = null;

            try
            {
                // When "AppDBName" is absent, the database name comes from DBSettings for the
                // database currently in use. Otherwise the supplied value is used, and CommonLib
                // is also built with that name.
                appDB = processParameters.Item("AppDBName");

                if (appDB == null)
                {
                    cmn = new CommonLib(dataLibrary);
                    lconnection = dataLibrary.GetConnection();
                    localAppDB = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    localAppDB = Convert.ToString(appDB.Value);
                    cmn = new CommonLib(localAppDB,dataLibrary);
                    lconnection = dataLibrary.GetConnection();
                }

                // isDetail becomes true only when the parameter exists and its value converts to
                // true; a missing parameter leaves summary mode.
                if (processParameters.Item("IsDetail") != null)
                    if (Convert.ToBoolean(processParameters.Item("IsDetail").Value) == true)
                        isDetail = true;

                // Array size depends on mode and on whether "ignoreRedeemedUnits" was supplied:
                // detail 8 or 7, summary 7 or 5. Slots 0 to 4 are filled in every case.
                if (isDetail)
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                        commandParameters = new IDbDataParameter[8];
                    else
                        commandParameters = new IDbDataParameter[7];
                }
                else
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                        commandParameters = new IDbDataParameter[7];
                    else
                        commandParameters = new IDbDataParameter[5];
                }

                // Every slot starts as DBNull, so a value that is never assigned later is copied
                // onto the command as a database NULL.
                commandParameters[0] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.Int);
                commandParameters[0].Value = System.DBNull.Value;
                commandParameters[1] = new System.Data.SqlClient.SqlParameter("@tranDateUpTo", SqlDbType.DateTime);
                commandParameters[1].Value = System.DBNull.Value;
                commandParameters[2] = new System.Data.SqlClient.SqlParameter("@navUpToDate", SqlDbType.DateTime);
                commandParameters[2].Value = System.DBNull.Value;
                commandParameters[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);
                commandParameters[3].Value = System.DBNull.Value;
                commandParameters[4] = new System.Data.SqlClient.SqlParameter("@IsNotRedeemed", SqlDbType.Bit);
                commandParameters[4].Value = System.DBNull.Value;

                if (isDetail)
                {
                    commandParameters[5] = new System.Data.SqlClient.SqlParameter("@FolioID", SqlDbType.Int);
                    commandParameters[5].Value = System.DBNull.Value;
                    commandParameters[6] = new System.Data.SqlClient.SqlParameter("@FundID", SqlDbType.Int);
                    commandParameters[6].Value = System.DBNull.Value;

                }
                else
                {
                    // In summary mode with "ignoreRedeemedUnits", slot 6 holds the sort key and
                    // falls back to "F" when "orderBy" is missing.
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                    {
                        commandParameters[5] = new System.Data.SqlClient.SqlParameter("@ignoreRedeemedUnits", SqlDbType.Int);
                        commandParameters[5].Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);
                        commandParameters[6] = new System.Data.SqlClient.SqlParameter("@Sort", SqlDbType.VarChar);
                        if (processParameters.Item("orderBy") != null)
                        {
                            commandParameters[6].Value = Convert.ToString(processParameters.Item("orderBy").Value);
                        }
                        else
                        {
                            commandParameters[6].Value = "F";
                        }

                    }


                }

                // These four lookups read .Value without a null check on the parameter, so all
                // four must be present. A present parameter whose value is null simply leaves the
                // view null.
                tempBranches = (DataView)processParameters.Item("TempBranches").Value;
                tempSaleChannels = (DataView)processParameters.Item("TempSaleChannels").Value;
                tempCustomers = (DataView)processParameters.Item("TempCustomers").Value;
                tempDistributor = (DataView)processParameters.Item("TempDistributor").Value;

                // "callByMail" must also be present; a null value converts to 0.
                callByMail = Convert.ToInt16(processParameters.Item("callByMail").Value);

                if (processParameters.Item("TempFolio") != null)
                    tempFolioNo = (DataView)processParameters.Item("TempFolio").Value; //Folio No

                if (processParameters.Item("TempFund") != null)
                    tempFundName = (DataView)processParameters.Item("TempFund").Value; //Fund Name

                // The partial-folio flag stays 0 unless the parameter exists and passes the
                // empty-value check.
                if (processParameters.Item("ShowPartialFolioNo") != null)
                    if (processParameters.Item("ShowPartialFolioNo").Value != "")
                        showPartialFolioNo = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                if (processParameters.Item("tranPeriodCheck") != null)
                {
                    tranPeriodCheck = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                }
                // With tranPeriodCheck on, the caller's "TranDateUpTo" is used as text. Otherwise
                // today's date is formatted through DateLibrary.ConvertDateToInternational.
                if (tranPeriodCheck == true)
                {
                    TempTransDateUpTo = (processParameters.Item("TranDateUpTo").Value).ToString();
                }
                else
                {
                        TempTransDateUpTo = DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }

                // Each filter view follows one pattern: a non-empty view becomes a temporary table
                // keyed on its "LookUpID" column. A null or empty view drops the table of that
                // name, so none stays on the connection from an earlier call.
                if (tempBranches != null && tempBranches.Count != 0)
                {
                    TBLookupIDTable = cmn.CreateTempTable(lconnection, "TempBranches", tempBranches, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempBranches");
                }

                if (tempSaleChannels != null && tempSaleChannels.Count != 0)
                {
                    saleChannelLookupIDTable = cmn.CreateTempTable(lconnection, "TempSaleChannels", tempSaleChannels, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempSaleChannels");
                }

                if (tempCustomers != null && tempCustomers.Count != 0)
                {
                    customerLookupIDTable = cmn.CreateTempTable(lconnection, "TempCustomers", tempCustomers, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempCustomers");
                }

                if (tempDistributor != null && tempDistributor.Count != 0)
                {
                    DistLookupIDTable = cmn.CreateTempTable(lconnection, "TempDistributor", tempDistributor, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempDistributor");
                }

                if (tempFolioNo != null && tempFolioNo.Count != 0)
                {
                    folioLookupIDTable = cmn.CreateTempTable(lconnection, "TempFolio", tempFolioNo, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempFolio");
                }

                if (tempFundName != null && tempFundName.Count != 0)
                {
                    fundLookupIDTable = cmn.CreateTempTable(lconnection, "TempFund", tempFundName, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempFund");
                }


                // Values resolved above are written into the holding array now that the filter
                // tables are staged.
                commandParameters[0].Value = callByMail;
                commandParameters[3].Value = showPartialFolioNo;
                // The literal text "Null", for example a TranDateUpTo whose ToString gives "Null",
                // is treated as no date and replaced with today's date.
                if (TempTransDateUpTo != "Null")
                {
                    commandParameters[1].Value = TempTransDateUpTo;
                }
                else
                {
                    TempTransDateUpTo = DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                    commandParameters[1].Value = TempTransDateUpTo;
                }

                // "NavUpTo" must be present because its Value is read directly. The NAV table is
                // built only when both NavUpTo and NavDateUpTo have non-null values, using the app
                // database name, call-by-mail flag, both dates and the customer view. In every
                // other case the table is dropped and navDateUpTo becomes null.
                if (processParameters.Item("NavUpTo").Value != null)
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        navDateUpTo = (processParameters.Item("NavDateUpTo").Value).ToString();
                        cmnDAL = new DALCommon(dataLibrary);
                        cmnDAL.AppDBName = localAppDB;
                        cmnDAL.CreateTempNavUpToTable(lconnection, "TempNavUpToData", callByMail, navDateUpTo, TempTransDateUpTo, tempCustomers);
                    }
                    else
                    {
                        navDateUpTo = null;
                        cmn.DropTempTable(lconnection, "TempNavUpToData");
                    }
                }
                else
                {
                    navDateUpTo = null;
                    cmn.DropTempTable(lconnection, "TempNavUpToData");
                }

                // When no NAV date was resolved, slot 2 keeps its DBNull default.
                if (navDateUpTo != null)
                {
                    commandParameters[2].Value = navDateUpTo;
                }

                 // Three-part name: the resolved application database, the configured object
                 // owner, then the procedure.
                 string vProcName = localAppDB + "." + DBSettings.DBObjectOwner + ".spREGainLoss";
                
                GainLossData = new DataSet("REGainLossDataSet");
                lCommand = dataLibrary.CreateCommand();
                // A timeout of 0 lets the command run without a time limit.
                lCommand.CommandTimeout = 0;
                lCommand.Connection = lconnection;
                lCommand.CommandType = CommandType.StoredProcedure;
                // The procedure name is assigned only after all parameters have been added.
                lCommand.CommandText = "";
                // The four fixed parameters copy their values from the holding array. callByMail
                // and showPartialFolioNo are sent as Int16, and the dates as DateTime.
                IDbDataParameter param2 = lCommand.CreateParameter();
                param2.ParameterName = "@callByMail";
                param2.Value = commandParameters[0].Value;
                param2.DbType = DbType.Int16;
                lCommand.Parameters.Add(param2);

                IDbDataParameter param3 = lCommand.CreateParameter();
                param3.ParameterName = "@tranDateUpTo";
                param3.Value = commandParameters[1].Value;
                param3.DbType = DbType.DateTime;
                lCommand.Parameters.Add(param3);

                IDbDataParameter param4 = lCommand.CreateParameter();
                param4.ParameterName = "@navUpToDate";
                param4.Value = commandParameters[2].Value;
                param4.DbType = DbType.DateTime;
                lCommand.Parameters.Add(param4);

                IDbDataParameter param5 = lCommand.CreateParameter();
                param5.ParameterName = "@showPartialFolioNo";
                param5.Value = commandParameters[3].Value;
                param5.DbType = DbType.Int16;
                lCommand.Parameters.Add(param5);


                // @IsNotRedeemed is added only when the caller supplied it; otherwise the command
                // carries no such parameter.
                if (processParameters.Item("IsNotRedeemed") != null)
                {
          
                        IDbDataParameter param1 = lCommand.CreateParameter();
                        param1.ParameterName = "@IsNotRedeemed";
                        param1.Value = Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value);
                        param1.DbType = DbType.Boolean;
                        lCommand.Parameters.Add(param1);
            
                }
                // @FundCateID is likewise optional and is converted to Int32 when present.
                if (processParameters.Item("FundCateID") != null)
                {

                    IDbDataParameter param1 = lCommand.CreateParameter();
                    param1.ParameterName = "@FundCateID";
                    param1.Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                    param1.DbType = DbType.Int32;
                    lCommand.Parameters.Add(param1);

                }


                // Detail mode adds folio and fund identifiers when given. Summary mode instead
                // adds the ignoreRedeemedUnits flag as a boolean.
                if (isDetail)
                {
                    if (processParameters.Item("FolioID") != null)
                    {
                        IDbDataParameter param1 = lCommand.CreateParameter();
                        param1.ParameterName = "@FolioID";
                        param1.Value = Convert.ToInt32(processParameters.Item("FolioID").Value);
                        param1.DbType =DbType.Int32 ;
                        lCommand.Parameters.Add(param1);
                    }
                    if (processParameters.Item("FundID") != null)
                    {
                        IDbDataParameter param6 = lCommand.CreateParameter();
                        param6.ParameterName = "@FundID";
                        param6.Value = Convert.ToInt32(processParameters.Item("FundID").Value);
                        param6.DbType = DbType.Int32;
                        lCommand.Parameters.Add(param6);
                    }
                }
                else
                {
                    if (processParameters.Item("ignoreRedeemedUnits") != null)
                    {

                        IDbDataParameter param1 = lCommand.CreateParameter();
                        param1.ParameterName = "@ignoreRedeemedUnits";
                        param1.Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);
                        param1.DbType = DbType.Boolean;
                        lCommand.Parameters.Add(param1);
                    }
                }


                // @Sort is added in either mode only when "orderBy" is present; without it the
                // command has no @Sort parameter.
                if (processParameters.Item("orderBy") != null)
                {

                    IDbDataParameter param1 = lCommand.CreateParameter();
                    param1.ParameterName = "@Sort";
                    param1.Value = Convert.ToString(processParameters.Item("orderBy").Value);
                    param1.DbType = DbType.String;
                    lCommand.Parameters.Add(param1);
                }



               lCommand.CommandText = vProcName;

                lDataAdapter = dataLibrary.CreateDataAdapter();
                lDataAdapter.SelectCommand = lCommand;
                // Fill runs the procedure and loads every result set it returns into GainLossData.
                lDataAdapter.Fill(GainLossData);

                // Assumes at least one result set; Tables[0] throws if the procedure returned
                // none.
                GainLossData.Tables[0].TableName = "REGainLossTable";

                return GainLossData;
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException oleDBException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                cmn = null;
                tempBranches = null;
                tempSaleChannels = null;
                tempCustomers = null;
                tempDistributor = null;
            }

            

        }

 


        /// <summary>
        /// Builds the gain/loss report through uspGainLossForComprehensive_new with a fixed set of
        /// ten positional parameters passed to dataLibrary.ExecuteDataset. It also stages filter
        /// tables from the web session when a "CommonFilterDataSet" is stored there.
        /// </summary>
        private System.Data.DataSet GetGainLossData(ProcessParameters processParameters)
        {
            DataSet GainLossData = null;

            DataView tempBranches = null;
            DataView tempSaleChannels = null;
            DataView tempCustomers = null;
            DataView tempDistributor = null;
            DataView tempFolioNo = null;
            DataView tempFundName = null;

            String customerLookupIDTable = "";
            String saleChannelLookupIDTable = "";
            String TBLookupIDTable = "";
            String DistLookupIDTable = "";
            String TempTransDateUpTo = "";
            String navDateUpTo = "";
            String folioLookupIDTable = "";
            String fundLookupIDTable = "";

            int callByMail = 0;
            int showPartialFolioNo = 0;
            bool tranPeriodCheck = false;
            bool isDetail = false;



            IDbConnection lconnection = null;

            ProcessParameter appDB = null;
            string localAppDB = "";
            CommonLib cmn = null;

            IDbDataParameter[] commandParameters = null;
            DALCommon cmnDAL = null;
            IDbCommand lCommand = null;
            IDbDataAdapter lDataAdapter = null;

            try
            {
                appDB = processParameters.Item("AppDBName");

                // Same database-name resolution as above: "AppDBName" if supplied, otherwise
                // DBSettings for the database in use.
                if (appDB == null)
                {
                    cmn = new CommonLib(dataLibrary);
                    lconnection = dataLibrary.GetConnection();
                    localAppDB = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    localAppDB = Convert.ToString(appDB.Value);
                    cmn = new CommonLib(localAppDB, dataLibrary);
                    lconnection = dataLibrary.GetConnection();
                }

                // All ten slots are always created and defaulted to DBNull, so every run sends the
                // full parameter list. Any value not set below goes to the procedure as NULL.
                commandParameters = new IDbDataParameter[10];


                // Slot 0 is named @isGroupWise but receives the callByMail value when values are
                // assigned.
                commandParameters[0] = new System.Data.SqlClient.SqlParameter("@isGroupWise", SqlDbType.Int);
                commandParameters[0].Value = System.DBNull.Value;
                commandParameters[1] = new System.Data.SqlClient.SqlParameter("@tranDateUpTo", SqlDbType.DateTime);
                commandParameters[1].Value = System.DBNull.Value;
                commandParameters[2] = new System.Data.SqlClient.SqlParameter("@navUpToDate", SqlDbType.DateTime);
                commandParameters[2].Value = System.DBNull.Value;
                commandParameters[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);
                commandParameters[3].Value = System.DBNull.Value;
                commandParameters[4] = new System.Data.SqlClient.SqlParameter("@IsNotRedeemed", SqlDbType.Bit);
                commandParameters[4].Value = System.DBNull.Value;
                commandParameters[5] = new System.Data.SqlClient.SqlParameter("@ignoreRedeemedUnits", SqlDbType.Bit);
                commandParameters[5].Value = System.DBNull.Value;
                commandParameters[6] = new System.Data.SqlClient.SqlParameter("@fundCateID", SqlDbType.Int);
                commandParameters[6].Value = System.DBNull.Value;
                commandParameters[7] = new System.Data.SqlClient.SqlParameter("@calledFromGainLoss", SqlDbType.Bit);
                commandParameters[7].Value = System.DBNull.Value;
                commandParameters[8] = new System.Data.SqlClient.SqlParameter("@sort", SqlDbType.Char);
                commandParameters[8].Value = System.DBNull.Value;
                commandParameters[9] = new System.Data.SqlClient.SqlParameter("@isCalculateRealizedUnrealizedGain", SqlDbType.Bit);
                commandParameters[9].Value = System.DBNull.Value;


                // All four parameters must exist because .Value is read directly, although only
                // the customer view is staged as a table below.
                tempBranches = (DataView)processParameters.Item("TempBranches").Value;
                tempSaleChannels = (DataView)processParameters.Item("TempSaleChannels").Value;
                tempCustomers = (DataView)processParameters.Item("TempCustomers").Value;
                tempDistributor = (DataView)processParameters.Item("TempDistributor").Value;

                // A present "callByMail" with a null value converts to 0.
                callByMail = Convert.ToInt16(processParameters.Item("callByMail").Value);

                if (processParameters.Item("TempFolio") != null)
                    tempFolioNo = (DataView)processParameters.Item("TempFolio").Value; //Folio No

                if (processParameters.Item("TempFund") != null)
                    tempFundName = (DataView)processParameters.Item("TempFund").Value; //Fund Name

                if (processParameters.Item("ShowPartialFolioNo") != null)
                    if (processParameters.Item("ShowPartialFolioNo").Value != "")
                        showPartialFolioNo = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                if (processParameters.Item("tranPeriodCheck") != null)
                {
                    tranPeriodCheck = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                }
                // tranPeriodCheck on uses the caller's TranDateUpTo text; off uses today's date in
                // international format.
                if (tranPeriodCheck == true)
                {
                    TempTransDateUpTo = (processParameters.Item("TranDateUpTo").Value).ToString();
                }
                else
                {
                    TempTransDateUpTo = DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                }

                // Only customers, folios and funds are staged here. A non-empty view becomes a
                // "LookUpID"-keyed temporary table, and a null or empty one drops any existing
                // table of that name.
                if (tempCustomers != null && tempCustomers.Count != 0)
                {
                    customerLookupIDTable = cmn.CreateTempTable(lconnection, "TempCustomers", tempCustomers, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempCustomers");
                }

                if (tempFolioNo != null && tempFolioNo.Count != 0)
                {
                    folioLookupIDTable = cmn.CreateTempTable(lconnection, "TempFolio", tempFolioNo, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempFolio");
                }

                if (tempFundName != null && tempFundName.Count != 0)
                {
                    fundLookupIDTable = cmn.CreateTempTable(lconnection, "TempFund", tempFundName, "LookUpID");
                }
                else
                {
                    cmn.DropTempTable(lconnection, "TempFund");
                }


                commandParameters[0].Value = callByMail;
                commandParameters[3].Value = showPartialFolioNo;
                // A date whose text is exactly "Null" is replaced with today's date before it goes
                // into slot 1.
                if (TempTransDateUpTo != "Null")
                {
                    commandParameters[1].Value = TempTransDateUpTo;
                }
                else
                {
                    TempTransDateUpTo = DateLibrary.ConvertDateToInternational(System.DateTime.Now);
                    commandParameters[1].Value = TempTransDateUpTo;
                }

                // The NAV table is built only when both "NavUpTo" and "NavDateUpTo" carry non-null
                // values. Otherwise it is dropped and @navUpToDate stays DBNull.
                if (processParameters.Item("NavUpTo").Value != null)
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        navDateUpTo = (processParameters.Item("NavDateUpTo").Value).ToString();
                        cmnDAL = new DALCommon(dataLibrary);
                        cmnDAL.AppDBName = localAppDB;
                        cmnDAL.CreateTempNavUpToTable(lconnection, "TempNavUpToData", callByMail, navDateUpTo, TempTransDateUpTo, tempCustomers);
                    }
                    else
                    {
                        navDateUpTo = null;
                        cmn.DropTempTable(lconnection, "TempNavUpToData");
                    }
                }
                else
                {
                    navDateUpTo = null;
                    cmn.DropTempTable(lconnection, "TempNavUpToData");
                }


                // Each table in the session's "CommonFilterDataSet" is staged as "Temp" plus its
                // table name, keyed on "ID". A session table named "Scheme" would become
                // "TempScheme", dropped first and then recreated from its default view.
                try
                {
                    if (System.Web.HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet CommanFilterDs = (DataSet)System.Web.HttpContext.Current.Session["CommonFilterDataSet"];
                        if (CommanFilterDs != null)
                        {


                            String TempTableName = "";
                            foreach (DataTable dt in CommanFilterDs.Tables)
                            {
                                TempTableName = "Temp" + dt.TableName;
                                cmn.DropTempTable(lconnection, TempTableName);
                                cmn.CreateTempTable(lconnection, TempTableName, dt.DefaultView, "ID");
                            }
                        }

                    }

                }
                catch { }


                if (navDateUpTo != null)
                {
                    commandParameters[2].Value = navDateUpTo;
                }

                // "IsNotRedeemed" must be present here because it is read unconditionally; a null
                // value converts to false.
                commandParameters[4].Value = Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value);

                // Without "ignoreRedeemedUnits", slot 5 stays DBNull.
                if (processParameters.Item("ignoreRedeemedUnits") != null)
                {

                    commandParameters[5].Value = Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value);

                }
                // FundCateID defaults to 0 when the parameter is absent.
                commandParameters[6].Value = processParameters.Item("FundCateID") == null ? 0 : Convert.ToInt32(processParameters.Item("FundCateID").Value);

                // Always true on this path, telling the procedure it is serving the gain/loss
                // report.
                commandParameters[7].Value = true;

                // Convert.ToChar needs a one-character value: "F" works, while a longer string
                // such as "FD" throws FormatException. A missing orderBy sends an empty string.
                if (processParameters.Item("orderBy") != null)
                {
                    commandParameters[8].Value = Convert.ToChar(processParameters.Item("orderBy").Value);
                
                }
                else
                {
                    commandParameters[8].Value = "";
                }

                // The realized/unrealized split defaults to false when not requested.
                if (processParameters.Item("RealizedUnrealizedGain") != null)
                {
                    commandParameters[9].Value = Convert.ToBoolean(processParameters.Item("RealizedUnrealizedGain").Value);

                }
                else
                {
                    commandParameters[9].Value = false;
                }

               
                string vProcName = localAppDB + "." + DBSettings.DBObjectOwner + ".uspGainLossForComprehensive_new";

                // ExecuteDataset receives the procedure name and the ten parameters in array
                // order.
                GainLossData = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, vProcName,commandParameters);
                // The first result table gets the same name that the spREGainLoss path uses, so
                // consumers read "REGainLossTable" from either path. At least one result set is
                // required.
                GainLossData.Tables[0].TableName = "REGainLossTable";

                return GainLossData;
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException oleDBException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                cmn = null;
                tempBranches = null;
                tempSaleChannels = null;
                tempCustomers = null;
                tempDistributor = null;
            }



        }

    }
}
