/*
 * Runs the activity report query. It reads nine report parameters, binds them as SQL parameters to
 * a stored procedure call, and returns the resulting DataSet. The DataLib given at construction
 * supplies the database name and executes the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	internal class ActivityReport
	{
		private DataLib dataLibrary=null;
		internal ActivityReport(DataLib datalib)
		{
			try
			{
				dataLibrary =datalib;
			}
			catch
			{
				throw;
			}
		}
		#region RETRIVE MODULE
		internal DataSet ProcessReportData(Bralerio.Shared.Report.ProcessParameters processParameters)
		{
			DataSet dSet= new DataSet();
			string strQuery="";
			
			// Get from parameter
			int GroupId = Convert.ToInt32(processParameters["GroupID"].Value);
			// These values are read before the try. Convert.ToInt32 turns a null GroupID value
			// into 0, and Convert.ToString turns a null value into "", so absent values reach the
			// procedure as 0 or "" rather than NULL.
			string Month = Convert.ToString(processParameters["Month"].Value);
			string Year = Convert.ToString(processParameters["Year"].Value);
			string Fdate = Convert.ToString(processParameters["fromdate"].Value);
			string Tdate = Convert.ToString(processParameters["todate"].Value);			
			string Mode = Convert.ToString(processParameters["Mode"].Value);
			string RMID = Convert.ToString(processParameters["RMID"].Value);
			string Flag  = Convert.ToString(processParameters["Flag"].Value);
			string RatingId = Convert.ToString(processParameters["RatingId"].Value);
			

			IDbConnection sqlConnection=null;
			CommonLib commonLib=null;
			IDbDataParameter[] iDataParameter = null;
			try
			{
				commonLib = new CommonLib(dataLibrary);
				sqlConnection = dataLibrary.GetConnection();
				// The procedure name is qualified with the database picked by DBInUse and the
				// configured owner. Values travel only through the nine parameters, whose names
				// match the placeholders in this text.
				strQuery="EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +
					".spActivityReportGet @GroupId,@Month,@Year,@FromDate,@ToDate,@Mode,@RMID,@Flag,@RatingId";

				iDataParameter = new IDbDataParameter[9];
				iDataParameter[0] = new SqlParameter("@GroupId", GroupId);
				iDataParameter[1] = new SqlParameter("@Month", Month);
				iDataParameter[2] = new SqlParameter("@Year", Year);
				iDataParameter[3] = new SqlParameter("@FromDate", Fdate);
				iDataParameter[4] = new SqlParameter("@ToDate", Tdate);
				iDataParameter[5] = new SqlParameter("@Mode", Mode);
				iDataParameter[6] = new SqlParameter("@RMID", RMID);
				iDataParameter[7] = new SqlParameter("@Flag", Flag);
				iDataParameter[8] = new SqlParameter("@RatingId", RatingId);

				// CommandType.Text is required here because the string is a full EXECUTE
				// statement, not a bare procedure name.
				dSet=dataLibrary.ExecuteDataset(CommandType.Text,strQuery,iDataParameter);
				return dSet;
			}
			catch(SqlException )
			{
				throw;
			}
			catch(OleDbException )
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				commonLib=null;
			}
		}
		#endregion RETRIVE MODULE
	}
}
