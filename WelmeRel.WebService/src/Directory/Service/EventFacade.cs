/*
 * Serves event reads and event closing for one application; each method first gets a session for
 * the application id and asserts an application-level privilege. Read paths fetch event bags from
 * EventReader or EventBufferedReader, pass them through the session's user-level access filter
 * keyed on UserID, then keep only events whose rule (ExpressionEvaluatorID) passes the
 * "_ReadEventRule" check. Paged reads return an EventQueryResult whose end-of-stream flag comes
 * from the unfiltered row count, so filtering never ends paging early. Closing events bypasses the
 * readers and sends a command to a server over a trusted TCP client.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using WelmeRel.Directory.Service.view;
using WelmeRel.Online.Event;
using WelmeRel.Online.Event.Command;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Serialization;
using Privitix.Web.Services;
using Privitix.Configuration;
using NLog;

namespace WelmeRel.Directory.Service
{
  public abstract class EventFacade : ServiceFacadeBase
  {
    /// <summary>
    /// Shared by all instances; only GetEvents logs, recording failures and timing.
    /// </summary>
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Gets all event rules for a specific application
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="iCount"></param>
    /// <returns></returns>
    public SerializationWrapper GetRules( int iApplicationID, int iCount )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );

      EventExpressionEvaluatorReader eoQuery = new EventExpressionEvaluatorReader();
      List<EventExpressionEvaluatorBag> lstResult = new List<EventExpressionEvaluatorBag>();

      // Each rule is checked on its own, so rules the session cannot read are dropped without
      // failing the call.
      foreach ( EventExpressionEvaluatorBag oEventExpEval in eoQuery.GetByApplicationWithPresenterValues( iApplicationID ) )
      {
        if ( session.CheckApplicationPrivilege( "_ReadEventRule", oEventExpEval.ID ) )
        {
          lstResult.Add( oEventExpEval );
        }
        // The check runs after every rule, accepted or not, and stops once the list holds more
        // than iCount; with iCount 5 the loop ends after the sixth accepted rule.
        if ( lstResult.Count > iCount )
          break;
      }

      return new SerializationWrapper( lstResult, "result" );
    }


    /// <summary>
    /// Get unclosed events in the application
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="users">Empty collection or no collection includes all users user</param>
    /// <param name="since"></param>
    /// <param name="iIndex"></param>
    /// <param name="iCount"></param>
    /// <returns></returns>
    public EventQueryResult GetOpenEvents( int iApplicationID, int[] users, DateTime since, int iIndex, int iCount )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );

      EventReader reader = new EventReader();
      List<EventBag> lstResult = new List<EventBag>();

      // Copied into a list so its Count reflects what the reader returned before any filtering.
      List<EventBag> lstOpenEvents = new List<EventBag>( reader.GetOpenEvents( iApplicationID, users, since, iIndex, iCount, false ) );
      foreach ( EventBag eEventBag in session.FilterUserLevelDataAccess( lstOpenEvents, ee => ee.UserID ) )
      {
        if ( session.CheckApplicationPrivilege( "_ReadEventRule", eEventBag.ExpressionEvaluatorID ) )
        {
          lstResult.Add( eEventBag );
        }
      }
      // End of stream is true when there is no limit (iCount <= 0) or the reader returned fewer
      // rows than asked. For example, iCount 50 with 50 rows read and 10 filtered out gives 40
      // results but EOS false, so the caller keeps paging.
      return new EventQueryResult( 0, lstResult, ( iCount <= 0 || lstOpenEvents.Count < iCount ) );

    }

    /// <summary>
    /// Get unclosed events in the application
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="users">Empty collection or no collection includes all users user</param>
    /// <param name="lIDWatermark"></param>
    /// <param name="iIndex"></param>
    /// <param name="iCount"></param>
    /// <returns></returns>
    public EventQueryResult GetOpenEventsChunk( int iApplicationID, int[] users, long lIDWatermark, int iIndex, int iCount )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );

      EventReader reader = new EventReader();
      List<EventBag> lstResult = new List<EventBag>();

      List<EventBag> lstOpenEvents = new List<EventBag>( reader.GetOpenEvents( iApplicationID, users, lIDWatermark, iIndex, iCount ) );
      foreach ( EventBag eEventBag in session.FilterUserLevelDataAccess( lstOpenEvents, ee => ee.UserID ) )
      {
        if ( session.CheckApplicationPrivilege( "_ReadEventRule", eEventBag.ExpressionEvaluatorID ) )
        {
          lstResult.Add( eEventBag );
        }
      }

	  // Taken from the last unfiltered row, so the next chunk resumes past it even if that row was
	  // filtered out; 0 when the reader returned nothing.
	  long lNewIDWatermark = lstOpenEvents.Count > 0 ? lstOpenEvents[ lstOpenEvents.Count - 1 ].LongID : 0;

      return new EventQueryResult( 0, lstResult, ( iCount <= 0 || lstOpenEvents.Count < iCount ) )
	  {
		NextIDWatermark = lNewIDWatermark
	  };
    }

    /// <summary>
    /// Gets events for a specific date
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="iHandleID">Handle identifier to use for continuing result set</param>
    /// <param name="users">Empty collection or no collection includes all users user</param>
    /// <param name="rules"></param>
    /// <param name="date"></param>
    /// <param name="iIndex"></param>
    /// <param name="iCount">Number of results (0-all)</param>
    /// <returns></returns>
    public EventQueryResult GetEvents( int iApplicationID, int iHandleID, int[] users, int[] rules, DateTime date, int iIndex, int iCount )
    {
      EventQueryResult result = null;
      DateTime dtStart = DateTime.UtcNow;
      try
      {
        Privitix.Directory.Session session = GetSession( iApplicationID );
        session.AssertApplicationPrivileges( "_ReadGateEvent" );

        EventBufferedReader reader = new EventBufferedReader();
        List<EventBag> lstResult = new List<EventBag>();

        // iHandleID is passed by ref and may be replaced by the reader; that updated value goes
        // into the result so the caller can continue the same result set.
        List<EventBag> lstEvents = reader.GetEvents( iApplicationID, ref iHandleID, date, rules, users, iIndex, iCount );
        foreach ( EventBag ee in session.FilterUserLevelDataAccess( lstEvents, ee => ee.UserID ) )
        {
          if ( session.CheckApplicationPrivilege( "_ReadEventRule", ee.ExpressionEvaluatorID ) )
          {
            lstResult.Add( ee );
          }
        }
        result = new EventQueryResult( iHandleID, lstResult, ( iCount <= 0 || lstEvents.Count < iCount ) );
      }
      catch ( Exception ex )
      {
        // Logs the exception type and details, then rethrows with the original stack trace intact.
        m_nlog.ErrorException( ex.GetType().ToString(), ex );
        throw;
      }
      finally
      {
        // result stays null when an exception was thrown, so timing is logged only for successful
        // calls.
        if ( result != null )
        {
          double totalMilliseconds = ( DateTime.UtcNow - dtStart ).TotalMilliseconds;
          m_nlog.Info( "GetEvents({0},{1},{2}) => {3} eos={4} in {5}", date.ToShortDateString(), iIndex, iCount, result.Events.Count, result.EOS, totalMilliseconds );
        }
      }

      return result;
    }
    /// <summary>
    /// Gets events updated after a specific date
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="users">Empty collection or no collection includes all users user</param>
    /// <param name="dtUTC"></param>
    /// <returns></returns>
    public IEnumerable<EventBag> GetUpdatedEvents( int iApplicationID, int[] users, DateTime dtUTC )
    {
      // Clamps the start time to no earlier than 24 hours ago: a request from two days back
      // becomes now minus 24 hours, while one from an hour ago is kept. The result is marked as
      // UTC.
      dtUTC = new DateTime( Math.Max( ( DateTime.UtcNow - TimeSpan.FromHours( 24 ) ).Ticks, dtUTC.Ticks ), DateTimeKind.Utc );

      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );
      // Because this method is an iterator, the session lookup, privilege assertion and reader
      // query run only when the caller starts enumerating, not when the method is called.
      foreach ( var ee in session.FilterUserLevelDataAccess( new EventReader().GetUpdatedEvents( iApplicationID, users, dtUTC, false ), ee => ee.UserID ) )
      {
        if ( session.CheckApplicationPrivilege( "_ReadEventRule", ee.ExpressionEvaluatorID ) )
          yield return ee;
      }
    }

    public IEnumerable<EventArgument> GetArguments( int iApplicationID, long[] events )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );

      EventReader reader = new EventReader();
      List<long> accessible = new List<long>();
      // With no ids, the reader lookup is skipped and GetArguments is called with an empty array.
      if ( events.Length > 0 )
      {
        foreach ( EventBag ee in session.FilterUserLevelDataAccess( reader.GetEvents( events ), ee => ee.UserID ) )
        {
          // The application id check keeps events from other applications out, even when the
          // caller supplies their ids directly.
          if ( ee.ApplicationID == iApplicationID && session.CheckApplicationPrivilege( "_ReadEventRule", ee.ExpressionEvaluatorID ) )
            accessible.Add( ee.LongID );
        }
      }
      return reader.GetArguments( accessible.ToArray() );
    }

    public IEnumerable<ArgumentInfo> GetArgumentInfo( int iApplicationID, int[] rules )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );
      EventReader reader = new EventReader();
      // Only the application-level privilege is asserted here; the rule ids go to the reader as
      // given.
      return reader.GetArgumentInfo( rules );
    }

    public DateTime GetNearbyDate( int iApplicationID, DateTime date, int[] users, int[] rules, string direction )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );

      // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
      // SearchDirection member; numeric strings are also accepted.
      EventReader.SearchDirection enumDirection = (EventReader.SearchDirection)Enum.Parse( typeof( EventReader.SearchDirection ), direction );

      EventReader reader = new EventReader();
      return reader.GetNearbyDate( iApplicationID, date, users, rules, enumDirection );
    }

    public long CloseEvents( int iApplicationID, long[] arrEventIDs )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      // Closing needs the edit privilege, not the read privilege the other methods assert.
      session.AssertApplicationPrivileges( "_EditGateEvent" );
      
      WelmeRel.Online.Net.Tcp.WelmeRelClientTrust apiClient = new WelmeRel.Online.Net.Tcp.WelmeRelClientTrust();
      // The connection is opened for this single command and closed right after the reply.
      apiClient.ConnectTrusted();
      var cmd = apiClient.CmdToServer( 
        new CloseEventCmdBuilder( iApplicationID, arrEventIDs ) );
      apiClient.Disconnect();
      // The first reply parameter is converted to a long and returned as the result of the close.
      return Convert.ToInt64(cmd.GetParameter(0));
    }


    public IEnumerable<WelmeRel.Online.Notification.Script.ScriptNotifierBag> GetScriptNotifierInfo( int iApplicationID, int[] rules )
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      session.AssertApplicationPrivileges( "_ReadGateEvent" );
      WelmeRel.Online.Notification.Script.ScriptNotifierReader reader = new WelmeRel.Online.Notification.Script.ScriptNotifierReader();
      // Like GetArgumentInfo, this asserts only the application-level read privilege before
      // passing the rule ids to the reader.
      return reader.GetScriptNotifierInfo( rules );
    }
  }
}
