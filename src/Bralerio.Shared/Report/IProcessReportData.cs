using System.Data;

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// Implemented by every report class: processes the report and returns its raw data.
    /// </summary>
    public interface IProcessReportData
    {
        DataSet ProcessReportData(ProcessParameters processParameters);
    }

    /// <summary>
    /// Implemented by the report classes that serve several calls, chosen by the method name.
    /// </summary>
    public interface IProcessReportDataEx
    {
        DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName);
    }
}
