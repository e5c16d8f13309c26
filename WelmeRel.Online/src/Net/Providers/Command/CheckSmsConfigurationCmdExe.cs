using NLog;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Command to check Sms configuration.
  /// </summary>
  [Loadable (Installable = true, Description = "Returns true if sms configuration is done.")]
  public class CheckSmsConfigurationCmdExe : SystemCmd
  {
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    public CheckSmsConfigurationCmdExe ()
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

        //Get the sms configuration result
        bool isSmsOk = nsa.ProviderManager.IsSmsProviderConfigured ();

        //Set the return value.
        FRRET ret = new FRRET (null, this.FRCMD.Command, new string[]{FRVAL.ToField (isSmsOk)});
        NmeaConnection.WelmeRelToProtocol (ret.ToSentence ());
      }
      catch (System.Exception x)
      {
        m_nlog.ErrorException (x.GetType ().ToString (), x);
        throw new GateCmdException (x.Message, x);
      }
    }

    public override string Name
    {
      get { return "_CheckSmsConfiguration"; }
    }

    public override string Namespace
    {
      get { return "WelmeRel"; }
    }

    #endregion
  
  }
}
