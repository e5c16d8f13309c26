/*
 * Declares the parameter display modes and the delegate signatures used for processing-pending,
 * parameter-edit, parameter-value and report-processing callbacks.
 */
using WelmeRel.Reporting.v3;
using Jayrock.Json;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public enum ParameterDisplayMode
    {
        Select,
        Edit
    };

    public delegate void ProcessPendingEventHandler(int iLogID);
    public delegate void ReportParameterInstanceEditEventHandler(ReportParameterEditControl sender);
    public delegate void ReportParameterInstanceEventHandler(string strName, object value);
}

namespace WelmeRel.Reporting.Web.v3.Rendering
{
    public delegate void ProcessReportCallback(bool done);
}
