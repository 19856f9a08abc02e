/*
 * Serves portfolio transaction summary report data by handing each request to a
 * PortfolioTransactionSummary built over the DataLib supplied at construction. Both entry points
 * create a fresh worker per call, so no worker state carries between requests; the only state they
 * share is the data library reference.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PortfolioTransactionSummaryMaster : IProcessReportDataEx, IProcessReportData
    {
        #region Class Level Variable Declarations

        /// <summary>
        /// Set once by the constructor and passed to every worker; a null argument is stored as is
        /// and reaches the worker unchanged.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructor
        public PortfolioTransactionSummaryMaster(DataLib dataLib)
        {
            try
            {
                this.dataLibrary = dataLib;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region ProcessReportDataEx
        /// <summary>
        /// methodName is forwarded untouched, so which data comes back is decided entirely by
        /// PortfolioTransactionSummary.ProcessReportDataEx.
        /// </summary>
        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {

            PortfolioTransactionSummary gPortfolioTransactionSummary = null;

            try
            {
                gPortfolioTransactionSummary = new PortfolioTransactionSummary(this.dataLibrary);

                return gPortfolioTransactionSummary.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                // A bare rethrow keeps the original stack trace, so callers see the worker's
                // exception exactly as raised.
                throw;
            }
            finally
            {
                // Clearing the local only drops this method's reference; the DataSet already
                // returned is unaffected.
                gPortfolioTransactionSummary = null;
            }
        }
        #endregion
        #region ProcessReportData ()

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            PortfolioTransactionSummary gPortfolioTransactionSummary;
            try
            {
                gPortfolioTransactionSummary = new PortfolioTransactionSummary(this.dataLibrary);
                return gPortfolioTransactionSummary.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                gPortfolioTransactionSummary = null;
            }

        }
        #endregion
    }
}
