#region USING DIRECTIVES

using System.Data.SqlTypes;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

#endregion

namespace  Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	
	public class ComprehensiveChartMI:IProcessReportData
	{
		private ComprehensiveChartDataMI comprehensiveChartData;
		private Bralerio.Shared.DataAccess.DataLib datalib= null;

		/// <summary>
		/// Initializes a new instance of the ComprehensiveChartMI class.
		/// </summary>
		public ComprehensiveChartMI()
		{}

		/// <summary>
		/// Initializes a new instance of the ComprehensiveChartMI class.
		/// </summary>
		public ComprehensiveChartMI(DataLib dataLibrary)
		{
			datalib = dataLibrary;
		}


		/// <summary>
		/// processes the comprehensive chart report
		/// </summary>
		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			this.comprehensiveChartData = new ComprehensiveChartDataMI(datalib);
			return this.comprehensiveChartData.ProcessReportData(processParameters);
		}
	}
}
