/*
 * Runs the portfolio presentation report on SQL Server. The caller's customer, branch and
 * sub-broker filter lists are loaded into temp tables on one connection. A stored procedure is
 * then run with the names CommonLib returns for those tables and with the sort order. A filter
 * list that is null or empty has its temp table dropped and is passed as an empty string. The
 * procedure's result comes back as a single table in a new data set, and the DataLib given to the
 * constructor supplies the connection, the database name and the query call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class PortfolioPresentation
    {
        /// <summary>
        /// Set once by the constructor and shared with CommonLib. It provides the connection, the
        /// database in use and the call that runs the query.
        /// </summary>
        private DataLib dataLibrary = null;
        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="dataLib">instance of the DataLib.DataLib class used for database access.</param>
        internal PortfolioPresentation(DataLib dataLib)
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
        /// This function gets the data from database and Creates and fills a dataset with data
        /// </summary>
        /// <param name="processParameters">Instance of the ProcessParameters containing filter parameters for the dataset.</param>
        /// <returns>Instance of the DataSet containing the data for the dataset.</returns>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            CommonLib commonlib = null;
            DataSet portfolioPresentationDataSet;
            DataTable portfolioPresentationDataTable = null;
            DataView tempCustomerDataView = null;
            DataView tempSubBrokerDataView = null;
            DataView tempBranchDataView = null;
            string sSQLString = "";
            string sTempCustomerDataView = "";
            string sTempBranchDataView = "";
            string sTempSubBrokerDataView = "";
            string orderBy = "";
            IDbConnection connection = null;
            try
            {
                commonlib = new CommonLib(dataLibrary);
                connection = dataLibrary.GetConnection();
                // These three items must exist, because their Value is read directly. A null Value
                // is allowed and means no filter. OrderBy is also required, and its value is
                // turned into text without a null check.
                tempCustomerDataView = (DataView)processParameters.Item("TempCustomerTable").Value;
                tempBranchDataView = (DataView)processParameters.Item("TempBranchesTable").Value;
                tempSubBrokerDataView = (DataView)processParameters.Item("TempSubBrokerTable").Value;
                orderBy = processParameters.Item("OrderBy").Value.ToString();
              
                // The table is created only when the view has rows. Otherwise any table of that
                // name is dropped and the argument stays an empty string, so the procedure
                // receives '' for this filter.
                if (tempCustomerDataView != null && tempCustomerDataView.Count != 0)
                {
                    sTempCustomerDataView = commonlib.CreateTempTable(connection, "TempCustomerTable", tempCustomerDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempCustomerTable");
                }
                if (tempBranchDataView != null && tempBranchDataView.Count != 0)
                {
                    sTempBranchDataView = commonlib.CreateTempTable(connection, "TempBranchesTable", tempBranchDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempBranchesTable");
                }
                if (tempSubBrokerDataView != null && tempSubBrokerDataView.Count != 0)
                {
                    sTempSubBrokerDataView = commonlib.CreateTempTable(connection, "TempSubBrokerTable", tempSubBrokerDataView, "LookUpID");
                }
                else
                {
                    commonlib.DropTempTable(connection, "TempSubBrokerTable");
                }
                // The arguments are positional: customer, branch, sub-broker, then order-by, so
                // their order must match the procedure. Single quotes in the order-by text are
                // doubled so the text stays inside its literal; for example Name's becomes
                // Name''s.
                sSQLString = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPortfolioPresentation '" + sTempCustomerDataView + "','" + sTempBranchDataView + "','" + sTempSubBrokerDataView + "','" + orderBy.Replace("'", "''") + "'";
                portfolioPresentationDataTable = dataLibrary.GetDataTable(connection, sSQLString, "REPortfolioPresentationTable");

                portfolioPresentationDataSet = new DataSet("REPortfolioPresentationDataSet");
                portfolioPresentationDataSet.Tables.Add(portfolioPresentationDataTable);

                return portfolioPresentationDataSet;
            }
            catch (SqlException)
            {
                // Rethrows unchanged; a bare throw keeps the original stack trace.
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
                // Only local references are cleared here. The returned data set still holds its
                // table.
                commonlib = null;
                portfolioPresentationDataTable = null;
                tempCustomerDataView = null;
                tempSubBrokerDataView = null;
                tempBranchDataView = null;
            }

        }
    }
}
