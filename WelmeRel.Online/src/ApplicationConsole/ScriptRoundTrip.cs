/*
 * Marks a script execution on the current thread and routes its console output. Creating one makes
 * it the thread's current round trip and remembers the previous one, and disposing it restores
 * that previous one, so nested using blocks form a per-thread stack. AddMessage stamps a message
 * with the round trip's details and stores it, then pushes it to subscribers only if the store
 * kept it.
 */
using System;
using System.Threading;
using WelmeRel.Online.Net.Http.Push;
using Privitix.Serialization;

namespace WelmeRel.Online.ApplicationConsole
{
  [SerializeAttribute]
  public class ScriptRoundTrip : IDisposable
  {
    private long _scriptRoundTripID;
    private string _strScriptType;
    private string _strScriptName;
    private string _strScriptAppName;
    private int _iApplicationID = 0;

    /// <summary>
    /// ThreadStatic, so each thread sees its own current round trip, and Dispose must run on the
    /// thread that created the instance.
    /// </summary>
    [ThreadStatic] private static ScriptRoundTrip _instance = null;
    private ScriptRoundTrip _parentInstance = null;
    private static long _iRoundTripCounter = 0;

    public ScriptRoundTrip(string strScriptType, string strScriptName, string strScriptAppName, int iApplicationID)
    {
      _parentInstance = _instance;
      _instance = this;
      // The interlocked increment gives every round trip a process-wide unique ID, starting at 1.
      _scriptRoundTripID = Interlocked.Increment(ref _iRoundTripCounter);
      _strScriptType = strScriptType;
      _strScriptName = strScriptName;
      _strScriptAppName = strScriptAppName;
      _iApplicationID = iApplicationID;
    }

    public static ScriptRoundTrip Current
    {
      get { return _instance; }
    }

    public void AddMessage(object message, string status)
    {
      // Formatting through "{0}" turns a null message into an empty string.
      string strMessage = String.Format("{0}", message);
      var pm = new ApplicationConsolePushMessage(DateTime.UtcNow.Ticks, ScriptRoundTripID, ScriptType, ScriptName,
        ScriptAppName, ApplicationID, strMessage, status, DateTime.UtcNow);

      var bMessageAdded = ConsoleLogStore.GetInstance().AddMessage(pm);
      if (bMessageAdded)
      {        
        var applicationConsoleMessagePushPublisher = MessagePublisherRepository.GetPublisher<ApplicationConsoleMessagePushPublisher>();
        applicationConsoleMessagePushPublisher.PushApplicationConsoleMessage(pm);
      }
    }

    public long ScriptRoundTripID
    {
      get { return _scriptRoundTripID; }
    }

    public string ScriptType
    {
      get { return _strScriptType; }
    }

    public string ScriptName
    {
      get { return _strScriptName; }
    }

    public string ScriptAppName
    {
      get { return _strScriptAppName; }
    }

    public int ApplicationID
    {
      get { return _iApplicationID; }
    }

    public void Dispose()
    {
      _instance = _parentInstance;
    }
  }
}
