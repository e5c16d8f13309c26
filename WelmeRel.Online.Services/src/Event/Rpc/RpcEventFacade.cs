/*
 * Binds the event facade to a session ID fixed at construction, which GetSession then uses. Adds
 * an open-events call served from OpenUIEventsStore's cached push messages instead of the paged
 * readers. The same user-level and rule-read filters apply, and the output is capped at
 * MAXOPENEVENTS entries.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional;
using Privitix.Functional.Linq;
using Privitix.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Event.Push;
using WelmeRel.Online.Services.Event.ViewBags;

namespace WelmeRel.Online.Services.Event.Rpc
{
  public class RpcEventFacade : EventFacade
  {
    public int m_iSessionID;
    public RpcEventFacade(
      int iSessionID)
    {
      m_iSessionID = iSessionID;
    }

    /// <summary>
    /// Supplies the session ID given to the constructor, so every call on this instance uses that
    /// session.
    /// </summary>
    protected override int GetSessionID
    {
      get
      {
        return m_iSessionID;
      }
    }

    public List<EventPushMessageBag> GetOpenEvents(
      int iApplicationID, int[] users)
    {
      var session = GetSession(iApplicationID);
      session.AssertApplicationPrivileges("_ReadGateEvent");

      List<EventPushMessageBag> ems = OpenUIEventsStore.GetSingleton().GetCachedOpenEvents(iApplicationID, users.ToList());

      // Apply application security; only expression evaluators in the given application is allowed
      var result = new List<EventPushMessageBag>();
      foreach (var msg in session.FilterUserLevelDataAccess(ems, e2 => e2.UserID))
      {
        if (session.CheckApplicationPrivilege("_ReadEventRule", msg.ExpressionEvaluatorID))
        {
          result.Add(msg);
        }

        // The cap is checked after each message, so at most 5000 messages are returned. Cached
        // messages past that point are not examined.
        if (result.Count >= MAXOPENEVENTS) break;
      }
      return result;
    }

    private static readonly int MAXOPENEVENTS = 5000;
  }
}
