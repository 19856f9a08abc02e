/*
 * Builds a multi-table DataSet for a comprehensive chart report by running several stored
 * procedures over one connection. ProcessReportData reads filter views and scalar values from
 * ProcessParameters. It turns each non-empty filter view into a table through CommonLib and keeps
 * the returned name; a null or empty filter drops that table instead. The names, a comma-separated
 * policy status list and escaped caller and date strings are concatenated into EXECUTE statements,
 * and the results are added to the DataSet in a fixed order. SQL and other system exceptions are
 * rethrown wrapped in the application exception type.
 */
#region USING DIRECTIVES

using System;
using System.Data.SqlTypes;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	internal class ComprehensiveChartDataMI
	{
		/// <summary>
		/// Created anew at the start of each ProcessReportData call and cleared in its finally
		/// block, so it holds a value only during a call.
		/// </summary>
		private CommonLib commonLibSQLDAL;
		private Bralerio.Shared.DataAccess.DataLib datalib= null;

		/// <summary>
		/// Leaves datalib null, so ProcessReportData needs an instance made with the DataLib
		/// overload.
		/// </summary>
		internal ComprehensiveChartDataMI()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ComprehensiveChartDataMI class.
		/// </summary>
		internal ComprehensiveChartDataMI(DataLib dataLibrary)
		{
			datalib = dataLibrary;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a SQL string literal.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			// Null stays null; for example a'b becomes a''b, which keeps the quote inside the
			// quoted procedure argument.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// processes the comprehensive chart report
		/// </summary>
		internal DataSet ProcessReportData(ProcessParameters processParameters)
		{
			DataSet ds;
			DataTable dataTable=null;
			DataTable UniqueFundIDDetailsTable=null;
			DataTable RiderDataTable=null;
			DataTable PremCalendarDataTable=null;
			DataTable REFundValuationDataTable=null;

			DataView TempAgencyTable=null;
			DataView TempBranchTable=null;
			DataView TempSaleChnlTable=null;
			DataView TempInsurerTable=null;
			DataView TempCustomerGroupTable=null;
			DataView TempPolicyHolderTable=null;
			string TempAgencyName ="";
			string PolicyStatus="";
			string TempBranchName ="";
			string TempSaleChnlName="";
			string TempCustomerGroup="";
			string TempInsurerName="";
			string TempCustomerIDName="";
			string CashFlowDate="";
			DataView TempPolicyStatus=null;
			IDbConnection connection =null;

			string sql ;
			string CallFrom="",StartDate="",EndDate="";
			try
			{

				connection =datalib.GetConnection();
				this.commonLibSQLDAL=new CommonLib(datalib);
				TempAgencyTable =(DataView)processParameters.Item("TempAgencyTable").Value;
				TempBranchTable =(DataView)processParameters.Item("TempBranchTable").Value;
				TempSaleChnlTable =(DataView)processParameters.Item("TempSaleChnlTable").Value;
				TempInsurerTable =(DataView)processParameters.Item("TempInsurerTable").Value;
				TempCustomerGroupTable=(DataView)processParameters.Item("TempCustomerGroupTable").Value;
				TempPolicyHolderTable=(DataView)processParameters.Item("TempPolicyHolderTable").Value;
				// Formatted with a month abbreviation from the current culture and quoted into the
				// cash flow call; a value that cannot convert to a date throws here and is wrapped
				// as a system exception.
				CashFlowDate = Convert.ToDateTime(processParameters.Item("CashFlowDate").Value).ToString("dd/MMM/yyyy");

				TempPolicyStatus=(DataView)processParameters.Item("TempPolicyStatus").Value;

				// Read failures here are swallowed, so the failing value and any after it stay
				// empty strings and the premium calendar call gets empty arguments instead of
				// failing.
				try
				{
					CallFrom=EscapeSqlLiteral(Convert.ToString(processParameters.Item("CallFrom").Value));
					StartDate=EscapeSqlLiteral(Convert.ToString(processParameters.Item("StartDate").Value));
					EndDate=EscapeSqlLiteral(Convert.ToString(processParameters.Item("EndDate").Value));
				}
				catch
				{
				}

				// Each filter follows the same rule: a non-empty view becomes a table keyed on the
				// named column and its returned name is passed to the procedures; a null or empty
				// view drops that table and leaves the name as an empty string.
				if(TempAgencyTable!=null && TempAgencyTable.Count!=0)
				{
					TempAgencyName= commonLibSQLDAL.CreateTempTable(connection,"TempAgencyTable",TempAgencyTable,"LookUpID");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempAgencyTable" );

				}
				if(TempBranchTable!=null && TempBranchTable.Count!=0)
				{
					TempBranchName= commonLibSQLDAL.CreateTempTable(connection,"TempSaleChnlBranchTable",TempBranchTable,"LookUpID");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempSaleChnlBranchTable" );

				}
				if(TempSaleChnlTable!=null && TempSaleChnlTable.Count!=0)
				{
					TempSaleChnlName= commonLibSQLDAL.CreateTempTable(connection,"TempSalesChannelTable",TempSaleChnlTable,"LookUpID");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempSalesChannelTable" );

				}
				if(TempInsurerTable!=null && TempInsurerTable.Count!=0)
				{
					TempInsurerName= commonLibSQLDAL.CreateTempTable(connection,"TempInsurerTable",TempInsurerTable,"LookUpID");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempInsurerTable" );

				}
				if(TempCustomerGroupTable!=null && TempCustomerGroupTable.Count!=0)
				{
					
					// This filter is keyed on GrouID rather than LookUpID.
					TempCustomerGroup= commonLibSQLDAL.CreateTempTable(connection,"TempGrouTable",TempCustomerGroupTable,"GrouID");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempGrouTable" );
				}

				if(TempPolicyHolderTable!=null && TempPolicyHolderTable.Count!=0)
				{
					TempCustomerIDName= commonLibSQLDAL.CreateTempTable(connection,"TempCustomerTable",TempPolicyHolderTable,"LookUpId");
				}
				else
				{
					this.commonLibSQLDAL .DropTempTable(connection ,"TempCustomerTable" );

				}

				// Example: LookUpID rows 2 and 5 build "2,5," and the last comma is cut to give
				// "2,5". An empty view leaves an empty string, unlike a null view.
				if(TempPolicyStatus!=null)
				{
					for (int iRow=0;iRow < TempPolicyStatus.Count ;iRow++)
					{
						PolicyStatus=PolicyStatus + EscapeSqlLiteral(TempPolicyStatus[iRow]["LookUpID"].ToString()) + ","  ;
					}
					if (PolicyStatus.Length>0)
						PolicyStatus=PolicyStatus.Trim().Substring(0,PolicyStatus.Length-1) ;
				}
				else
				{
					// Used only when no status view is supplied at all.
					PolicyStatus="1,2,3,4,5,6,7" ;
				}

				// Every EXECUTE passes the same leading quoted filter names in this order; the
				// procedures receive them by position, so the concatenation order must match each
				// procedure's parameter order.
				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREComprehensiveChartData '" +TempAgencyName + "','" +TempSaleChnlName+ "','" +TempBranchName+"','" +TempCustomerGroup+ "','" +TempCustomerIDName+ "','"+ TempInsurerName+"','" +PolicyStatus+"'" ;  
				dataTable= datalib.GetDataTable(connection,sql,"outputData");
				// Tables are added in a fixed order: outputData, CashFlowData, RiderDetails,
				// PremiumCalendarData, REFundValuationData, then MembGrouMapp. Reordering these
				// calls changes their positions in ds.Tables.
				ds=new DataSet ("RECompreChartDataSet");
				ds.Tables.Add(dataTable);

				// Same arguments as the first call plus the formatted cash flow date as an eighth.
				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREComprehensiveChartCashFlowData '" +TempAgencyName + "','" +TempSaleChnlName+ "','" +TempBranchName+"','" +TempCustomerGroup+ "','" +TempCustomerIDName+ "','"+ TempInsurerName+"','" +PolicyStatus+"','"+CashFlowDate+"'" ;  
				dataTable= datalib.GetDataTable(connection,sql,"CashFlowData");
				ds.Tables.Add(dataTable);

				//Shows all the Riders in Tabular format
				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREComprehensiveChartRiderDetails '" +TempAgencyName + "','" +TempSaleChnlName+ "','" +TempBranchName+"','" +TempCustomerGroup+ "','" +TempCustomerIDName+ "','"+ TempInsurerName+"','" +PolicyStatus+"'" ;  
				RiderDataTable= datalib.GetDataTable(connection,sql,"RiderDetails");
				ds.Tables.Add(RiderDataTable);
			
				// Appends the caller, start and end strings, escaped earlier, after the policy
				// status list.
				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREComprehensiveChartPremCalData '" +TempAgencyName + "','" +TempSaleChnlName+ "','" +TempBranchName+"','" +TempCustomerGroup+ "','" +TempCustomerIDName+ "','"+ TempInsurerName+"','" +PolicyStatus+"','"+CallFrom+"','"+StartDate+"','"+EndDate+"'" ;  
				PremCalendarDataTable= datalib.GetDataTable(connection,sql,"PremiumCalendarData");
				ds.Tables.Add(PremCalendarDataTable);


				/////Report 5 Fund Valuation Datatable

				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREComprehensiveChartFundValuation '" +TempAgencyName + "','" +TempSaleChnlName+ "','" +TempBranchName+"','" +TempCustomerGroup+ "','" +TempCustomerIDName+ "','"+ TempInsurerName+"'" ;  
				// The fund valuation call takes only the six filter names, without the policy
				// status list.
				REFundValuationDataTable= datalib.GetDataTable(connection,sql,"REFundValuationData");
				ds.Tables.Add(REFundValuationDataTable );

				sql="EXECUTE " +  DBSettings.AppDBName(datalib.DBInUse) + "." +DBSettings.DBObjectOwner + ".spREUniqueFundIDGet ''" ;
				UniqueFundIDDetailsTable= datalib.GetDataTable(connection,sql,"UniqueFundIDData");
			
				DataTable MembIDGrouTable;
				// Added with no columns or rows, so a successful call always ends ds with an empty
				// MembGrouMapp table.
				MembIDGrouTable = new DataTable ("MembGrouMapp");
				ds.Tables.Add(MembIDGrouTable );

			}
			catch(System.Data.SqlClient.SqlException sqlEx)
			{
				// SqlException is caught before the broader SystemException so SQL failures get
				// their own message. Both handlers keep the original as the inner exception, and
				// exceptions outside SystemException pass through unwrapped.
				throw new Bralerio.AppServices.Exception.Exception("Sql EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.ComprehesiveChartData.ProcessReportData() " + sqlEx.Message,sqlEx);
			}
			catch (System.SystemException sysEx)
			{
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.ComprehesiveChartData.ProcessReportData() " + sysEx.Message,sysEx);
			}
			finally
			{
				// Resets the helper field so the next call builds its own from datalib.
				commonLibSQLDAL= null;
				TempAgencyTable=null;
				TempBranchTable=null;
				TempSaleChnlTable=null;
				TempInsurerTable=null;
				TempCustomerGroupTable=null;
				TempPolicyHolderTable=null;
			}
			// Reached only on success, since every catch block rethrows.
			return ds;
		}
	}
}
