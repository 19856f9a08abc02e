/*
 * Adapts GoalwisePortfolio to the business-layer report interfaces. Each call constructs a new
 * GoalwisePortfolio over the DataLib stored by the constructor and returns whatever DataSet it
 * produces. The stored DataLib is the only state shared across calls, and the catch blocks rethrow
 * without altering exceptions.
 */
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using System.Data;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// This class is the interface with the BL for this report. It calls into the report class
    /// and asks for the data to be refreshed.
    /// </summary>
    public class GoalwisePortfolioMaster : IProcessReportDataEx, IProcessReportData
    {
        /// <summary>
        /// Set once in the constructor and handed to every GoalwisePortfolio instance this class
        /// creates.
        /// </summary>
        private DataLib dataLibrary = null;

        public GoalwisePortfolioMaster(DataLib dataLib)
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
        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            GoalwisePortfolio cls = null;
            try
            {
                cls = new GoalwisePortfolio(dataLibrary);
                // The method name is passed through unchecked; its meaning is decided by
                // GoalwisePortfolio.
                return cls.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                cls = null;
            }
        }

        
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            GoalwisePortfolio cls = null; ;
            try
            {
                cls = new GoalwisePortfolio(dataLibrary);
                return cls.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                cls = null;
            }
        }
    }
}
