using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PortfolioPresentationMaster : IProcessReportData
    {
        private DataLib dataLibrary = null;
        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="dataLib">instance of the DataLib.DataLib class used for database access.</param>
        public PortfolioPresentationMaster(DataLib dataLib)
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
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            PortfolioPresentation portfolioPresentation = null;
            try
            {
                portfolioPresentation = new PortfolioPresentation(dataLibrary);
                return portfolioPresentation.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                portfolioPresentation = null;
            }
        }
    }
}
