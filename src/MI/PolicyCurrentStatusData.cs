/*
 * Fetches current policy-status data for one group and member. It builds an EXECUTE statement for
 * spLifeInsuranceCRMCashFlowData and loads the rows into table PolicyStatusData inside data set
 * REPolicyStatusDataSet. SQL and system exceptions are wrapped in the application exception type,
 * with the method name in the message.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    /// <summary>
    /// DataAccessClasses for the ListServices
    /// </summary>
    internal class PolicyCurrentStatusDataMI
    {
        /// <summary>
        /// Define the object for the CommonLib class
        /// </summary>
        CommonLib commonLibSQLDAL;
        private DataLib datalib = null;
        /// <summary>
        /// Leaves datalib null, so ProcessReportData on such an instance fails at GetConnection
        /// with a NullReferenceException, which arrives wrapped by the SystemException handler.
        /// </summary>
        internal PolicyCurrentStatusDataMI()
        { }

        internal PolicyCurrentStatusDataMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet policyCurrentStatusData;
            DataTable policyCurrentStatusDt = null;
            string sql = "";
            int customerID = 0;
            int memberID = 0;
            string LID = "";
            bool RecordStatus = false;
            string status = string.Empty;
            IDbConnection connection = null;
            try
            {
                connection = datalib.GetConnection();
                commonLibSQLDAL = new CommonLib(datalib);

                //for the changes in the where clause
                customerID = Convert.ToInt32(processParameters.Item("GroupID").Value);
                memberID = Convert.ToInt32(processParameters.Item("MembID").Value);
                status = Convert.ToString(processParameters.Item("FilterBy").Value);
                // A true RecordOnly passes the list 5,6,7. False, or a null Value that
                // Convert.ToBoolean maps to false, adds 8.
                RecordStatus = Convert.ToBoolean(processParameters.Item("RecordOnly").Value);
                if (RecordStatus ==true)
                    LID = "5,6,7";
                else
                    LID = "5,6,7,8";
                // Single quotes in the filter are doubled, so a value like a'b is sent as 'a''b'
                // and stays one literal. The two IDs go in as unquoted integers.
                sql = "EXECUTE " +DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuranceCRMCashFlowData " + customerID.ToString() + "," + memberID.ToString() + ",'" + status.Replace("'", "''") + "','" + LID + "'";

                policyCurrentStatusDt = datalib.GetDataTable(connection,sql,"PolicyStatusData");
                policyCurrentStatusData = new DataSet("REPolicyStatusDataSet");
                policyCurrentStatusData.Tables.Add(policyCurrentStatusDt);
            }

            catch (System.Data.SqlClient.SqlException ex)
            {
                // This catch must precede the SystemException one because SqlException derives
                // from SystemException. Exceptions outside SystemException propagate unwrapped.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PolicyCurrentStatusData.ProcessReportData() " + ex.Message, ex);
            }
            catch (System.SystemException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.PolicyCurrentStatusData.ProcessReportData() " + ex.Message, ex);
            }

            finally{
                commonLibSQLDAL = null;
                sql = null;
            }
            // Reached only when the try completes, since both handlers throw.
            return policyCurrentStatusData;
        }
    }
}
