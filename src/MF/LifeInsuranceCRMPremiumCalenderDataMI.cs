/*
 * Builds the premium calendar DataSet for a group and member within a date range. It reads the
 * parameters and turns the two inclusion flags into a comma-separated band list. It then executes
 * spLifeInsuranceCRMPremiumCalenderData and renames the first two result tables PremCalenData and
 * PolicyDetails inside a DataSet named REpremCalenDataSet. SQL and system failures are wrapped in
 * the application exception type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class LifeInsuranceCRMPremiumCalenderDataMI
    {
        Shared.DataAccess.DataLib datalib = null;
        internal LifeInsuranceCRMPremiumCalenderDataMI()
        {    }
        internal LifeInsuranceCRMPremiumCalenderDataMI(Shared.DataAccess.DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dsPremCalendarData; //main dataset

            int GroupId = 0, CaseId = 0, finyear = 0;
            string SQLString = ""; string FilterBy = "";
            string bandCnd = "";
            bool showPayUrPrems = false;
            bool showLapsedPols = false;
            string prmCalStrDate = string.Empty, prmCalEndDate = string.Empty;
            IDbConnection cnn = null;
            CommonLib commonLibSQLDAL;
            try
            {
                cnn =  datalib.GetConnection();
                commonLibSQLDAL = new CommonLib(datalib);
                GroupId = Convert.ToInt32(processParameters.Item("GroupID").Value);
                CaseId = Convert.ToInt32(processParameters.Item("MembID").Value);
                FilterBy = Convert.ToString(processParameters.Item("FilterBy").Value);
                // IncludeRecord and IncludeLapsed are unboxed with a direct cast, so each must
                // hold a boolean; any other type raises InvalidCastException, which is wrapped
                // below.
                showPayUrPrems = (bool)processParameters.Item("IncludeRecord").Value;
                showLapsedPols = (bool)processParameters.Item("IncludeLapsed").Value;
                finyear = Convert.ToInt32(processParameters.Item("FinancialYear").Value);
                // StartDate and EndDate are sent as text exactly as received, apart from quote
                // doubling, so their format is left to the procedure to interpret.
                prmCalStrDate = Convert.ToString(processParameters.Item("StartDate").Value);
                prmCalEndDate = Convert.ToString(processParameters.Item("EndDate").Value);
                // The list always starts with 3,5,6,7; a false IncludeRecord appends 8, and a
                // false IncludeLapsed then appends 4. With both false the result is "3,5,6,7,8,4",
                // and with both true it is "3,5,6,7".
                bandCnd = "3,5,6,7";
                if (!showPayUrPrems)
                    bandCnd = bandCnd + ",8";
                if (!showLapsedPols)
                    bandCnd = bandCnd + ",4";
                // bandCnd is built only from fixed digits, so unlike FilterBy and the dates it is
                // inserted without quote doubling.
                SQLString = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(datalib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spLifeInsuranceCRMPremiumCalenderData "
                  + GroupId.ToString() + "," + CaseId.ToString() + ",'" + FilterBy.Replace("'", "''") + "','" + prmCalStrDate.Replace("'", "''") + "','" + prmCalEndDate.Replace("'", "''") + "','" + bandCnd + "'";
                dsPremCalendarData = datalib.ExecuteDataset(cnn, CommandType.Text, SQLString);

                dsPremCalendarData.DataSetName = "REpremCalenDataSet";
                if (dsPremCalendarData != null)//if dataset is not equal to null rename tables
                {
                    // Requires at least two result sets; with fewer, the index throws
                    // IndexOutOfRangeException, which the SystemException handler wraps.
                    dsPremCalendarData.Tables[0].TableName = "PremCalenData";
                    dsPremCalendarData.Tables[1].TableName = "PolicyDetails";
                }
            }
            catch (SqlException S1)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCRMPremiumCalenderData.ProcessReportData() " + S1.Message, S1);
            }
            catch (SystemException S2)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MI.LifeInsuranceCRMPremiumCalenderData.ProcessReportData() " + S2.Message, S2);
            }
            finally
            {
                commonLibSQLDAL = null;
                SQLString = null;
            }
            return dsPremCalendarData; //return dataset

        }

    }
}
