using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PortfolioExposureDALMaster : IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;
        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="dataLib">instance of the DataLib.DataLib class used for database access.</param>
        public PortfolioExposureDALMaster(DataLib dataLib)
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
            PortfolioSummary portfolioExposureDAL = null;
            try
            {
                portfolioExposureDAL = new PortfolioSummary(dataLibrary);
                return portfolioExposureDAL.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                portfolioExposureDAL = null;
            }
        }

        
        /// <summary>
        ///  this function gets the data based on the filter parameters
        /// </summary>
        /// <param name="processParameters"></param>
        /// <returns></returns>

         public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            PortfolioSummary portfolioExposureDAL = null;
            try
            {
                portfolioExposureDAL = new PortfolioSummary(dataLibrary);
                return portfolioExposureDAL.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                portfolioExposureDAL = null;
            }
        }
       
       


    }
}
