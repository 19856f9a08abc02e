/*
 * Public IProcessReportData entry point for the cash flow chart data. It stores the DataLib it is
 * given. On each call it hands that DataLib to a new LifeInsuranceCashFlowChartDataMI and returns
 * that object's ProcessReportData result.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{public class LifeInsuranceCashFlowChartMI:IProcessReportData
    {
    /// <summary>
    /// A new helper is assigned on every call, so only the latest one is kept.
    /// </summary>
    private LifeInsuranceCashFlowChartDataMI cashFlowChartData;
    Shared.DataAccess.DataLib datalib = null;
    public LifeInsuranceCashFlowChartMI()
    { }
    public LifeInsuranceCashFlowChartMI(DataLib dataLibrary)
    {
        datalib = dataLibrary;
    }
        #region IProcessReportData Members

    /// <summary>
    /// Application exceptions are rethrown, SystemExceptions are wrapped with this method's name,
    /// and any other exception type passes up unchanged.
    /// </summary>
    public DataSet ProcessReportData(ProcessParameters processParameters)
    {
        try
        {
            cashFlowChartData = new LifeInsuranceCashFlowChartDataMI(datalib);
            return cashFlowChartData.ProcessReportData(processParameters);
        }
        catch (Bralerio.AppServices.Exception.Exception e)
        {
            throw e;
        }
        catch (System.SystemException S)
        {
            throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.LifeInsuranceCashFlowChart.ProcessReportData() " + S.Message, S);
        }
    }

        #endregion
    }
}
