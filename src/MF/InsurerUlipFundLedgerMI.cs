/*
 * Builds the ULIP fund ledger report with three chained procedure calls on one connection. Six
 * filter views from the parameters become temp tables whose names, together with the formatted
 * date range, are passed to spREFundLedger. The policy temp table name then goes to
 * spREUniqueFundIDGet, and the fund IDs it returns are staged in TempFundIdTable for
 * spRENavHistData. The returned InsuUlipFundLedgerDataSet holds REFundLedgerTable followed by
 * RENavHistData.
 */
using System;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;
using System.Data.OleDb;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Implements IProcessReportData. The dataLib field supplies the connection and query
    /// execution, and commonLibSQLDAL is created on each call to stage the temp tables.
    /// </summary>
    public class InsurerUlipFundLedgerMI : IProcessReportData
    {
        private DataLib dataLib;
        private CommonLib commonLibSQLDAL;

        /// <summary>
        /// Leaves dataLib null, so ProcessReportData needs an instance built with a DataLib.
        /// </summary>
        public InsurerUlipFundLedgerMI()
        {

        }

        public InsurerUlipFundLedgerMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet resultData;
            DataTable resultSet = null;
            DataView InsurerUlipFundLedgerDataView = null;
            DataView tempAgencyDV = null, TempSaleChnlBranchTableDV = null, tempSalesChannelDataView = null;
            DataView tempInsurerDataView = null, tempPolicyHolderDataView = null;
            IDbConnection dbConnection = null;
            string startDate = "", endDate = "";

            string tempAgencyTableName = "" , resultsSQLQuery="";
            string TempSaleChnlBranchTableName = "", customerIdTblName = "";
            string tempPolicyTable = "", tempInsurerTblName = "";
            string tempCustomerTblName = "", uniqueFundIdTable = "";
            
            try
            {
                dbConnection = dataLib.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLib);

                // All six parameters named here must exist, because their Item results are
                // dereferenced. A null value is allowed and is treated like an empty view.
                InsurerUlipFundLedgerDataView = (DataView)processParameters.Item("TempPolicyTable").Value;
                tempAgencyDV = (DataView)processParameters.Item("TempAgencyTable").Value;
                TempSaleChnlBranchTableDV = (DataView)processParameters.Item("TempBranchTable").Value;
                tempSalesChannelDataView = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                tempInsurerDataView = (DataView)processParameters.Item("TempInsurerTable").Value;
                tempPolicyHolderDataView = (DataView)processParameters.Item("TempPolicyHolderTable").Value;
                startDate = processParameters.Item("FromDate").Value.ToString();
                endDate = processParameters.Item("ToDate").Value.ToString();
                // Each filter follows one rule. A non-empty view is copied into a temp table keyed
                // on its lookup column, and the name CreateTempTable returns is kept. A null or
                // empty view drops that table, its name stays an empty string, and the procedure
                // receives that empty string for the filter.
                if (tempAgencyDV != null && tempAgencyDV.Count != 0)
                {
                    tempAgencyTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempAgencyTable", tempAgencyDV, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempAgencyTable");
                }
                if (TempSaleChnlBranchTableDV != null && TempSaleChnlBranchTableDV.Count != 0)
                {
                    TempSaleChnlBranchTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempSaleChnlBranchTable", TempSaleChnlBranchTableDV, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempSaleChnlBranchTable");
                }
                if (tempSalesChannelDataView != null && tempSalesChannelDataView.Count != 0)
                {
                    customerIdTblName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempSalesChannelTable", tempSalesChannelDataView, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempSalesChannelTable");
                }
                if (InsurerUlipFundLedgerDataView != null && InsurerUlipFundLedgerDataView.Count != 0)
                {
                    tempPolicyTable = commonLibSQLDAL.CreateTempTable(dbConnection, "TempPolicyTable", InsurerUlipFundLedgerDataView, "LookupId");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempPolicyTable");
                }
                if (tempInsurerDataView != null && tempInsurerDataView.Count != 0)
                {
                    tempInsurerTblName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempInsurerTable", tempInsurerDataView, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempInsurerTable");
                }
                if (tempPolicyHolderDataView != null && tempPolicyHolderDataView.Count != 0)
                {
                    tempCustomerTblName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempCustomerTable", tempPolicyHolderDataView, "LookUpId");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempCustomerTable");
                }

                // Dates are reformatted to dd/MMM/yyyy only when both are non-empty. If either is
                // empty, both are passed as given, so a lone start date is sent unparsed.
                if (startDate != "" && endDate != "")
                {
                    startDate = (Convert.ToDateTime(startDate)).ToString("dd/MMM/yyyy");
                    endDate = (Convert.ToDateTime(endDate)).ToString("dd/MMM/yyyy");
                }
                
                // Arguments are quoted and passed in the order agency, sales-channel branch, sales
                // channel, customer, insurer, policy, start date, end date; only the dates have
                // single quotes doubled. With only a policy filter, the call reads spREFundLedger
                // '','','','','','<policy table>','<from>','<to>'.
                resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREFundLedger '" + tempAgencyTableName +"','" + TempSaleChnlBranchTableName +"','" + customerIdTblName +"','" + tempCustomerTblName +"','" + tempInsurerTblName +"','" + tempPolicyTable +"','" + startDate.Replace("'", "''") +"','" + endDate.Replace("'", "''") +"'";
                // GetDataTable names the result REFundLedgerTable, which becomes the dataset's
                // first table.
                resultSet = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "REFundLedgerTable");
                resultData = new DataSet("InsuUlipFundLedgerDataSet");

                resultData.Tables.Add(resultSet);

                // Fund IDs are looked up by the policy temp table name, which is an empty string
                // when no policy view was supplied.
                resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREUniqueFundIDGet '" + tempPolicyTable + "'";
                DataTable uniqueFundResultSet = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "UniqueFundIDData");

                // When at least one fund ID is returned, the IDs are staged into TempFundIdTable
                // keyed on FundID. With none, the table is dropped and spRENavHistData receives an
                // empty name.
                if (uniqueFundResultSet.DefaultView.Count > 0)
                {
                    uniqueFundIdTable = commonLibSQLDAL.CreateTempTable(dbConnection, "TempFundIdTable",
                                                                        uniqueFundResultSet.DefaultView, "FundID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempFundIdTable");
                }

                resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRENavHistData '" + uniqueFundIdTable + "'";

                // The NAV history result is appended as the dataset's second table, RENavHistData.
                DataTable resultSet2 = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "RENavHistData");
                resultData.Tables.Add(resultSet2);

                return resultData;
            }
            catch (SqlException Ex)
            {
                // SqlException and SystemException are wrapped in the application Exception type,
                // with the original as the inner exception.
                throw new Bralerio.AppServices.Exception.Exception
                ("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.InsurerUlipFundLedger.ProcessReportData() " + Ex.Message, Ex);
            }
            catch (SystemException Ex)
            {
                throw new Bralerio.AppServices.Exception.Exception
                ("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.InsurerUlipFundLedger.ProcessReportData() " + Ex.Message, Ex);
            }
            finally
            {
                // The finally block clears dataLib on success or failure, so each report run needs
                // a new instance built with a DataLib.
                dataLib = null;
                commonLibSQLDAL=null;
                TempSaleChnlBranchTableDV = null;
                tempSalesChannelDataView = null;
                tempInsurerDataView = null;
                tempPolicyHolderDataView = null;
                InsurerUlipFundLedgerDataView = null;
                tempAgencyDV = null;
            }
        }
        
    }
}
