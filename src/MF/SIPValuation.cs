/*
 * Builds a two-table DataSet for SIP valuation reports. SIPValuationMaster is the public entry
 * point: it creates a fresh SIPValuation for each call and forwards to it.
 * SIPValuation.ProcessReportDataEx picks GetSIPValuationData by a method-name string. That method
 * reads optional keys from ProcessParameters and prepares temporary tables (customers, NAV-upto
 * data and copies of a session-cached filter DataSet) on a connection from DataLib. It then runs
 * spPortfolioDetailTransactions_new and spGetSIPMaster and returns the first result, with a copy
 * of the second's first table appended.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using System.Web;
using Bralerio.AppServices.Exception;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	internal class SIPValuation
	{
		/// <summary>
		/// Supplies the application database name, the connection used for temp tables and the
		/// stored-procedure execution.
		/// </summary>
		private DataLib dataLibrary = null;
		private IDbConnection gConnection = null;

		internal SIPValuation(DataLib datalib)
		{
			DALCommon objDALCommon = null;
			try
			{
				dataLibrary = datalib;
			}
			catch
			{
				throw;
			}
		}

		internal DataSet ProcessReportData(ProcessParameters processParameters)
		{
			DataSet gSIPValuationData = null;

			return gSIPValuationData;
		}

        /// <summary>
        /// Matches methodName exactly and case-sensitively. Only "GetSIPValuationData" is
        /// recognised; any other value, including null, reaches default and throws the application
        /// Exception.
        /// </summary>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            try
            {
                switch (methodName)
                {
                    case "GetSIPValuationData":
                        return GetSIPValuationData(processParameters);
                    default:
                        throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.SIPValuation.ProcessReportDataEx() ");
                }
            }
            catch
            {
                throw;
            }
        }

		/// <summary>
		/// Both procedure calls read the same ProcessParameters keys independently, so a key such
		/// as IsGroupWise or SystematicID feeds both result tables.
		/// </summary>
		private DataSet GetSIPValuationData(ProcessParameters processParameters)
		{
			DataSet gSIPValuationData = null;
			DALCommon objDALCommon = null;
			ProcessParameter objProcessParameter = null;
			CommonLib objCommonLib = null;
			string gAppDBName = "";
			IDbConnection gConnection = null;
			IDbCommand gDbCommand = null;
			IDbDataAdapter dataAdapter = null;
			IDbDataParameter[] dataParameters = null;
			string gSPName = "";
			DataView tempCustomers = null;
			string lookUpIDForCustomers = "";
			string navDateUpto = "";
			string transactionDateUpto = "";

			int isGroupWise = 0;
            DataTable sipMasterData = null;

			try
			{
				objDALCommon = new DALCommon(dataLibrary);
				// Without an AppDBName key the name comes from DBSettings for the DataLib's
				// database in use. With it, the given name is also pushed into DALCommon and
				// CommonLib so their temp-table helpers target that database.
				objProcessParameter = processParameters.Item("AppDBName");
				if (objProcessParameter == null)
				{
					objCommonLib = new CommonLib(dataLibrary);
					gAppDBName = DBSettings.AppDBName(dataLibrary.DBInUse);
					gConnection = dataLibrary.GetConnection();
				}
				else
				{
					gAppDBName = Convert.ToString(objProcessParameter.Value);
					objDALCommon.AppDBName = gAppDBName;
					objCommonLib = new CommonLib(gAppDBName, dataLibrary);
					gConnection = dataLibrary.GetConnection();
				}

				// Every slot starts as DBNull, so the procedure receives NULL for any key the
				// caller omits; each block below overwrites only its own slot.
				dataParameters = new IDbDataParameter[8];
				dataParameters[0] = new SqlParameter("@isGroupWise", SqlDbType.Int);
				dataParameters[0].Value = DBNull.Value;
				dataParameters[1] = new SqlParameter("@navDateUpto", SqlDbType.DateTime);
				dataParameters[1].Value = DBNull.Value;
				dataParameters[2] = new SqlParameter("@transactionDateUpto", SqlDbType.DateTime);
				dataParameters[2].Value = DBNull.Value;
				dataParameters[3] = new SqlParameter("@fundCateID", SqlDbType.Int);
				dataParameters[3].Value = DBNull.Value;
				dataParameters[4] = new SqlParameter("@calledFromComprehensiveForSIP", SqlDbType.Bit);
				dataParameters[4].Value = DBNull.Value;
				dataParameters[5] = new SqlParameter("@showPartialFolioNo", SqlDbType.Bit);
				dataParameters[5].Value = DBNull.Value;
                dataParameters[6] = new SqlParameter("@SystematicID", SqlDbType.Int);
                dataParameters[6].Value = DBNull.Value;
                dataParameters[7] = new SqlParameter("@calledFromSIPCAGR", SqlDbType.Bit);
                dataParameters[7].Value = DBNull.Value;

				if (processParameters.Item("IsGroupWise") != null)
				{
					dataParameters[0].Value = Convert.ToInt32(processParameters.Item("IsGroupWise").Value);
					// Kept in a local because CreateTempNavUpToTable needs it later.
					isGroupWise = Convert.ToInt32(processParameters.Item("IsGroupWise").Value);
				}
				if (processParameters.Item("NAVDateUpto") != null)
				{
					// The date is parsed for the parameter but also kept as the caller's raw
					// string, which the NAV temp-table branch later reuses and writes back into
					// this slot.
					dataParameters[1].Value = Convert.ToDateTime(processParameters.Item("NAVDateUpto").Value);
					navDateUpto = Convert.ToString(processParameters.Item("NAVDateUpto").Value);
				}
				if (processParameters.Item("TransactionDateUpto") != null)
				{
					dataParameters[2].Value = Convert.ToDateTime(processParameters.Item("TransactionDateUpto").Value);
					transactionDateUpto = Convert.ToString(processParameters.Item("TransactionDateUpto").Value);
				}
				if (processParameters.Item("FundCateID") != null)
				{
					dataParameters[3].Value = Convert.ToInt32(processParameters.Item("FundCateID").Value);
				}
				// Set to 1 only when CalledFrom is exactly "ComprehensivePortfolioChart" or
				// "ReconcileSIP"; in every other case the parameter stays NULL rather than 0.
				if (processParameters.Item("CalledFrom") != null && (Convert.ToString(processParameters.Item("CalledFrom").Value) == "ComprehensivePortfolioChart" ||
					Convert.ToString(processParameters.Item("CalledFrom").Value) == "ReconcileSIP"))
				{
					dataParameters[4].Value = 1; //true
				}
				if (processParameters.Item("ShowPartialFolioNo") != null)
				{
					dataParameters[5].Value = Convert.ToBoolean(processParameters.Item("ShowPartialFolioNo").Value);
				}
                if (processParameters.Item("SystematicID") != null)
                {
                    dataParameters[6].Value = Convert.ToInt32(processParameters.Item("SystematicID").Value);
                }
                if (processParameters.Item("CalledFromSIPCAGR") != null)
                {
                    dataParameters[7].Value = Convert.ToBoolean(processParameters.Item("CalledFromSIPCAGR").Value);
                }

				// Temp tables are prepared only when CalledFrom is absent or "ReconcileSIP".
				// Absent builds both TempCustomers and TempNavUpToData; "ReconcileSIP" builds only
				// TempCustomers; any other CalledFrom touches neither.
				if (processParameters.Item("CalledFrom") == null || Convert.ToString(processParameters.Item("CalledFrom").Value) == "ReconcileSIP")
				{
					if (processParameters.Item("TempCustomers") != null)
					{
						tempCustomers = (DataView)processParameters.Item("TempCustomers").Value;
					}
					// A missing or empty view drops TempCustomers, so rows left from an earlier
					// call on the connection are not reused.
					if (tempCustomers != null && tempCustomers.Count != 0)
					{
						lookUpIDForCustomers = objCommonLib.CreateTempTable(gConnection, "TempCustomers", tempCustomers, "LookUpID");
					}
					else
					{
						objCommonLib.DropTempTable(gConnection, "TempCustomers");
					}

					if (processParameters.Item("CalledFrom") == null || Convert.ToString(processParameters.Item("CalledFrom").Value) != "ReconcileSIP")
					{
						// Dropped before rebuilding so the table never mixes rows from a previous
						// run. When a NAV date is given it is built from isGroupWise, both date
						// strings and the customer view, which may be null here.
						objCommonLib.DropTempTable(gConnection, "TempNavUpToData");
						if (!string.IsNullOrEmpty(navDateUpto))
						{
							dataParameters[1].Value = navDateUpto;
							objDALCommon.CreateTempNavUpToTable(gConnection, "TempNavUpToData", isGroupWise, navDateUpto, transactionDateUpto, tempCustomers);
						}
						else
						{
							objCommonLib.DropTempTable(gConnection, "TempNavUpToData");
						}
					}
				}
				// Each table in the session's "CommonFilterDataSet" becomes a temp table named
				// "Temp" plus its name and keyed on "ID", e.g. table "Branch" becomes
				// "TempBranch". Any exception in this block, including HttpContext.Current being
				// null outside a web request, is swallowed, so the report still runs without these
				// tables.
				try
				{
					if (HttpContext.Current.Session["CommonFilterDataSet"] != null)
					{
						DataSet dsCommonFilter = (DataSet)HttpContext.Current.Session["CommonFilterDataSet"];
						if (dsCommonFilter != null)
						{
							string strTableName = "";
							foreach (DataTable table in dsCommonFilter.Tables)
							{
								strTableName = "Temp" + table.TableName;
								objCommonLib.DropTempTable(gConnection, strTableName);
								objCommonLib.CreateTempTable(gConnection, strTableName, table.DefaultView, "ID");
							}
						}
					}
				}
				catch
				{
				}

                    // The procedure is addressed as database.owner.name, so it runs in the
                    // database resolved above.
                    gSPName = gAppDBName + "." + DBSettings.DBObjectOwner + ".spPortfolioDetailTransactions_new";
                    gSIPValuationData = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, gSPName, dataParameters);
                    gSIPValuationData.DataSetName = "REPortfolioDetailData";
                    // Assumes the procedure returns at least one table; otherwise Tables[0]
                    // throws.
                    gSIPValuationData.Tables[0].TableName = "InwardTable";


                ////************SIP MASTER 

                dataParameters = null; 

                // Second call for the SIP master rows. Unlike the first call, CalledFrom is passed
                // here as its raw string rather than reduced to a bit.
                dataParameters = new IDbDataParameter[5];

                dataParameters[0] = new SqlParameter("@isGroupWise", SqlDbType.Int);
                dataParameters[0].Value = DBNull.Value;
                dataParameters[1] = new SqlParameter("@calledFrom", SqlDbType.VarChar);
                dataParameters[1].Value = DBNull.Value;
                dataParameters[2] = new SqlParameter("@SystematicID", SqlDbType.Int);
                dataParameters[2].Value = DBNull.Value;
                dataParameters[3] = new SqlParameter("@transUpto", SqlDbType.DateTime);
                dataParameters[3].Value = DBNull.Value;
                dataParameters[4] = new SqlParameter("@reportBasis", SqlDbType.Int);
                dataParameters[4].Value = DBNull.Value;


                if (processParameters.Item("IsGroupWise") != null)
                {
                    dataParameters[0].Value = Convert.ToInt32(processParameters.Item("IsGroupWise").Value);
                }
                if (processParameters.Item("CalledFrom") != null)
                {
                    dataParameters[1].Value = Convert.ToString(processParameters.Item("CalledFrom").Value);
                }
                if (processParameters.Item("SystematicID") != null)
                {
                    dataParameters[2].Value = Convert.ToInt32(processParameters.Item("SystematicID").Value);
                }
                if (processParameters.Item("TransactionDateUpto") != null)
                {
                    dataParameters[3].Value = Convert.ToDateTime(processParameters.Item("TransactionDateUpto").Value);
                }

                if (processParameters.Item("ReportBasisForActiveSIP") != null)
                {
                    dataParameters[4].Value = Convert.ToInt32(processParameters.Item("ReportBasisForActiveSIP").Value);
                }
                else
                {
                    // ReportBasisForActiveSIP defaults to 0 rather than NULL when absent.
                    dataParameters[4].Value = 0;
                }


                gSPName = gAppDBName + "." + DBSettings.DBObjectOwner + ".spGetSIPMaster";
                // Only the first table of this result is kept.
                sipMasterData = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, gSPName, dataParameters).Tables[0];
                // Copy is needed because a DataTable can belong to only one DataSet; adding the
                // original, still owned by the DataSet ExecuteDataset returned, would throw.
                gSIPValuationData.Tables.Add(sipMasterData.Copy());
                // Index 1 relies on the first procedure having returned exactly one table; with
                // more, this would rename one of those instead of the appended copy.
                gSIPValuationData.Tables[1].TableName = "SIPMasterTable";
                return gSIPValuationData;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				objCommonLib = null;
				if (gDbCommand != null)
				{
					gDbCommand.Dispose();
					gDbCommand = null;
				}
				if (dataAdapter != null)
				{
					dataAdapter = null;
				}
			}
		}


	}

	/// <summary>
	/// Public adapter exposing both report interfaces. It keeps only the DataLib, so no state
	/// carries over between calls.
	/// </summary>
	public class SIPValuationMaster : IProcessReportDataEx, IProcessReportData
	{
		private DataLib dataLibrary = null;

		public SIPValuationMaster(DataLib dataLib)
		{
			try
			{
				dataLibrary = dataLib;
			}
			catch
			{
				throw;
			}
		}

		#region IProcessReportDataEx Members

		/// <summary>
		/// Passes methodName through unchanged, so the name-matching rules of
		/// SIPValuation.ProcessReportDataEx apply.
		/// </summary>
		public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
		{
			SIPValuation objSIPValuation = null;
			try
			{
				objSIPValuation = new SIPValuation(dataLibrary);
				return objSIPValuation.ProcessReportDataEx(processParameters, methodName);
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIPValuation = null;
			}
		}

		#endregion

		#region IProcessReportData Members

		/// <summary>
		/// Forwards to SIPValuation.ProcessReportData on a new instance and returns its result as
		/// is.
		/// </summary>
		public DataSet ProcessReportData(ProcessParameters processParameters)
		{
			SIPValuation objSIPValuation = null;
			try
			{
				objSIPValuation = new SIPValuation(dataLibrary);
				return objSIPValuation.ProcessReportData(processParameters);
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIPValuation = null;
			}
		}

		#endregion
	}
}
