/*
 * Runs the policy current status report by passing each request to PolicyCurrentStatusDataMI over
 * the stored DataLib. It also converts system failures into the application's own exception type
 * before callers see them.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
    public class PolicyCurrentStatusMI : IProcessReportData
    {
        /// <summary>
        /// This field is replaced on every call, so calls made at the same time on one instance
        /// share it.
        /// </summary>
        PolicyCurrentStatusDataMI policyCurrentStatusData;
        private DataLib datalib = null;

        /// <summary>
        /// With this constructor, datalib stays null and is passed to PolicyCurrentStatusDataMI as
        /// null.
        /// </summary>
        public PolicyCurrentStatusMI()
        {
        }
        public PolicyCurrentStatusMI(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {

            try
            {
                policyCurrentStatusData = new PolicyCurrentStatusDataMI(datalib);
                return policyCurrentStatusData.ProcessReportData(processParameters);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (System.SystemException ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyCurrentStatus.ProcessReportData() " + ex.Message, ex);
            }
        }
    }
}
