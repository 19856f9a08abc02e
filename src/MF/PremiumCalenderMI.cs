/*
 * Produces premium calendar report data by delegating to PremiumCalenderDataMI, converting
 * system-level failures into the application's own exception type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{

	public class PremiumCalendarMI : IProcessReportData
	{
		#region Class Level Variable Declarations 
        /// <summary>
        /// Replaced on each ProcessReportData call, so it holds the worker from the most recent
        /// request.
        /// </summary>
        private PremiumCalenderDataMI  premiumCalenderData;
		private DataLib datalib=null;
		#endregion
		#region Constructor
		/// <summary>
		/// Leaves datalib null, and that null is then passed to the worker on every call.
		/// </summary>
		public PremiumCalendarMI()
		{			
		}
		public PremiumCalendarMI(DataLib dataLibrary)
		{
			datalib = dataLibrary;
		}
		#endregion
		#region ProcessReportData()
		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			try
			{
				premiumCalenderData = new PremiumCalenderDataMI(datalib);
				return  premiumCalenderData.ProcessReportData(processParameters);
			}
			catch(Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch(System.SystemException sysExp)
			{
				// The wrapper keeps the original as its inner exception; exceptions of neither
				// caught type propagate unwrapped.
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MIREOffice.PremiumDue.ProcessReportData() " + sysExp.Message,sysExp);	
			}
		}
		#endregion
	}
}
