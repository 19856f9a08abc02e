/*
 * Serves provisional redemption report data through both report interfaces by handing each request
 * to a new ProvisionalRedemption built on the stored DataLib. The constructor keeps the DataLib,
 * and each processing method creates its own ProvisionalRedemption with it and returns that
 * object's DataSet as it is. Exceptions from the work propagate to the caller.
 */
using System.Data.SqlClient;
using System.Data;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Summary description for ProvisionalRedemptionMaster.
    /// </summary>
    /// 
    public class ProvisionalRedemptionMaster : IProcessReportDataEx, IProcessReportData
    {
        /// <summary>
        ///DataLibrary
        /// </summary>
        public DataLib dataLibrary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataLib"></param>
        public ProvisionalRedemptionMaster(DataLib dataLib)
        {
            try
            {
                // The field is public, so callers can replace it after construction; each later
                // call uses whatever DataLib it holds at that moment.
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
            ProvisionalRedemption provisionalRedemption = null;
            try
            {
                // A new instance per call means no state carries from one report request to the
                // next except the DataLib.
                provisionalRedemption = new ProvisionalRedemption(dataLibrary);
                // The method name is passed on unchanged; ProvisionalRedemption decides what it
                // selects.
                return (provisionalRedemption.ProcessReportDataEx(processParameters, methodName));
            }
            catch
            {
                throw;
            }
            finally
            {
                provisionalRedemption = null;
            }
        }

        /// <summary>
        /// Same delegation as the method-name overload, but ProvisionalRedemption decides what to
        /// produce from the parameters alone.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            ProvisionalRedemption provisionalRedemption = null;
            try
            {
                provisionalRedemption = new ProvisionalRedemption(dataLibrary);
                return (provisionalRedemption.ProcessReportData(processParameters));
            }
            catch
            {
                throw;
            }
            finally
            {
                provisionalRedemption = null;
            }
        }
    }
}
