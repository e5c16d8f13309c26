using NLog;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Command to check if there is any legacy sms provider.
  /// </summary>
  [Loadable (Installable = true, Description = "Returns the name of the active legacy provider.")]
  public class CheckLegacySmsProvidersCmdExe : SystemCmd
  {
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    public CheckLegacySmsProvidersCmdExe ()
    {
    }

    #region ICommand Implementation

    //This command is not used as an transaction.
    public override void Begin ()
    {
    }

    //We do not need to process any sentence now.
    protected override void DoProcessSentence (Sentence sentence)
    {
    }

    //This command is not used as an transaction.
    public override void Rollback ()
    {
    }

    public override void Commit ()
    {
      try
      {
        //Get the application and check
        var nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton ();
        // If there is no active legacy provider, the reply carries an empty string rather than a
        // name.
        QueuedMessageProvider legacyProvider = nsa.ProviderManager.GetActiveLegacySmsProvider ();

        //Set the return value.
        FRRET ret = new FRRET (null, this.FRCMD.Command, new string[]{legacyProvider == null ? string.Empty : legacyProvider.Name});
        NmeaConnection.WelmeRelToProtocol (ret.ToSentence ());
      }
      catch (System.Exception x)
      {
        m_nlog.ErrorException (x.GetType ().ToString (), x);
        // The error is logged here and then rethrown as a GateCmdException, so the caller sees the
        // message and the inner exception.
        throw new GateCmdException (x.Message, x);
      }
    }

    public override string Name
    {
      get { return "_CheckLegacySmsProviders"; }
    }

    public override string Namespace
    {
      get { return "WelmeRel"; }
    }

    #endregion
  
  }
}
