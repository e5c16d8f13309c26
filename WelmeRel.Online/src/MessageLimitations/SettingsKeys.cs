namespace WelmeRel.Online.MessageLimitations
{
    /// <summary>
    /// Keys for the settings that cap outgoing e-mail and SMS per month, per user and per
    /// application.
    /// </summary>
    public class SettingsKeys
    {
        #region User Limit SettingKeys
        /// <summary>
        /// The maximum allowed outgoing emails per month.
        /// </summary>
        public const string OUTGOING_EMAIL_LIMIT = "OUTGOING_EMAIL_LIMIT";

        /// <summary>
        /// The maximum allowed outgoing SMS:es per month.
        /// </summary>
        public const string OUTGOING_SMS_LIMIT = "OUTGOING_SMS_LIMIT";

        /// <summary>
        /// The address that should get notified when user exceeds the monthly limit.
        /// </summary>
        public const string LIMIT_ALERT_SUBSCRIBER_EMAIL = "LIMIT_ALERT_SUBSCRIBER_EMAIL";
        #endregion

        #region Application limit setting keys
        /// <summary>
        /// The maximum allowed outgoing emails per month.
        /// </summary>
        public const string OUTGOING_APPLICATION_EMAIL_LIMIT = "OUTGOING_APPLICATION_EMAIL_LIMIT";

        /// <summary>
        /// Set to time in "dddd, dd MMMM yyyy HH:mm:ss" format (UTC) for when to reset the outgoing application emails.
        /// </summary>
        public const string OUTGOING_APPLICATION_EMAIL_LIMIT_RESET = "OUTGOING_APPLICATION_EMAIL_LIMIT_RESET";

        /// <summary>
        /// The maximum allowed outgoing application SMS:es per month.
        /// </summary>
        public const string OUTGOING_APPLICATION_SMS_LIMIT = "OUTGOING_APPLICATION_SMS_LIMIT";

        /// <summary>
        /// Set to time in "dddd, dd MMMM yyyy HH:mm:ss" format (UTC) for when to reset the outgoing application SMS:es.
        /// </summary>
        public const string OUTGOING_APPLICATION_SMS_LIMIT_RESET = "OUTGOING_APPLICATION_SMS_LIMIT_RESET";

        /// <summary>
        /// The address that should get notified when user exceeds the monthly limit.
        /// </summary>
        public const string LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL = "LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL";
        #endregion
    }
}
