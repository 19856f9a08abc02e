using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// This class implements the Interfaces IProcessReportData,IProcessReportDataEx
    /// </summary>
    public class GainLossMI: IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="dataLib">
        /// Contains instance to the data access factory object
        /// </param>
        /// <seealso cref="IProcessReportDataEx"/>

        public GainLossMI(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        public System.Data.DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            GainLossDataMI gainLossDataMI = null;
            try
            {
                gainLossDataMI = new GainLossDataMI(dataLibrary);
                return gainLossDataMI.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                gainLossDataMI = null;
            }
        }

        public System.Data.DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }
    }
}
