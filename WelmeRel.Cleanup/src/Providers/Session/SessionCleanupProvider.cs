/*
 * Removes expired sessions and then old queued commands across the site, in batches of COMMIT_SIZE
 * with a short pause between batches. It reports three progress steps and logs each total.
 */
using System;
using System.Threading;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Cleanup.Providers.Session
{
  [Loadable( Description="Session cleanup provider.", Installable = false )]
  public class SessionCleanupProvider : CleanupProvider
  {
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    private static readonly int COMMIT_SIZE   = 250;
    private static readonly int COMMIT_SLEEP  = 10 ;

    public override string Name
    {
      get { return "Sessions"; }
    }

    public override bool SiteOnly
    {
      get { return true; }
    }

    protected override void DoExecute()
    {
      int iTotalDeleted = 0;

      UpdateProgress( 1, 3, String.Format( "Deleting sessions older than {0}", PeriodDateTime.ToShortDateString() ) );

      int iSessionsDeleted;
      // A full batch means rows may remain, so the loop repeats until the first short batch. For
      // 600 rows the calls return 250, 250 and 100, and the 100 is added after the loop; for
      // exactly 500 rows a last call returns 0.
      while( ( iSessionsDeleted = SessionWriter.RemoveSessionsByPeriod( PeriodDateTime, COMMIT_SIZE ) ) == COMMIT_SIZE )
      {
        iTotalDeleted += iSessionsDeleted;
        // COMMIT_SLEEP is a pause in milliseconds between batches.
        Thread.Sleep( COMMIT_SLEEP );
      }
      iTotalDeleted += iSessionsDeleted;

      m_nlog.Info( "Deleted {0} sessions.", iTotalDeleted );

      UpdateProgress( 2, 3, String.Format( "Deleting commands older than {0}", PeriodDateTime.ToShortDateString() ) );

      iTotalDeleted = 0;

      int iCommandsDeleted;
      while( ( iCommandsDeleted = SessionWriter.RemoveCommandsByPeriod( PeriodDateTime, COMMIT_SIZE ) ) == COMMIT_SIZE )
      {
        iTotalDeleted += iCommandsDeleted;
        Thread.Sleep( COMMIT_SLEEP );
      }
      iTotalDeleted += iCommandsDeleted;

      UpdateProgress( 3, 3, String.Format( "Session data deleted until {0}", PeriodDateTime.ToShortDateString() ) );

      m_nlog.Info( "Deleted {0} commands.", iTotalDeleted );
    }
  }
}
