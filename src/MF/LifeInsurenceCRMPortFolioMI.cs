/*
 * Public IProcessReportData entry point for the portfolio data. It stores a DataLib and, for each
 * call, creates a new LifeInsurenceCRMPortFolioDataMI with it. That helper returns a RECRMDataSet
 * containing one table, OutputData, which this class returns unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace  Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
   

    public class LifeInsurenceCRMPortFolioMI : IProcessReportData
    {
        /// <summary>
        /// Replaced on each call; only the helper from the latest request is kept.
        /// </summary>
        private LifeInsurenceCRMPortFolioDataMI LifeInsurencePortFolioCRMData;
        Shared.DataAccess.DataLib datalib = null;
        public LifeInsurenceCRMPortFolioMI()
        { }
        public LifeInsurenceCRMPortFolioMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }

        #region IProcessReportData Members

        /// <summary>
        /// Application exceptions are rethrown, SystemExceptions are wrapped with this method's
        /// name, and exceptions of any other type pass up untouched.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            try
            {
                LifeInsurencePortFolioCRMData = new LifeInsurenceCRMPortFolioDataMI(datalib);
                return LifeInsurencePortFolioCRMData.ProcessReportData(processParameters);
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                throw e;
            }
            catch (System.SystemException S)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.LifeInsurenceCRMPortFolio.ProcessReportData() " + S.Message, S);
            }
        }

        #endregion
    }
}
