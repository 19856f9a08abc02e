using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using DBInfo = Bralerio.Shared.VMGold.DBInfo;
using DBSettings = Bralerio.Shared.VMGold.DBSettings;
using CommonLibrary = Bralerio.Shared.VMGold.Common.CommonLibrary;
using Bralerio.Shared.Report.FSLib;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ComprehensivePortfolioChartMaster : IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;

        public ComprehensivePortfolioChartMaster(DataLib dataLib)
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

        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            ComprehensivePortfolioChart comprehensivePortfolioChart = null;

            try
            {
                comprehensivePortfolioChart = new ComprehensivePortfolioChart(dataLibrary);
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

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            ComprehensivePortfolioChart comprehensivePortfolioChart = null;

            try
            {
                comprehensivePortfolioChart = new ComprehensivePortfolioChart(dataLibrary);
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
