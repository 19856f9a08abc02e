/*
 * Produces the mail ID report data: a name-based dispatcher routes to GetMailData, which reads
 * four optional selection DataViews from the report parameters. Each non-empty view is staged as a
 * temp table on a single connection taken from the shared DataLib. GetMailData then executes the
 * spGroupEmailGet stored procedure on that same connection and wraps its result in a DataSet. The
 * temp-table calls run before the EXECUTE. A missing or empty selection has its temp table dropped
 * rather than created.
 */
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
   internal class GetMailID
    {
        /// <summary>
        /// Data access helper supplied by the caller; it provides the connection, the database in
        /// use and the query runner used by GetMailData.
        /// </summary>
        private DataLib dataLibrary = null;
        /// <summary>
        /// Constructor for setting initial values
        /// </summary>
        /// <param name="datalib">DataLibrary instance</param>
        internal GetMailID(DataLib datalib)
        {
            try
            {
                dataLibrary = datalib;
            }
            catch
            {
                throw;
            }
        }
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            // Only the method name "GetMailData" is recognised; any other name, including null,
            // falls to default and throws.
            switch (methodName)
            {              
                case "GetMailData":
                    return GetMailData(processParameters);              
                default:
                    throw new Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.ShortTermGainLoss.ProcessReportDataEx() ");
            }
        }

        /// <summary>
        /// Method that does the acutal database read, to get the data to fill the report
        /// </summary>
        /// <param name="processParameters">Class containing the report paramters</param>
        /// <returns>Dataset containing information requested by the report</returns>
        private DataSet GetMailData(ProcessParameters processParameters)
        {

            string dbQuery = "";
            string groupSelectionString = "", branchSelectionString = "", salesChannelSelectionString = "", distSelectionString="";
            DataView groupSelection = null;
            DataView branchSelection = null;
            DataView salesChannelSelection = null;
            DataView RESalesDistributorSelection = null;
            IDbConnection dbConnection = null;
            DataSet resultData;
            DataTable resultSet = null;
            CommonLib commonLibSQLDAL = null;
            try
            {
                commonLibSQLDAL = new CommonLib(dataLibrary);
                dbConnection = dataLibrary.GetConnection();

                // The explicit casts throw InvalidCastException if a parameter value is not a
                // DataView; a null value passes through as null and is handled by the checks
                // below.
                groupSelection = (System.Data.DataView)processParameters.Item("TempGrouTable").Value;
                branchSelection = (System.Data.DataView)processParameters.Item("TempBranches").Value;
                salesChannelSelection = (System.Data.DataView)processParameters.Item("TempSaleChannels").Value;
                RESalesDistributorSelection = (System.Data.DataView)processParameters.Item("TempDistributor").Value;

                // Each filter follows the same rule: a view with at least one row becomes a temp
                // table keyed on the named column, while a null or zero-row view leads to
                // DropTempTable for that name. For example, a TempBranches view with 0 rows takes
                // the else branch.
                if (groupSelection != null && groupSelection.Count != 0)
                {
                    // Group IDs are keyed on column "GrouID"; the other three filters use
                    // "LookUpID".
                    groupSelectionString = commonLibSQLDAL.CreateTempTable(dbConnection, "TempGrouTable", groupSelection, "GrouID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempGrouTable");
                }

                if (branchSelection != null && branchSelection.Count != 0)
                {
                    branchSelectionString = commonLibSQLDAL.CreateTempTable(dbConnection, "TempBranches", branchSelection, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempBranches");
                }

                if (salesChannelSelection != null && salesChannelSelection.Count != 0)
                {
                    salesChannelSelectionString = commonLibSQLDAL.CreateTempTable(dbConnection, "TempSaleChannels", salesChannelSelection, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempSaleChannels");
                }

                if (RESalesDistributorSelection != null && RESalesDistributorSelection.Count != 0)
                {
                    distSelectionString = commonLibSQLDAL.CreateTempTable(dbConnection, "TempDistributor", RESalesDistributorSelection, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempDistributor");
                }          

                // Builds a three-part name from the database for DataLib.DBInUse and the
                // configured object owner, so the call targets database.owner.spGroupEmailGet; no
                // parameters are passed.
                dbQuery = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGroupEmailGet";
                // Runs on the same connection used for the temp-table calls above; the returned
                // table is named REMailIDTable.
                resultSet = dataLibrary.GetDataTable(dbConnection, dbQuery, "REMailIDTable");
               
                // The single result table is placed in a new DataSet named REMailIDData, which is
                // the shape callers receive.
                resultData = new DataSet("REMailIDData");
                resultData.Tables.Add(resultSet);
                return resultData;
            }
            catch (SqlException)
            {
                // Database and other exceptions are rethrown unchanged, keeping the original stack
                // trace; no wrapping happens here.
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
            }
        }
    }
}
