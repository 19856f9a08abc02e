/*
 * Fetches mailing-list data by running the spMailingList stored procedure with three optional
 * parameters, each left as NULL when its report parameter is absent. Before the call, the
 * TempCustomers view is written to a TempCustomers temp table, or that table is dropped when the
 * view is empty. The result comes back as the MailingListData set with its first table named
 * MailingListTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	/// <summary>
	/// Summary description for MailingLabel.
	/// </summary>
	internal class MailingLabel
	{		
		#region variable declarations
		private DataLib dataLibrary = null;
		private IDbConnection gConnection = null;
		#endregion
		internal MailingLabel(DataLib datalib)
		{
			DALCommon objCommCIP=null;
			try
			{
				dataLibrary=datalib;		
			}
			catch
			{
				throw;
			}
		}
		internal DataSet ProcessReportData(ProcessParameters processParameters)
		{
			DataSet ds=null;
			DALCommon objCommCIP=null;
			CommonLib objCommLib=null;
			string strSPName = "";
			IDbConnection connection = null;
			IDbCommand command = null;
			IDbDataAdapter dataAdapter =null;
			IDbDataParameter[] prm=null;
			string AppDBName ="";
			DataView dvCusIds=null;
			string tempCreation = "";
			try
			{
				objCommCIP = new DALCommon(dataLibrary);
				objCommLib = new CommonLib(dataLibrary);
				AppDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
				connection = dataLibrary.GetConnection();
				prm=new IDbDataParameter[3];
				// Every parameter starts as DBNull, so an item missing from processParameters
				// reaches the procedure as NULL. Each block below overwrites only the one it
				// finds.
				prm[0]= new SqlParameter("@IsGroupWise",SqlDbType.Int);
				prm[0].Value=DBNull.Value;

				prm[1]= new SqlParameter("@AddressType",SqlDbType.Int);
				prm[1].Value=DBNull.Value;
				prm[2]= new SqlParameter("@optSelType",SqlDbType.VarChar);
				prm[2].Value=DBNull.Value;
		
				if(processParameters.Item("IsGroupWise")!=null)
				{
					// Convert.ToInt32 maps a null Value to 0 and throws FormatException on
					// non-numeric text.
					prm[0].Value=Convert .ToInt32(processParameters.Item("IsGroupWise").Value);
				}
				if(processParameters.Item("AddressType")!=null)
				{
					prm[1].Value=Convert.ToInt32(processParameters.Item("AddressType").Value);
				}
				if(processParameters.Item("RepoOptType")!=null)
				{
					// The RepoOptType item feeds the @optSelType parameter.
					prm[2].Value=Convert.ToString(processParameters.Item("RepoOptType").Value);
				}
				if(processParameters.Item("TempCustomers")!=null)
				{

					dvCusIds =(DataView) processParameters.Item("TempCustomers").Value;
				}
				if (dvCusIds != null && dvCusIds.Count != 0)
				{
					tempCreation=objCommLib.CreateTempTable(connection, "TempCustomers",dvCusIds,"LookUpID");
				}
					// Drop the table which is not in dataview
				else
				{
					objCommLib.DropTempTable(connection,"TempCustomers");
				}
				
				strSPName=AppDBName+"."+DBSettings.DBObjectOwner+".spMailingList";
				ds=dataLibrary.ExecuteDataset(CommandType.StoredProcedure,strSPName,prm);
				ds.DataSetName="MailingListData";
			    
				// Tables[0] throws if the procedure returns no result set.
				ds.Tables[0].TableName = "MailingListTable";
				
				return ds;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				objCommLib=null;
				if(command!=null)
				{
					command.Dispose();
					command=null;
				}
				if(dataAdapter!=null)
				{
					dataAdapter=null;
				}
			}
		}
		/// <summary>
		/// Returns null for any input and methodName.
		/// </summary>
		internal DataSet ProcessReportDataEx(ProcessParameters processParameters,string methodName)
		{
			return null;
		}

	}
}
