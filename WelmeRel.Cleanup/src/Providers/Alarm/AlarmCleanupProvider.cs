/*
 * Two cleanup providers work on one application's event data up to the cutoff PeriodDateTime, and
 * both return at once when ApplicationID is 0. The alarm provider reads every open event, then
 * closes those whose bounding box ends before the cutoff, recording the system user as the closer.
 * The event provider deletes old events rule by rule. It narrows date-info IDs and then event IDs
 * into fixed-size segments, so each DELETE carries a bounded IN list. Each provider reports
 * progress as 0 of 1 at the start and 1 of 1 with a count at the end.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using NLog;

namespace WelmeRel.Cleanup.Providers.Alarm
{
  [Loadable( Description="Alarm cleanup provider.", Installable = false )]
  public class AlarmCleanupProvider : CleanupProvider
  {
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();

    public override string Name
    {
      get { return "Close Alarms"; }
    }

    public override TimeSpanSpec TimeSpan
    {
      get { return TimeSpanSpec.DaysAndMonths; }
    }

    protected override void DoExecute()
    {
      if( ApplicationID == 0 )
      {
        return;
      }
      UpdateProgress( 0, 1, String.Format( "Closing Alarms in {0} until {1}", Application.Name, PeriodDateTime.ToShortDateString() ) );

      SystemUser systemUser = new SystemUser();
      int iAlarmsClosed = 0;

      // The open events are copied into a list first, so the whole result is read before any event
      // is written back.
      foreach( EventBag e in new List<EventBag>( m_getNewAlarms() ) )
      {
        // Only alarms whose last time is strictly before the cutoff are closed; one ending exactly
        // at PeriodDateTime stays open.
        if( e.BoundingBox.MaxTime < PeriodDateTime )
        {
          EventWriter ewr = new EventWriter();
          // Each alarm is reloaded through an EventWriter by its long ID, so the change and the
          // Update call go through the writer rather than the bag that was read.
          ewr.LoadByLongID( e.LongID );
          ewr.Closed           = true;
          ewr.ClosedByUserID  = systemUser.ID;
          ewr.Update();
          iAlarmsClosed++;
        }
      }
      UpdateProgress( 1, 1, String.Format( "Closed {0} Alarms until {1} in {2}", iAlarmsClosed, PeriodDateTime.ToShortDateString(), Application.Name ) );
    }

    private IEnumerable<EventBag> m_getNewAlarms()
    {
      foreach( var eb in new EventReader().GetOpenEvents( ApplicationID, null, DateTime.MinValue, 0, -1 ) )
      {
        yield return eb;
      }
    }
  }

  [Loadable( Description="Alarm cleanup provider.", Installable = false )]
  public class EventCleanupProvider : CleanupProvider
  {
		/// <summary>
		/// DATE_INFO_SEGMENT_SIZE bounds how many date-info IDs go into one event-ID lookup;
		/// EVENT_SEGMENT_SIZE bounds how many event IDs go into one set of DELETE statements.
		/// </summary>
		private static readonly int DATE_INFO_SEGMENT_SIZE = 500;
		private static readonly int EVENT_SEGMENT_SIZE = 5000;

    public override string Name
    {
      get { return "Event Data"; }
    }

    public override TimeSpanSpec TimeSpan
    {
      get { return TimeSpanSpec.Long; }
    }

    protected override void DoExecute()
    {
      if( ApplicationID == 0 )
      {
        return;
      }
      UpdateProgress( 0, 1, String.Format( "Deleting Events in {0} until {1}", Application.Name, PeriodDateTime.ToShortDateString() ) );
      int iEventsDeleted = 0;

      // Fetch all event rules for this application
			List<int> lstEventRuleIDs = new List<int>( new EventCleanupReader().GetEventRules( ApplicationID ) );

      // Delete events for each rule separately
			WelmeRel.Online.Event.DAO.EventWriterDAOSQL evtwriterdao = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventWriterDAO();
      foreach( int iEventRuleID in lstEventRuleIDs )
      {
        int iEventsDeletedTemp = 0;

        // Delete all events in segments
				int iDateInfoCheckLower = 0;
				List<int> lstDateInfoIDs = new List<int>( new EventCleanupReader().GetDateInfo( iEventRuleID, PeriodDateTime ) );
				while( iDateInfoCheckLower < lstDateInfoIDs.Count )
				{
					// Segment example: 1200 date-info IDs give ranges of 500, 500 and 200. The
					// lower bound advances by the count actually taken, so the loop ends exactly
					// at Count.
					List<int> lstDateInfoIDCheck = lstDateInfoIDs.GetRange( iDateInfoCheckLower, Math.Min( DATE_INFO_SEGMENT_SIZE, lstDateInfoIDs.Count - iDateInfoCheckLower ) );
					iDateInfoCheckLower += lstDateInfoIDCheck.Count;

					int iEventCheckLower = 0;
					List<long> lstEventIDs = new List<long>( new EventCleanupReader().GetEventIDInDateInfo( lstDateInfoIDCheck ) );
					while( iEventCheckLower < lstEventIDs.Count )
					{
						List<long> lstEventIDsCheck = lstEventIDs.GetRange( iEventCheckLower, Math.Min( EVENT_SEGMENT_SIZE, lstEventIDs.Count - iEventCheckLower ) );
						iEventCheckLower += lstEventIDsCheck.Count;

						string strIDs = DAOBase.BuildWhereInSQLString( lstEventIDsCheck );
						if( !String.IsNullOrEmpty( strIDs ) )
						{
							// This must run before the event_info_map rows are removed, because it
							// joins through them. The NOT EXISTS keeps date-info rows that are
							// still mapped to an event outside this segment.
							evtwriterdao.ExecuteNonQuery( "DELETE i FROM event_date_info i JOIN event_info_map m ON i.event_date_info_id = m.event_info_id WHERE m.event_id IN " + strIDs
								+ " AND NOT EXISTS (SELECT 1 FROM event_info_map m2 WHERE m2.event_info_id = i.event_date_info_id AND m2.event_id NOT IN " + strIDs + ")" );
							evtwriterdao.ExecuteNonQuery( "DELETE FROM event_info_map WHERE event_id IN " + strIDs );
							evtwriterdao.ExecuteNonQuery( "DELETE FROM event_argument_value WHERE event_id IN " + strIDs );
							// Only rows removed from the event table itself are counted; the
							// earlier deletes clear the dependent rows first.
							iEventsDeletedTemp += evtwriterdao.ExecuteNonQuery( "DELETE FROM event WHERE event_id IN " + strIDs );
						}
					}
				}
				// Per-rule progress stays at 0 of 1; only the final call reports completion.
				UpdateProgress( 0, 1, String.Format( "Deleted {0} events for rule {1}", iEventsDeletedTemp, iEventRuleID ) );
        iEventsDeleted += iEventsDeletedTemp;
      }
      UpdateProgress( 1, 1, String.Format( "Deleted {0} events until {1} in {2}", iEventsDeleted, PeriodDateTime.ToShortDateString(), Application.Name ) );
    }
  }
}
