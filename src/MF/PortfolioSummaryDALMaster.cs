using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Data;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PortfolioSummaryMaster : IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;
        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="dataLib">instance of the DataLib.DataLib class used for database access.</param>
        public PortfolioSummaryMaster(DataLib dataLib)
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
        ///  this function gets the data based on the filter parameters
        /// </summary>
        /// <param name="processParameters">Instance of the Report.ProcessParameters class containing the parameters for the report.</param>
        /// <returns>Instance of the Dataset class containing the report data.</returns>
        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            PortfolioSummary portfolioSummary = null;
            try
            {
                portfolioSummary = new PortfolioSummary(dataLibrary);
                return portfolioSummary.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                portfolioSummary = null;
            }
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            PortfolioSummary portfolioSummary = null;
            try
            {
                portfolioSummary = new PortfolioSummary(dataLibrary);
                return portfolioSummary.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                portfolioSummary = null;
            }
        }
    }
}
