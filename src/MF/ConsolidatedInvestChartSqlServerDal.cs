/*
 * Builds report DataSets for consolidated investment charts by running SQL Server stored
 * procedures through a DataLib, choosing the routine from a method-name string.
 * ProcessReportDataEx routes each name to one Get method. Each Get method resolves a database
 * name, creates a CommonLib helper in the shared commonLibSQLDAL field and builds EXECUTE text by
 * string concatenation. Some Get methods take the database name from DBSettings, and others take
 * it from a checked AppDBName parameter when one is supplied. Every Get method clears
 * commonLibSQLDAL in its finally block, so the field holds a helper only during a single call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using DBSettings = Bralerio.Shared.VMGold.DBSettings;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Worker that does the data access behind ConsolidatedInvestChartSqlServerDalMaster, which
    /// creates a new instance for every request.
    /// </summary>
    internal class ConsolidatedInvestChartSqlServerDal
    {
        /// <summary>
        /// Helper for temp-table work, recreated at the start of each Get method and reset to null
        /// in its finally block.
        /// </summary>
        private CommonLib commonLibSQLDAL;
        /// <summary>
        /// Set by GetMFData to today's date in the format DateLibrary.ConvertDateToInternational
        /// produces, then quoted into the portfolio summary and gain/loss EXECUTE strings.
        /// </summary>
        private string tranDateUpTo = "";
        /// <summary>
        /// Supplies connections, the database in use and the dataset or table execution helpers for
        /// every query here.
        /// </summary>
        private DataLib dataLibrary = null;

        internal ConsolidatedInvestChartSqlServerDal(DataLib datalib)
        {
            try
            {
                dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        #region Data Set
        /// <summary>
        /// Returns the DataSet built by the Get method whose name matches methodName; nothing else
        /// is done with the result.
        /// </summary>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            try
            {
                // Names are matched exactly and case-sensitively, so "getmfdata" falls to the
                // default branch.
                switch (methodName)
                {
                    case "GetMFData":
                        return GetMFData(processParameters);
                    case "GetLICData":
                        return GetLICData(processParameters);
                    case "GetSSData":
                        return GetSSData(processParameters);
                    case "GetVMProSSAndIMData":
                        return GetVMProSSAndIMData(processParameters);
                    case "GetGroupData":
                        return GetGroupData(processParameters);
                    default:
                        // Any unknown or null method name ends here; the message text names a
                        // different class than this one.
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.ComprehensivePortfolioChart.ProcessReportDataEx() ");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null for every input without reading the parameters.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }

        /// <summary>
        /// Accepts a database name only if every character is a letter, digit, underscore, @, # or
        /// $, and returns it unchanged; the name is later concatenated into SQL text, so this
        /// limits what can reach the statement.
        /// </summary>
        private static string CheckDBName(string dbName)
        {
            foreach (char c in dbName)
            {
                // For example, "Gold_2" passes, while "Gold.dbo" is rejected at '.' and "x;y" at
                // ';', each raising the exception below.
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'))
                {
                    throw new Bralerio.AppServices.Exception.Exception("Parameter AppDBName is invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.ConsolidatedInvestChartSqlServerDal ");
                }
            }
            return dbName;
        }
        #endregion

        #region Data Tables

        /// <summary>
        /// Runs spConsolidatedMappedData for one group and returns whatever result sets the
        /// procedure produces.
        /// </summary>
        private DataSet GetGroupData(ProcessParameters processParameters)
        {
            string sql = null;
            IDbConnection conn = null;
            string appDBName = "";
            DataSet ds = null;
            int groupID = 0;

            try
            {
                conn = dataLibrary.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLibrary);
                appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                ds = new DataSet();

                // A missing or non-numeric GroupID makes Convert.ToInt32 throw, so no SQL is run;
                // a null value converts to 0.
                groupID = Convert.ToInt32(processParameters.Item("GroupID").Value);

                // The group id is an int, so it needs no quoting: GroupID 42 gives "EXECUTE
                // <DBInUse>.<owner>.spConsolidatedMappedData 42". This call qualifies the
                // procedure with dataLibrary.DBInUse rather than the resolved appDBName.
                sql = "EXECUTE " + dataLibrary.DBInUse + "." + DBSettings.DBObjectOwner +
                    ".spConsolidatedMappedData " + groupID.ToString();
                ds = dataLibrary.ExecuteDataset(CommandType.Text, sql);

                return ds;
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibSQLDAL = null;
                sql = null;
            }
        }

        /// <summary>
        /// Runs GetVMProSMAndIMDataForReport in the application database for one group code and
        /// returns its result sets.
        /// </summary>
        private DataSet GetVMProSSAndIMData(ProcessParameters processParameters)
        {
            DataSet ds = null;
            string sql = null;
            IDbConnection conn = null;
            string appDBName = "";

            string mfGroupCode = null;

            try
            {
                conn = dataLibrary.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLibrary);
                appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                ds = new DataSet();

                // The parameter key is spelled "MFGrouCode" and must match that spelling exactly;
                // surrounding whitespace is trimmed off the code.
                mfGroupCode = Convert.ToString(processParameters.Item("MFGrouCode").Value).Trim();
                // Single quotes are doubled so the code stays one string literal: O'Brien becomes
                // 'O''Brien'.
                sql = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner +
                    ".GetVMProSMAndIMDataForReport " +
                    "'" + mfGroupCode.Replace("'", "''") + "'";
                ds = dataLibrary.ExecuteDataset(CommandType.Text, sql);
                return ds;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibSQLDAL = null;
                sql = null;
            }


        }

        /// <summary>
        /// Loads four tables into a DataSet named MFDataSet, in this order: group detail, portfolio
        /// summary, gain/loss and SIP data. All four queries run on the same connection that holds
        /// the TempCustomers temp table.
        /// </summary>
        private DataSet GetMFData(ProcessParameters processParameters)
        {
            DataSet ds = null;
            DataTable dt = null;
            DataTable dt2 = null;
            DataTable dt3 = null;
            DataTable dt4 = null;
            DataView groupData = null;
            DataView tempCustomers = null;

            string sql = null;
            string tableName = "TempCustomers";
            string createTempTable = "";

            int callByMail = 0;


            IDbConnection conn = null;
            ProcessParameter AppDBNameParam = null;
            string appDBName = "";

            try
            {
                AppDBNameParam = processParameters.Item("AppDBName");
                conn = dataLibrary.GetConnection();

                // With no AppDBName parameter, the database name comes from DBSettings for the
                // current database. Otherwise the supplied name is checked and CommonLib is bound
                // to it.
                if (AppDBNameParam == null)
                {
                    commonLibSQLDAL = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    appDBName = CheckDBName(Convert.ToString(AppDBNameParam.Value));
                    commonLibSQLDAL = new CommonLib(appDBName, dataLibrary);
                }

                ds = new DataSet("MFDataSet");

                // Captured once per call so that both dated procedures receive the same cut-off
                // date.
                this.tranDateUpTo = Bralerio.Shared.DateLibrary.ConvertDateToInternational(DateTime.Now);

                // These casts throw InvalidCastException if the parameter values are not
                // DataViews; a null value casts to null.
                groupData = (DataView)processParameters.Item("TempGroup").Value;

                tempCustomers = (DataView)processParameters.Item("TempGroupDetail").Value;

                // Members listed in TempGroupDetail are written to the TempCustomers temp table
                // keyed by MFMembID. When the view is null or empty, the table is dropped so that
                // rows from an earlier call on this connection are not reused.
                if (tempCustomers != null && tempCustomers.Count != 0)
                {
                    createTempTable = commonLibSQLDAL.CreateTempTable(conn, tableName, tempCustomers,
                        "MFMembID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(conn, tableName);
                }


                // callByMail is always 0 here, so each procedure call receives 0 as its first
                // argument.
                sql = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner +
                    ".spREConsolidatedMain " +
                    callByMail.ToString();

                // Each result is named as it is fetched, so callers can look tables up by these
                // names as well as by position.
                dt = dataLibrary.GetDataTable(conn, sql, "GroupDetailDataTable");
                ds.Tables.Add(dt);

                // The date goes in as a quoted string, giving for example "spREPortfolioSummary 0
                // ,'<date>'".
                sql = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spREPortfolioSummary " + callByMail.ToString() + " ,'" + tranDateUpTo + "'";

                dt2 = dataLibrary.GetDataTable(conn, sql, "portFolioSummaryDataTable");
                ds.Tables.Add(dt2);

                sql = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spREGainLoss " + callByMail.ToString() + ", '" + tranDateUpTo + "'";

                dt3 = dataLibrary.GetDataTable(conn, sql, "REGainLossTable");
                ds.Tables.Add(dt3);

                sql = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spRESipData ";

                dt4 = dataLibrary.GetDataTable(conn, sql, "SIPDataTable");
                ds.Tables.Add(dt4);

                return ds;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only the helper field and the local views are cleared; tranDateUpTo keeps the
                // date from the last call.
                commonLibSQLDAL = null;
                groupData = null;
                tempCustomers = null;
            }
        }

        /// <summary>
        /// Resolves the database and helper, reads the TempBranches and TempSaleChannels views, and
        /// returns a DataSet named LICDataSet that contains no tables.
        /// </summary>
        private DataSet GetLICData(ProcessParameters processParameters)
        {
            DataSet ds = null;
            DataTable dt = null;
            DataTable dt2 = null;
            DataTable dt3 = null;
            DataView tempBranches = null;
            DataView tempSaleChannels = null;

            IDbConnection conn = null;
            ProcessParameter AppDBNameParam = null;
            string appDBName = "";

            try
            {
                AppDBNameParam = processParameters.Item("AppDBName");
                conn = dataLibrary.GetConnection();

                if (AppDBNameParam == null)
                {
                    commonLibSQLDAL = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    appDBName = CheckDBName(Convert.ToString(AppDBNameParam.Value));
                    commonLibSQLDAL = new CommonLib(appDBName, dataLibrary);
                }


                ds = new DataSet("LICDataSet");


                // A missing key or a value that is not a DataView still raises an exception, even
                // though nothing is queried.
                tempBranches = (DataView)processParameters.Item("TempBranches").Value;

                tempSaleChannels = (DataView)processParameters.Item("TempSaleChannels").Value;


                return ds;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibSQLDAL = null;
                tempBranches = null;
                tempSaleChannels = null;
            }
        }

        /// <summary>
        /// Follows the same steps as GetLICData but returns an empty DataSet named SSDataSet.
        /// </summary>
        private DataSet GetSSData(ProcessParameters processParameters)
        {
            DataSet ds = null;
            DataTable dt = null;
            DataTable dt2 = null;
            DataTable dt3 = null;
            DataView tempBranches = null;
            DataView tempSaleChannels = null;

            string sql = null;
            string tableName = "";
            string createTempTable = "";

            IDbConnection conn = null;
            ProcessParameter AppDBNameParam = null;
            string appDBName = "";

            try
            {
                AppDBNameParam = processParameters.Item("AppDBName");
                conn = dataLibrary.GetConnection();

                if (AppDBNameParam == null)
                {
                    commonLibSQLDAL = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                }
                else
                {
                    appDBName = CheckDBName(Convert.ToString(AppDBNameParam.Value));
                    commonLibSQLDAL = new CommonLib(appDBName, dataLibrary);
                }
                ds = new DataSet("SSDataSet");

                tempBranches = (DataView)processParameters.Item("TempBranches").Value;

                tempSaleChannels = (DataView)processParameters.Item("TempSaleChannels").Value;


                return ds;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibSQLDAL = null;
                tempBranches = null;
                tempSaleChannels = null;
            }
        }
        #endregion
    }
}
