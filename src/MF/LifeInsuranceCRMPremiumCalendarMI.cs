/*
 * Public IProcessReportData entry point for the premium calendar data. It stores the DataLib it is
 * given. On each call it creates a new LifeInsuranceCRMPremiumCalenderDataMI with that DataLib and
 * returns whatever that helper's ProcessReportData returns.
 */
using System;
using System.Data;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class LifeInsuranceCRMPremiumCalendarMI : IProcessReportData
    {
        /// <summary>
        /// Overwritten on each call; it holds only the helper from the last request.
        /// </summary>
        LifeInsuranceCRMPremiumCalenderDataMI premiumCalenderData;
        Shared.DataAccess.DataLib datalib = null;
        public LifeInsuranceCRMPremiumCalendarMI()
        { }
        public LifeInsuranceCRMPremiumCalendarMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }

        #region IProcessReportData Members

        /// <summary>
        /// Application exceptions pass straight through, SystemExceptions are wrapped with this
        /// method's name, and other exception types propagate unchanged.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            try
            {
                premiumCalenderData = new LifeInsuranceCRMPremiumCalenderDataMI(datalib);
                return premiumCalenderData.ProcessReportData(processParameters);
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                throw e;
            }
            catch (System.SystemException S)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MIREOffice.LifeInsuranceCRMPremiumCalendar.ProcessReportData() " + S.Message, S);
            }
        }

        #endregion
    }
}
