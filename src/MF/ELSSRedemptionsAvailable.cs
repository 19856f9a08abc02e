using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using System.Web;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// DAL Class for ELSS Available for Redemptions Report containing methods that get 
    /// data from the database.
    /// </summary>
    internal class ELSSRedemptionsAvailable
    {
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor.
        /// Intialization procedure.
        /// </summary>
        internal ELSSRedemptionsAvailable(DataLib datalib)
        {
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
        /// This method processes the passed report parameters and calls 
        /// database to get the report data.
        /// </summary>
        /// <param name="processParameters">ProcessParameters containing report parameters
        /// (name-value pair) values.</param>
        /// <returns>ELSS Available For Redemptions Report.</returns>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet result = new DataSet();
            DataTable resultDataSet = new DataTable();
            string query = "";
            string transactionDate = "";


            int showPartialFolioNo = 0;

            int membID = Convert.ToInt32(processParameters.Item("membID").Value);

            transactionDate = processParameters.Item("TransactionDate").Value.ToString();
            int fundId = 18;

            IDbConnection conn = null;
            CommonLib commonForAvgCost = null;
            try
            {

                if (processParameters.Item("ShowPartialFolioNo") != null)
                    showPartialFolioNo = Convert.ToInt32(processParameters.Item("ShowPartialFolioNo").Value);

                commonForAvgCost = new CommonLib(dataLibrary);
                conn = dataLibrary.GetConnection();

                try
                {
                    if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
                    {
                        DataSet commTables = (DataSet)HttpContext.Current.Session["CommonFilterDataSet"];
                        if (commTables != null)
                        {
                            string tblName = "";
                            foreach (DataTable dt in commTables.Tables)
                            {
                                tblName = "Temp" + dt.TableName;
                                commonForAvgCost.DropTempTable(conn, tblName);
                                commonForAvgCost.CreateTempTable(conn, tblName, dt.DefaultView, "ID");
                            }

                        }

                    }
                }
                catch
                { }
              
                query = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spAvailableRedemptionsGet_NEW " + membID.ToString() + "," +
                            fundId.ToString() + ",'" + DateLibrary.ConvertDateToInternational(Convert.ToDateTime(transactionDate)) + "'," + showPartialFolioNo.ToString();

                result = dataLibrary.ExecuteDataset(conn, CommandType.Text, query);
                result.Tables[0].TableName = "calcAvgCostOnFIFOBasis";
                result.Tables[1].TableName = "ELSSRedemptionsAvailableTable";

                if (result.Tables.Count > 2)
                {
                    result.Tables[2].TableName = "TransTable";
                    result.Tables[3].TableName = "LastCBUnitsTable";
                }

                return result;
            }
            catch (SqlException)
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
                commonForAvgCost = null;
                result = null;
                resultDataSet = null;
            }
        }
    }


    /// <summary>
    /// A class that implements the IProcessReportData interface.
    /// Invoked by the engine to process the report. It queries the 
    /// database for report data.
    /// </summary>
    public class ELSSRedemptionsAvailableMaster : IProcessReportData
    {
        private DataLib dataLibrary = null;

        /// <summary>
        /// Default constructor.
        /// Initializes the protected dataLibrary property.
        /// </summary>
        public ELSSRedemptionsAvailableMaster(DataLib dataLib)
        {
            try
            {
                dataLibrary = dataLib;
            }
            catch
            {
                throw;

            }
        }

        /// <summary>
        /// Method that processes the report and returns the raw report data.
        /// </summary>
        /// <param name="processParameters">A dictionary representing the name value pair table
        /// containing the report parameters (name-value pairs).</param>
        /// <returns>A dataset consisting of report's raw data.</returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            //Using the ELSSRedemptionsAvailable object the data from the database is queried.
            ELSSRedemptionsAvailable elssAvail = null;
            try
            {
                elssAvail = new ELSSRedemptionsAvailable(dataLibrary);
                return elssAvail.ProcessReportData(processParameters);

            }
            catch
            {
                throw;
            }
            finally
            {
            }

        }
    }



}
