/*
 * Serves short-term gain and loss report data through both report interfaces by handing each
 * request to a new ShortTermGainLoss built on the stored DataLib. The constructor keeps the
 * DataLib in a private field, so only the value given at construction is ever used. Each
 * processing method builds its own ShortTermGainLoss and returns its DataSet as it is, with
 * exceptions propagating to the caller.
 */
using System.Data.SqlClient;
using System.Data;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	/// <summary>
	/// Summary description for ShortTermGainLossMaster.
	/// </summary>
    /// 
    public class ShortTermGainLossMaster : IProcessReportDataEx, IProcessReportData
    {
        /// <summary>
        ///DataLibrary
        /// </summary>
        private DataLib dataLibrary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataLib"></param>
        public ShortTermGainLossMaster(DataLib dataLib)
        {
            try
            {
                // This DataLib is shared by every ShortTermGainLoss this object creates, one per
                // call.
                dataLibrary = dataLib;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method for executing Stored Proc
        /// </summary>
        /// <param name="processParameters"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            ShortTermGainLoss shortTermGainLoss = null;
            try
            {
                // Building a fresh instance on each call keeps report requests independent of one
                // another.
                shortTermGainLoss = new ShortTermGainLoss(dataLibrary);
                // The method name reaches ShortTermGainLoss unchanged, and it decides what that
                // name selects.
                return (shortTermGainLoss.ProcessReportDataEx(processParameters, methodName));
            }
            catch
            {
                throw;
            }
            finally
            {
                shortTermGainLoss = null;
            }
        }
        /// <summary>
        /// Process Report Data
        /// </summary>
        /// <param name="processParameters"></param>
        /// <returns></returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            ShortTermGainLoss shortTermGainLoss = null;
            try
            {
                shortTermGainLoss = new ShortTermGainLoss(dataLibrary);
                // With no method name given, ShortTermGainLoss decides what to produce from the
                // parameters alone.
                return (shortTermGainLoss.ProcessReportData(processParameters));
            }
            catch
            {
                throw;
            }
            finally
            {
                shortTermGainLoss = null;
            }
        }
    }
}
