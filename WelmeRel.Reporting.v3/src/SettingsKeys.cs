/*
 * Declares two string constants, each equal to its own name.
 */
namespace WelmeRel.Reporting.v3
{
    public class SettingsKeys
    {
        public const string REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL = "REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL";
        public const string PAPER_SIZE = "PAPER_SIZE";
    }
}
