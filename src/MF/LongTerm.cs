/*
 * Builds the long-term report data set from one of two stored procedures, chosen by the fundID
 * parameter. When the fund is zero, it first copies each table of the session's common filter data
 * set into a temp table on the connection. It does the same with the TempCustomers view. Then it
 * runs the paging procedure and names its first table LongTermTable. When the fund is nonzero, it
 * runs the folio-details procedure for one folio and fund up to the TransactionUpTo date and
 * returns one AbsReturnTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class LongTerm
    {
        #region variable declaration section
        private DataLib dataLibrary = null;
        internal LongTerm(DataLib datalib)
        {
            try
            {
                dataLibrary=datalib;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet ds=new DataSet();
            DataTable dt = new DataTable();
            DataTable dTable = new DataTable();

            string strSpName = "";
            int ShowPartialFolioNo=0;
            // Both dates become text in dd/MMM/yyyy form, with the month name taken from the
            // current culture. A null Value converts to DateTime.MinValue, but a non-date string
            // throws FormatException.
            string dtTransDateFrom = Convert.ToDateTime(processParameters.Item("TransactionFrom").Value).ToString("dd/MMM/yyyy");
            string dtTransDateUpTo = Convert.ToDateTime(processParameters.Item("TransactionUpTo").Value).ToString("dd/MMM/yyyy");
            int intcommonAcctTrans = 0;
            // Convert.ToInt32 turns a null Value into 0, so a missing fund selects the temp-table
            // and paging branch below.
            int FundID = Convert.ToInt32(processParameters.Item("fundID").Value);
            int FolioID = Convert.ToInt32(processParameters.Item("folioID").Value);

            IDbConnection icon = null;
            CommonLib objComLib = null;
            DataView dvTempCustomers = null;
            string AppDBName = "";
            try
            {
                objComLib = new CommonLib(dataLibrary);
                icon = dataLibrary.GetConnection();
                if (FundID == 0)
                {
                    dvTempCustomers = (DataView)processParameters.Item("TempCustomers").Value;
                    //For Create Temp Table 
                    objComLib = new CommonLib(dataLibrary);
                    string whereClause;
                    //--get Session value--
                    try
                    {
                        // Outside a web request HttpContext.Current is null. That
                        // NullReferenceException, like any failure while building the filter
                        // tables, is swallowed by the empty catch and the report carries on.
                        if (System.Web.HttpContext.Current.Session["CommonFilterDataSet"] != null)
                        {
                            DataSet tempDsCommFilter = (DataSet)System.Web.HttpContext.Current.Session["CommonFilterDataSet"];
                            if (tempDsCommFilter != null)
                            {
                                string _tableName = "";
                                foreach (DataTable dt1 in tempDsCommFilter.Tables)
                                {
                                    // A filter table X becomes TempX keyed on its ID column, and
                                    // it is dropped before being created from the current session
                                    // data.
                                    _tableName = "Temp" + dt1.TableName;
                                    objComLib.DropTempTable(icon, _tableName);
                                    objComLib.CreateTempTable(icon, _tableName, dt1.DefaultView, "ID");
                                }
                            }
                        }
                    }
                    catch { }
                    // The temp tables are built on icon before the EXECUTE, which runs on that
                    // same connection. A missing or empty view drops TempCustomers instead of
                    // creating it.
                    if (dvTempCustomers != null && dvTempCustomers.Count != 0)
                    {
                        AppDBName = objComLib.CreateTempTable(icon, "TempCustomers", dvTempCustomers, "LookUpID");
                    }
                    else
                    {
                        objComLib.DropTempTable(icon, "TempCustomers");
                    }

                    //To Get The SP Values
                    if (processParameters.Item("ShowPartialFolioNo") != null)
                    {
                        // Stays 0 when the parameter is absent, and it is the only argument passed
                        // to the paging procedure.
                        ShowPartialFolioNo = Convert.ToInt32(processParameters.Item("ShowPartialFolioNo").Value);
                    }
                    whereClause = Convert.ToString(processParameters.Item("whereClause").Value);

                    strSpName = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spAvailableRedemptionsPaging_new " + ShowPartialFolioNo.ToString();
                    ds = dataLibrary.ExecuteDataset(icon, CommandType.Text, strSpName);
                    // Only the first result set is renamed, and Tables[0] throws if the procedure
                    // returns none.
                    ds.Tables[0].TableName = "LongTermTable";
                }
                else
                {
                    // The UpTo string is parsed back, reformatted by ConvertDateToInternational,
                    // and quoted as a SQL literal after the folio and fund IDs.
                    strSpName = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREFolioDetailsGet " + FolioID.ToString() + "," + FundID.ToString() + ",'" + Bralerio.Shared.DateLibrary.ConvertDateToInternational(Convert.ToDateTime(dtTransDateUpTo)) + "'";
                    dTable = dataLibrary.GetDataTable(icon, strSpName, "AbsReturnTable");
                    ds.Tables.Add(dTable);
                }
                return ds;
            }
            catch (System.Data.SqlClient.SqlException)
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
                objComLib = null;
            }
        }
    }
}
