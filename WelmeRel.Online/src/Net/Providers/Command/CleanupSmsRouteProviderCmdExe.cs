using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using NLog;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Handles the Junk/Cleanup command for SMS Route provder.
  /// </summary>
  [Loadable (Installable = true, Description = "Cleans up all the messages in the queue and removes provider.")]
  public class CleanupSmsRouteProviderCmdExe : OutgoingSystemCmd
  {
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    public CleanupSmsRouteProviderCmdExe ()
    {
    }

    /// <summary>
    /// Total steps for the command
    /// </summary>
    const int TOTAL_STEPS = 1;
    /// <summary>
    /// This command is not used as an transaction.
    /// </summary>
    public override void Begin ()
    {
    }

    /// <summary>
    /// We do not need to process any sentence now.
    /// </summary>
    /// <param name="sentence"></param>
    protected override void DoProcessSentence (Sentence sentence)
    {
    }

    /// <summary>
    /// This command is not used as an transaction.
    /// </summary>
    public override void Rollback ()
    {
    }

    /// <summary>
    /// Start removing unprocessed messages and provider.
    /// </summary>
    public override void Commit ()
    {
      int iProviderID = 0;
      var nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton ();

      try
      {
        using (AutoTransaction transaction = new AutoTransaction ())
        {
          // If we get here things are OK
          UpdateProgress (0, TOTAL_STEPS, "Cleanup provider started");
          DoFlushProgress ();

          // The provider ID is the first command parameter. A value that is not an integer throws
          // inside the transaction, so nothing is committed.
          iProviderID = int.Parse (this.FRCMD.GetParameter (0));

          // 1. Get the Provider with the same id
          SmsRouteProvider provider = BOItem.CreateBoItem ("message_provider", "msg_prov_id", iProviderID) as SmsRouteProvider;
          // Only providers already marked Deleted are cleaned up. For any other ID the command
          // just reports completion without changing anything.
          if (provider != null && provider.Deleted)
          {
            // 2. clean up message in queue
            if (provider != null && provider.ID > 0)
            {
              // Queued messages are removed before the provider row, all inside the same
              // transaction.
              provider.RemoveItemsInQueue ();
            }

            provider.Remove ();
            provider.Update ();
          }

          // Let's report progress as it has been updated
          UpdateProgress (TOTAL_STEPS, TOTAL_STEPS, "Cleanup provider completed");
          DoFlushProgress ();

          // Both base.Commit and the transaction commit run only after the removal succeeds. An
          // exception before them discards the whole transaction.
          base.Commit ();
          transaction.Commit ();
        }
      }
      catch (System.Exception x)
      {
        m_nlog.ErrorException (x.GetType ().ToString (), x);
        throw;
      }
    }

    public override string Name
    {
      get { return "_CleanupSmsRouteProvider"; }
    }

    public override string Namespace
    {
      get { return "WelmeRel"; }
    }

    public override QueueExecuteMode QueueExecuteMode
    {
      get { return QueueExecuteMode.ForceAsync; }
    }

    /// <summary>
    /// Does not support ACK
    /// </summary>
    public override bool RequiresAck
    {
      get { return false; }
    }
  }
}
