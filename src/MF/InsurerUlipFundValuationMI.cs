/*
 * Builds the ULIP fund valuation report by chaining procedures whose inputs are temp tables on one
 * connection. Six filter views become temp tables passed by name to spREFundValuation. Its
 * customer rows are then staged as TempPolicyTable keyed on PoliKey and passed to
 * spREFundValuationData. Only when that call returns rows are the policies' unique fund IDs staged
 * in TempFundIdTable and NAV history fetched with spRENavHistData, so FundValuationDataSet holds
 * two tables, or three when valuation rows exist.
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
    /// Implements IProcessReportData. dataLib supplies the connection and query execution, and
    /// commonLibSQLDAL is created on each call to stage the temp tables.
    /// </summary>
    public class InsurerUlipFundValuationMI : IProcessReportData
    {
        private DataLib dataLib;
        private CommonLib commonLibSQLDAL;

        /// <summary>
        /// Leaves dataLib null, so ProcessReportData needs an instance built with a DataLib.
        /// </summary>
        public InsurerUlipFundValuationMI()
        {

        }
        public InsurerUlipFundValuationMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet resultData;
            DataTable resultSet = null;
            DataTable resultSet1 = null;
            DataTable uniqueFundResultSet = null;
            DataView agencyTableDV = null, branchTableDV = null, salesChannelTableDV = null;
            DataView tempCustomerGroupDV = null, tempCustomerTableDV = null, tempInsurerDataView = null;
            string groupTableName = "", insurerTableName = "", customerIdTable = "", uniqueFundIdTable = "";
            string agencyTableName = "", salesChannelTableName="",salesChannelBranchTable = "";
            string policyTableName = "", resultsSQLQuery;
            IDbConnection dbConnection = null;
            try
            {
                dbConnection = dataLib.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLib);

                // The six view parameters must exist, because their Item results are dereferenced.
                // A null value counts as no filter.
                tempCustomerGroupDV = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                tempCustomerTableDV = (DataView)processParameters.Item("TempCustomerTable").Value;
                tempInsurerDataView = (DataView)processParameters.Item("TempInsurerTable").Value;
                agencyTableDV = (DataView)processParameters.Item("TempAgencyTable").Value;
                branchTableDV = (DataView)processParameters.Item("TempBranchTable").Value;
                salesChannelTableDV = (DataView)processParameters.Item("TempSaleChnlTable").Value;

                // A non-empty view becomes a temp table and its returned name is kept. A null or
                // empty view drops the table and leaves the name empty, so the procedure receives
                // '' for that filter.
                if (agencyTableDV != null && agencyTableDV.Count != 0)
                {

                    agencyTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempAgencyTable", agencyTableDV, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempAgencyTable");
                }
                if (branchTableDV != null && branchTableDV.Count != 0)
                {
                    salesChannelBranchTable = commonLibSQLDAL.CreateTempTable(dbConnection, "TempSaleChnlBranchTable", branchTableDV, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempSaleChnlBranchTable");
                }
                if (salesChannelTableDV != null && salesChannelTableDV.Count != 0)
                {
                    salesChannelTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempSalesChannelTable", salesChannelTableDV, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempSalesChannelTable");
                }
                if (tempInsurerDataView != null && tempInsurerDataView.Count != 0)
                {
                    insurerTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempInsurerTable", tempInsurerDataView, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempInsurerTable");
                }

                // Customer groups are staged as TempGrouTable keyed on GrouID, a different key
                // column from the LookUpID tables above.
                if (tempCustomerGroupDV != null && tempCustomerGroupDV.Count != 0)
                {
                    groupTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempGrouTable", tempCustomerGroupDV, "GrouID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempGrouTable");
                }
                if (tempCustomerTableDV != null && tempCustomerTableDV.Count != 0)
                {
                    customerIdTable = commonLibSQLDAL.CreateTempTable(dbConnection, "TempCustomerTable", tempCustomerTableDV, "LookUpId");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(dbConnection, "TempCustomerTable");
                }


                // The argument order here is agency, sales-channel branch, sales channel, group,
                // customer, insurer, which differs from the fund ledger report's order.
                resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREFundValuation '" + agencyTableName + "','" + salesChannelBranchTable + "','" + salesChannelTableName + "','" + groupTableName + "','" + customerIdTable + "','" + insurerTableName + "'";
                resultSet = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "REFundValCustomerData");
                resultData = new DataSet("FundValuationDataSet");
                resultData.Tables.Add(resultSet);

                // Every row of the first result is staged as TempPolicyTable keyed on PoliKey,
                // without the empty check used for the filter views. The returned name is the only
                // argument to spREFundValuationData and to the later fund ID lookup.
                policyTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempPolicyTable", resultSet.DefaultView, "PoliKey");
                resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREFundValuationData '" + policyTableName + "'";
                resultSet1 = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "REFundValuationData");
                resultData.Tables.Add(resultSet1);
                // NAV history is fetched only when valuation rows exist; with zero rows the
                // dataset stops at two tables.
                if (resultSet1.Rows.Count > 0)
                {
                    resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREUniqueFundIDGet '" + policyTableName + "'";
                    uniqueFundResultSet = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "UniqueFundIDData");

                    // Fund IDs that are found are staged in TempFundIdTable keyed on FundID. When
                    // none are found, the table is dropped and spRENavHistData receives an empty
                    // name.
                    if (uniqueFundResultSet.DefaultView.Count > 0)
                    {
                        uniqueFundIdTable = commonLibSQLDAL.CreateTempTable(dbConnection, "TempFundIdTable", uniqueFundResultSet.DefaultView, "FundID");
                    }
                    else
                    {
                        commonLibSQLDAL.DropTempTable(dbConnection, "TempFundIdTable");
                    }
                    resultsSQLQuery = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRENavHistData '" + uniqueFundIdTable + "'";
                    DataTable resultSet2 = dataLib.GetDataTable(dbConnection, resultsSQLQuery, "RENavHistData");
                    resultData.Tables.Add(resultSet2);
                }

                return resultData;
            }
            catch (SqlException Ex)
            {
                // SqlException and SystemException are wrapped in the application Exception type,
                // with the original as the inner exception.
                throw new Bralerio.AppServices.Exception.Exception
                ("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + Ex.Message, Ex);
            }
            catch (SystemException Ex)
            {
                throw new Bralerio.AppServices.Exception.Exception
                ("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + Ex.Message, Ex);
            }
            finally
            {
                // The finally block clears dataLib on success or failure, so each report run needs
                // a new instance built with a DataLib.
                dataLib = null;
                commonLibSQLDAL=null;
                agencyTableDV = null;
                tempInsurerDataView = null;
                branchTableDV = null;
                salesChannelTableDV= null;
                tempCustomerGroupDV= null;
            }
        }
        
    }
}
