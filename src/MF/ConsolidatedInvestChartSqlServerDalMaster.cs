/*
 * Public entry point that offers the consolidated investment chart data through the
 * IProcessReportDataEx and IProcessReportData interfaces. Each call creates a new
 * ConsolidatedInvestChartSqlServerDal over the stored DataLib and forwards the request to it.
 * Because of this, the worker's field state is never shared between two calls made on this object.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using DBSettings = Bralerio.Shared.VMGold.DBSettings;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ConsolidatedInvestChartSqlServerDalMaster : IProcessReportDataEx, IProcessReportData
    {
        /// <summary>
        /// Handed to every worker this object creates, so all requests use the same data library
        /// and connection settings.
        /// </summary>
        private DataLib dataLibrary = null;

        public ConsolidatedInvestChartSqlServerDalMaster(DataLib dataLib)
        {
            try
            {
                dataLibrary = dataLib;
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        #region Methods from the Interface

        /// <summary>
        /// methodName selects the routine, such as "GetMFData" or "GetGroupData"; exceptions from
        /// the worker reach the caller unchanged.
        /// </summary>
        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            ConsolidatedInvestChartSqlServerDal comprehensivePortfolioChart = null;

            try
            {
                comprehensivePortfolioChart = new ConsolidatedInvestChartSqlServerDal(dataLibrary);
                return comprehensivePortfolioChart.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                comprehensivePortfolioChart = null;
            }
        }

        /// <summary>
        /// Forwards to a worker whose ProcessReportData returns null.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            ConsolidatedInvestChartSqlServerDal comprehensivePortfolioChart = null;

            try
            {
                comprehensivePortfolioChart = new ConsolidatedInvestChartSqlServerDal(dataLibrary);
                return comprehensivePortfolioChart.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                comprehensivePortfolioChart = null;
            }
        }

        #endregion
    }
}
