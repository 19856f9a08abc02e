/*
 * Builds the data set for the product fact sheet report. ProcessReportData reads insurer and
 * product lookup views from the parameters and turns them into temp tables. It passes their names
 * to a series of stored procedures whose results become named tables. The report type decides
 * which first group of procedures runs, and the rest run for both types. Cash-flow rows are then
 * gathered rule by rule into one table, and each brochure named in the product rows is decrypted
 * from the brochure folder into the decrypted folder.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ProductFactSheetMI : IProcessReportData
    {
        /// <summary>
        /// Set only by the DataLib constructor; the parameterless constructor leaves it null, and
        /// ProcessReportData sets it back to null in its finally block, so each instance serves one
        /// call made after the DataLib constructor.
        /// </summary>
        DataLib dataLib = null;
        /// <summary>
        /// Created fresh at the start of ProcessReportData from dataLib and cleared again in its
        /// finally block.
        /// </summary>
        CommonLib commonLibSQLDAL = null;
        /// <summary>
        /// Fixed key handed to DecryptFile256 for every brochure file.
        /// </summary>
        const string KEY = "<brochure-encryption-key>";
        /// <summary>
        /// Byte-backed, so CompetitionTrack takes the value 2 after Snapshot's 1; the ReportType
        /// parameter is unboxed straight into it, so it must be boxed as byte or as this enum,
        /// since a boxed int throws InvalidCastException, which the SystemException handler wraps.
        /// </summary>
        private enum ReportType : byte { Snapshot = 1, CompetitionTrack };

        /// <summary>
        /// Leaves dataLib null, so ProcessReportData fails at GetConnection on an instance built
        /// this way.
        /// </summary>
        public ProductFactSheetMI() { }
        public ProductFactSheetMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        /// <summary>
        /// Every temp table and query uses the one dbConnection from GetConnection, so the temp
        /// tables built first exist on the connection the procedures are later run with.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dataSet;
            DataView tempInsuDataView, tempProdDataView;
            string tempInsuTableName = "", tempProdTableName = "", strSQL = "";
            DataTable fundFactSheetTable = null;
            DataTable premModesDataTable, riderDataTable, fundDataTable, champDataTable, dwtDataTable, UserDataTable;
            DataTable prodGroupTable, prodAddiInfoTable, premAllocChargeTable, policyAdminChargeTable;
            string strBrocPath = "", strDeBrocPath = "";
            ReportType reportType;
            System.Data.IDbConnection dbConnection = null;

            try
            {
                dbConnection = dataLib.GetConnection();
                commonLibSQLDAL = new CommonLib(dataLib);
                tempInsuDataView = (DataView)processParameters.Item("TempInsurerTable").Value;
                tempProdDataView = (DataView)processParameters.Item("TempProductTable").Value;
                strBrocPath = (processParameters.Item("BrochurePath").Value).ToString();
                strDeBrocPath = (processParameters.Item("DecryptedPath").Value).ToString();
                reportType = (ReportType)processParameters.Item("ReportType").Value;

                // An empty or missing insurer view drops any existing TempInsurerTable instead,
                // and tempInsuTableName stays empty for the procedure calls.
                if ((tempInsuDataView != null) && (tempInsuDataView.Count != 0))
                {
                    tempInsuTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempInsurerTable", tempInsuDataView, "LookUpID");
                }
                else
                {
                    this.commonLibSQLDAL.DropTempTable(dbConnection, "TempInsurerTable");
                }

                // Same rule for products: no rows drops TempProdTable and leaves its name empty.
                if ((tempProdDataView != null) && (tempProdDataView.Count != 0))
                {
                    tempProdTableName = commonLibSQLDAL.CreateTempTable(dbConnection, "TempProdTable", tempProdDataView, "LookUpID");
                }
                else
                {
                    this.commonLibSQLDAL.DropTempTable(dbConnection, "TempProdTable");
                }

                // Doubles any single quote in the returned names because they are spliced into
                // quoted literals in each EXECUTE text; for example a name O'X becomes O''X. The
                // ?? turns a null name into an empty one.
                tempInsuTableName = (tempInsuTableName ?? "").Replace("'", "''");
                tempProdTableName = (tempProdTableName ?? "").Replace("'", "''");
                dataSet = new DataSet("FactSheetDataSet");

                // Snapshot fills ProductData, PremModesData, RiderData and MortalityCharges;
                // CompetitionTrack fills the first three from its own procedures and adds no
                // MortalityCharges table. Any other value skips both branches, leaving
                // fundFactSheetTable null for the brochure step.
                if (reportType == ReportType.Snapshot)
                {
                    // Each command reads EXECUTE, then the app database, the owner and the
                    // procedure, followed by the two quoted temp table names, insurer first and
                    // product second.
                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductFactSheet '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    fundFactSheetTable = this.dataLib.GetDataTable(dbConnection, strSQL, "ProductData");
                    dataSet.Tables.Add(fundFactSheetTable);

                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductPremiumMode '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    premModesDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "PremModesData");
                    dataSet.Tables.Add(premModesDataTable);

                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductRider '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    riderDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "RiderData");
                    dataSet.Tables.Add(riderDataTable);

                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductMortalityCharge '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    champDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "MortalityCharges");
                    dataSet.Tables.Add(champDataTable);
                }
                else if (reportType == ReportType.CompetitionTrack)
                {
                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCompetition '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    fundFactSheetTable = this.dataLib.GetDataTable(dbConnection, strSQL, "ProductData");
                    dataSet.Tables.Add(fundFactSheetTable);

                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCompetPremium '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    premModesDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "PremModesData");
                    dataSet.Tables.Add(premModesDataTable);

                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCompetRider '" + tempInsuTableName + "','" + tempProdTableName + "'";
                    riderDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "RiderData");
                    dataSet.Tables.Add(riderDataTable);
                }

                // Comman with Snapshot and Competition Report 
                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductGroup '" + tempInsuTableName + "','" + tempProdTableName + "'";
                // These six tables follow the type-specific ones, so ProductGroup is the fifth
                // table with Snapshot and the fourth with CompetitionTrack, and CashFlowData is
                // always last.
                prodGroupTable = this.dataLib.GetDataTable(dbConnection, strSQL, "ProductGroup");
                dataSet.Tables.Add(prodGroupTable);

                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductFund '" + tempInsuTableName + "','" + tempProdTableName + "'";
                fundDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "FundData");
                dataSet.Tables.Add(fundDataTable);

                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductAddiInfo '" + tempInsuTableName + "','" + tempProdTableName + "'";
                prodAddiInfoTable = this.dataLib.GetDataTable(dbConnection, strSQL, "ProdAddiInfoData");
                dataSet.Tables.Add(prodAddiInfoTable);

                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductPremAlloCharge '" + tempInsuTableName + "','" + tempProdTableName + "'";
                premAllocChargeTable = this.dataLib.GetDataTable(dbConnection, strSQL, "PremiumAllocationCharges");
                dataSet.Tables.Add(premAllocChargeTable);

                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductAdminoCharge '" + tempInsuTableName + "','" + tempProdTableName + "'";
                policyAdminChargeTable = this.dataLib.GetDataTable(dbConnection, strSQL, "PolicyAdminCharges");
                dataSet.Tables.Add(policyAdminChargeTable);

                strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCashFlowRule '" + tempInsuTableName + "','" + tempProdTableName + "'";
                // The rule list only drives the loop below and is not added to the data set.
                DataTable cashFlowRuleTable = this.dataLib.GetDataTable(dbConnection, strSQL, "CashFlowRuleID");
                // A fixed schema lets user rows and master rows land in one table with known
                // column types.
                DataTable cashFlowTable = InitializeCashFlowTable();

                // For each rule the user cash flow rows are used when any exist, and the master
                // rows only when none do; a rule with three user rows contributes those three, and
                // a rule with none contributes its master rows.
                foreach (DataRow dr in cashFlowRuleTable.Rows)
                {
                    // The rule id is appended unquoted, as a numeric argument.
                    strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCashFlowDataUser " + dr["CashFlowRuleId"].ToString();
                    DataTable cashFlowDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "UserCashFlowData");

                    if (cashFlowDataTable.Rows.Count > 0)
                    {
                        foreach (DataRow xr in cashFlowDataTable.Rows)
                        {
                            // ImportRow copies the row, with its values and row state, into
                            // cashFlowTable.
                            cashFlowTable.ImportRow(xr);
                        }
                    }
                    else
                    {
                        strSQL = "EXECUTE " + DBSettings.AppDBName(this.dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREProductCashFlowDataMaster " + dr["CashFlowRuleId"].ToString();
                        cashFlowDataTable = this.dataLib.GetDataTable(dbConnection, strSQL, "DWTCashFlowData");

                        foreach (DataRow xr in cashFlowDataTable.Rows)
                        {
                            cashFlowTable.ImportRow(xr);
                        }
                    }
                }

                dataSet.Tables.Add(cashFlowTable);
                // Only product rows with a non-empty BrocName are decrypted; this reads
                // fundFactSheetTable, which only the Snapshot and CompetitionTrack branches set.
                DecryptBrochureToView(fundFactSheetTable.Select("BrocName <> ''"), strBrocPath, strDeBrocPath);

                return dataSet;
            }
            catch (SqlException sqlX)
            {
                // SqlException derives from SystemException, so this handler has to stay ahead of
                // the next one to keep the SQL prefix; both handlers keep the original as the
                // inner exception.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.ProductFactSheet.ProcessReportData() " + sqlX.Message, sqlX);
            }
            catch (SystemException sysX)
            {
                // Any other SystemException, such as InvalidCastException or
                // NullReferenceException from bad parameters, is wrapped the same way; exceptions
                // outside SystemException pass through unwrapped.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI.ProductFactSheet.ProcessReportData() " + sysX.Message, sysX);
            }
            finally
            {
                // Runs whether the call succeeded or not, so a second call on this instance finds
                // dataLib null.
                dataLib = null;
                commonLibSQLDAL = null;
            }
        }

        /// <summary>
        /// Returns a new empty table on each call; the year and term columns are Byte, so they hold
        /// 0 to 255, and AmtExpePer is single precision.
        /// </summary>
        private DataTable InitializeCashFlowTable()
        {
            DataTable dt = new DataTable("CashFlowData");
            dt.Columns.Add("CashFlowRuleId", typeof(System.Int32));
            dt.Columns.Add("CashFlowRuleName", typeof(System.String));
            dt.Columns.Add("CashFlowKey", typeof(System.Int32));
            dt.Columns.Add("CashFlowDesc", typeof(System.String));
            dt.Columns.Add("Type", typeof(System.String));
            dt.Columns.Add("Frequency", typeof(System.String));
            dt.Columns.Add("AppliesTo", typeof(System.String));
            dt.Columns.Add("When", typeof(System.String));
            dt.Columns.Add("HowMuch", typeof(System.String));
            dt.Columns.Add("AmouReceFromYear", typeof(System.Byte));
            dt.Columns.Add("AmouReceFromYearOf", typeof(System.Byte));
            dt.Columns.Add("AmouReceUptoYear", typeof(System.Byte));
            dt.Columns.Add("AmouReceUptoYearOf", typeof(System.Byte));
            dt.Columns.Add("FromTerm", typeof(System.Byte));
            dt.Columns.Add("ToTerm", typeof(System.Byte));
            dt.Columns.Add("AmtExpePer", typeof(System.Single));
            dt.Columns.Add("ProdID", typeof(System.Int32));
            dt.Columns.Add("Source", typeof(System.String));
            return dt;
        }

        /// <summary>
        /// Decrypts the Encrypted Brochure and save it to render it to the viewer.
        /// </summary>
        /// <param name="selectedBrochures">Selected Brochures.</param>
        /// <param name="brochurePath">Brochure Path.</param>
        /// <param name="decryptedPath">Decrypted Path.</param>
        private void DecryptBrochureToView(DataRow[] selectedBrochures, string brochurePath, string decryptedPath)
        {
            string encFileName = "";
            string decFileName = "";
            Bralerio.Shared.Security securityLibrary = null;
            try
            {
                securityLibrary = new Bralerio.Shared.Security();
                // Brochures are handled in row order; a failure on one stops the loop, leaves the
                // remaining brochures undecrypted and reaches the caller.
                foreach (DataRow dr in selectedBrochures)
                {

                    //Coverting the encrypted file to decrypted file.
                    decFileName = decryptedPath + dr["BrocName"].ToString();

                    // Removes any existing file at the target path before DecryptFile256 writes to
                    // it.
                    if (File.Exists(decFileName))
                        File.Delete(decFileName);

                    // Both paths are built by plain concatenation, so brochurePath and
                    // decryptedPath must end with a directory separator; folder\ plus a.pdf gives
                    // folder\a.pdf.
                    encFileName = brochurePath + dr["BrocName"].ToString();
                    //Decrypting the file.
                    securityLibrary.DecryptFile256(KEY, encFileName, decFileName);
                }
            }
            catch
            {
                // Rethrows with the original stack trace; ProcessReportData wraps it if it is a
                // SystemException.
                throw;
            }
            finally
            {
                securityLibrary = null;
            }
        }
    }

    public class ProductFactSheetNewMI : IProcessReportData
    {
        DataLib dataLib = null;

        public ProductFactSheetNewMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        #region IProcessReportData Members
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
