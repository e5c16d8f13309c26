namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    /// <summary>
    /// Lifecycle of a scheduled report from queue to dispatch, with two failure states.
    /// </summary>
    public enum ScheduledReportState
    {
        Scheduled,  //The report has been scheduled for execution.
        Processing, //The report data is being processed using ODBC. Expression-value and HTML-string must be generated from hereafter. Cannot be aborted if state is not Scheduled.
        Rendering,  //The HTML has been compesed and rendering of PDF/Excel/Image is initiated.
        Dispatched, //Rendering of the report actual file(s) has been completed and the resulting file was finally dispatched, such as an email.
        Failed,     //Further execution of this report has failed (not producing an exception!?), for reasons that should be viewed by the driver of main loop.
        Resending,  //Report sending to recipient email is being made. Normally only used during debug
        /// <summary>
        /// Final failed state, apart from Failed.
        /// </summary>
        PermanentFailure, // A scheduled report processing is not permanently succeded. This state should be avoided.
        /// <summary>
        /// Held back while imports of its application's data are incomplete (ShouldAbort); sent
        /// again when an import ends (067 ReportingImportFinalizer).
        /// </summary>
        WaitForData
    }

    /// <summary>
    /// Delivery state kept for each recipient, separate from the report's own state.
    /// </summary>
    public enum ScheduledReportRecipientState
    {
        Scheduled,          //A recipient is scheduled for delivery.
        Initiated,          //Building the recipient message/mail with content
        Rendered,           //If the rendering has been proceeded, means that the content of the email has been built, shows that the recipient is ready for dispatch.
        RenderingFailure,   //Something went wrong during rendering of the message. 
        EmailingFailure,    //An email could not be sent.
        FileSavingFailure,  //A file could not be saved.
        Completed,          //This report has been completed fully and should not be handled anymore.
        /// <summary>
        /// Final failed state for a recipient, unlike the retryable failures above.
        /// </summary>
        PermanentFailure
    }
}
