/*
 * Runs the cash flow due report. It turns the caller's filter views into temp tables on one
 * connection, optionally copies intimation letter text into the parameters, then executes one
 * procedure with dates, paging and an extra condition text. The procedure's result set is returned
 * with its first table renamed.
 */
#region Using Directive
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;
#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class CashFlowDueDataMI
    {
        /// <summary>
        /// Temp table helper; created at the start of each ProcessReportData call and set to null
        /// in finally.
        /// </summary>
        CommonLib commonLibSQLDAL;
        /// <summary>
        /// Supplies the connection and runs the queries; stays null with the parameterless
        /// constructor.
        /// </summary>
        DataLib dataLibrary = null;

        #region " Constructors "
        /// <summary>
        /// Leaves dataLibrary null, so ProcessReportData fails and the error comes back wrapped as
        /// a system exception.
        /// </summary>
        internal CashFlowDueDataMI() { }

        internal CashFlowDueDataMI(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        #endregion

        #region ProcessReportData
        /// <summary>
        /// Process the report data
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            // Returns whatever DataSet the procedure yields, with the first table named
            // RECashFlowDueData; failures are rethrown wrapped.
            DataSet dataSet; DataTable dataTable = null; DataView dataViewAgency = null, dataViewBranch = null, dataViewSalesChannel = null,
                     dataViewCustomerGroup = null, dataViewPolicyHolder = null, dataViewInsurer = null, dataViewStatus = null, dataViewPolicyNumber = null;
            string tempTabAgency = "", tempTableStatus = "", tempTabCustomerGroup = "", tempTabPolicyHolder = "",
                   tempTableSCBranch = "", tempTableSalesChannel = "", tempTableInsurer = "", strSql = "", strCFCSearch = "",StartDate="",EndDate="", PolicyNo="";
            int Pageindex = 0, Pagesize = 0;
            string ss_qbeConditionCol = string.Empty;
            IDbConnection connection = null;
            try
            {
                commonLibSQLDAL = new CommonLib(dataLibrary);
                connection = dataLibrary.GetConnection();
                // Dates, page index and page size are converted outside the inner try, so a bad
                // value here ends the call through the outer handlers.
                StartDate = Convert.ToDateTime(processParameters.Item("StartDate").Value).ToString("dd/MMM/yyyy");
                EndDate = Convert.ToDateTime(processParameters.Item("EndDate").Value).ToString("dd/MMM/yyyy");
                Pageindex = Convert.ToInt32(processParameters.Item("PageIndex").Value);
                Pagesize = Convert.ToInt32(processParameters.Item("PageSize").Value);
                // WhereClauseCF is optional; the item is checked for null before its value is
                // read.
                if (processParameters.Item("WhereClauseCF") != null) ss_qbeConditionCol = Convert.ToString(processParameters.Item("WhereClauseCF").Value);
                // The empty catch below swallows any failure while reading filter views, loading
                // intimation text or building temp tables. The procedure still runs with the temp
                // table names set before the failure, and later ones stay empty.
                try
                {
                    dataViewCustomerGroup = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                    dataViewPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;
                    dataViewAgency = (DataView)processParameters.Item("TempAgencyTable").Value;
                    dataViewStatus = (DataView)processParameters.Item("TempPolicyStatusTable").Value;
                    dataViewInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                    dataViewBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                    dataViewSalesChannel = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                    dataViewPolicyNumber = (DataView)processParameters.Item("TempPolicyNumber").Value;

                    // When IsIntimation is true, one fixed row's introduction and conclusion are
                    // written back into ParagraphBefore and ParagraphAfter. The caller reads them
                    // from processParameters; with no row found, those values are unchanged.
                    if ((Convert.ToBoolean(processParameters.Item("IsIntimation").Value)))
                    {
                        DataTable dt = null;
                        dt = dataLibrary.GetDataTable("Select Introduction,Conclusion From " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXIntiMast Where IntiID = 8 and Type = 'F'", CommandType.Text);
                        if (dt.Rows.Count > 0)
                        {
                            processParameters.Item("ParagraphBefore").Value = dt.Rows[0]["Introduction"].ToString();
                            processParameters.Item("ParagraphAfter").Value = dt.Rows[0]["Conclusion"].ToString();
                        }
                    }
                    // A non-empty view becomes a temp table whose name is passed on; a null or
                    // empty view drops any existing table of that name and leaves the name empty.
                    if (dataViewAgency != null && dataViewAgency.Count != 0)
                        tempTabAgency = commonLibSQLDAL.CreateTempTable(connection, "TempAgencyTable", dataViewAgency, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempAgencyTable");
                    // The policy number temp table's name is held in PolicyNo and passed as the
                    // seventh argument.
                    if (dataViewPolicyNumber != null && dataViewPolicyNumber.Count != 0)
                        PolicyNo = commonLibSQLDAL.CreateTempTable(connection, "TempPolicyNumber", dataViewPolicyNumber, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempPolicyNumber");

                    if (dataViewBranch != null && dataViewBranch.Count != 0)
                        tempTableSCBranch = commonLibSQLDAL.CreateTempTable(connection, "TempSaleChnlBranchTable", dataViewBranch, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempSaleChnlBranchTable");

                    if (dataViewSalesChannel != null && dataViewSalesChannel.Count != 0)
                        tempTableSalesChannel = commonLibSQLDAL.CreateTempTable(connection, "TempSalesChannelTable", dataViewSalesChannel, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempSalesChannelTable");

                    if (dataViewInsurer != null && dataViewInsurer.Count != 0)
                        tempTableInsurer = commonLibSQLDAL.CreateTempTable(connection, "TempInsurerTable", dataViewInsurer, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempInsurerTable");

                    if (dataViewStatus != null && dataViewStatus.Count != 0)
                        tempTableStatus = commonLibSQLDAL.CreateTempTable(connection, "TempPolicyStatus", dataViewStatus, "LookUpID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempPolicyStatus");

                    if (dataViewCustomerGroup != null && dataViewCustomerGroup.Count != 0)
                        tempTabCustomerGroup = commonLibSQLDAL.CreateTempTable(connection, "TempGrouTable", dataViewCustomerGroup, "GrouID");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempGrouTable");

                    if (dataViewPolicyHolder != null && dataViewPolicyHolder.Count != 0)
                        tempTabPolicyHolder = commonLibSQLDAL.CreateTempTable(connection, "TempCustomerTable", dataViewPolicyHolder, "LookUpId");
                    else
                        commonLibSQLDAL.DropTempTable(connection, "TempCustomerTable");

                }
                catch
                {
                }
                // Always the full search list; this report has no RecordOnly narrowing.
                strCFCSearch = "5,6,7,8";
                dataSet = new DataSet("RECashFlowDueDataSet");
                // Page index and size are passed as quoted text; quotes in the condition text are
                // doubled so it stays one string literal.
                strSql = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".GetCashFlowData '" + tempTabAgency + "','" + tempTableSCBranch + "','" + tempTableSalesChannel + "','" + tempTabCustomerGroup + "','" + tempTabPolicyHolder + "','" + tempTableInsurer + "','" + PolicyNo + "','" + strCFCSearch + "','" + StartDate + "','" + EndDate + "','" + Pageindex.ToString() + "','" + Pagesize.ToString() + "'," + "'" + (ss_qbeConditionCol ?? string.Empty).Replace("'", "''") + "'";

                // ExecuteDataset replaces the empty DataSet created above; only the first table is
                // renamed, and any later tables keep their default names.
                dataSet = dataLibrary.ExecuteDataset(connection, CommandType.Text, strSql);
                dataSet.Tables[0].TableName = "RECashFlowDueData";
            }
            catch (SqlException sqlexp)
            {
                // This wrapped error carries only the SQL message text, not the original
                // exception.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.CashFlowDueData.ProcessReportData() " + sqlexp.Message);
            }
            catch (SystemException sysexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.CashFlowDueData.ProcessReportData() " + sysexp.Message, sysexp);
            }
            finally
            {
                commonLibSQLDAL = null;
                dataViewAgency = null;
                dataViewBranch = null;
                dataViewSalesChannel = null;
                dataViewCustomerGroup = null;
                dataViewPolicyHolder = null;
                dataViewInsurer = null;
                dataViewStatus = null;
            }
            return dataSet;
        }

        #endregion
    }
}
