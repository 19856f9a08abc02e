/*
 * Builds the premium calendar report for one financial year as a single-table DataSet.
 * ProcessReportData turns six filter views from ProcessParameters into temporary tables on one
 * connection and builds a transaction-status list from two include flags. It then runs
 * spREPremiumCalenderData through an EXECUTE string on that same connection. SQL and system
 * exceptions are rethrown wrapped in the application Exception, with the original attached.
 */
using System;
using System.Data;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	#region PremiumCalenderDataMI
	internal class PremiumCalenderDataMI
	{
		#region Class Level Variable Declarations
		private DataLib datalib=null;
        #endregion

		#region Constructor
		/// <summary>
		/// Leaves datalib null, so ProcessReportData then throws a NullReferenceException at
		/// GetConnection. That exception reaches the caller wrapped by the SystemException handler.
		/// </summary>
		internal  PremiumCalenderDataMI()
		{			
		}
		internal  PremiumCalenderDataMI(DataLib dataLibrary)
		{
			datalib = dataLibrary;
		}
		#endregion

		#region ProcessReportData

		/// <summary>
		///  Used to get the Details of Premium Calendar in DataSet form based upon the Report Parameter Passed to it
		/// </summary>
		/// <param name="processParameters">A Objects of DataSet containing the parameters upon which monthwise and dayswise Details
		/// 	in DataSet form will be Obtained based</param>
		/// <returns> Details of Report in DataSet Form</returns>
		
		internal DataSet ProcessReportData(ProcessParameters processParameters)
		{
			
			
			DataSet dsPremCalenData;
			DataTable lstrPremCalenLists=null;
			DataView lstrAgent=null;
			DataView lstrBranch=null;
			DataView lstrSaleChann=null;
			DataView lstrInsurer=null;
			DataView lstrPolicyHolder=null;
			DataView lstrGroups=null;
			
			string lsTempAgency="";
			string lsTempSaleChannBranch="";
			string lsTempSalesChannel="";
			string lsTempPolicyHolder="";
			string lsTempInsurer="";
			string lsTempCustomerGroup="";
                        
			string lsStoreSchemeName="";
			string lsTransactionStatusIN="";
			int intFYear=0;


			bool lblIncludeRecord=false;
			bool lblIncludeLapsed=false;
			
			IDbConnection lcoConn = null;		




			CommonLib lclsCommonLib = null;					

			try
			{

				lcoConn = datalib.GetConnection();
				lclsCommonLib = new CommonLib(datalib);	

				// IncludeRecord, IncludeLapsed and FinancialYear must be present; the year is
				// inserted unquoted as the last procedure argument.
				lblIncludeRecord=Convert.ToBoolean(processParameters.Item("IncludeRecord").Value);
				lblIncludeLapsed=Convert.ToBoolean(processParameters.Item("IncludeLapsed").Value);
				intFYear = Convert.ToInt32(processParameters.Item("FinancialYear").Value);

				lstrAgent = (DataView)processParameters.Item("TempAgencyTable").Value;
				lstrBranch=(DataView) processParameters.Item("TempBranchTable").Value;
				lstrSaleChann=(DataView) processParameters.Item("TempSaleChnlTable").Value;
				lstrInsurer=(DataView) processParameters.Item("TempInsurerTable").Value;
				lstrGroups = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
				lstrPolicyHolder =(DataView) processParameters.Item("TempPolicyHolderTable").Value;
				
				// Each non-empty view becomes a temp table, and the string CreateTempTable returns
				// is kept for the EXECUTE string. A null or empty view drops the table instead and
				// leaves its string as "", so the procedure gets an empty literal in that
				// position. Key columns differ: "LookUpID" for most views, "GrouID" for customer
				// groups and "LookUpId" for policy holders.
				if(lstrAgent != null && lstrAgent.Count != 0)
				{
					lsTempAgency = lclsCommonLib.CreateTempTable(lcoConn,"TempAgencyTable",lstrAgent,"LookUpID");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempAgencyTable");
				}
				if(lstrBranch != null && lstrBranch.Count !=0)
				{
					lsTempSaleChannBranch = lclsCommonLib.CreateTempTable(lcoConn,"TempSaleChnlBranchTable",lstrBranch,"LookUpID");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempSaleChnlBranchTable");
				}
				if(lstrSaleChann != null && lstrSaleChann.Count !=0)
				{
					lsTempSalesChannel = lclsCommonLib.CreateTempTable(lcoConn,"TempSalesChannelTable",lstrSaleChann,"LookUpID");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempSalesChannelTable");
				}
				if(lstrInsurer != null && lstrInsurer.Count !=0)
				{
					lsTempInsurer = lclsCommonLib.CreateTempTable(lcoConn,"TempInsurerTable",lstrInsurer,"LookUpID");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempInsurerTable");
				}
				if(lstrGroups != null && lstrGroups.Count !=0)
				{
					lsTempCustomerGroup = lclsCommonLib.CreateTempTable(lcoConn,"TempGrouTable",lstrGroups,"GrouID");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempGrouTable");
				}
				if(lstrPolicyHolder != null && lstrPolicyHolder.Count !=0)
				{
					lsTempPolicyHolder = lclsCommonLib.CreateTempTable(lcoConn,"TempCustomerTable",lstrPolicyHolder,"LookUpId");
				}
				else
				{
					lclsCommonLib.DropTempTable(lcoConn,"TempCustomerTable");
				}
			

				// Statuses 3, 5, 6 and 7 are always included. IncludeRecord false appends 8 and
				// IncludeLapsed false appends 4, so both flags false give "3,5,6,7,8,4" and both
				// true give "3,5,6,7".
				lsTransactionStatusIN="3,5,6,7";
				if(!lblIncludeRecord)
				{
					lsTransactionStatusIN += ",8";
				}
				if(!lblIncludeLapsed)
				{
					lsTransactionStatusIN +=",4";
				}
				// Arguments are passed as quoted literals in a fixed order that differs from the
				// creation order above: agency, branch, sales channel, customer group, policy
				// holder, insurer, status list, then the year. With no filter views, each of the
				// first six arguments is ''.
				lsStoreSchemeName = "EXECUTE " + DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spREPremiumCalenderData '"
					+ lsTempAgency
					+ "','" + lsTempSaleChannBranch
					+ "','" + lsTempSalesChannel
					+ "','" + lsTempCustomerGroup
					+ "','" + lsTempPolicyHolder
					+ "','" + lsTempInsurer
					+ "','" + lsTransactionStatusIN
					+ "'," +  intFYear.ToString();

				// Runs on lcoConn, the connection holding the temp tables just created. The
				// resulting table is named "PremCalenData" and becomes the only table in the
				// returned DataSet.
				lstrPremCalenLists = datalib.GetDataTable(lcoConn,lsStoreSchemeName,"PremCalenData");

				dsPremCalenData = new DataSet("REpremCalenDataSet");
				dsPremCalenData.Tables.Add(lstrPremCalenLists);

				return dsPremCalenData;

			}
			catch(SqlException sysSQlexp)
			{
				throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PremiumCalenderData.ProcessReportData() " + sysSQlexp.Message,sysSQlexp);
			}
			catch(System.SystemException sysExp)
			{
				// Any other SystemException, such as a failed parameter conversion, is wrapped the
				// same way; exceptions outside SystemException propagate unchanged.
				throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PremiumCalenderData.ProcessReportData() " + sysExp.Message,sysExp);
			}
			finally
			{
				lclsCommonLib = null;
				lstrAgent=null;
				lstrBranch=null;
				lstrSaleChann=null;
				lstrGroups=null;
				lstrInsurer=null;
				lstrPolicyHolder=null;
				lsStoreSchemeName=null;
			}
		}
		#endregion
	}
	#endregion
}
