/*
 * Forwards Insurance Summary requests to InsuranceSummaryDataMI, creating a new instance per call
 * over the stored DataLib, and converts system-level failures so callers see the application
 * exception type.
 */
using System;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Data;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Class that provides the interface with the BL to assist in getting the data necessary to
    /// fill the Insurance Summary Report
    /// </summary>
    public class InsuranceSummaryMI : IProcessReportData
    {

        /// <summary>
        /// Overwritten on each ProcessReportData call; it holds the most recent worker instance.
        /// </summary>
        private InsuranceSummaryDataMI insuranceSummaryData;

        DataLib datalib = null;

        public InsuranceSummaryMI()
        {

        }

        public InsuranceSummaryMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            try
            {
                insuranceSummaryData = new InsuranceSummaryDataMI(datalib);
                return insuranceSummaryData.ProcessReportData(processParameters);
            }

            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }

            catch (SystemException Ex)
            {
                // Any SystemException is wrapped in the application exception, with its message
                // appended to a fixed text and the original kept as the inner exception;
                // exceptions deriving from neither caught type propagate unchanged.
                throw new Bralerio.AppServices.Exception.Exception
                ("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.SQLDAL.VMGold.MIREOffice.InsuranceSummaryData.ProcessReportData() " + Ex.Message, Ex);
            }
        }
    }
}
