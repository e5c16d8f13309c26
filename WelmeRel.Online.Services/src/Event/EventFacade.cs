/*
 * Exposes event queries and actions for one application as service calls. Each public method first
 * gets the session for the application ID and checks a privilege, then reads through EventReader,
 * EventBufferedReader or other reader classes. Most event reads narrow the rows in two steps: the
 * session's user-level data filter, then a per-row "_ReadEventRule" check on the event's
 * ExpressionEvaluatorID. Paged reads wrap the kept events in an EventQueryResult, together with an
 * end-of-stream flag and their arguments grouped by _getEventArguments. CloseEvents and
 * RunEventScript change or test data instead of only reading it.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Functional.Linq;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;
using Privitix.Serialization;
using WelmeRel;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using WelmeRel.Online.Command;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Message;
using WelmeRel.Online.Event.Command;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Event.Push;
using WelmeRel.Online.Notification.Script;

// Our modules
using Privitix.Web.Services;

namespace WelmeRel.Online.Services.Event
{
  using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
  /// <summary>
  /// Low level description of EventService.
  /// </summary>
  public abstract class EventFacade : ServiceFacadeBase
  {
    #region Public methods

    /// <summary>
    /// Keeps only rules the caller may read. The count check runs after each rule is considered, so
    /// the loop stops once more than iCount rules were collected (for iCount 10, up to 11 rules).
    /// </summary>
    public SerializationWrapper GetRules(int iApplicationID, int iCount)
    {
      var session = GetSession(iApplicationID);

      var reader = new EventExpressionEvaluatorReader();
      var result = new List<EventExpressionEvaluatorBag>();
      foreach (var r in reader.GetByApplicationWithPresenterValues(iApplicationID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", r.ID)) result.Add(r);
        if (result.Count > iCount) break;
      }
      return new SerializationWrapper(result, "result");
    }

    /// <summary>
    /// EOS is judged on the unfiltered reader rows in tmp, not on the kept events. With iCount 50,
    /// if the reader returns 50 rows and the filters keep 20, EOS is false and the caller should
    /// ask for the next page. With iCount 0 or less, EOS is always true.
    /// </summary>
    public WelmeRel.Online.Services.Event.ViewBag.EventQueryResult GetOpenEvents(int iApplicationID, int[] users, DateTime since, int iIndex, int iCount)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      EventReader reader = new EventReader();
      List<EventBag> events = new List<EventBag>(); 

      List<EventBag> tmp = new List<EventBag>(reader.GetOpenEvents(iApplicationID, users, since, iIndex, iCount, false));
      
      foreach (var e in session.FilterUserLevelDataAccess(tmp, e2 => e2.UserID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
        {
          events.Add(e);
        }
      }
      // Arguments are fetched only for events that passed both filters, so hidden events never
      // leak their arguments.
      var arguments = _getEventArguments(events.ConvertAll(p => p.LongID).ToArray());

      return new ViewBag.EventQueryResult(0, events, (iCount <= 0 || tmp.Count < iCount), arguments);
    }

    /// <summary>
    /// Same filtering and EOS rule as GetOpenEvents, but paging is driven by an event ID watermark
    /// instead of a date.
    /// </summary>
    public WelmeRel.Online.Services.Event.ViewBag.EventQueryResult GetOpenEventsChunk(
      int iApplicationID, int[] users, long lIDWatermark, int iIndex, int iCount)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      EventReader reader = new EventReader();
      List<EventBag> events = new List<EventBag>();

      List<EventBag> tmp = new List<EventBag>(
        reader.GetOpenEvents(iApplicationID, users, lIDWatermark, iIndex, iCount));

      foreach (var e in session.FilterUserLevelDataAccess(tmp, e2 => e2.UserID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
        {
          events.Add(e);
        }
      }
      var arguments = _getEventArguments(events.ConvertAll(p => p.LongID).ToArray());

      // The next watermark comes from the last row the reader returned, before filtering. Rows
      // dropped by the filters still move it forward, and it is 0 when the reader returned
      // nothing.
      var lNextIDWatermark = tmp.Count > 0 ? tmp[tmp.Count-1].LongID : 0;
      var r = new ViewBag.EventQueryResult(0, events, (iCount <= 0 || tmp.Count < iCount), arguments);
      r.NextIDWatermark = lNextIDWatermark;
      return r;
    }

    public WelmeRel.Online.Services.Event.ViewBag.EventQueryResult GetEvents(int iApplicationID, int iHandleID, int[] users, int[] rules, DateTime date, int iIndex, int iCount)
    {
      ViewBag.EventQueryResult ret = null;
      DateTime dtStartTime = DateTime.UtcNow;
      try
      {
        var session = GetSession(iApplicationID);
        session.AssertApplicationPrivileges("_ReadGateEvent");
        EventBufferedReader reader = new EventBufferedReader();
        List<EventBag> events = new List<EventBag>();

        // iHandleID is passed by ref, so the reader may replace it. The updated value goes back to
        // the caller in the result for use on the next call.
        List<EventBag> tmp = reader.GetEvents(iApplicationID, ref iHandleID, date, rules, users, iIndex, iCount);

        foreach (var e in session.FilterUserLevelDataAccess(tmp, e2 => e2.UserID))
        {
          if (session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
          {
            events.Add(e);
          }
        }
        var arguments = _getEventArguments(events.ConvertAll(p => p.LongID).ToArray());

        ret = new ViewBag.EventQueryResult(iHandleID, events, (iCount <= 0 || tmp.Count < iCount), arguments);
      }
      catch (Exception e)
      {
        // Logs the exception type and details, then rethrows the original exception unchanged.
        m_nlog.ErrorException(e.GetType().ToString(), e);
        throw;
      }
      finally
      {
        // ret stays null when an exception was thrown, so timing is logged only for calls that
        // succeeded.
        if (ret != null)
        {
          var spent = (DateTime.UtcNow - dtStartTime).TotalMilliseconds;
          m_nlog.Info("GetEvents({0},{1},{2}) => {3} eos={4} in {5}", date.ToShortDateString(), iIndex, iCount, ret.Events.Count, ret.EOS, spent);
        }
      }
      return ret;
    }

    [Obsolete("2016-02-01")]
    public IEnumerable<EventBag> GetUpdatedEvents(int iApplicationID, int[] users, DateTime dtUTC)
    {
      // Do not return events that has already been in the past.
      dtUTC = new DateTime(Math.Max((DateTime.UtcNow.AddHours(-24)).Ticks, dtUTC.Ticks), DateTimeKind.Utc);

      // This is an iterator method, so the session lookup and privilege assertion run only when
      // enumeration starts, not when the method is called.
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      EventReader reader = new EventReader();
      foreach (var e in session.FilterUserLevelDataAccess(
                 reader.GetUpdatedEvents(iApplicationID, users, dtUTC, false), 
                 e2 => e2.UserID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
        {
          yield return e;
        }
      }
    }

    public IEnumerable<EventArgument> GetArguments(int iApplicationID, long[] events)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      // The empty case returns only after the privilege check, so an unauthorized caller still
      // gets an error.
      if (events.Length == 0) return new EventArgument[0];
      EventReader reader = new EventReader();
      List<long> accessible = new List<long>();
      foreach (var e in session.FilterUserLevelDataAccess(reader.GetEvents(events).ToList(), e2 => e2.UserID))
      {
        // Event IDs belonging to another application are also dropped silently, because the IDs
        // come from the caller.
        if (e.ApplicationID == iApplicationID && session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
        {
          accessible.Add(e.LongID);
        }
      }
      return reader.GetArguments(accessible.ToArray());
    }

    public IEnumerable<ArgumentInfo> GetArgumentInfo(int iApplicationID, int[] rules)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      return new EventReader().GetArgumentInfo(rules);
    }

    public DateTime GetNearbyDate(
      int             iApplicationID,
      DateTime        date,
      int[]           users,
      int[]           rules,
      string          direction)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      // Enum.Parse is case-sensitive and throws ArgumentException for a name that isn't an enum
      // member.
      EventReader.SearchDirection dir = (EventReader.SearchDirection)
        Enum.Parse(typeof(EventReader.SearchDirection), direction);
      return new EventReader().GetNearbyDate(iApplicationID, date, users, rules, dir);
    }    
    
    /// <summary>
    /// Needs "_EditGateEvent". Only events passing the user-level filter and the rule check are
    /// closed, and any other IDs are ignored. Returns the count taken from the response.
    /// </summary>
    public long CloseEvents(int iApplicationID, long[] arrEventIDs)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_EditGateEvent");
      EventReader reader = new EventReader();
      List<EventBag> events = new List<EventBag>();
      foreach (var e in session.FilterUserLevelDataAccess(reader.GetEvents(arrEventIDs).ToList(), e2 => e2.UserID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", e.ExpressionEvaluatorID))
        {
          events.Add(e);
        }
      }
      long[] arrAccessibleEventIDs = events.ConvertAll(p => p.LongID).ToArray();
      GenericCmd resp;
      if (GateApplication.IsService)
      {
        // Builds the distinct user IDs of the closed events, to name in the clear command.
        List<int> userIDs = events.ConvertAll<int>(delegate(EventBag p) { return p.UserID; });
        userIDs.Sort();
        // The list is sorted, so duplicates sit side by side. RemoveAt(i--) makes the same index
        // be checked again. For example, [3,5,5,5,7] becomes [3,5,7].
        for (int i = 1; i < userIDs.Count; i++)
        {
          if (userIDs[i-1] == userIDs[i])
          {
            userIDs.RemoveAt(i--);
          }
        }
       
        // The close is written and committed before the clear command is sent.
        using (AutoTransaction tr = new AutoTransaction())
        {
          EventWriter.Close(
            arrAccessibleEventIDs,
            Session.CurrentSession.UserID);
          tr.Commit();
        }
        var cmd = new ClearEventExpressionEvaluatorsCmdBuilder(userIDs);
        WelmeRelClientDirect.Execute(cmd, out resp);
      }
      else
      {
        // Outside service mode, the accessible IDs are forwarded in a close command instead of
        // written here.
        WelmeRelClientTrust.Execute(
          new CloseEventCmdBuilder(iApplicationID, arrAccessibleEventIDs),
          out resp);
      }
      // The closed count is read from the response's first parameter. In service mode that
      // response comes from the clear command.
      long lClosed = Convert.ToInt64(resp.GetParameter(0));
      return lClosed;
    }

    public IEnumerable<ViewBags.EventRuleBag> GetRuleList(int iApplicationID)
    {
      var session = GetSession(iApplicationID);
      // Needs "_EditEventRule" and returns every rule of the application, with no per-rule read
      // check.
      session.AssertApplicationPrivileges("_EditEventRule");
      EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();

      List<EventExpressionEvaluator> eventRules = new List<EventExpressionEvaluator>(
        reader.GetByApplication(iApplicationID));
      var infos = eventRules.ConvertAll(
        eventRule => new ViewBags.EventRuleBag(
                       eventRule.ID,
                       eventRule.Name,
                       eventRule.Description,
                       eventRule.ShouldRunLive(-1)
                     ));
      return infos;
    }

    public IEnumerable<ScriptNotifierBag> GetScriptNotifierInfo(int iApplicationID, int[] rules)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");
      var reader = new ScriptNotifierReader();
      return reader.GetScriptNotifierInfo(rules);
    }

    public SerializationWrapper RunEventScript(
      int iApplicationID, 
      string strScript, 
      int[] arrParameterFieldIds, 
      string[] arrParameterValues, 
      string strState,
      string strTrackPoint,
      string strUsername,
      double dDistance)
    {
      //! Verify access rights
      Session s = GetSession(iApplicationID);
      // Checks are done in this order: privilege, duplicate output fields, empty script, script
      // length, then the user lookup. Any failure throws before the script runs.
      if (!s.CheckApplicationPrivilege("_EditScriptExpression"))
      {
        throw new AuthorizationException(
         "You have insufficient rights to perform this operation",
         AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
      }

      //! Verify that there are no duplicate output fields
      List<int> outputFields = new List<int>();
      // For example, field IDs [4,7,4] throw when the second 4 is reached.
      foreach(int id in arrParameterFieldIds)
      {
        if (outputFields.Contains(id))
        {          
          string s2 = "Same output field cannot be used multiple times.";
          throw new DirectoryException(s2, s2);
        }
        outputFields.Add(id);
      }

      //! Verify that there is a script
      if (strScript == null || strScript.Trim() == "")
      {
        string s2 = "Script cannot be empty.";
        throw new DirectoryException(s2, s2);
      }
      // The limit is read from site settings, with 1500 passed as the default value.
      int maxlen = (int)SettingsManager.GetSiteSettings().GetValue("EventScriptMaxLength", typeof(SiteSettings).FullName, typeof(int), 1500);
      if (strScript.Length > maxlen)
      {
        string s2 = "Script is too long. Character limit: "+maxlen.ToString();
        throw new DirectoryException(s2, s2);
      }

      //! Output record
      var reader = MessageFieldReader.GetReader();
      List<GateMessageRecord> recs = new List<GateMessageRecord>();
      // arrParameterValues is indexed in parallel with arrParameterFieldIds, so it must be at
      // least as long. Field IDs with no matching message field are skipped.
      for(int i=0; i < arrParameterFieldIds.Length; i++)
      {
        MessageField? mfield = reader.FindMessageField(arrParameterFieldIds[i]);
        if (mfield != null)
        {
          GateMessageRecord rec = null;
          // Boolean values go through bool.Parse. Double values use the invariant culture, so
          // "1.5" parses but "1,5" does not. Other types keep the raw string. Parse failures throw
          // before the try block.
          if (mfield.Value.FieldType.FullName == "System.Boolean")
            rec = GateMessageRecord.NewRecord(mfield.Value, bool.Parse(arrParameterValues[i]));
          else if (mfield.Value.FieldType.FullName == "System.Double")
            rec = GateMessageRecord.NewRecord(mfield.Value, double.Parse(arrParameterValues[i], CultureInfo.InvariantCulture));
          else
            rec = GateMessageRecord.NewRecord(mfield.Value, arrParameterValues[i]);
          recs.Add(rec);
        }
      }

      //! Parse track point
      TrackPoint t = ScriptHelper.ParseTrackPointJson(strTrackPoint);

      //! Find the user
      s.AssertApplicationPrivileges("_ReadUsers");
      GateUser resource = null;
      resource = new GateUser();
      resource.LoadByUsername(strUsername);

      // A user outside the application and a user the caller can't access both throw the same
      // message, so the caller can't tell the two cases apart.
      if (!s.Application.IsInApplication(resource.ID))
        throw new UserNotFoundException("The user was not found.");

      if (!s.CheckUserLevelAccess(resource.ID))
        throw new UserNotFoundException("The user was not found.");

      //! Build a virtual gate message
      GateMessage gm = new GateMessage(
        t, recs.ToArray(), t.UTC, resource.ID, 0);

      //! Build a virtual rule
      ScriptExpression expr = new ScriptExpression();
      expr.Script = strScript;

      //! Run the evaluator
      EditorScriptLogger el = new EditorScriptLogger();
      var eval = new EventScriptEvaluator();
      eval.SetScriptLogger(el);
      try
      {
        // Runs the script against the virtual message and rule, with the given state and distance,
        // and logs output through the editor logger.
        bool bRet = eval.TestRun(gm, expr, strState, iApplicationID, resource, dDistance);

        return new EventScriptRunResult(el, bRet, eval.TestState, eval.TestDistance).Serialize();
      }
      catch (Exception ex)
      {
        // An exception thrown by the run is returned inside the result, together with the log and
        // test state, instead of being thrown.
        return new EventScriptRunResult(el, ex, eval.TestState, eval.TestDistance).Serialize();
      }
    }

    #endregion
    
    #region Private methods       
    /// <summary>
    /// Groups arguments by EventID into lists. Events with no arguments get no key, so callers must
    /// expect missing entries.
    /// </summary>
    private Dictionary<long, List<EventArgument>> _getEventArguments(long[] arrEventIDs)
    {
      IEnumerable<EventArgument> arguments = new EventReader().GetArguments(arrEventIDs);
      Dictionary<long, List<EventArgument>> eventArguments = new Dictionary<long, List<EventArgument>>();

      foreach (EventArgument argument in arguments)
      {
        if (!eventArguments.ContainsKey(argument.EventID)) eventArguments[argument.EventID] = new List<EventArgument>();
        eventArguments[argument.EventID].Add(argument);
      }

      return eventArguments;
    }
    #endregion

    /// <summary>
    /// One shared logger for the class, used by GetEvents for its error and timing entries.
    /// </summary>
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
  }
}
