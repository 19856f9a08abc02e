/*
 * Serves mailing-label reports by building a new MailingLabel per request over the stored DataLib
 * and returning its DataSet. The extended entry point takes a method name but returns null
 * whatever is passed.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	/// <summary>
	/// Summary description for MailingLabelMaster.
	/// </summary>
    public class MailingLabelMaster : IProcessReportDataEx, IProcessReportData
    {
		#region variable declarations
		private DataLib dataLibrary= null;
		#endregion
		public MailingLabelMaster(DataLib dataLib)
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
		#region IProcessReportDataEx Members

		public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
		{
			return null;
		}

		#endregion

		#region IProcessReportData Members

		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			MailingLabel objMailingLabel=null;
			try
			{
				// The DataLib from the constructor is handed on as it is, and this class never
				// checks it for null.
				objMailingLabel=new MailingLabel(dataLibrary);
				return objMailingLabel.ProcessReportData(processParameters);
			}
			catch
			{
				throw;
			}
			finally
			{
				objMailingLabel=null;
			}
		}

		#endregion
	}
}
