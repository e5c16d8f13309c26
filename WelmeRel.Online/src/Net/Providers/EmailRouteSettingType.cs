/*
 * Keys for email route settings: application tag, address pattern, SMTP sender and connection
 * details, and execution order.
 */
namespace WelmeRel.Online.Net.Providers
{
    public enum EmailRouteSettingType
    {
        ApplicationTag = 0,
        EmailAddressPattern = 1,
        SmtpSender = 2,
        SmtpHostname = 3,
        SmtpUsername = 4,
        SmtpPassword = 5,
        SmtpPortNumber = 6,
        SmtpSslEnabled = 7,
        ExecutionOrder = 8
    }
}
