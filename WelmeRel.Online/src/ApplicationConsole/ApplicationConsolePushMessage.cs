/*
 * A serializable, read-only record of one console message raised during a script run. It captures
 * the acting user from the current session when it is built, and its route decides which sessions
 * receive it. It renders itself as a pipe-separated line, which ConsoleLogStore also uses for
 * filter matching.
 */
using System;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.ApplicationConsole
{
  [SerializeAttribute]
  public class ApplicationConsolePushMessage : IPushMessage
  {
    /// <summary>
    /// Set from DateTime.UtcNow.Ticks by ScriptRoundTrip; unlike the other values, ID carries no
    /// serialize attribute.
    /// </summary>
    private long _id;
    private long _scriptRoundTripID;
    private string _strScriptType;
    private string _strScriptName;
    private string _strScriptAppName;
    private int _iApplicationID;
    private string _strUsername;
    private string _strMessage;
    private string _strStatus;
    private DateTime _dtTimestamp;

    public ApplicationConsolePushMessage(long id, long iScriptRoundTripID, string strScriptType, string strScriptName, string strScriptAppName, int iApplicationID, string strMessage, string strStatus, DateTime dtTimestamp)
    {
      _id = id;
      _scriptRoundTripID = iScriptRoundTripID;
      _strScriptType = strScriptType;
      _strScriptName = strScriptName;
      _strScriptAppName = strScriptAppName;
      _iApplicationID = iApplicationID;
      Session session = null;
      // With no current session, Username stays null; when the session is impersonating, the real
      // user behind the impersonation is recorded.
      if (Session.TryGetCurrentSession(out session))
      {
        User user = session.IsImpersonated ? session.UnimpersonatedUser : session.User;
        _strUsername = user.Name;
      }
      _strMessage = strMessage;
      _strStatus = strStatus;
      _dtTimestamp = dtTimestamp;
    }

    public long ID
    {
      get { return _id; }
    }

    [SerializeAttribute]
    public long ScriptRoundTripID
    {
      get { return _scriptRoundTripID; }
    }

    [SerializeAttribute]
    public string ScriptType
    {
      get { return _strScriptType; }
    }

    [SerializeAttribute]
    public string ScriptName
    {
      // Qualifies the script with its app name when one is given: app "Sales" and script "Init"
      // give "Sales.Init", while an empty app name gives just "Init".
      get { return String.IsNullOrEmpty(_strScriptAppName) ? _strScriptName : _strScriptAppName + '.' + _strScriptName; }
    }

    [SerializeAttribute]
    public int ApplicationID
    {
      get { return _iApplicationID; }
    }

    [SerializeAttribute]
    public string Username
    {
      get { return _strUsername; }
    }

    [SerializeAttribute]
    public string Message
    {
      get { return _strMessage; }
    }

    [SerializeAttribute]
    public string Status
    {
      get { return _strStatus; }
    }

    [SerializeAttribute]
    public DateTime Timestamp
    {
      get { return _dtTimestamp; }
    }

    #region IPushMessage Members

    public Route Route
    {
      // Delivered only to sessions on the same application that hold the _EditScriptApp privilege,
      // the same check GetMessageList applies.
      get { return Route.CreateCustomRoute((message, session) => session.ApplicationID == ApplicationID && session.CheckApplicationPrivilege("_EditScriptApp")); }
    }

    #endregion

    ///<summary>Returns a string representation of this object.</summary>
    public override string ToString()
    {
      Session session = null;
      DateTime dtLocal = Timestamp;
      // Without a current session, the stored timestamp is shown unconverted.
      if (Session.TryGetCurrentSession(out session))
        dtLocal = session.Locale.TimeZone.ToLocalTime(Timestamp);
      // Short date and long time follow the current culture's formats. The filter in
      // ConsoleLogStore searches this whole string, so a filter can match the date, script type,
      // name, round-trip ID or username as well as the message text.
      return dtLocal.ToString("d") + " " + dtLocal.ToString("T") + '|' + ScriptType + '|' + ScriptName + '|' + ScriptRoundTripID + '|' + Username + '|' + Message;
    }

  }
}
