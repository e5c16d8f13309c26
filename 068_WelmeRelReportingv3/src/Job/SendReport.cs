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
        Unanswered          //ReportConstraints checks whether it could not be determined whether the current reports should be sent or not, can maybe retry or something.
    }

}
