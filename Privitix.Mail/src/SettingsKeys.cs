/*
 * Names under which mail settings are stored and looked up. Lookups use the string values, so
 * MAIL_SMTP_SENDTIMEOUT reads the key with an underscore between SEND and TIMEOUT.
 */
namespace Privitix.Mail
{
  public class SettingsKeys
  {
    public SettingsKeys()
    {
    }
    public static readonly string MAIL_SMTP_SENDER = "MAIL_SMTP_SENDER";
    public static readonly string MAIL_SMTP_USERNAME = "MAIL_SMTP_USERNAME";
    public static readonly string MAIL_SMTP_PASSWORD = "MAIL_SMTP_PASSWORD";
    public static readonly string MAIL_SMTP_HOSTNAME = "MAIL_SMTP_HOSTNAME";
    public static readonly string MAIL_SMTP_PORT = "MAIL_SMTP_PORT";
    public static readonly string MAIL_SMTP_SSL = "MAIL_SMTP_SSL";
    public static readonly string MAIL_SMTP_SENDTIMEOUT = "MAIL_SMTP_SEND_TIMEOUT";

  }
}
