/*
 * Builds the goal-mapped portfolio summary report by staging filter data in temporary tables on
 * one connection and then running spREPortfolioSummaryGoalMappedInvest as a text command. Both
 * methods take the same path: pick the application database name, read the report parameters,
 * create or drop TempCustomers, copy each table of the session's CommonFilterDataSet into a
 * Temp-prefixed table, rebuild TempNavUpToData, then execute the procedure and rename the first
 * returned table. The temp table steps come before the EXECUTE, whose text carries only dates and
 * flags, not table names. ProcessReportData copies the session filter tables twice, before and
 * after the NAV table step, while ProcessReportDataEx copies them once.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Holds the DataLib given at construction, and both report methods get their connection and
    /// run their query through it.
    /// </summary>
    internal class GoalwisePortfolio
    {
        DataLib dataLibrary = null;
        IDbConnection gConnection = null;

        /// <summary>
        /// Only stores the DataLib, and no connection is opened until a report method runs.
        /// </summary>
        internal GoalwisePortfolio(DataLib datalib)
        {
            DALCommon dc = null;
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
        /// Returns a DataSet named GoalwisePortfolioDataSet whose first table is
        /// GoalwisePortfolioData. The parameters callByMail, TempCustomers, NavDateUpTo,
        /// IsNotRedeemed and ignoreRedeemedUnits must be present, because their Item results are
        /// dereferenced without a null check. AppDBName, ShowPartialFolioNo, TranDateUpTo and
        /// LatestNAVDate are optional.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {

            DataSet resultData;
            DataTable resultSet = null;
            DALCommon dc;
            string dbQuery = null;
            CommonLib cl = null;
            string customerTableName = "";
            string asOnDate = "";
            string navDate = "";
            string navAsOnDate = "";
            int callByMail = 0;
            int showPartialFolioNo = 0;
            ProcessParameter tempStrVal = null;
            string appDBName = "";
            IDbConnection dbConnection = null;
            IDbCommand dbCommand = null;
            IDbDataAdapter dbDataAdap = null;
            DataView TempCustomersDataview = null;
            
            try
            {
                dc = new DALCommon(dataLibrary);

                // An AppDBName parameter overrides the configured database name, which prefixes
                // the EXECUTE and is also given to dc and cl. Without the parameter, the name
                // comes from DBSettings for the database in use. The connection comes from
                // dataLibrary in both branches.
                tempStrVal = processParameters.Item("AppDBName");
                if (tempStrVal == null)
                {
                    cl = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                    dbConnection = dataLibrary.GetConnection();
                }
                else
                {
                    appDBName = System.Convert.ToString(tempStrVal.Value);
                    dc.AppDBName = appDBName;
                    cl = new CommonLib(appDBName, dataLibrary);
                    dbConnection = dataLibrary.GetConnection();

                }

                // Convert.ToInt16 throws if callByMail is not a 16-bit integer. The value becomes
                // the first procedure argument and is also passed to CreateTempNavUpToTable.
                callByMail = System.Convert.ToInt16(processParameters.Item("callByMail").Value);
                TempCustomersDataview = (DataView)processParameters.Item("TempCustomers").Value;
                // ShowPartialFolioNo stays 0 when the parameter is absent or its value is an empty
                // string; otherwise it becomes the procedure's fourth argument.
                if (processParameters.Item("ShowPartialFolioNo") != null && processParameters.Item("ShowPartialFolioNo").Value != "") 
                    showPartialFolioNo = System.Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                // Without TranDateUpTo, the as-on date is today's date as formatted by
                // DateLibrary.ConvertDateToInternational. In either case the string must parse
                // with Convert.ToDateTime when the query is built.
                if (processParameters.Item("TranDateUpTo") != null)
                {
                    asOnDate = processParameters.Item("TranDateUpTo").Value.ToString();
                }
                else
                {
                    asOnDate = DateLibrary.ConvertDateToInternational(DateTime.Now);
                }
                // A null NavDateUpTo value leaves navDate null, which skips building
                // TempNavUpToData and sends NULL as the NAV date argument. An empty string behaves
                // differently: navDate is not null, so CreateTempNavUpToTable still runs, but
                // string.IsNullOrEmpty in the query still sends NULL.
                if (processParameters.Item("NavDateUpTo").Value != null)
                {
                    navDate = processParameters.Item("NavDateUpTo").Value.ToString();
                }
                else
                {
                    navDate = null;
                }
                // A non-null, non-empty customer view is copied into TempCustomers keyed on
                // LookUpID. Otherwise the table is dropped, so no TempCustomers table from an
                // earlier step on this connection is left for the procedure.
                if (TempCustomersDataview != null && TempCustomersDataview.Count != 0)
                {
                    customerTableName = cl.CreateTempTable(dbConnection, "TempCustomers", TempCustomersDataview, "LookUpID");
                }
                else
                {
                    cl.DropTempTable(dbConnection, "TempCustomers");
                }

                // Each table of the session's CommonFilterDataSet is dropped and recreated as Temp
                // plus its table name, keyed on ID; a session table named Branch becomes
                // TempBranch. Any exception in this block, including one from a missing
                // HttpContext, is swallowed, and the report continues with whatever tables were
                // created before the failure.
                try
                {
                    if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet myExistingCommonFilterFromSessionDataSet = (DataSet)(System.Web.HttpContext.Current.Session["CommonFilterDataSet"]);
                        if (myExistingCommonFilterFromSessionDataSet != null)
                        {
                            string wTableNamesTmp = "";
                            foreach (DataTable wTable in myExistingCommonFilterFromSessionDataSet.Tables)
                            {
                                wTableNamesTmp = "Temp" + wTable.TableName;
                                cl.DropTempTable(dbConnection, wTableNamesTmp);
                                cl.CreateTempTable(dbConnection, wTableNamesTmp, wTable.DefaultView, "ID");
                            }
                        }
                    }
                }
                catch { }

                // assigning temporary navdate to latestNAVDate parameter
                if (processParameters.Item("LatestNAVDate") != null)
                {
                    // When LatestNAVDate is present, it is parsed and reformatted as dd/MMM/yyyy
                    // (two-digit day, abbreviated month name, four-digit year). When it is absent,
                    // navAsOnDate repeats navDate unformatted, possibly null.
                    navAsOnDate = System.Convert.ToDateTime(processParameters.Item("LatestNAVDate").Value).ToString("dd/MMM/yyyy");
                }
                else
                {
                    navAsOnDate = navDate;
                }

                // TempNavUpToData is dropped first so CreateTempNavUpToTable never meets an
                // existing table. When navDate is null the drop is repeated and the table stays
                // absent.
                cl.DropTempTable(dbConnection, "TempNavUpToData");
                if (navDate != null)
                {
                    dc.CreateTempNavUpToTable(dbConnection, "TempNavUpToData", callByMail, navDate, asOnDate, TempCustomersDataview, navAsOnDate);
                }
                else
                {
                    cl.DropTempTable(dbConnection, "TempNavUpToData");
                }

                // This is a second drop-and-recreate pass over the same session filter tables, run
                // after the NAV table step, with exceptions swallowed the same way.
                try
                {
                    if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet myExistingCommonFilterFromSessionDataSet = (DataSet)(System.Web.HttpContext.Current.Session["CommonFilterDataSet"]);
                        if (myExistingCommonFilterFromSessionDataSet != null)
                        {
                            string wTableNamesTmp = "";
                            foreach (DataTable wTable in myExistingCommonFilterFromSessionDataSet.Tables)
                            {
                                wTableNamesTmp = "Temp" + wTable.TableName;
                                cl.DropTempTable(dbConnection, wTableNamesTmp);
                                cl.CreateTempTable(dbConnection, wTableNamesTmp, wTable.DefaultView, "ID");
                            }
                        }
                    }
                }
                catch { }


                // The command passes seven values in order: callByMail, the as-on date, the NAV
                // date or NULL, showPartialFolioNo, the two redemption flags rendered by
                // bool.ToString as True or False, and a literal 1. For callByMail 1, no NAV date,
                // showPartialFolioNo 0, IsNotRedeemed true and ignoreRedeemedUnits false, the tail
                // reads 1, '<as-on date>',NULL,0,True,False,1. Dates are quoted and formatted as
                // dd/MMM/yyyy.
                dbQuery = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spREPortfolioSummaryGoalMappedInvest " + callByMail + ", '" + (Convert.ToDateTime(asOnDate)).ToString("dd/MMM/yyyy") + "',"
                                            + (string.IsNullOrEmpty(navDate) != true ? "'" + Convert.ToDateTime(navDate).ToString("dd/MMM/yyyy") + "'," : "NULL,")
                                            + showPartialFolioNo.ToString() + ","
                                            + Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value).ToString() + ","
                                            + Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value).ToString() + ",1";
                // The text command runs through dataLibrary.ExecuteDataset. The procedure must
                // return at least one result set, because Tables[0] is renamed without a count
                // check.
                resultData = dataLibrary.ExecuteDataset(CommandType.Text, dbQuery);
                resultData.DataSetName = "GoalwisePortfolioDataSet";
                resultData.Tables[0].TableName = "GoalwisePortfolioData";
                return resultData;
            }
            catch (SqlException )
            {
                // Each of the three catch blocks rethrows the original exception unchanged with
                // throw;, which keeps its stack trace.
                throw;
            }
            catch (OleDbException )
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                cl = null;
                if (dbCommand != null)
                {
                    dbCommand.Dispose();
                    dbCommand = null;
                }


                if (dbDataAdap != null)
                {
                    dbDataAdap = null;
                }


            }

        }

        /// <summary>
        /// Runs the same sequence as ProcessReportData with the same required parameters and result
        /// names, but copies the session filter tables only once, before the NAV table step.
        /// </summary>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {

            DataSet resultData;
            DataTable resultSet = null;
            DALCommon dc;
            string dbQuery = null;
            CommonLib cl = null;
            string customerTableName = "";
            string asOnDate = "";
            string navDate = "";
            string navAsOnDate = "";
            int callByMail = 0;
            int showPartialFolioNo = 0;
            ProcessParameter tempStrVal = null;
            string appDBName = "";
            IDbConnection dbConnection = null;
            IDbCommand dbCommand = null;
            IDbDataAdapter dbDataAdap = null;
            DataView TempCustomersDataview = null;
            
            try
            {
                dc = new DALCommon(dataLibrary);

                tempStrVal = processParameters.Item("AppDBName");
                if (tempStrVal == null)
                {
                    cl = new CommonLib(dataLibrary);
                    appDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
                    dbConnection = dataLibrary.GetConnection();
                }
                else
                {
                    appDBName = System.Convert.ToString(tempStrVal.Value);
                    dc.AppDBName = appDBName;
                    cl = new CommonLib(appDBName, dataLibrary);
                    dbConnection = dataLibrary.GetConnection();

                }

                callByMail = System.Convert.ToInt16(processParameters.Item("callByMail").Value);
                TempCustomersDataview = (DataView)processParameters.Item("TempCustomers").Value;
                if (processParameters.Item("ShowPartialFolioNo") != null && processParameters.Item("ShowPartialFolioNo").Value != "") 
                    showPartialFolioNo = System.Convert.ToInt16(processParameters.Item("ShowPartialFolioNo").Value);

                if (processParameters.Item("TranDateUpTo") != null)
                {
                    asOnDate = processParameters.Item("TranDateUpTo").Value.ToString();
                }
                else
                {
                    asOnDate = DateLibrary.ConvertDateToInternational(DateTime.Now);
                }
                if (processParameters.Item("NavDateUpTo").Value != null)
                {
                    navDate = processParameters.Item("NavDateUpTo").Value.ToString();
                }
                else
                {
                    navDate = null;
                }
                if (TempCustomersDataview != null && TempCustomersDataview.Count != 0)
                {
                    customerTableName = cl.CreateTempTable(dbConnection, "TempCustomers", TempCustomersDataview, "LookUpID");
                }
                else
                {
                    cl.DropTempTable(dbConnection, "TempCustomers");
                }

                try
                {
                    if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet myExistingCommonFilterFromSessionDataSet = (DataSet)(System.Web.HttpContext.Current.Session["CommonFilterDataSet"]);
                        if (myExistingCommonFilterFromSessionDataSet != null)
                        {
                            string wTableNamesTmp = "";
                            foreach (DataTable wTable in myExistingCommonFilterFromSessionDataSet.Tables)
                            {
                                wTableNamesTmp = "Temp" + wTable.TableName;
                                cl.DropTempTable(dbConnection, wTableNamesTmp);
                                cl.CreateTempTable(dbConnection, wTableNamesTmp, wTable.DefaultView, "ID");
                            }
                        }
                    }
                }
                catch { }

                // assigning temporary navdate to latestNAVDate parameter
                if (processParameters.Item("LatestNAVDate") != null)
                {
                    navAsOnDate = System.Convert.ToDateTime(processParameters.Item("LatestNAVDate").Value).ToString("dd/MMM/yyyy");
                }
                else
                {
                    navAsOnDate = navDate;
                }

                cl.DropTempTable(dbConnection, "TempNavUpToData");
                if (navDate != null)
                {
                    dc.CreateTempNavUpToTable(dbConnection, "TempNavUpToData", callByMail, navDate, asOnDate, TempCustomersDataview, navAsOnDate);
                }
                else
                {
                    cl.DropTempTable(dbConnection, "TempNavUpToData");
                }

                // Built the same way as in ProcessReportData, with the same argument order, except
                // that callByMail is turned to text with an explicit ToString.
                dbQuery = "EXECUTE " + appDBName + "." + DBSettings.DBObjectOwner + ".spREPortfolioSummaryGoalMappedInvest " 
                                    + callByMail.ToString() + ", '" 
                                    + (Convert.ToDateTime(asOnDate)).ToString("dd/MMM/yyyy") + "',"
                                    + (string.IsNullOrEmpty(navDate) != true ? "'" + Convert.ToDateTime(navDate).ToString("dd/MMM/yyyy") + "'," : "NULL,")
                                    + showPartialFolioNo.ToString() + ","
                                    + Convert.ToBoolean(processParameters.Item("IsNotRedeemed").Value).ToString() + ","
                                    + Convert.ToBoolean(processParameters.Item("ignoreRedeemedUnits").Value).ToString() + ",1";
                resultData = dataLibrary.ExecuteDataset(CommandType.Text, dbQuery);
                resultData.DataSetName = "GoalwisePortfolioDataSet";
                resultData.Tables[0].TableName = "GoalwisePortfolioData";
                return resultData;
            }
            catch (SqlException )
            {
                throw;
            }
            catch (OleDbException )
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                cl = null;
                if (dbCommand != null)
                {
                    dbCommand.Dispose();
                    dbCommand = null;
                }


                if (dbDataAdap != null)
                {
                    dbDataAdap = null;
                }


            }
        }
        
    }
}
