using System;
using Privitix.Serialization;

namespace WelmeRel.Reporting.Web.v3.Service
{
    /// <summary>
    /// A report job as the reporting service returns it: its handle (job log ID) and whether its
    /// data is ready.
    /// </summary>
    [Serialize]
    public class ReportHandleView
    {
        [Serialize]
        public int HandleID { get; set; }

        [Serialize]
        public ReportProcessingState ReportState { get; set; }
    }
}
