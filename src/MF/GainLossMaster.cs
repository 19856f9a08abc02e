/*
 * Exposes the gain/loss report through the IProcessReportDataEx and IProcessReportData interfaces
 * by forwarding each call to a GainLoss object. Only the DataLib given to the constructor is kept.
 * Each call builds a fresh GainLoss from it, so no other state carries over between calls.
 */
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class GainLossMaster: IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;

        public GainLossMaster(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        /// ***********************************************************************
        ///  Function      :  ProcessReportDataEx
        ///  Return Value  :  System.Data.DataSet
        /// ***********************************************************************
        public System.Data.DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            // Exceptions from GainLoss propagate unchanged, with the original stack trace. The
            // finally block only drops the local reference.
            GainLoss gainLoss = null;
            try
            {
                gainLoss = new GainLoss(dataLibrary);
                return gainLoss.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                gainLoss = null;
            }
        }
        /// ***********************************************************************
        ///  Function      :  ProcessReportData
        ///  Return Value  :  System.Data.DataSet
        /// ***********************************************************************

        public System.Data.DataSet ProcessReportData(ProcessParameters processParameters)
        {
            // This follows the same per-call pattern as ProcessReportDataEx, but passes only the
            // parameters and no method name.
            GainLoss gainLoss = null;
            try
            {
                gainLoss = new GainLoss(dataLibrary);
                return gainLoss.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                gainLoss = null;
            }
        }

    }
}
