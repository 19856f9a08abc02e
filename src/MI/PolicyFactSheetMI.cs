/*
 * Builds the dataset for a policy fact sheet report from seven filter lists passed in the process
 * parameters. Each non-empty list becomes a named temp table on a single connection; a null or
 * empty list instead drops that name and leaves its filter string empty. The seven resulting
 * strings are then passed, in one fixed order, to a series of stored procedures, and each result
 * table is added to the dataset. A final step loads the fund IDs from the unique-fund result into
 * another temp table and fetches NAV history for them, so every call must run on the same
 * connPolicy, after the temp tables are built.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    /// <summary>
    /// Summary description for PolicyFactSheet.
    /// </summary>
    public class PolicyFactSheetMI : IProcessReportData
    {
        /// <summary>
        /// Set only by the DataLib constructor; the parameterless constructor leaves it null, and
        /// ProcessReportData nulls it in its finally block, so each instance serves exactly one
        /// ProcessReportData call made after the DataLib constructor.
        /// </summary>
        DataLib dataLib;
        /// <summary>
        /// Created anew inside ProcessReportData on each call and cleared again in its finally
        /// block.
        /// </summary>
        CommonLib commonLibSQLDAL;
        public PolicyFactSheetMI()
        { }

        public PolicyFactSheetMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        /// <summary>
        /// Returns a dataset of 14 tables in this order: PolicyData, AllModesData,
        /// CustOffiAddrTeleTable, CustResiAddrTeleTable, AddiInfoData, RiderData, CashFlowData,
        /// AnnuityData, PremDepoData, VMProMIFundMapp, UlipTransData, UniqueFundIDData,
        /// REFundLedgerTable, RENavHistData. Any failure on the way surfaces as a wrapped exception
        /// instead of a partial dataset.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dset = new DataSet("FactSheetDataSet");
            DataTable tableData, ledgerData, tableEarlier, addIntfData, riderDataS, cashDataDt, annityDataDt, premDepoDataDt, dtUFI, fundLedgerDt;
            DataTable RENAVHistDataDT;
            // The filter strings start empty and stay empty when their list is null or has no
            // rows, so the procedures then receive '' for that position.
            string strAgnct = "";
            string strSalesChnlBranch = "";
            string strSalesChannel = "";
            string strInsurer = "";
            string strGrou = "";
            string strCustomer = "";
            string strPolicy = "";
            string sTempFundIdTable = "";
            DataView dvAgency = null;
            DataView dvBranch = null;
            DataView dvSaleChannel = null;
            DataView dvInsurer = null;
            DataView dvPolicy = null;
            DataView dvGroup = null;
            DataView dvCustomer = null;
            // One connection carries every temp-table step and every query; it is not closed in
            // this method.
            IDbConnection connPolicy = null;
            string sqlStr = "";
            try
            {
                connPolicy = dataLib.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLib);

                // Each parameter value is cast to DataView, so a value of another type throws
                // InvalidCastException, which the SystemException handler below wraps.
                dvAgency = (DataView)processParameters.Item("TempAgencyTable").Value;
                dvBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                dvSaleChannel = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                dvInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                dvPolicy = (DataView)processParameters.Item("TempPolicyTable").Value;
                dvGroup = (DataView)processParameters.Item("TempGroupTable").Value;
                dvCustomer = (DataView)processParameters.Item("TempCustomerTable").Value;

                //For Create Temp Table 
                if (dvAgency != null && dvAgency.Count != 0)
                {
                    // The string that CreateTempTable returns is what the procedures receive in
                    // place of the agency list; the last argument names the key column taken from
                    // the view.
                    strAgnct = commonLibSQLDAL.CreateTempTable(connPolicy, "TempAgencyTable", dvAgency, "LookUpID");
                }
                else
                {
                    // With no agency filter, any TempAgencyTable left on this connection is
                    // dropped, so no table of that name remains to go with the empty strAgnct.
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempAgencyTable");
                }

                if (dvBranch != null && dvBranch.Count != 0)
                {
                    strSalesChnlBranch = commonLibSQLDAL.CreateTempTable(connPolicy, "TempSaleChnlBranchTable", dvBranch, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempSaleChnlBranchTable");
                }

                if (dvSaleChannel != null && dvSaleChannel.Count != 0)
                {
                    strSalesChannel = commonLibSQLDAL.CreateTempTable(connPolicy, "TempSalesChannelTable", dvSaleChannel, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempSalesChannelTable");
                }

                if (dvInsurer != null && dvInsurer.Count != 0)
                {
                    strInsurer = commonLibSQLDAL.CreateTempTable(connPolicy, "TempInsurerTable", dvInsurer, "LookUpID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempInsurerTable");
                }

                if (dvGroup != null && dvGroup.Count != 0)
                {
                    // The group list is keyed on the GrouID column, while the other lists pass
                    // LookUpID, LookUpId or LookupId as their key column.
                    strGrou = commonLibSQLDAL.CreateTempTable(connPolicy, "TempGrouTable", dvGroup, "GrouID");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempGrouTable");
                }

                if (dvCustomer != null && dvCustomer.Count != 0)
                {
                    strCustomer = commonLibSQLDAL.CreateTempTable(connPolicy, "TempCustomerTable", dvCustomer, "LookUpId");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempCustomerTable");
                }

                if (dvPolicy != null && dvPolicy.Count != 0)
                {
                    strPolicy = commonLibSQLDAL.CreateTempTable(connPolicy, "TempPolicyTable", dvPolicy, "LookupId");
                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempPolicyTable");
                }
                //Get PolicyData
                sqlStr = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheet  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                // The seven strings are spliced into the SQL inside quotes and in positional
                // order: agency, branch, sales channel, group, customer, insurer, policy. The same
                // order is used in every call below, so reordering them here would feed each
                // filter to the wrong procedure parameter.
                DataTable tempTable = dataLib.GetDataTable(connPolicy,sqlStr, "PolicyData");
                dset.Tables.Add(tempTable);

                //Get All Modes
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetComboDeta ";
                // The all-modes procedure takes no filter arguments.
                tableData = dataLib.GetDataTable(connPolicy, sqlStr, "AllModesData");
                dset.Tables.Add(tableData);

                //Get the Office Tel.No
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetOfficeTel  '" + strGrou + "','" + strCustomer + "'";
                // The office and residential telephone procedures take only the group and customer
                // strings, in that order.
                tableEarlier = dataLib.GetDataTable(connPolicy, sqlStr, "CustOffiAddrTeleTable");
                dset.Tables.Add(tableEarlier);

                //Get The Residential Tel. No
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetResiTel  '" + strGrou + "','" + strCustomer + "'";
                // tableEarlier is reused for a second table; the first has already been added to
                // the dataset, so reassigning the variable loses nothing.
                tableEarlier = dataLib.GetDataTable(connPolicy, sqlStr, "CustResiAddrTeleTable");
                dset.Tables.Add(tableEarlier);

                //Get AddiInfoData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetAddiInfo  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                addIntfData = dataLib.GetDataTable(connPolicy, sqlStr, "AddiInfoData");
                dset.Tables.Add(addIntfData);

                //Get RiderData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetRider  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                riderDataS = dataLib.GetDataTable(connPolicy, sqlStr, "RiderData");
                dset.Tables.Add(riderDataS);

                //Get CashFlowData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetCashFlow  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                cashDataDt = dataLib.GetDataTable(connPolicy, sqlStr, "CashFlowData");
                dset.Tables.Add(cashDataDt);

                //Get AnnuityData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetAnnuity  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                annityDataDt = dataLib.GetDataTable(connPolicy, sqlStr, "AnnuityData");
                dset.Tables.Add(annityDataDt);

                //Get PremDepoData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetPremDepo  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'";
                premDepoDataDt = dataLib.GetDataTable(connPolicy, sqlStr, "PremDepoData");
                dset.Tables.Add(premDepoDataDt);
                // An empty table, with no columns and no rows, is added so that the
                // VMProMIFundMapp table sits between PremDepoData and UlipTransData.
                DataTable dtVMPFMapp = new DataTable("VMProMIFundMapp");
                dset.Tables.Add(dtVMPFMapp);


                //Get UlipTransData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetULIPTrans  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'"; 
                ledgerData=dataLib.GetDataTable(connPolicy,sqlStr,"UlipTransData");
                dset.Tables.Add(ledgerData);
			
                //Get UniqueFundIDData
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetUniqueFund  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'"; 
                // The unique-fund table is kept in dtUFI as well as added to the dataset, because
                // its FundID column feeds the NAV history step below.
                dtUFI = dataLib.GetDataTable(connPolicy, sqlStr, "UniqueFundIDData");
                dset.Tables.Add(dtUFI);

                //Get REFundLedgerTable
                sqlStr="EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPolicyFactSheetFundLedger  '" + strAgnct + "','" + strSalesChnlBranch + "','" + strSalesChannel + "','" + strGrou + "','" + strCustomer + "','" + strInsurer + "','" + strPolicy + "'"; 
                fundLedgerDt = dataLib.GetDataTable(connPolicy, sqlStr, "REFundLedgerTable");
                dset.Tables.Add(fundLedgerDt);

                // DefaultView.Count is the number of rows in dtUFI; for example, 3 fund rows
                // create TempFundIdTable keyed on FundID, while 0 rows drop it.
                if (dtUFI.DefaultView.Count > 0)
                {
                    sTempFundIdTable = commonLibSQLDAL.CreateTempTable(connPolicy, "TempFundIdTable", dtUFI.DefaultView, "FundID");

                }
                else
                {
                    commonLibSQLDAL.DropTempTable(connPolicy, "TempFundIdTable");
                }
                // NAV history depends on the fund-ID table built just above, so this must stay the
                // last query; with no funds it receives ''.
                sqlStr = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spRENavHistData '" + sTempFundIdTable + "'";
                RENAVHistDataDT = dataLib.GetDataTable(connPolicy, sqlStr, "RENavHistData");
                dset.Tables.Add(RENAVHistDataDT);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // SqlException derives from SystemException, so this handler must stay ahead of
                // the next one, or SQL errors would be reported as system exceptions. Exceptions
                // that do not derive from SystemException pass through unwrapped.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PolicyFactSheet.ProcessReportData() " + ex.Message, ex);
            }
            catch (System.SystemException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PolicyFactSheet.ProcessReportData() " + ex.Message, ex);
            }
            finally
            {
                // Cleanup runs on both success and failure and leaves dataLib null, which is why
                // an instance cannot run a second report.
                dataLib = null;
                dvInsurer = null;
                dvBranch = null;
                dvAgency = null;
                dvSaleChannel = null;
                dvPolicy = null;
                dvCustomer = null;
                dvGroup = null;
                commonLibSQLDAL = null;
            }
            // Reached only when no exception was thrown, with every table already added.
            return dset;
        }

    }
}
