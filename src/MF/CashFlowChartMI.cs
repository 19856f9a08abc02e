/*
 * Produces the cash flow chart DataSet by passing the process parameters to a CashFlowChartDataMI
 * built on the stored DataLib. The application's own exceptions propagate, while a SystemException
 * is wrapped with the original attached as its inner exception.
 */
#region Using Directive
using System;
using System.Data;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	public class CashFlowChartMI : IProcessReportData
	{
		CashFlowChartDataMI cashFlowChartData;
		DataLib datalib = null;

		#region constructor
		/// <summary>
		/// Leaves datalib null, and each later report call passes that null to the data object.
		/// </summary>
		public CashFlowChartMI() { }

		public CashFlowChartMI(DataLib dataLibrary)
		{
			datalib = dataLibrary;
		}
		#endregion

		#region IProcessReportData Members

		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			try
			{
				// A new data object is built on every call and replaces the previous field value.
				cashFlowChartData = new CashFlowChartDataMI(datalib);
				return cashFlowChartData.ProcessReportData(processParameters);
			}
			catch (Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch (SystemException sysexp)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.CashFlowChart.ProcessReportData() " + sysexp.Message, sysexp);
			}
		}

		#endregion
	}
}
