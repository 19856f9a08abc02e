/*
 * Serves asset allocation reports through IProcessReportDataEx. ProcessReportDataEx picks a query
 * by method name, and each query maps optional report parameters onto integer stored procedure
 * arguments and returns the DataSet from DataLib. The plain IProcessReportData entry is not
 * supported, so callers must pass a method name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;


using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	public class AssetAllocationDAL:IProcessReportDataEx, IProcessReportData
	{
		DataLib dataLibrary =null;
		public AssetAllocationDAL(DataLib dataLib)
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

		/// <summary>
		/// Throws NotSupportedException on every call; callers should use ProcessReportDataEx
		/// instead.
		/// </summary>
		public System.Data.DataSet ProcessReportData(Shared.Report.ProcessParameters processParameters)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Matches methodName exactly against the two names. Any other value, including null, falls
		/// to default and throws the application Exception.
		/// </summary>
		public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
		{
			switch (methodName)
			{
				case "GetAssetAllocationSummary":
					return GetAssetAllocationSummary(processParameters);					
				case "GetAssetAllocationDetails":
					return GetAssetAllocationDetails(processParameters);					
				default:
					throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.AssetAllocationDAL.ProcessReportDataEx() ");
			}
		}

		/// <summary>
		/// Runs spGetAssetAllocationSummary as a stored procedure. Each argument starts as DBNull
		/// and is replaced only when the collection returns an entry for its key, so an omitted key
		/// reaches the procedure as SQL NULL.
		/// </summary>
		private DataSet GetAssetAllocationSummary(Bralerio.Shared.Report.ProcessParameters processParameters)
		{
			string strQuery = null;
			DataSet dS = null;		
			CommonLib commonLib = null;
			IDbConnection sqlConnection = null;
			IDbDataParameter[] iDataParameter = null;
			
			try
			{
				commonLib = new CommonLib(dataLibrary);
				sqlConnection = dataLibrary.GetConnection();
				iDataParameter = new IDbDataParameter[2];
				iDataParameter[0] = new SqlParameter("@GrouID", SqlDbType.Int);
				iDataParameter[0].Value = DBNull.Value;
				iDataParameter[1] = new SqlParameter("@MembID", SqlDbType.Int);
				iDataParameter[1].Value = DBNull.Value;
				

				// Keys are looked up as written. If an entry is present but its value will not
				// convert, Convert.ToInt32 throws. If an entry is present with a null value, it
				// becomes 0 rather than NULL.
				if (processParameters["GrouID"] != null)
				{
					iDataParameter[0].Value = Convert.ToInt32(processParameters["GrouID"].Value);
				}
				if (processParameters["MembID"] != null )
				{
					iDataParameter[1].Value = Convert.ToInt32(processParameters["MembID"].Value);
				}					
				
				strQuery =  DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetAssetAllocationSummary";
				dS = new DataSet();
				
				dS=dataLibrary.ExecuteDataset(CommandType.StoredProcedure,strQuery,iDataParameter);
				return dS;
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
				commonLib = null;				
			}
		}

		/// <summary>
		/// Follows the summary pattern for spGetAssetAllocationDetails, using the keys MembId and
		/// FundCateID.
		/// </summary>
		private DataSet GetAssetAllocationDetails(Bralerio.Shared.Report.ProcessParameters processParameters)
		{
			string strQuery = null;
			DataSet dS = null;		
			CommonLib commonLib = null;
			IDbConnection sqlConnection = null;
			IDbDataParameter[] iDataParameter = null;
			
			try
			{
				commonLib = new CommonLib(dataLibrary);
				sqlConnection = dataLibrary.GetConnection();
				iDataParameter = new IDbDataParameter[2];
				iDataParameter[0] = new SqlParameter("@MembId", SqlDbType.Int);
				iDataParameter[0].Value = DBNull.Value;
				iDataParameter[1] = new SqlParameter("@FundCateID", SqlDbType.Int);
				iDataParameter[1].Value = DBNull.Value;
				if (processParameters["MembId"] != null)
				{
					iDataParameter[0].Value = Convert.ToInt32(processParameters["MembId"].Value);
				}
				if (processParameters["FundCateID"] != null)
				{
					iDataParameter[1].Value = Convert.ToInt32(processParameters["FundCateID"].Value);
				}
								
				// With CommandType.StoredProcedure the parameter names bind directly, so no
				// EXECUTE text or placeholders are needed.
				strQuery =  DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetAssetAllocationDetails";
				dS = new DataSet();
				
				dS=dataLibrary.ExecuteDataset(CommandType.StoredProcedure,strQuery,iDataParameter);
				return dS;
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
				commonLib = null;				
			}
		}
	}
}
