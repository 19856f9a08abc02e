/*
 * Serves the gain/loss report. ProcessReportDataEx either assembles a DataSet or resets the
 * DataLib's data source key, depending on the method name it is given. To assemble the data, it
 * reads the filters from ProcessParameters and loads the selected customers into a TempCustomers
 * temp table. It then picks a NAV source, either a TempNavUpToData table built for a cut-off date
 * or vwNAVLatest, and runs three procedures in sequence. The row count from the second procedure
 * and the NAV source name are inputs to the third, so the calls must stay in that order.
 */
using System;
using System.Data;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using System.Data.SqlClient;
using System.Text;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class GainLossDataMI
    {
        /// <summary>
        /// Both fields hold the same DataLib passed to the constructor, and the methods below use
        /// either one interchangeably.
        /// </summary>
        private DataLib dataLib;
        private DataLib dataLibrary;
        internal GainLossDataMI(DataLib DataLib)
        {
            this.dataLib = DataLib;
            this.dataLibrary = DataLib;
        }

        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            switch (methodName)
            {
                // Method names are matched exactly and case-sensitively. "RestoreConnection" sets
                // the data source key back to DBSettings.DBSourceKey and returns no data; any
                // other name throws.
                case "GetGainLossData":
                    return this.GetGainLossData(processParameters);
                case "RestoreConnection":
                    this.dataLib.DataSourceKey = DBSettings.DBSourceKey;
                    return null;
                default:
                    throw new AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.GainLoss.ProcessReportDataEx() ");

            }


        }

        private DataSet GetGainLossData(ProcessParameters processParameters)
        {
            DataSet ds = null;
            DataView tempCustomers = null;
            StringBuilder strTran1 = new StringBuilder();
            StringBuilder strTran2 = new StringBuilder();
            StringBuilder strTran3 = new StringBuilder();
            IDbConnection lConnection = null;
            CommonLib commonAppDAL = null;
            DALCommon dalCommon = null;
            string PERATempTable = "";
            string tempTableTransDateUpTo = "";
            string NavSource = "";
            string NavDateUpTo = "";

            bool tranPeriodCheck = false;
            bool showLicData = false;
            string callByMail = string.Empty;
            try
            {

                commonAppDAL = new CommonLib(dataLibrary);
                lConnection = dataLibrary.GetConnection();
                // TempCustomers, callByMail and ShowLicData are read without a presence check,
                // while tranPeriodCheck is optional and defaults to false. ShowLicData must
                // already hold a bool, because it is cast rather than converted.
                tempCustomers = (DataView)processParameters.Item("TempCustomers").Value;
                callByMail = Convert.ToString(processParameters.Item("callByMail").Value);
                showLicData = (bool)processParameters.Item("ShowLicData").Value;
                if (processParameters.Item("tranPeriodCheck") != null)
                {
                    tranPeriodCheck = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                }

                // The transaction cut-off is TranDateUpTo only when tranPeriodCheck is true;
                // otherwise it is today. Either way it is formatted as day, abbreviated month name
                // and four-digit year, and sent to the procedures as text.
                if (tranPeriodCheck == true)
                {
                    tempTableTransDateUpTo = (Convert.ToDateTime(processParameters.Item("TranDateUpTo").Value)).ToString("dd/MMM/yyyy");
                }
                else
                {
                    tempTableTransDateUpTo = DateTime.Today.ToString("dd/MMM/yyyy");
                }

                // The TempCustomers table is built only when the view has rows; a null or empty
                // view leaves PERATempTable empty.
                if (tempCustomers != null)
                {
                    if (tempCustomers.Count > 0)
                        PERATempTable = commonAppDAL.CreateTempTable(lConnection, "TempCustomers", tempCustomers, "LookUpID");
                }
                dalCommon = new DALCommon(dataLibrary);

                // A NAV cut-off needs both the NavUpTo flag and a NavDateUpTo value. When either
                // is missing, any TempNavUpToData left on the connection is dropped and the
                // latest-NAV view is used instead.
                if (processParameters.Item("NavUpTo").Value != null && Convert.ToBoolean(processParameters.Item("NavUpTo").Value))
                {
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        NavDateUpTo = (processParameters.Item("NavDateUpTo").Value).ToString(); //NavDateUpTo is different from TranDateUpTo
                        // callByMail must parse as an integer here, even though the procedures
                        // below receive it as a two-character string.
                        dalCommon.CreateTempNavUpToTable(lConnection, "TempNavUpToData", Convert.ToInt32(callByMail), NavDateUpTo, tempTableTransDateUpTo, tempCustomers);
                        NavSource = "TempNavUpToData";
                    }
                    else
                    {
                        NavDateUpTo = null;
                        commonAppDAL.DropTempTable(lConnection, "TempNavUpToData");
                        NavSource = "vwNAVLatest";
                    }
                }
                else
                {
                    NavDateUpTo = null;
                    commonAppDAL.DropTempTable(lConnection, "TempNavUpToData");
                    NavSource = "vwNAVLatest";

                }

                // The first two procedures share these parameters: the formatted cut-off date and
                // the selection mode.
                SqlParameter[] commandParameters = new System.Data.SqlClient.SqlParameter[2];
                commandParameters[0] = new System.Data.SqlClient.SqlParameter("@TransDate", SqlDbType.VarChar, 15);
                commandParameters[0].Value = tempTableTransDateUpTo;
                commandParameters[1] = new System.Data.SqlClient.SqlParameter("@callByMail", SqlDbType.VarChar, 2);
                commandParameters[1].Value = callByMail;

                string stmnt = Bralerio.Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spREGainLossLedgerTable";
                
                ds = new DataSet("REGainLossDataSet");
                ds = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, stmnt,commandParameters);
                ds.Tables[0].TableName = "REGainLossLedgerTable";

                DataSet msUniqueFundPolicyData = new DataSet();
                string stmntForMSUniqueFundPolicyData = Bralerio.Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spREGainLossUniqueFundPolicyDataTable";
                msUniqueFundPolicyData = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, stmntForMSUniqueFundPolicyData,commandParameters);
                msUniqueFundPolicyData.Tables[0].TableName = "UniqueFundPolicyData";
                // Each result table is copied before it is added, because a DataTable that already
                // belongs to one DataSet cannot be added to another. The final DataSet holds
                // REGainLossLedgerTable, UniqueFundPolicyData and RENavHistData in that order.
                ds.Tables.Add(msUniqueFundPolicyData.Tables[0].Copy());
                // This row count feeds @UniqueFundPolicyCount of the third procedure, so the
                // second procedure must run first.
                int MSUniqueFundPolicyCount = msUniqueFundPolicyData.Tables[0].Rows.Count;

                // A fresh parameter array is built because the third procedure takes a different
                // pair: the NAV source name and the count above. The longest source name,
                // TempNavUpToData, is exactly 15 characters and just fits the VarChar(15) size.
                commandParameters = new System.Data.SqlClient.SqlParameter[2];
                commandParameters[0] = new System.Data.SqlClient.SqlParameter("@navSource", SqlDbType.VarChar, 15);
                commandParameters[0].Value = NavSource;
                commandParameters[1] = new System.Data.SqlClient.SqlParameter("@UniqueFundPolicyCount", SqlDbType.Int);
                commandParameters[1].Value = MSUniqueFundPolicyCount;
                 
                DataSet RENAVHistData = new DataSet();
                 string stmntForNavHistData = Bralerio.Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Bralerio.Shared.VMGold.DBSettings.DBObjectOwner + ".spREGainLossNavHistData";
                    RENAVHistData = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, stmntForNavHistData,commandParameters);
                    RENAVHistData.Tables[0].TableName = "RENavHistData";
                    ds.Tables.Add(RENAVHistData.Tables[0].Copy());
                return ds;
            }

            catch (System.Data.OleDb.OleDbException oleDBException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                strTran1 = null;
                dalCommon = null;
                tempCustomers = null;
            }
        }

    }

}
