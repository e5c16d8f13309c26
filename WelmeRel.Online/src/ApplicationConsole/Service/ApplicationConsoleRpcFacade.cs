/*
 * Server-side operations behind the console's RPC calls, each resolving the caller's session for
 * the given application. They read the message list, export supplied rows as a CSV stream, and
 * read or change the per-application message cap and filter. Reading messages requires the
 * _EditScriptApp privilege, while the settings calls go through ApplicationSettingAuthorize;
 * failures throw AuthorizationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web.Services;

namespace WelmeRel.Online.ApplicationConsole.Service
{
  using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

  public class ApplicationConsoleRpcFacade : ServiceFacadeBase
  {
    /// <summary>
    /// Session ID handed in by the RPC service and returned through GetSessionID, so the base class
    /// can resolve sessions.
    /// </summary>
    public int m_iSessionID = 0;

    public ApplicationConsoleRpcFacade(int iSessionID)
    {
      m_iSessionID = iSessionID;
    }

    protected override int GetSessionID
    {
      get { return m_iSessionID; }
    }

    public List<ApplicationConsolePushMessage> GetMessageList(int iApplicationID)
    {
      var session = GetSession(iApplicationID);
      if (!session.CheckApplicationPrivilege("_EditScriptApp"))
      {
        throw new AuthorizationException("You have insufficient rights to perform this operation",
          AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
      }
      // Returns a copy of the stored messages, so messages added later do not change the caller's
      // list.
      return ConsoleLogStore.GetInstance().GetMessages(iApplicationID);
    }

    public string ExportApplicationConsole(int appId, Stream stream, string[][] csvArr)
    {
      var session = GetSession(appId);
      // The date is the server's local time, rendered in the session locale's short date format.
      string strDate = session.Locale.LocalizeDateTime("SHORT_DATE", DateTime.Now);
      ApplicationConsoleCSVExporter csvExporter = new ApplicationConsoleCSVExporter();
      csvExporter.ExportApplicationConsole(appId, stream, csvArr);

      // Returns a suggested download name of the form application_console_<date>.csv; the CSV
      // content itself has already been written to the stream.
      return String.Format("{0}_{1}.{2}", "application_console", strDate, "csv");
    }

    public ConsoleLogStore.Settings GetApplicationConsoleSettings(int iApplicationID)
    {
      var session = GetSession(iApplicationID);
      var settingsAuthorize = new ApplicationSettingAuthorize(iApplicationID, true);
      if (!settingsAuthorize.Authorize(session))
        throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
      return ConsoleLogStore.GetInstance().GetSettings(iApplicationID);
    }

    [SerializeAttribute]
    public class SettingsBag
    {
      [SerializeAttribute]
      public string LogOnlyContaining { get; set; }

      [SerializeAttribute]
      public int MaxMessages { get; set; }
    }

    public ConsoleLogStore.Settings SetApplicationConsoleSettings(int iApplicationID, string strLogOnlyContaining, int iMaxMessages)
    {
      var session = GetSession(iApplicationID);
      var settingsAuthorize = new ApplicationSettingAuthorize(iApplicationID, true);
      if (!settingsAuthorize.Authorize(session))
        throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

      // Trimming turns a whitespace-only filter into an empty one, which disables filtering; a cap
      // of zero or less is rejected by the store with an exception.
      strLogOnlyContaining = strLogOnlyContaining.Trim();
      return ConsoleLogStore.GetInstance().UpdateSettings(iApplicationID,
        new ConsoleLogStore.Settings
        {
          LogOnlyContaining = strLogOnlyContaining,
          MaxMessages = iMaxMessages
        });
    }
  }
}
