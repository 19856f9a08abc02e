/*
 * Builds the life-insurance cash-flow chart DataSet for one group and case. ProcessReportData runs
 * a details procedure and a portfolio procedure on one connection. When the current-year summary
 * is requested, it also runs two summary procedures and reshapes their results.
 * GenerateSummaryData_New collapses rows to one total per GrouID, and GenerateSummaryChart_New
 * pads each group to five BandNo rows labelled with year spans from GetCurrentFinancialYear.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class LifeInsuranceCashFlowChartDataMI
    {
        /// <summary>
        /// This field is created on each ProcessReportData call and cleared in its finally block;
        /// nothing else in the class reads it.
        /// </summary>
        CommonLib commonLibSQLDAL;
        Shared.DataAccess.DataLib datalib = null;
        internal LifeInsuranceCashFlowChartDataMI()
        { }
        internal LifeInsuranceCashFlowChartDataMI(Shared.DataAccess.DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dsCashFlowChartData; //main dataset

            DataTable dtCashFlowSummary=null;
            DataTable dtCashFlowSetupUp = null;

            string startDate = "", endDate = "", band = "", SQLString = "",FilterBy="";
            int GroupId = 0, CaseId = 0;
            bool showConsidered = false;
            bool GetSummary = false;

            IDbConnection cnn = null;
            try
            {
                cnn =  datalib.GetConnection();
                commonLibSQLDAL = new CommonLib(datalib);
                // GroupID and MembID must convert to integers, because they are placed into the
                // SQL text unquoted.
                GroupId = Convert.ToInt32(processParameters.Item("GroupID").Value);
                CaseId = Convert.ToInt32(processParameters.Item("MembID").Value);
                FilterBy = Convert.ToString(processParameters.Item("FilterBy").Value);
                showConsidered = Convert.ToBoolean(processParameters.Item("RecordOnly").Value);
                startDate = processParameters.Item("StartDate").Value.ToString();
                endDate = processParameters.Item("EndDate").Value.ToString();

              

                dsCashFlowChartData = new DataSet("RECashFlowChartDataSet");
                // ShowCurrentFinYrSumOnly is optional. Any SystemException while converting it,
                // such as an unparsable string, leaves the summary off.
                try
                { GetSummary = Convert.ToBoolean(processParameters.Item("ShowCurrentFinYrSumOnly").Value); }
                catch (SystemException)
                { GetSummary=false; }
                
                // The same band list string goes to the details procedure and both summary
                // procedures, but not to the portfolio procedure.
                if (showConsidered)
                    band = "5,6,7";
                else
                    band = "5,7,6,8";

                // Dates are normalised to dd/MMM/yyyy only when both are given. If either is
                // empty, both go to the procedure unchanged, possibly as empty strings.
                if (startDate != "" && endDate != "")
                {
                    startDate = Convert.ToDateTime(startDate).ToString("dd/MMM/yyyy");
                    endDate = Convert.ToDateTime(endDate).ToString("dd/MMM/yyyy");
                }
                // Values are concatenated into the statement text, so each string argument has its
                // single quotes doubled to keep it inside its literal. The integer IDs need no
                // quoting.
                SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuranceCRMCashFlowData "
                + GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "','" + band + "','" + startDate.Replace("'", "''") + "','" + endDate.Replace("'", "''") + "'";
                // The details procedure must return at least two result sets. They are renamed by
                // position, so changing its result order changes which table gets which name.
                dsCashFlowChartData = datalib.ExecuteDataset(cnn, CommandType.Text, SQLString);
                dsCashFlowChartData.Tables[0].TableName = "CashFlowDetails"; //Get Header details 
                dsCashFlowChartData.Tables[1].TableName = "CashFlowDetailsData"; //Get cashflow data values

                SQLString = "EXECUTE " + Bralerio.Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRECRMLifeInsurencePortFolioData " +
                    GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "'";
                dtCashFlowSetupUp = datalib.GetDataTable(cnn, SQLString, "OutputData");
                dsCashFlowChartData.Tables.Add(dtCashFlowSetupUp);
                // Both summary tables are added only when GetSummary is true; otherwise the
                // DataSet holds three tables.
                if (GetSummary)
                {
                    SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuranceCRMGetCashFlowSummary "
                    + GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "','" + band + "'";
                    dtCashFlowSummary = datalib.GetDataTable(cnn, SQLString, "CashFlowSummary");
                    dsCashFlowChartData.Tables.Add(GenerateSummaryData_New(dtCashFlowSummary));

                    SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuranceCRMGetSummaryChartData "
                    + GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "','" + band + "'";
                    dtCashFlowSummary = datalib.GetDataTable(cnn, SQLString, "CFSummary");
                    dsCashFlowChartData.Tables.Add(GenerateSummaryChart_New(dtCashFlowSummary));
                }
            }
            catch (SqlException exSQL)
            {
                // SqlException derives from SystemException, so this catch must come before the
                // next one. Both wrap the original exception as the inner exception and append its
                // message to the method path.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCashFlowChartData.ProcessReportData() " + exSQL.Message, exSQL);
            }
            catch (SystemException exSys)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCashFlowChartData.ProcessReportData() " + exSys.Message, exSys);
            }
            finally
            {
                commonLibSQLDAL = null;
                SQLString = null;
            }
            return dsCashFlowChartData;
        }

        /// <summary>
        /// Collapses the summary to one row per GrouID, adding up Band1 to Band6 across that
        /// group's rows; other columns of the new row stay null. For example, two rows of group 4
        /// with Band1 of 100 and 50 give one row with Band1 150. Rows of a group must be adjacent,
        /// because only a change from the previous row's GrouID starts a new total. A group split
        /// into two runs yields two rows, each holding the full group total.
        /// </summary>
        private DataTable GenerateSummaryData_New(DataTable CashFlowSummary)
        {           
            string grpIDcol = "GrouID";
            string CurrentGrpID=string.Empty;
            

            DataTable dtCashFlowActual;
            dtCashFlowActual = CashFlowSummary.Clone();
            
            DataRow toadd = null;
            try
            {
                if (CashFlowSummary != null)
                {
                    foreach (DataRow eachcashflowRow in CashFlowSummary.Rows)
                    {
                        List<DataRow> cashflowRows = CashFlowSummary.AsEnumerable().Where(p => p.Field<int>(grpIDcol) == eachcashflowRow.Field<int>(grpIDcol)).ToList();
                        if (CurrentGrpID == eachcashflowRow[grpIDcol].ToString())
                        { continue; }
                        else
                        {
                            CurrentGrpID = eachcashflowRow[grpIDcol].ToString();
                            toadd = dtCashFlowActual.NewRow();
                            foreach (DataRow eachRow in cashflowRows.AsEnumerable())
                            {
                                toadd[grpIDcol] = eachRow[grpIDcol];
                                toadd["Band1"] = toadd["Band1"] == DBNull.Value ? 0.0 + Convert.ToDouble(eachRow["Band1"]) : Convert.ToDouble(toadd["Band1"]) + Convert.ToDouble(eachRow["Band1"]);
                                toadd["Band2"] = toadd["Band2"] == DBNull.Value ? 0.0+ Convert.ToDouble(eachRow["Band2"]) : Convert.ToDouble(toadd["Band2"]) + Convert.ToDouble(eachRow["Band2"]);
                                toadd["Band3"] = toadd["Band3"] == DBNull.Value ? 0.0 + Convert.ToDouble(eachRow["Band3"]) : Convert.ToDouble(toadd["Band3"]) + Convert.ToDouble(eachRow["Band3"]);
                                toadd["Band4"] = toadd["Band4"] == DBNull.Value ? 0.0 + Convert.ToDouble(eachRow["Band4"]) : Convert.ToDouble(toadd["Band4"]) + Convert.ToDouble(eachRow["Band4"]);
                                toadd["Band5"] = toadd["Band5"] == DBNull.Value ? 0.0 + Convert.ToDouble(eachRow["Band5"]) : Convert.ToDouble(toadd["Band5"]) + Convert.ToDouble(eachRow["Band5"]);
                                toadd["Band6"] = toadd["Band6"] == DBNull.Value ? 0.0 + Convert.ToDouble(eachRow["Band6"]) : Convert.ToDouble(toadd["Band6"]) + Convert.ToDouble(eachRow["Band6"]);
                            }
                            dtCashFlowActual.Rows.Add(toadd);
                        }
                    }
                }

                return dtCashFlowActual;
            }
            catch
            {
                throw;
            }        
        }
        /// <summary>
        /// Ensures each group has rows for BandNo 1 to 5. For each new GrouID run, a band with no
        /// matching row gets a placeholder with Amount 0 and a label such as "FY2 " followed by
        /// GetCurrentFinancialYear(1, 1). For example, a group with only bands 1 and 3 gains rows
        /// for 2, 4 and 5. The input table itself receives the placeholders and is returned.
        /// </summary>
        private DataTable GenerateSummaryChart_New(DataTable CFSummary)
        {
            string GrouidCol = "GrouID";
            string CurrentGrpID=string.Empty;

            DataTable dtcashflowRecords;
            dtcashflowRecords = CFSummary.Clone();
            DataRow torecord = null;
            try
            {
                if (CFSummary != null)
                {
                    foreach (DataRow eachcashflowRow in CFSummary.Rows)
                    {
                        List<DataRow> cashflowRows = CFSummary.AsEnumerable().Where(p => p.Field<int>(GrouidCol) == eachcashflowRow.Field<int>(GrouidCol)).ToList();
                        if (CurrentGrpID == eachcashflowRow[GrouidCol].ToString())
                        { continue; }
                        else
                        {
                            CurrentGrpID = eachcashflowRow[GrouidCol].ToString();
                            // The filter matches rows with this GrouID and this band number. The
                            // group value is inserted unquoted, so the column must be numeric.
                            for (int bandIndex = 1; bandIndex < 6; bandIndex++)
                            {
                                torecord = dtcashflowRecords.NewRow();
                                System.Data.DataView dv = new System.Data.DataView(CFSummary);
                                dv.Sort = "GrouID";
                                dv.RowFilter = GrouidCol + "=" + eachcashflowRow[GrouidCol] + " AND BandNo=" + bandIndex.ToString();

                                if (dv.Count == 0)
                                {
                                    torecord[GrouidCol] = eachcashflowRow[GrouidCol].ToString();
                                    torecord["BandNo"] = bandIndex;
                                    torecord["Band"] = bandIndex==1?Convert.ToString("FY1 " + GetCurrentFinancialYear(0, 0)):
                                                       bandIndex==2?Convert.ToString("FY2 " + GetCurrentFinancialYear(1, 1)):
                                                       bandIndex==3?Convert.ToString("FY3 " + GetCurrentFinancialYear(2, 2)):
                                                       bandIndex==4?Convert.ToString("3 to 5 Years " + GetCurrentFinancialYear(3, 4)):
                                                       bandIndex==5?Convert.ToString("5 to 10 Years " + GetCurrentFinancialYear(5, 9)):
                                                       Convert.ToString("Above 10 Years " + GetCurrentFinancialYear(10, 0, true)); 
                                    torecord["Amount"] = 0;
                                    dtcashflowRecords.Rows.Add(torecord);
                                }
                            }
                        }
                    }
                }
                // The placeholders were built on a Clone with the same schema, so Merge brings
                // them into CFSummary, which is changed in place.
                CFSummary.Merge(dtcashflowRecords);
                return CFSummary;
            }
            catch
            { throw; }
        }

      
        /// <summary>
        /// Returns an April-to-March year span, shifting the start year by curyr and the end year
        /// by nxtyr. From April to December, with current year Y, the span is
        /// (Y+curyr)-(Y+1+nxtyr), so (3,4) gives (Y+3)-(Y+5). From January to March the span starts
        /// one year earlier, at (Y-1+curyr)-(Y+nxtyr), so (0,0) gives (Y-1)-Y.
        /// </summary>
        public  string GetCurrentFinancialYear(int curyr, int nxtyr,bool above10=false)
        {
            int CurrentYear = DateTime.Today.Year;
            int PreviousYear = DateTime.Today.Year - 1;
            int NextYear = DateTime.Today.Year + 1;
            int PreYear = PreviousYear;
            int NexYear = NextYear;
            int CurYear = CurrentYear;
            string FinYr = null;

            if (DateTime.Today.Month > 3)
            {
                CurYear += curyr;
                NexYear += nxtyr;
                FinYr = CurYear.ToString() + "-" + NexYear.ToString();
            }
            else
            {
                PreYear += curyr; CurYear += nxtyr; 
                FinYr = PreYear.ToString() + "-" + CurYear.ToString();
            }
            if (above10)
            {
                CurYear += curyr;
                FinYr = Convert.ToString(CurYear);
            }
            return FinYr.Trim();
        }
                
    }
}
