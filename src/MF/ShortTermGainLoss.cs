/*
 * Fetches short- and long-term gain data, inward data for a folio and exit load percentages
 * through stored procedures. ProcessReportDataEx routes a method name to one of three private
 * methods. GetMainShortTermGLData builds the procedure parameters and loads customers, funds,
 * session filter tables and provisional redemptions into temp tables. It then picks the plain or
 * wealth procedure and can append a transaction detail table. The other two methods build an
 * EXECUTE text from parsed values and return a one-table data set.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.IO;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Summary description for ShortTermGainLoss.
    /// </summary>
    /// 
    internal class ShortTermGainLoss
    {
        /// <summary>
        /// Supplied by the constructor; every method takes its connection and procedure calls from
        /// it.
        /// </summary>
        private DataLib dataLibrary = null;
        /// <summary>
        /// Constructor
        /// </summary>
        internal ShortTermGainLoss(DataLib datalib)
        {
            dataLibrary = datalib;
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

        /// <summary>
        /// calling the MethodName Method
        /// </summary>
        /// <param name="processParameters"></param>
        /// <param name="methodName"></param>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            try
            {
                // Names are matched exactly and case-sensitively; any other name, null included,
                // throws from the default branch.
                switch (methodName)
                {
                    case "GetMainShortTermGLData":
                        return GetMainShortTermGLData(processParameters);
                    case "GetTotalInwardData":
                        return GetTotalInwardData(processParameters);
                    case "GetExitLoadPerc":
                        return GetExitLoadPerc(processParameters);
                    default:
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.ShortTermGainLoss.ProcessReportDataEx() ");
                }
            }
            catch
            {
                // Rethrows unchanged, keeping the original stack.
                throw;
            }
        }

        /// <summary>
        /// Get ShortTerm Gain Loss Data
        /// </summary>
        /// <param name="processParameters"></param>
        private DataSet GetMainShortTermGLData(ProcessParameters processParameters)
        {
            DataSet stGLDataSet, stGLChildDataSet;
            DataTable dataTable = null;
            DataView tempCustomerView = null;
            DataView tempFundsView = null;
            string tempCustomerName = "";
            string tempFundNameName = "";
            CommonLib commonLibrary = null;
            System.Data.IDbDataParameter[] paramArray = null;
            System.Data.IDbConnection dbConnection = null;
            string splName = null;
            int decimalRound = 0;
            bool taxWealth = false;
            DALCommon clsCommonDAL = null;

            try
            {
                // When TaxableLT is present and true, the main procedure switches to the _Wealth
                // variant; when it is absent or false, the plain one runs.
                if (processParameters.Item("TaxableLT") != null)
                {
                    if (Convert.ToBoolean(processParameters.Item("TaxableLT").Value))
                        taxWealth = true;
                }
            }
            catch(SqlException)
            {

            }

            try
            {
                commonLibrary = new CommonLib(dataLibrary);
                dbConnection = dataLibrary.GetConnection();
                
                // A fifth parameter slot exists only when FundCateID is supplied; it is filled
                // here, before the other four get values.
                if (processParameters.Item("FundCateID") != null)
                    paramArray = new System.Data.IDbDataParameter[5];
                else
                    paramArray = new System.Data.IDbDataParameter[4];

                paramArray[0] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.SmallInt);
                paramArray[1] = new System.Data.SqlClient.SqlParameter("@financialStartDate", SqlDbType.SmallDateTime);
                paramArray[2] = new System.Data.SqlClient.SqlParameter("@financialEndDate", SqlDbType.SmallDateTime);
                paramArray[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);

                if (processParameters.Item("FundCateID") != null)
                {
                    paramArray[4] = new System.Data.SqlClient.SqlParameter("@fundCateID", SqlDbType.Int);
                    paramArray[4].Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
                }

                paramArray[0].Value = processParameters.Item("callByMail").Value;
                // Dates are sent as dd-MMM-yyyy text using the current culture's month
                // abbreviations; a value that is not a date throws here.
                paramArray[1].Value = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd-MMM-yyyy");
                paramArray[2].Value = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd-MMM-yyyy");

                // A missing ShowPartialFolioNo leaves @showPartialFolioNo at 0.
                if ((processParameters.Item("ShowPartialFolioNo") != null) && (processParameters.Item("ShowPartialFolioNo").Value != ""))
                    decimalRound = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);
                paramArray[3].Value = decimalRound;
                
                // Unlike TempFunds, the TempCustomers item is read without a null check; no rows
                // drops its temp table.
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

                // TempFunds is optional; without it, or with no rows, the TempFunds temp table is
                // dropped instead.
                if (processParameters.Item("TempFunds") != null)
                {
                    tempFundsView = (DataView)processParameters.Item("TempFunds").Value;
                }

                if ((tempFundsView != null) && (tempFundsView.Count != 0))
                {
                    //Creating Temp Table
                    tempFundNameName = commonLibrary.CreateTempTable(dbConnection, "TempFunds", tempFundsView, "LookUpID");
                }
                else
                {
                    commonLibrary.DropTempTable(dbConnection, "TempFunds");
                }

                // Saving Session Based Common Filter as Temp Table to affect ReportRendering
                try
                {
                    // Each session filter table is dropped and recreated as a temp table named
                    // Temp plus its name, keyed on ID. Outside a web request, or on any error, the
                    // empty catch skips this and the query still runs.
                    if (System.Web.HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet ds = (DataSet)System.Web.HttpContext.Current.Session["CommonFilterDataSet"];

                        if (ds != null)
                        {
                            string tblName="";
                            foreach (DataTable tbl in ds.Tables)
                            {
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

                // Provisional redemption rows, when given, go through DALCommon's own temp table
                // builder rather than CreateTempTable.
                if ((processParameters.Item("TempProvisionalRedemption") != null) && (processParameters.Item("TempProvisionalRedemption").Value != null))
                {
                    DataView tempProvisionalRedemption = (DataView)processParameters.Item("TempProvisionalRedemption").Value;
                    clsCommonDAL = new DALCommon(dataLibrary);
                    clsCommonDAL.CreateTempTableForProvisionalRedemption(dbConnection, "TempProvisionalRedemption", tempProvisionalRedemption);
                }

                splName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREShortLongTermGains";
                if (taxWealth)
                {
                    splName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREShortLongTermGains_Wealth";
                }

                stGLDataSet = new DataSet("ShortTermGainLossData");
                // The first result table is renamed so callers find ShortTermGainLossTable; a
                // result with no tables throws at Tables[0].
                stGLDataSet = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, splName, paramArray);
                stGLDataSet.Tables[0].TableName = "ShortTermGainLossTable";

                // When ChkTranDeta is true, the transaction detail table is added. Its parameters
                // are built afresh with the same four values and no @fundCateID, even when
                // FundCateID was given.
                if (processParameters.Item("ChkTranDeta") != null)
                {
                    if (Convert.ToBoolean(processParameters.Item("ChkTranDeta").Value))
                    {
                        paramArray = new System.Data.IDbDataParameter[4];
                        paramArray[0] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.SmallInt);
                        paramArray[1] = new System.Data.SqlClient.SqlParameter("@financialStartDate", SqlDbType.SmallDateTime);
                        paramArray[2] = new System.Data.SqlClient.SqlParameter("@financialEndDate", SqlDbType.SmallDateTime);
                        paramArray[3] = new System.Data.SqlClient.SqlParameter("@showPartialFolioNo", SqlDbType.Int);

                        paramArray[0].Value = processParameters.Item("callByMail").Value;
                        paramArray[1].Value = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd-MMM-yyyy");
                        paramArray[2].Value = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd-MMM-yyyy");

                        if ((processParameters.Item("ShowPartialFolioNo") != null) && (processParameters.Item("ShowPartialFolioNo").Value != ""))
                            decimalRound = Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                        paramArray[3].Value = decimalRound;

                        splName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRETranDetaCaptGain";
                        stGLChildDataSet = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, splName, paramArray);
                        stGLChildDataSet.Tables[0].TableName = "RETranDetaCaptGain";
                        // Copy is needed because a DataTable can belong to only one DataSet;
                        // adding the child set's table itself would throw.
                        stGLDataSet.Tables.Add(stGLChildDataSet.Tables[0].Copy());
                    }
                }

                return stGLDataSet;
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
                dataTable = null;
                tempCustomerView = null;
            }
        }

        /// <summary>
        /// Get Total Inward Data
        /// </summary>
        /// <param name="processParameters"></param>
        private DataSet GetTotalInwardData(ProcessParameters processParameters)
        {
            string strSQL = "";
            CommonLib commonLibrary = null;
            System.Data.IDbConnection dbConnection = null;
            int folioId;
            DataSet totalInwardDataSet;
            DataTable totalInwardDataTable = null;
            try
            {
                commonLibrary = new CommonLib(dataLibrary);
                dbConnection = dataLibrary.GetConnection();
                
                // FolioID is turned into text and parsed as Int32, so non-numeric text throws
                // FormatException and a null Value throws NullReferenceException; the number is
                // then appended unquoted to the EXECUTE text.
                folioId = Convert.ToInt32(processParameters.Item("FolioID").Value.ToString());

                strSQL = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREShortLongTermInwards " + folioId.ToString();

                totalInwardDataTable = dataLibrary.GetDataTable(dbConnection, strSQL, "RETotalInwardTable");
                totalInwardDataSet = new DataSet("RETotalInwardData");
                // The returned set RETotalInwardData holds the single table RETotalInwardTable.
                totalInwardDataSet.Tables.Add(totalInwardDataTable);

                return totalInwardDataSet;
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
        /// Get Exit Load Percentage
        /// </summary>
        /// <param name="processParameters"></param>
        private DataSet GetExitLoadPerc(ProcessParameters processParameters)
        {
            string strSQL = "";
            CommonLib commonLibrary = null;
            System.Data.IDbConnection dbConnection = null;
            int fundId, dayDiff, oldFundID, purcOldFundID;
            DataSet exitLoadDataSet;
            DataTable exitLoadDataTable = null;
            string redeemDate = "";
            string purchaseDate = "";
            try
            {
                commonLibrary = new CommonLib(dataLibrary);
                dbConnection = dataLibrary.GetConnection();

                // FundID and DayDiff must parse as Int32; a null Value throws
                // NullReferenceException at ToString.
                fundId = Convert.ToInt32(processParameters.Item("FundID").Value.ToString());
                dayDiff = Convert.ToInt32(processParameters.Item("DayDiff").Value.ToString());
                // Dates use dd/MMM/yyyy here, where the slash is replaced by the current culture's
                // date separator, unlike the dd-MMM-yyyy text used elsewhere; they are then quoted
                // in the command.
                redeemDate = Convert.ToDateTime(processParameters.Item("RedeemDate").Value).ToString("dd/MMM/yyyy");
                // A null OldFundID is sent as 0; PurcOldFundID below follows the same rule.
                oldFundID = (processParameters.Item("OldFundID").Value == null) ? (0) : Convert.ToInt32(processParameters.Item("OldFundID").Value);

                purchaseDate = Convert.ToDateTime(processParameters.Item("PurcDate").Value).ToString("dd/MMM/yyyy");
                purcOldFundID = (processParameters.Item("PurcOldFundID").Value == null) ? (0) : Convert.ToInt32(processParameters.Item("PurcOldFundID").Value);
                
                // Arguments are fund id, day difference, redeem date, purchase date, old fund id
                // and purchase old fund id; fund 12, 30 days and no old ids give spGetExitLoadPerc
                // 12,30,'redeem','purchase',0,0 with both dates in quotes.
                strSQL = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetExitLoadPerc " + fundId.ToString() + "," + dayDiff.ToString() + ",'" + redeemDate + "','" + purchaseDate + "'," + oldFundID.ToString() + "," + purcOldFundID.ToString();

                exitLoadDataTable = dataLibrary.GetDataTable(dbConnection, strSQL, "ExitLoadData");
                exitLoadDataSet = new DataSet("ExitLoadDataSet");
                exitLoadDataSet.Tables.Add(exitLoadDataTable);

                return exitLoadDataSet;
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

        // Appends a message to the log file
        private void LogMessage(string path, string message, int membID)
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(":{0}", message);
            }
        }


    }
}
