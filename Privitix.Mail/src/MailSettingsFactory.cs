/*
 * Builds SMTPSettings from stored settings. The per-application overload takes the sender from the
 * application's settings when present and otherwise from the site settings; user name, password,
 * host, port and SSL always come from the site settings. The parameterless overload reads every
 * value from the site settings through m_GetSettings.
 */
using System;

using Privitix.Directory;

namespace Privitix.Mail
{
  public class MailSettingsFactory
  {
    public static SMTPSettings GetSMTPSettings(int iApplicationID)
    {
      SiteSettings ss = SettingsManager.GetSiteSettings();
      ApplicationSettings appSetting = SettingsManager.GetApplicationSettings(iApplicationID);

      string strSender = appSetting.GetValue(SettingsKeys.MAIL_SMTP_SENDER) as string;
      // Only a missing or non-string application sender falls back; an empty string is kept.
      if (Object.ReferenceEquals(strSender, null))
        strSender = ss.GetValue(SettingsKeys.MAIL_SMTP_SENDER) as string;

      string strUsername = ss.GetValue(SettingsKeys.MAIL_SMTP_USERNAME) as string;
      string strPassword = ss.GetValue(SettingsKeys.MAIL_SMTP_PASSWORD) as string;
      string strHostName = ss.GetValue(SettingsKeys.MAIL_SMTP_HOSTNAME) as string;
      object portSetting = ss.GetValue(SettingsKeys.MAIL_SMTP_PORT);
      object sslSetting = ss.GetValue(SettingsKeys.MAIL_SMTP_SSL);
      int port = 25; //Default port for smpt

      // A missing or non-int port leaves 25.
      if (portSetting != null && portSetting is int)
        port = (int)portSetting;

      bool ssl = false;
      // A stored value that is not a bool throws InvalidCastException here.
      if (sslSetting != null)
        ssl = (bool)sslSetting;

      return new SMTPSettings(strSender, strUsername, strPassword, strHostName, port, ssl);
    }

    [Obsolete("Use EmailRouteProvider instead of single global SMTP setting")]
    public static SMTPSettings GetSMTPSettings()
    {
      SiteSettings ss = SettingsManager.GetSiteSettings();

      return m_GetSettings(ss);
    }

    /// <summary>
    /// Same reading rules as the per-application overload, but every value comes from the one
    /// settings object passed in.
    /// </summary>
    private static SMTPSettings m_GetSettings(Privitix.Directory.Settings settings)
    {
      string strSender = settings.GetValue(SettingsKeys.MAIL_SMTP_SENDER) as string;
      string strUsername = settings.GetValue(SettingsKeys.MAIL_SMTP_USERNAME) as string;
      string strPassword = settings.GetValue(SettingsKeys.MAIL_SMTP_PASSWORD) as string;
      string strHostName = settings.GetValue(SettingsKeys.MAIL_SMTP_HOSTNAME) as string;
      object portSetting = settings.GetValue(SettingsKeys.MAIL_SMTP_PORT);
      object sslSetting = settings.GetValue(SettingsKeys.MAIL_SMTP_SSL);

      int port = 25; //Default port for smpt
      if (portSetting != null && portSetting is int)
        port = (int)portSetting;

      bool ssl = false;
      if (sslSetting != null)
        ssl = (bool)sslSetting;

      return new SMTPSettings(strSender, strUsername, strPassword, strHostName, port, ssl);
    }
  }
}
