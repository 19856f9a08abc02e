/*
 * The public IProcessReportData entry for the activity report. Each call builds an ActivityReport
 * over the stored DataLib and returns its DataSet unchanged.
 */
using System.Data;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	public class ActivityReportMaster:IProcessReportData
	{
		DataLib dataLibrary=null;
		public ActivityReportMaster(DataLib dataLib)
		{
			try
			{
				dataLibrary =dataLib;			
			}
			catch
			{
				throw;
			}
		}

		public DataSet ProcessReportData(Bralerio.Shared.Report.ProcessParameters processParameters)
		{
			ActivityReport activityReport=null;
			try
			{
				activityReport =new ActivityReport(dataLibrary);
				return activityReport.ProcessReportData(processParameters);

			}
			catch
			{
				throw;
			}
			finally
			{
				activityReport=null;
			}
		}

	}
}
