/*
 * Builds the cash flow chart report as a DataSet by turning the caller's filter selections into
 * temp tables on one connection and then running stored procedures that take those temp table
 * names. ProcessReportData is the entry point. It always adds a cash flow details table and a
 * portfolio table. When the current financial year flag is set, it also adds a summary table
 * condensed by GenerateSummaryData_New and a chart table padded by GenerateSummaryChart_New, whose
 * labels come from GetCurrentFinancialYear. The CommonLib field is created at the start of each
 * call and cleared in finally, and the DataLib must come from the constructor.
 */
#region Using Directive
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;
#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class CashFlowChartDataMI
    {
        /// <summary>
        /// Helper for creating and dropping temp tables; assigned at the start of each
        /// ProcessReportData call and set to null in its finally block, so it is usable only during
        /// that call.
        /// </summary>
        CommonLib commonLibSQLDAL;
        /// <summary>
        /// Supplies the connection and runs every query; stays null when the parameterless
        /// constructor is used.
        /// </summary>
        DataLib datalib = null;

        #region " Constructors "
        /// <summary>
        /// Leaves datalib null, so ProcessReportData fails at GetConnection and the
        /// NullReferenceException comes back wrapped as a system exception.
        /// </summary>
        internal CashFlowChartDataMI() { }

        internal CashFlowChartDataMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        #endregion 

        #region ProcessReportData
        /// <summary>
        /// Returns a DataSet whose tables are added in a fixed order: CashFlowDetails and
        /// OutputData, then the condensed summary and the padded chart table when
        /// ShowCurrentFinYrSumOnly is true. Any SqlException or SystemException is rethrown
        /// wrapped, with the original as inner exception.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dataSet; DataTable dataTable = null; DataView dataViewAgency = null, dataViewBranch = null, dataViewSalesChannel = null, dataViewInsurer = null,
               dataViewCustomerGroup = null, dataViewPolicyHolder = null; string tempTabAgency = "", tempTabCustomerGroup = "", tempTabPolicyHolder = "",
               tempTableSCBranch = "", tempTableSalesChannel = "", tempTableInsurer = "", strCFCSearch = "", StartDate = "", EndDate = "", strSql = "";

            bool isRecordOnly = false, showCurrentFinYrSumOnly = false;
            IDbConnection connection = null;
            try
            {
                // The same connection is passed to every temp table call and every query, so the
                // temp tables and the statements that name them share one session.
                connection = datalib.GetConnection();
                commonLibSQLDAL = new CommonLib(datalib);
                dataViewAgency = (DataView)processParameters.Item("TempAgencyTable").Value;
                dataViewBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                dataViewSalesChannel = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                dataViewInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                dataViewCustomerGroup = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                dataViewPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;

                // RecordOnly is read outside any inner try, so a missing item or unconvertible
                // value ends the whole call through the outer handlers.
                isRecordOnly = Convert.ToBoolean(processParameters.Item("RecordOnly").Value);
                // ShowCurrentFinYrSumOnly is optional: any SystemException while reading or
                // converting it, such as a missing item or non-boolean text, falls back to false.
                try
                {
                    showCurrentFinYrSumOnly = Convert.ToBoolean(processParameters.Item("ShowCurrentFinYrSumOnly").Value);
                }
                catch(SystemException )
                {
                    showCurrentFinYrSumOnly = false;
                }
                StartDate = processParameters.Item("StartDate").Value.ToString();
                EndDate = processParameters.Item("EndDate").Value.ToString();

                #region TempTable
                // For each filter, a non-empty view becomes a temp table keyed on the named
                // column, and the returned name is passed on. A null or empty view drops any table
                // of that name on the connection and leaves the name as an empty string, which the
                // procedures receive as ''.
                if (dataViewAgency != null && dataViewAgency.Count != 0)
                    tempTabAgency = commonLibSQLDAL.CreateTempTable(connection, "TempAgencyTable", dataViewAgency, "LookUpID");
                else
                    commonLibSQLDAL.DropTempTable(connection, "TempAgencyTable");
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
                if (dataViewCustomerGroup != null && dataViewCustomerGroup.Count != 0)
                    tempTabCustomerGroup = commonLibSQLDAL.CreateTempTable(connection, "TempGrouTable", dataViewCustomerGroup, "GrouID");
                else
                    commonLibSQLDAL.DropTempTable(connection, "TempGrouTable");
                if (dataViewPolicyHolder != null && dataViewPolicyHolder.Count != 0)
                    tempTabPolicyHolder = commonLibSQLDAL.CreateTempTable(connection, "TempCustomerTable", dataViewPolicyHolder, "LookUpId");
                else
                    commonLibSQLDAL.DropTempTable(connection, "TempCustomerTable");
                #endregion
                // RecordOnly narrows the search list from "5,6,7,8" to "5,6,7"; the list reaches
                // each procedure as one quoted string.
                if (isRecordOnly)
                {
                    strCFCSearch = "5,6,7";
                }
                else
                {
                    strCFCSearch = "5,6,7,8";
                }
                // Both dates are reformatted as day/abbreviated month/year text only when both are
                // non-empty; otherwise both pass through as given, so one empty date sends the
                // other unformatted.
                if (StartDate != "" && EndDate != "")
                {
                    StartDate = Convert.ToDateTime(StartDate).ToString("dd/MMM/yyyy");
                    EndDate = Convert.ToDateTime(EndDate).ToString("dd/MMM/yyyy");
                }
                // Arguments are quoted positionally in the order the procedure expects; the final
                // flag is appended unquoted as the text True or False from bool.ToString.
                strSql = "EXECUTE " +Bralerio.Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse)+ "." +Bralerio.Shared.VMGold.DBSettings.DBObjectOwner+ ".spRECashFlowChartData '" + tempTabAgency + "','" + tempTableSCBranch + "','" + tempTableSalesChannel + "','" + tempTabCustomerGroup + "','" + tempTabPolicyHolder + "','" + tempTableInsurer + "','" + StartDate.Replace("'", "''") + "','" + EndDate.Replace("'", "''") + "','" + strCFCSearch + "'," + showCurrentFinYrSumOnly.ToString() + "";
                dataTable = datalib.GetDataTable(connection, strSql, "CashFlowDetails");
                dataSet = new DataSet("RECashFlowChartDataSet");
                dataSet.Tables.Add(dataTable);

                // The portfolio procedure receives neither the sales channel table nor the dates.
                strSql = "EXECUTE " +Bralerio.Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse)+ "." +Bralerio.Shared.VMGold.DBSettings.DBObjectOwner+ ".spLifeInsurencePortFolioData '" + tempTabAgency + "','" + tempTableSCBranch + "','" + tempTabCustomerGroup + "','" + tempTabPolicyHolder + "','" + tempTableInsurer + "','" + strCFCSearch + "'";
                dataTable = datalib.GetDataTable(connection, strSql, "OutputData");
                dataSet.Tables.Add(dataTable);
                // Only this branch adds the third and fourth tables.
                if (showCurrentFinYrSumOnly)
                {
                    strSql = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".SpGetCashFlowSummary '" + tempTabAgency + "','" + tempTableSCBranch + "','" + tempTableSalesChannel + "','" + tempTabCustomerGroup + "','" + tempTabPolicyHolder + "','" + tempTableInsurer + "','" + strCFCSearch + "'";
                    dataTable = datalib.GetDataTable(connection, strSql, "CashFlowSummary");
                    // The raw summary rows are condensed to one row per GrouID before being added.
                    dataSet.Tables.Add(GenerateSummaryData_New(dataTable));
                    strSql = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".SpGetSummaryChartData '" + tempTabAgency + "','" + tempTableSCBranch + "','" + tempTableSalesChannel + "','" + tempTabCustomerGroup + "','" + tempTabPolicyHolder + "','" + tempTableInsurer + "','" + strCFCSearch + "'";
                    dataTable = datalib.GetDataTable(connection, strSql, "CFSummary");
                    // The returned chart table is the fetched table itself, with zero rows merged
                    // in for missing bands.
                    dataSet.Tables.Add(GenerateSummaryChart_New(dataTable));
                }
            }
            catch (SqlException sqlexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.CashFlowChartData.ProcessReportData() " + sqlexp.Message, sqlexp);
            }
            catch (SystemException sysexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.CashFlowChartData.ProcessReportData() " + sysexp.Message, sysexp);
            }
            finally
            {
                commonLibSQLDAL = null;
                strSql = null;
                dataViewAgency = null;
                dataViewInsurer = null;
                dataViewBranch = null;
                dataViewSalesChannel = null;
                dataViewCustomerGroup = null;
                dataViewPolicyHolder = null;
            }
            // dataSet is assigned only on the success path, because every failure above is
            // rethrown.
            return dataSet;
        }

        /// <summary>
        /// Condenses rows with the same GrouID into one row summing Band1 to Band6; other columns
        /// stay empty. Only consecutive rows are skipped as already handled, so the input is
        /// expected grouped by GrouID. Example: rows (1, Band1 10), (1, Band1 5), (2, Band1 7) give
        /// (1, 15) and (2, 7).
        /// </summary>
        private DataTable GenerateSummaryData_New(DataTable CashFlowSummary)
        {
            string columnName = "GrouID";
            string preGroupName = string.Empty;
            try
            {
                // Clone copies only the schema, so the result has the input's columns and no rows.
                DataTable ReturnTable = CashFlowSummary.Clone();
                DataRow drNew = null;
                #region
                if (CashFlowSummary != null)
                {
                    foreach (DataRow eachcashflowRow in CashFlowSummary.Rows)
                    {
                        // The group's rows are gathered by scanning the whole table for every
                        // input row, including rows then skipped. Field<int> throws if GrouID
                        // holds DBNull.
                        List<DataRow> filteredcashflowRows = CashFlowSummary.AsEnumerable().Where(p => p.Field<int>(columnName) == eachcashflowRow.Field<int>(columnName)).ToList();

                        // preGroupName starts empty, so the first row always starts a new group.
                        if (preGroupName == eachcashflowRow[columnName].ToString())
                        {
                            continue;
                        }
                        else
                        {
                            preGroupName = eachcashflowRow[columnName].ToString();
                            drNew = ReturnTable.NewRow();
                            foreach (DataRow eachfilteredcashflowRow in filteredcashflowRows.AsEnumerable())
                            {
                                drNew[columnName] = eachfilteredcashflowRow[columnName];
                                drNew["Band1"] = drNew["Band1"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band1"]) : Convert.ToDouble(drNew["Band1"]) + Convert.ToDouble(eachfilteredcashflowRow["Band1"]);
                                drNew["Band2"] = drNew["Band2"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band2"]) : Convert.ToDouble(drNew["Band2"]) + Convert.ToDouble(eachfilteredcashflowRow["Band2"]);
                                drNew["Band3"] = drNew["Band3"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band3"]) : Convert.ToDouble(drNew["Band3"]) + Convert.ToDouble(eachfilteredcashflowRow["Band3"]);
                                drNew["Band4"] = drNew["Band4"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band4"]) : Convert.ToDouble(drNew["Band4"]) + Convert.ToDouble(eachfilteredcashflowRow["Band4"]);
                                drNew["Band5"] = drNew["Band5"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band5"]) : Convert.ToDouble(drNew["Band5"]) + Convert.ToDouble(eachfilteredcashflowRow["Band5"]);
                                drNew["Band6"] = drNew["Band6"] == DBNull.Value ? 0.0d + Convert.ToDouble(eachfilteredcashflowRow["Band6"]) : Convert.ToDouble(drNew["Band6"]) + Convert.ToDouble(eachfilteredcashflowRow["Band6"]);
                            }
                            ReturnTable.Rows.Add(drNew);
                        }
                    }
                }
                #endregion
                return ReturnTable;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// For each group, looks for BandNo 1 to 5 and adds a row with Amount 0 and a year label
        /// for every band that has no row. It then merges these rows into CFSummary and returns
        /// CFSummary itself. Example: a group with only BandNo 1 and 4 gains rows for 2, 3 and 5.
        /// </summary>
        private DataTable GenerateSummaryChart_New(DataTable CFSummary)
        {
            string GrouidCol = "GrouID";
            string preGroupName = string.Empty;
            try
            {
                DataTable ReturnTable = CFSummary.Clone();
                DataRow drNew = null;
                #region
                if (CFSummary != null)
                {
                    foreach (DataRow eachcashflowRow in CFSummary.Rows)
                    {
                        List<DataRow> filteredcashflowRows = CFSummary.AsEnumerable().Where(p => p.Field<int>(GrouidCol) == eachcashflowRow.Field<int>(GrouidCol)).ToList();

                        if (preGroupName == eachcashflowRow[GrouidCol].ToString())
                        {
                            continue;
                        }
                        else
                        {
                            preGroupName = eachcashflowRow[GrouidCol].ToString();


                            // i runs from 1 to 5, so five bands are checked per group.
                            for (int i = 1; i < 6; i++)
                            {
                                drNew = ReturnTable.NewRow();
                                // A fresh view per band filters CFSummary on the group id and band
                                // number; with no rows found, a zero row is built.
                                DataView dvCFSummary = new DataView(CFSummary);
                                dvCFSummary.Sort = "GrouID";
                                dvCFSummary.RowFilter = "GrouID=" + eachcashflowRow[GrouidCol] + " AND BandNo=" + i.ToString();
                                if (dvCFSummary.Count == 0)
                                {
                                    drNew[GrouidCol] = eachcashflowRow[GrouidCol].ToString();
                                    drNew["BandNo"] = i;
                                    // Each band label is a prefix plus a range from
                                    // GetCurrentFinancialYear; for example, band 4 asks for
                                    // offsets 3 and 4.
                                    drNew["Band"] = string.Format("{0}", i == 1 ? "FY1 " + GetCurrentFinancialYear(0, 0, false) : i == 2 ? "FY2 " + GetCurrentFinancialYear(1, 1, false) : i == 3 ? "FY3 " + GetCurrentFinancialYear(2, 2, false) : i == 4 ? "3 to 5 Years " + GetCurrentFinancialYear(3, 4, false) : i == 5 ? "5 to 10 Years " + GetCurrentFinancialYear(5, 9, false) : Convert.ToString("Above 10 Years " + GetCurrentFinancialYear(10, 0, true)));
                                    drNew["Amount"] = 0;
                                    ReturnTable.Rows.Add(drNew);
                                }
                            }
                        }
                    }
                }
                // The padding rows are merged into the input table after its existing rows, so the
                // input table is changed in place.
                CFSummary.Merge(ReturnTable);
                #endregion
                return CFSummary;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Builds a financial year label for a year that starts in April. With today's year Y, from
        /// April to December (1,1) gives "Y+1-Y+2". From January to March, (0,0) gives "Y-1-Y".
        /// With above10, only one year is returned: from April, (10,0,true) gives Y+20, because
        /// curyr is added to CurYear twice. Before April, CurYear becomes Y+nxtyr and then gets
        /// curyr added.
        /// </summary>
        public string GetCurrentFinancialYear(int curyr, int nxtyr, bool above10 = false)
        {
            int CurrentYear = DateTime.Today.Year;
            int PreviousYear = DateTime.Today.Year - 1;
            int NextYear = DateTime.Today.Year + 1;
            int PreYear = PreviousYear;
            int NexYear = NextYear;
            int CurYear = CurrentYear;
            string FinYear = null;
            // Month values 4 to 12 fall in the financial year starting this calendar year; 1 to 3
            // fall in the one that started last year.
            if (DateTime.Today.Month > 3)
            {
                CurYear = CurYear + curyr;
                NexYear = NexYear + nxtyr;
                FinYear = CurYear.ToString() + "-" + NexYear.ToString();
            }
            else
            {
                PreYear = PreYear + curyr;
                CurYear = CurYear + nxtyr;
                FinYear = PreYear.ToString() + "-" + CurYear.ToString();
            }
            if (above10)
            {
                CurYear = CurYear + curyr;
                FinYear = Convert.ToString(CurYear);
            }

            return FinYear.Trim();
        }

        #endregion
    }
}
