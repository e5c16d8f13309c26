/*
 * Immutable value holding the sender, login, host, port and SSL flag for one SMTP route. Equality
 * and hashing treat null and empty strings alike and combine all six fields; IsEmpty compares
 * against null strings, port 25 and SSL off.
 */
using System;

namespace Privitix.Mail
{
  public struct SMTPSettings
  {
    string m_strSMTPUsername;
    string m_strSMTPPassword;
    string m_strSMTPHostname;
    string m_strSender;
    int m_iSMTPPort;

    bool m_bSSL;

    /// <summary>
    /// SSL defaults to off.
    /// </summary>
    public SMTPSettings(string strSender, string strSMTPUsername, string strSMTPPassword, string strSMTPHostname, int iSMTPPort)
      : this(strSender, strSMTPUsername, strSMTPPassword, strSMTPHostname, iSMTPPort, false)
    { }

    public SMTPSettings(string strSender, string strSMTPUsername, string strSMTPPassword, string strSMTPHostname, int iSMTPPort, bool bSSL)
    {
      m_strSender = strSender;
      m_strSMTPUsername = strSMTPUsername;
      m_strSMTPPassword = strSMTPPassword;
      m_strSMTPHostname = strSMTPHostname;
      m_iSMTPPort = iSMTPPort;

      m_bSSL = bSSL;
    }

    public string Sender
    {
      get { return m_strSender; }
    }

    public string SMTPUsername
    {
      get { return m_strSMTPUsername; }
    }

    public string SMTPPassword
    {
      get { return m_strSMTPPassword; }
    }

    public string SMTPHostname
    {
      get { return m_strSMTPHostname; }
    }

    public int SMTPPort
    {
      get { return m_iSMTPPort; }
    }

    public bool SSL
    {
      get { return m_bSSL; }
    }

    public bool IsEmpty
    {
      // Settings with only null or empty strings, port 25 and no SSL count as empty;
      // default(SMTPSettings) has port 0.
      get { return this.Equals(new SMTPSettings(null, null, null, null, 25)); }
    }

    public override string ToString()
    {
      // Leaves out the password and sender; a null user name gives an empty part before the @.
      return string.Format("{0}@{1}:{2}",
        m_strSMTPUsername, m_strSMTPHostname, m_iSMTPPort);
    }

    public override bool Equals(object obj)
    {
      bool result = false; ;
      if (obj is SMTPSettings)
      {        
        var settings = (SMTPSettings) obj;
        // Equality is decided only by comparing the two GetHashCode results.
        result = GetHashCode().Equals(settings.GetHashCode());
      }
      return result;
    }

    public override int GetHashCode()
    {
      return (Sender ?? string.Empty).GetHashCode()
             ^ (SMTPHostname ?? string.Empty).GetHashCode()
             ^ (SMTPUsername ?? string.Empty).GetHashCode() 
             ^ (SMTPPassword ?? string.Empty).GetHashCode()
             ^ m_iSMTPPort.GetHashCode()
             ^ m_bSSL.GetHashCode();
    }
  }
}
