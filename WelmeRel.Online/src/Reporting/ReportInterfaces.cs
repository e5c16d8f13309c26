using System.Collections.Generic;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Numeric values are explicit, so they stay fixed if members are reordered.
    /// </summary>
    public enum DateGrouping
    {
        Day = 0,
        Week = 1,
    }

    public enum ViewerType
    {
        Html = 0,
    }

    public interface IReportViewer
    {
        int ID { get; }
    }

    /// <summary>
    /// A report viewer whose reports can be stored and loaded again.
    /// </summary>
    public interface IStoreableReport : IReportViewer
    {
        /// <summary>
        /// Rebuilds the report from the parameters saved with a StoredReport, keyed by parameter
        /// name.
        /// </summary>
        void LoadReport(Dictionary<string, ReportParameter> parameters, ReportContext context);
    }
}
