namespace WelmeRel.Reporting.v3.Job
{
    /// <summary>
    /// Determines whether the reports should be sent or not. Set by IReportConditionalDelivery.
    /// </summary>
    public enum SendReport
    {
        Yes,
        No,
        /// <summary>
        /// The send decision is not yet known; neither Yes nor No.
        /// </summary>
        Unanswered,          //ReportConstraints checks whether it could not be determined whether the current reports should be sent or not, can maybe retry or something.
        /// <summary>
        /// The caller waits for the data and renders the report itself; nothing is sent.
        /// </summary>
        Wait,
        /// <summary>
        /// As Wait, and the processed data is kept for the caller to render.
        /// </summary>
        WaitAndKeep,
        /// <summary>
        /// Nothing is sent besides the job's own delivery.
        /// </summary>
        DoNotSend,
        /// <summary>
        /// The report is rendered and kept as a file when the data is ready, for the caller to fetch.
        /// </summary>
        SendAndSave,
        /// <summary>
        /// A send was requested and waits for the data.
        /// </summary>
        Waiting
    }

}
