/*
 * Produces the cash flow due DataSet by delegating to a CashFlowDueDataMI created on the DataLib
 * supplied at construction. The application's own exceptions pass up as they are, while a
 * SystemException becomes an application exception that carries the original as its inner
 * exception.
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
	public class CashFlowDueMI : IProcessReportData
	{
		CashFlowDueDataMI cashFlowDueData;
		DataLib dataLibrary = null;

		#region constructor

		public CashFlowDueMI() { }

		public CashFlowDueMI(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}
		#endregion

		#region IProcessReportData Members

		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			try
			{
				// Created fresh on each call, so each report request gets its own data object.
				cashFlowDueData = new CashFlowDueDataMI(dataLibrary);
				return cashFlowDueData.ProcessReportData(processParameters);
			}
			catch (Bralerio.AppServices.Exception.Exception exp)
			{
				throw exp;
			}
			catch (SystemException sysexp)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.CashFlowDue.ProcessReportData() " + sysexp.Message, sysexp);
			}
		}

		#endregion
	}
}
