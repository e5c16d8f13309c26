/*
 * Deletes one application's track data, latest gate records and accumulator data older than
 * PeriodDateTime. It first lets extenders attach to its two events, then loads the application's
 * users, their tracks ending before the cutoff sorted oldest first, and the accumulators those
 * users own. Latest gate records are cleared per user. Each track is then deleted unless
 * OnApproveDelete vetoes it, OnDeleteCompleted fires, and accumulator data is removed in batches.
 * Progress counts tracks plus accumulators, not users.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WelmeRel.Tracks;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Message;
using NLog;

namespace WelmeRel.Cleanup.Providers.TrackData
{
  [Loadable( Description="Track data cleanup provider.", Installable = false )]
  public class TrackDataCleanupProvider : CleanupProvider, IExtensible
  {
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    private static readonly int COMMIT_SIZE   = 250;
    private static readonly int COMMIT_SLEEP  = 10 ;

    public event ExtenderHandler<bool, TrackInfoBag> OnApproveDelete        ;
    public event ExtenderHandler                     OnDeleteCompleted       ;

    public override string Name
    {
      get { return "Track data"; }
    }

    protected override void DoExecute()
    {
      // Let extenders register before getting data.
      Extender.Extend( this );

      GateUserReader gateUserReader = new GateUserReader();
      var lstUsers = new List<GateUserBag>( gateUserReader.GetGateUserByApplication( ApplicationID ) );
      // These user IDs drive both the track query and the accumulator filter below.
      var lstUserIDs = lstUsers.ConvertAll( gu => gu.Id );

      TrackReader tReader = new TrackReader();
      List<TrackInfoBag> lstTrackInfos = new List<TrackInfoBag>( tReader.GetTrackInfoByPeriod( lstUserIDs, PeriodDateTime ) );
      // Sorting by start time deletes the oldest tracks first and keeps the progress messages in
      // date order.
      lstTrackInfos.Sort( ( x, y ) => x.BoundingBox.MinTime.CompareTo( y.BoundingBox.MinTime ) );

      AccumulatorReader accReader = new AccumulatorReader();
      List<Online.Accumulator.Accumulator> lstAccumulators = new List<Online.Accumulator.Accumulator>( accReader.GetAll() )
        .FindAll( acc => lstUserIDs.IndexOf( acc.UserID ) >= 0 );

      int iNumItems  = lstTrackInfos.Count + lstAccumulators.Count;
      int iItemCount = 0;

      foreach( GateUserBag gu in lstUsers )
      {
        UpdateProgress( iItemCount, iNumItems,
          String.Format( "Deleting outdated latest records for {0}@{1}", gu.Username, Application.Name ) );
        m_CleanupGateRecordLatest( gu.Id );
      }

      foreach( TrackInfoBag tiBag in lstTrackInfos )
      {
        string strUser = null;
        foreach( GateUserBag gu in lstUsers )
        {
          if( gu.Id == tiBag.OwnerId )
          {
            strUser = gu.Username;
            break;
          }
        }
        // With no subscriber, every track is deleted; with several subscribers, the multicast
        // delegate returns only the last handler's answer. A vetoed track still advances the
        // counter, so progress reaches the total.
        if( OnApproveDelete == null || OnApproveDelete( tiBag ) )
        {
          UpdateProgress( iItemCount, iNumItems,
            String.Format( "Deleting track data for {0}@{1} at {2}", strUser, Application.Name, tiBag.BoundingBox.MinTime.ToShortDateString() ) );

          TrackInfo ti = new TrackInfo();
          ti.LoadByID( tiBag.ID );
          // Track data is cleaned before the TrackInfo row itself is removed and saved.
          WelmeRel.Tracks.TrackDataWriter.CleanupTrackInfo( ti );
          ti.Remove();
          ti.Update();
          iItemCount++;
        }
        else
        {
          UpdateProgress( iItemCount, iNumItems,
            String.Format( "Deleting track data for {0}@{1} at {2}", strUser, Application.Name, tiBag.BoundingBox.MinTime.ToShortDateString() ) );
          iItemCount++;
        }
      }

      // This fires after all tracks are handled and before any accumulator is touched.
      if( OnDeleteCompleted != null )
        OnDeleteCompleted();

      foreach( Online.Accumulator.Accumulator acc in lstAccumulators )
      {
        string strUser = null;
        foreach( GateUserBag gu in lstUsers )
        {
          if( gu.Id == acc.UserID )
          {
            strUser = gu.Username;
            break;
          }
        }

        UpdateProgress( iItemCount, iNumItems,
          String.Format( "Deleting {1} accumulator data for {0}", strUser, acc.Type.Name ) );
        m_CleanupAccumulatorData( acc );
        iItemCount++;
      }

      UpdateProgress( iNumItems, iNumItems, String.Format( "Track and accumulator data deleted until {0} in {1} !", PeriodDateTime.ToShortDateString(), Application.Name ) );

      m_nlog.Info( "AppID {1} Deleted {0} tracks and {2} accumulators.", lstTrackInfos.Count, ApplicationID, lstAccumulators.Count );
    }

    private void m_CleanupGateRecordLatest( int iUserID )
    {
      WelmeRel.Online.Message.GateMessageRecordLatestWriter.RemoveGateRecordLatestByPeriod( iUserID, DateTime.MinValue, PeriodDateTime );
    }

    private void m_CleanupAccumulatorData( Online.Accumulator.Accumulator acc )
    {
      AccumulatorInfoReader accInfoReader = new AccumulatorInfoReader();
      foreach( var accInfo in accInfoReader.Get( acc.ID, DateTime.MinValue, PeriodDateTime ) )
      {
        // Only infos ending strictly before the cutoff are cleared; others returned for the range
        // are left as they are.
        if( accInfo.MaxTimestamp < PeriodDateTime )
        {
          // Batches repeat while a full COMMIT_SIZE comes back, with a short pause between them.
          while( acc.RemoveAccumulatorDataByInfo( accInfo.ID, COMMIT_SIZE ) == COMMIT_SIZE )
          {
            Thread.Sleep( COMMIT_SLEEP );
          }

          AccumulatorDataReader accDataReader = new AccumulatorDataReader();
          // The info row is removed only when no data rows remain for it; it is reloaded first so
          // that Remove and Update act on its stored state.
          if( accDataReader.GetCountByAccumulatorInfo( accInfo.ID ) == 0 )
          {
            accInfo.LoadByID( accInfo.ID );
            accInfo.Remove();
            accInfo.Update();
          }
        }
      }
    }
  }
}
