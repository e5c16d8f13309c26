/*
 * Sends one SMTP message to a single recipient, optionally with one attachment. The SMTPSettings
 * and template overloads reduce to the full SendMail, which validates addresses and host, builds
 * the MailMessage and SmtpClient, lets OnMessageSend handlers veto the send, calls Send, then
 * raises OnMessageSent. Once the full overload reaches its try block, the message and its
 * attachments are disposed whether it sends, returns early or fails. The send timeout is loaded
 * from site settings on first use and cached in a static field shared by all callers.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Configuration;
using NLog;
using Privitix.Threading;

namespace Privitix.Mail
{
  /// <summary>
  /// Handlers receive the SmtpClient as sender and the composed message; the return value only
  /// matters for OnMessageSend.
  /// </summary>
  public delegate bool MailEventHandler(object sender, MailMessage message);


  public static class MailSender
  {
    /// <summary>
    /// Will be triggered before the message is sent. Return false from a handler to block message from being sent
    /// </summary>
    public static event MailEventHandler OnMessageSend = null;

    /// <summary>
    /// Will be triggered after the message is sent
    /// </summary>
    public static event MailEventHandler OnMessageSent = null;

    static Logger m_nlog = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Send timeout in seconds, null until SendTimeout first loads it, then kept for the life of
    /// the process.
    /// </summary>
    static int? m_iSendTimeout = null;

    static object m_oSettingsLock = new object();


    /// <summary>
    /// Mail subject can not contain newline
    /// </summary>
    public static void SendMail(string strFromAddress, string strToAddress, string strSubject, string strMessageBody,
      string strSMTPUsername, string strSMTPPassword, string strSMTPHost,
      int iSMTPPort, bool bSSL, bool bIsBodyHTML)
    {
      SendMail(strFromAddress, strToAddress, strSubject, strMessageBody, strSMTPUsername, strSMTPPassword, strSMTPHost, iSMTPPort, bSSL, bIsBodyHTML, null);
    }

    public static void SendMail(string strFromAddress, string strToAddress, string strSubject, string strMessageBody,
      string strSMTPUsername, string strSMTPPassword, string strSMTPHost,
      int iSMTPPort, bool bSSL, bool bIsBodyHTML, EmailAttachment attachment)
    {
      // These checks and the MailAddress parsing below run before the try block, so their
      // ArgumentException or FormatException reaches the caller unwrapped, not as MailException.
      if (string.IsNullOrEmpty(strFromAddress))
        throw new ArgumentException("Must provide sender E-mail address");

      if (string.IsNullOrEmpty(strToAddress))
        throw new ArgumentException("Must provide E-mail address to send to");

      if (strMessageBody == null)
        strMessageBody = string.Empty;

      if (string.IsNullOrEmpty(strSMTPHost))
        throw new ArgumentException("No SMTP Server Hostname was provided");

      if (strSubject == null)
        strSubject = string.Empty;

      // Carriage returns become spaces and line feeds are dropped, so "A\r\nB" becomes "A B".
      strSubject = strSubject.Replace('\r', ' ');
      strSubject = strSubject.Replace("\n", "");

      // Validate from and to E-mail addresses
      MailAddress addrToEmail = null;
      MailAddress MailFrom = null;
      try
      {
        addrToEmail = new MailAddress(strToAddress);
      }
      catch (FormatException)
      {
        m_nlog.Error("To-Address is not a valid e-mail address: {0}", strToAddress);
        throw;
      }

      try
      {
        MailFrom = new MailAddress(strFromAddress);
      }
      catch (FormatException)
      {
        m_nlog.Error("From-Address is not a valid e-mail address: {0}", strFromAddress);
        throw;
      }

      /// Compose the message
      MailMessage Message = new MailMessage();
      try
      {
        Message.From = MailFrom;
        Message.To.Add(addrToEmail);
        Message.Subject = strSubject;
        Message.Body = strMessageBody;
        Message.IsBodyHtml = bIsBodyHTML;

        // A port of 0 counts as unset.
        if (iSMTPPort == 0)
        {
          m_nlog.Warn("No SMTP port was provided. Try with default 25");
          iSMTPPort = 25;
        }

        SmtpClient MailClient = new SmtpClient(strSMTPHost, iSMTPPort);
        MailClient.EnableSsl = bSSL;
        // SendTimeout is in milliseconds; with no stored setting this is 300000.
        MailClient.Timeout = SendTimeout;
        // A null password means the process's default credentials are used; an empty password
        // still sets explicit credentials. Mono has no default credentials (its setter throws
        // NotImplementedException): there the mail goes without a login.
        if (strSMTPPassword == null)
        {
          try { MailClient.UseDefaultCredentials = true; }
          catch (NotImplementedException) { }
        }
        else
        {
          // With no user name, the sender's address is used as the login name.
          if (strSMTPUsername == null)
            MailClient.Credentials = new NetworkCredential(MailFrom.Address, strSMTPPassword);
          else
            MailClient.Credentials = new NetworkCredential(strSMTPUsername, strSMTPPassword);
        }

        m_nlog.Info("Sending email To: {0}, From = {1} Subject: {2}", strToAddress, strFromAddress, strSubject);

        // The stream must stay open until Send has read it, so sending happens inside the using
        // block.
        if (attachment != null)
        {
          using (MemoryStream stream = new MemoryStream(attachment.RawData))
          {
            Message.Attachments.Add(new System.Net.Mail.Attachment(stream, attachment.Filename, attachment.MimeType));
            // Only one attachment is ever added, so index 0 is the one just created; its file name
            // is encoded as UTF-8.
            Message.Attachments[0].NameEncoding = System.Text.Encoding.UTF8;


            if (OnMessageSend != null)
            {
              // Every handler must return true for the send to go ahead; && stops calling the rest
              // once one returns false. A false result returns before Send and OnMessageSent, and
              // finally still disposes the message.
              bool cancel = true;
              foreach (MailEventHandler handler in OnMessageSend.GetInvocationList())
                cancel = cancel && handler(MailClient, Message);

              if (!cancel)
                return;
            }

            MailClient.Send(Message); //can throw an exception
          }
        }
        else
        {
          // Same veto as in the attachment branch.
          if (OnMessageSend != null)
          {
            bool cancel = true;
            foreach (MailEventHandler handler in OnMessageSend.GetInvocationList())
              cancel = cancel && handler(MailClient, Message);

            if (!cancel)
              return;
          }
          MailClient.Send(Message); //can throw an exception
        }

        // Runs only after Send succeeds; its return value is ignored, and an exception from a
        // handler is still caught below and wrapped.
        if (OnMessageSent != null)
          OnMessageSent(MailClient, Message);

        m_nlog.Info("Email sent");
      }
      catch (Exception exMail)
      {
        // Any failure inside the try, including one from an event handler, is logged and rethrown
        // as MailException with the original as inner exception.
        m_nlog.ErrorException(string.Format("Error sending email. To: {0} Subject: {1}", strToAddress, strSubject), exMail);
        throw new MailException(exMail.Message, exMail);
      }
      finally
      {
        // Cleanup errors are swallowed so they cannot replace the MailException or the normal
        // return.
        try
        {
          //Dispose can throw without Attachment being loaded
          if (Message != null)
          {
            /// http://msdn.microsoft.com/en-us/library/system.net.mail.message.attachments#if_you_manually_create_an_item_you_must_dispose_of_it_
            if (Message.Attachments != null)
            {
              foreach (Attachment a in Message.Attachments)
                a.Dispose();
            }
            Message.Dispose();
          }
        }
        catch
        {
          // ignored
        }
      }
    }

    public static void SendMail(string strToAddress, string strSubject, string strMessageBody,
      bool bIsBodyHTML, SMTPSettings smtpSettings)
    {
      // No attachment is sent; a port of 0 in the settings still becomes 25 in the full overload.
      SendMail(smtpSettings.Sender, strToAddress, strSubject, strMessageBody, smtpSettings.SMTPUsername,
        smtpSettings.SMTPPassword, smtpSettings.SMTPHostname, smtpSettings.SMTPPort,
        smtpSettings.SSL, bIsBodyHTML);
    }

    /// <summary>
    /// Clears any existing event listesners for OnMessageSend and OnMessageSent
    /// Should only be used in the unittests for cleanup
    /// </summary>
    public static void ClearEventListeners()
    {
      // Assigning null inside the declaring class removes every handler of each event at once.
      OnMessageSend = null;
      OnMessageSent = null;
    }

    internal static int SendTimeout
    {
      get
      {
        // The unlocked test skips locking once loaded; the second test under the lock stops a
        // thread that waited on it from loading again.
        if (!m_iSendTimeout.HasValue)
        {
          using (TimedLock.Lock(m_oSettingsLock, "SMTP SendTimeoutSettings"))
          {
            if (!m_iSendTimeout.HasValue)
            {
              var settings = Directory.SettingsManager.GetSiteSettings();

              var sendTimeout = settings.GetValue(SettingsKeys.MAIL_SMTP_SENDTIMEOUT);
              // Only an int value is used; any other type, a missing value or 0 leaves the
              // 300-second default. A stored 60 gives 60000 ms.
              if (sendTimeout is int)
                m_iSendTimeout = Convert.ToInt32(sendTimeout);

              if (m_iSendTimeout.HasValue == false || m_iSendTimeout == 0)
                m_iSendTimeout = 300; //Default value to 5 minutes if not specified
            }
          }
        }

        // SmtpClient.Timeout expects milliseconds, so seconds are multiplied by 1000.
        return m_iSendTimeout.Value * 1000;
      }
    }

    [Obsolete("Method obsolete. Mail templates of this kind no longer supported")]
    public static void SendMail(string strTo, NameValueCollection keyValuesPair, MailTemplates mtTemplate, SMTPSettings smtpSettings)
    {
        string strHTML = m_getHtmlString(mtTemplate);
        // Values are HTML-encoded first so characters such as < and & show as text in the body; a
        // null collection makes Parse throw ArgumentException.
        strHTML = TemplateParser.Parse(strHTML, m_htmlEncodeValues(keyValuesPair));

        string strSubject = null;
        // Only the two invite templates get a subject; for others it stays null and the full
        // SendMail turns it into an empty subject.
        switch (mtTemplate)
        {
          case MailTemplates.InviteNew:
            strSubject = keyValuesPair["UsernameInviter"] + " has invited you to tracking-portal.example!";
            break;
          case MailTemplates.InviteReminder:
            strSubject = keyValuesPair["UsernameInviter"] + " has invited you to tracking-portal.example!";
            break;

          default:
            break;
        }

        SendMail(strTo, strSubject, strHTML, true, smtpSettings);
    }

    /// <summary>
    /// Returns null for null input, which Parse rejects. The indexer joins a key's values with
    /// commas, so a key with two values yields one encoded entry.
    /// </summary>
    private static NameValueCollection m_htmlEncodeValues(NameValueCollection values)
    {
      if (values == null)
        return null;

      NameValueCollection encoded = new NameValueCollection();
      foreach (string strKey in values.AllKeys)
        encoded.Add(strKey, WebUtility.HtmlEncode(values[strKey]));

      return encoded;
    }

    [Obsolete("Method obsolete. Mail templates of this kind no longer supported")]
    static string m_getHtmlString(MailTemplates mtTemplate)
    {
      // The appSettings value is appended directly to the base directory; PasswordRecover appends
      // nothing.
      string strPath = AppDomain.CurrentDomain.BaseDirectory;
      switch (mtTemplate)
      {
        case MailTemplates.InviteNew:
          strPath += ConfigurationManager.AppSettings["InviteNewTemplate"];
          break;

        case MailTemplates.InviteReminder:
          strPath += ConfigurationManager.AppSettings["InviteReminderTemplate"];
          break;

        default:
          break;
      }

      StringBuilder strBuild = new StringBuilder();

      // Only DirectoryNotFoundException and FileLoadException become TemplateNotFoundException;
      // other I/O errors, such as a missing file, propagate unchanged.
      try
      {
        using (FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read))
        using (StreamReader sr = new StreamReader(fs))
          strBuild.Append(sr.ReadToEnd());
      }
      catch (DirectoryNotFoundException e)
      {
        m_nlog.ErrorException(e.Message, e);
        throw new TemplateNotFoundException("Invalid path to template " + mtTemplate.ToString() + "Path: " + strPath);
      }
      catch (FileLoadException e)
      {
        m_nlog.ErrorException(e.Message, e);
        throw new TemplateNotFoundException("Template " + mtTemplate.ToString() + " was not found in path: " + strPath);
      }

      return strBuild.ToString();
    }
  }
}
