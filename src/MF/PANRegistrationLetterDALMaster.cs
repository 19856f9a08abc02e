/*
 * Passes PAN registration letter report requests to a new PANRegistrationLetterDAL bound to the
 * DataLib supplied at construction, and returns that object's DataSet as it is.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PANRegistrationLetterDALMaster : IProcessReportData
    {
        #region variable declarations
        private DataLib dataLibrary = null;
        #endregion

        public PANRegistrationLetterDALMaster(DataLib dataLib)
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
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            PANRegistrationLetterDAL objMaster = null;
            try
            {
                // Each call builds its own PANRegistrationLetterDAL, so this master keeps no
                // per-report state. The bare throw below passes any exception on with its original
                // stack trace.
                objMaster = new PANRegistrationLetterDAL(dataLibrary);
                return objMaster.ProcessReportData(processParameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                objMaster = null;
            }
        }
    }
}
