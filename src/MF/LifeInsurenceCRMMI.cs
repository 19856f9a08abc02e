/*
 * Public IProcessReportData entry point for the CRM search. It stores a DataLib and, for each
 * call, builds a new LifeInsurenceCRMDataMI with it. That helper runs the paged search and returns
 * a single-table DataSet, which this class passes back as is.
 */
using System;
using System.Data;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class LifeInsurenceCRMMI :IProcessReportData
    {
        

        /// <summary>
        /// Reassigned on every ProcessReportData call, so it holds only the most recent helper.
        /// </summary>
        private LifeInsurenceCRMDataMI lifeInsurenceCRMData;
        Shared.DataAccess.DataLib datalib = null;
        public LifeInsurenceCRMMI()
        { }
        public LifeInsurenceCRMMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        #region IProcessReportData Members

        /// <summary>
        /// Application exceptions from the helper pass through, SystemExceptions are wrapped with
        /// this method's name, and other exception types propagate unchanged.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            try
            {
                lifeInsurenceCRMData = new LifeInsurenceCRMDataMI(datalib);
                return lifeInsurenceCRMData.ProcessReportData(processParameters);
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                throw e;
            }
            catch (System.SystemException S)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.LifeInsurenceCRM.ProcessReportData() " + S.Message, S);
            }
        }

        #endregion
    }
}
