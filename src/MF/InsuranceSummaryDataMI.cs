/*
 * Fetches an insurance summary for one group and member by running spGetInsuranceSummary as a text
 * command and naming its two result tables.
 */
using System;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Data.SqlClient;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class InsuranceSummaryDataMI
    {
        DataLib datalib = null;

        /// <summary>
        /// Leaves datalib null, so ProcessReportData needs an instance built with the DataLib
        /// constructor.
        /// </summary>
        internal InsuranceSummaryDataMI()
        {

        }

        internal InsuranceSummaryDataMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }

        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet resultData = null;
            int LCHKey = 0;
            int GroupID = 0;
            string dbQuery = "";
            IDbConnection dbConnection = null;
            CommonLib cl = null;

            try
            {
                dbConnection = datalib.GetConnection();
                cl = new CommonLib(datalib);

                // GroupID and MembID must be present and convertible to Int32. With GroupID 12 and
                // MembID 345, the command ends with spGetInsuranceSummary 12,345.
                GroupID = Convert.ToInt32(processParameters.Item("GroupID").Value);
                LCHKey = Convert.ToInt32(processParameters.Item("MembID").Value);

                // Execute stored procedure 
                dbQuery = "EXECUTE " + DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetInsuranceSummary " + GroupID.ToString() + "," + LCHKey.ToString();
                // The returned DataSet is named ReInsuranceSummaryDataset and must carry two
                // result sets, since Tables[0] becomes InsuranceSummary and Tables[1] becomes
                // LapsedPolicesData.
                resultData = datalib.ExecuteDataset(dbConnection, CommandType.Text, dbQuery);
                resultData.DataSetName = "ReInsuranceSummaryDataset";
                if (resultData != null)
                {
                    resultData.Tables[0].TableName = "InsuranceSummary";
                    resultData.Tables[1].TableName = "LapsedPolicesData";
                }
            }
            catch (SqlException Ex)
            {
                // SqlException and any SystemException are rethrown wrapped in the application's
                // Exception type, with the original as the inner exception and its message
                // appended.
                throw new Bralerio.AppServices.Exception.Exception
                ("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCRMPremiumCalenderData.ProcessReportData() " + Ex.Message, Ex);
            }
            catch (SystemException Ex)
            {
                throw new Bralerio.AppServices.Exception.Exception
                ("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCRMPremiumCalenderData.ProcessReportData() " + Ex.Message, Ex);
            }
            finally
            {
                cl = null;
                dbQuery = null;

            }
            return resultData;

        }


    }
}
