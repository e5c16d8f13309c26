using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Command class that handles deleting an email routing provider for the specified Provider
  /// ID.
  /// </summary>
  [Loadable (Installable = true, Description = "Deletes an email route provider")]
  public class DeleteEmailRouteProviderCmdExe : SystemCmd
  {
    public DeleteEmailRouteProviderCmdExe ()
    {
    }

    public override void Begin ()
    {
      this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
    }

    protected override void DoProcessSentence (Sentence sentence)
    {
    }

    public override void Rollback ()
    {
    }

    /// <summary>
    /// This method commits the command for deleting the specified provider.
    /// </summary>
    public override void Commit ()
    {
      int iProviderID = 0;
      var nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton ();
      using (AutoTransaction transaction = new AutoTransaction ())
      {
        iProviderID = int.Parse (this.FRCMD.GetParameter (0));

        //This will remove the provider from runtime
        nsa.ProviderManager.UnregisterProvider (iProviderID);
        // Remove the provider from the DB
        EmailRouteProvider prov = BOItem.CreateBoItem ("message_provider", "msg_prov_id", iProviderID) as EmailRouteProvider;
        // The cast returns null when the ID does not belong to an EmailRouteProvider, and then
        // this call throws.
        prov.Remove ();
        prov.Update ();

        base.Commit ();
        transaction.Commit ();
      }

    }

    public override string Name
    {
      get { return "_DeleteEmailRouteProvider"; }
    }

    public override string Namespace
    {
      get { return "WelmeRel"; }
    }

  }
}
