using System;
using System.Linq;

namespace WelmeRel.Online
{
    /// <summary>
    /// This class contains all keys found in the Settings database table
    /// </summary>
    public class SettingsKeys
    {
        /// <summary>
        /// Settings related to message limitations.
        /// </summary>
        public abstract class MessageLimitations
        {
            /// <summary>
            /// Application level default email message limit (ApplicationAdmin). Application level limit takes precedence
            /// before server level limit if it is enabled.
            /// </summary>
            public const string OUTGOING_APPLICATION_EMAIL_LIMIT = "OUTGOING_APPLICATION_EMAIL_LIMIT";
            /// <summary>
            /// Application level reset hour (0-23) (ApplicationAdmin)
            /// </summary>
            public const string OUTGOING_APPLICATION_EMAIL_LIMIT_RESET = "OUTGOING_APPLICATION_EMAIL_LIMIT_RESET";
            /// <summary>
            /// Application level default sms message limit (ApplicationAdmin). Application level limit takes precedence
            /// before server level limit if it is enabled.
            /// </summary>
            public const string OUTGOING_APPLICATION_SMS_LIMIT = "OUTGOING_APPLICATION_SMS_LIMIT";
            /// <summary>
            /// Application level reset hour (0-23) (ApplicationAdmin)
            /// </summary>
            public const string OUTGOING_APPLICATION_SMS_LIMIT_RESET = "OUTGOING_APPLICATION_SMS_LIMIT_RESET";
            /// <summary>
            /// Defines if the subscriber (users) are allowed to receive emails when message limit is reached (true = enabled, false = default = disabled).
            /// </summary>
            public const string LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL = "LIMIT_ALERT_APPLICATION_SUBSCRIBER_EMAIL";

            #region Site settings
            /// <summary>
            /// Site level value in our outgoing (email message queue) that controls hourly limit of email messages when enabled (Administrator only).
            /// </summary>
            public const string OUTGOING_EMAIL_LIMIT = "OUTGOING_EMAIL_LIMIT";
            /// <summary>
            /// Site level value in our outgoing sms message queue that controls hourly limit of sms messages when enabled (Administrator only).
            /// </summary>
            public const string OUTGOING_SMS_LIMIT = "OUTGOING_SMS_LIMIT";
            /// <summary>
            /// Defines if the administrator is allowed to receive emails when message limit is reached (true = enabled, false = default = disabled).
            /// </summary>
            public const string LIMIT_ALERT_SUBSCRIBER_EMAIL = "LIMIT_ALERT_SUBSCRIBER_EMAIL";
            #endregion

        }

        /// <summary>
        /// Settings to do with commands
        /// </summary>
        public abstract class Commands
        {
            /// <summary>
            /// Administrator email addresses separated by ';' to send notification to when command exceed number of tries.
            /// </summary>
            public const string QUEUE_ERRORS_FAILURE_ALERT_SUBSCRIBER_EMAIL = "QUEUE_ERRORS_FAILURE_ALERT_SUBSCRIBER_EMAIL";
            /// <summary>
            /// How many times to retry command before discarding command from queue. After exceeding this amount notification is sent to the administrators.
            /// </summary>
            public const string QUEUE_ERRORS_FAILURE_ALERT_RETRY_COUNT = "QUEUE_ERRORS_FAILURE_ALERT_RETRY_COUNT";
        }

        /// <summary>
        /// Settings to do with reverse geocoding
        /// </summary>
        public abstract class ReverseGeocodeErrorsNotification
        {
            /// <summary>
            /// Administrator email addresses separated by ';' to send notification to when failed to get location for asset
            /// </summary>
            public const string REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_EMAIL = "REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_EMAIL";
            /// <summary>
            /// Boolean setting that defines if this feature is enabled or not
            /// </summary>
            public const string REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED = "REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED";
        }
    }
}
