/*
 * Handles long-term report requests by building a new LongTerm over the DataLib given at
 * construction and returning its DataSet as it is.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	/// <summary>
	/// Summary description for LongTermMaster.
	/// </summary>
    public class LongTermMaster : IProcessReportData 
	{
		#region variable declarations
		private DataLib dataLibrary= null;
		#endregion
		public LongTermMaster(DataLib dataLib)
		{
			try
			{
				dataLibrary=dataLib;
			}
			catch
			{
				throw;
			}
		}
		
		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
            LongTerm objLongTerm = null;
			try
			{
                // Each call gets its own LongTerm, so no report state carries over between calls,
                // and any exception reaches the caller through the bare rethrow.
                objLongTerm = new LongTerm(dataLibrary);
                return objLongTerm.ProcessReportData(processParameters);
			}
			catch
			{
				throw;
            }
            finally
            {
                objLongTerm = null;               
            }
		}		
	}
}
