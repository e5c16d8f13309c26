namespace WelmeRel.Aplicom
{
    /// <summary>
    /// Details about the current Aplicom packet that is being parsed
    /// </summary>
    public class AplicomPacketInfo
    {
        /// <summary>
        /// Gets or sets the type of the report.
        /// </summary>
        /// <value>The type of the report.</value>
        public int ReportType { get; set; }
        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; set; }
        /// <summary>
        /// Gets or sets the validity of the message.
        /// </summary>
        /// <value>The validity of the message.</value>
        public AplicomMessageValidity Validity { get; set; }
    }
}
