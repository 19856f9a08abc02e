/*
 * Fetches provisional redemption report data from one stored procedure. ProcessReportDataEx routes
 * a method name to GetProvisionalRedemption. That method builds the procedure parameters from the
 * process parameters and loads the selected customers and any session-held filter tables into temp
 * tables on the connection. It then runs the procedure and returns its data set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Summary description for ProvisionalRedemption.
    /// </summary>
    /// 
    internal class ProvisionalRedemption
    {
        /// <summary>
        /// Supplied by the constructor and used for the connection, the temp tables and the
        /// procedure call.
        /// </summary>
        private DataLib dataLibrary = null;
        /// <summary>
        /// Constructor
        /// </summary>
        internal ProvisionalRedemption(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// calling the MethodName Method
        /// </summary>
        /// <param name="processParameters"></param>
        /// <param name="methodName"></param>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            try
            {
                // Only GetProvisionalRedemption is recognised, matched exactly; any other name,
                // null included, reaches the default branch and throws.
                switch (methodName)
                {
                    case "GetProvisionalRedemption":
                        return GetProvisionalRedemption(processParameters);

                    default:
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.ShortTermGainLoss.ProcessReportDataEx() ");
                }


            }
            catch
            {
                // Rethrows unchanged, so callers see the original exception and stack.
                throw;
            }
        }

        /// <summary>
        /// Get Provisional Redemption Data
        /// </summary>
        /// <param name="processParameters"></param>
        private DataSet GetProvisionalRedemption(ProcessParameters processParameters)
        {
            CommonLib commonLibrary = null;
            System.Data.IDbConnection dbConnection = null;
            DataTable dataTable = null;
            DataSet dataSet = null;
            int decimalRound = 0;
            string analysisTab = null;
            DataView tempCustomerView = null;
            DataView tempFundsView = null;
            string tempCustomerName = "";
            string tempFundNameName = "";
            System.Data.IDbDataParameter[] paramArray = null;
            try
            {
                commonLibrary = new CommonLib(dataLibrary);
                dbConnection = dataLibrary.GetConnection();

                // The array gets a fifth slot only when a FundCateID item exists, so the procedure
                // receives @fundCateID just in that case.
                if (processParameters.Item("FundCateID") != null)
                    paramArray = new System.Data.IDbDataParameter[5];
                else
                    paramArray = new System.Data.IDbDataParameter[4];

                paramArray[0] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.SmallInt);
                paramArray[1] = new System.Data.SqlClient.SqlParameter("@financialStartDate", SqlDbType.SmallDateTime);
                paramArray[2] = new System.Data.SqlClient.SqlParameter("@financialEndDate", SqlDbType.SmallDateTime);
                paramArray[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);

                // callByMail is passed through as given, with no conversion to SmallInt here.
                paramArray[0].Value = processParameters.Item("callByMail").Value;
                // Dates go in as text in dd-MMM-yyyy form, with the month abbreviation taken from
                // the current culture; a value that is not a date throws before any temp table or
                // query work.
                paramArray[1].Value = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd-MMM-yyyy");
                paramArray[2].Value = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd-MMM-yyyy");

                // When a ShowPartialFolioNo item with a value is given, it is converted to Int16
                // into decimalRound and sent as @showPartialFolioNo; otherwise 0 is sent.
                if ((processParameters.Item("ShowPartialFolioNo") != null) && (processParameters.Item("ShowPartialFolioNo").Value != ""))
                    decimalRound = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);
                paramArray[3].Value = decimalRound;

                if (processParameters.Item("FundCateID") != null)
                {
                    paramArray[4] = new System.Data.SqlClient.SqlParameter("@fundCateID", SqlDbType.Int);
                    paramArray[4].Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                }

                // Assumes a TempCustomers item exists; a null or empty view drops the
                // TempCustomers temp table instead of creating it.
                tempCustomerView = (DataView)processParameters.Item("TempCustomers").Value;

                if ((tempCustomerView != null) && (tempCustomerView.Count != 0))
                {
                    //Creating Temp Table
                    tempCustomerName = commonLibrary.CreateTempTable(dbConnection, "TempCustomers", tempCustomerView, "LookUpID");
                }
                else
                {
                    commonLibrary.DropTempTable(dbConnection, "TempCustomers");
                }

                // Saving Session Based Common Filter as Temp Table to affect ReportRendering
                try
                {
                    // Outside a web request HttpContext.Current is null. That, like any error in
                    // this block, is swallowed by the empty catch, and the procedure then runs
                    // without the session filter tables.
                    if (System.Web.HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet ds = (DataSet)System.Web.HttpContext.Current.Session["CommonFilterDataSet"];

                        if (ds != null)
                        {
                            string tblName = "";
                            foreach (DataTable tbl in ds.Tables)
                            {
                                // Each filter table becomes a temp table named Temp plus its name,
                                // keyed on ID; a table named Region gives TempRegion. It is
                                // dropped first so an earlier copy is replaced.
                                tblName = "Temp" + tbl.TableName;
                                commonLibrary.DropTempTable(dbConnection, tblName);
                                commonLibrary.CreateTempTable(dbConnection, tblName, tbl.DefaultView, "ID");
                            }
                        }
                    }
                }
                catch
                {
                }

                // The temp tables are not named in the parameters; only the four or five values
                // above are passed.
                analysisTab = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetProvRedemptionData";
                dataSet = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, analysisTab, paramArray);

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
                commonLibrary = null;
            }
        }

        /// <summary>
        /// Process Report Data
        /// </summary>
        /// <param name="processParameters"></param>
        /// <returns></returns>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }
    }
}
