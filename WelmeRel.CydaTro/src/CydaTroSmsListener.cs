  /*
   * Loadable SMS listener for CydaTro units. It creates a CydaTroSmsConnection for each phone
   * number and installs the protocol when it starts. On install it writes the default CydaTro site
   * settings and enables itself.
   */
  using Privitix.Message;
  using Privitix.Reflection;
  using Privitix.Directory;
  using WelmeRel.Online.Net.Sms;
  using WelmeRel.Online.Net;
  using WelmeRel.Online.Message;
  using WelmeRel.Online.Directory;

  namespace WelmeRel.CydaTro
  {
    [Loadable(Installable = true, Description = "IntelliTrac (CydaTro) Protocol over SMS")]
    public class CydaTroSmsListener : SmsListener
    {
      public override SmsConnection CreateSmsConnection(MSISDN msisdn)
      {
        return new CydaTroSmsConnection(msisdn);
      }

      protected override void OnStart()
      {
        // The protocol instance is built without a connection, just to call InstallProtocol before
        // the base listener starts.
        CydaTroProtocol stp = new CydaTroProtocol(null);
        stp.InstallProtocol();

        base.OnStart();
      }

      public override void Install(LoadableType typeInfo)
      {
        //Create a node in site settings which are used when pooling connections
        SiteSettings siteSettings = new SiteSettings();
        siteSettings.LoadByNamespace("CydaTro");
        // These defaults are written under the CydaTro namespace and saved by Update; the Format
        // default is the binary format.
        siteSettings.SetValue("SyncInterval", 120, "Sync interval in seconds to keep GPRS connection alive. Zero to turn off. Default set to 120 seconds.");
        siteSettings.SetValue("Transport", "tcp", "Default transport for IntelliTrac");
        siteSettings.SetValue("GprsRoaming", true, "If GPRS roaming is allowed or not. Set to false - 0 - to disable GPRS when roaming");
        siteSettings.SetValue("Format", (int)CydaTroParser.CydaTroFormat.Binary, "Binary = 1, Ascii = 0");
        siteSettings.Update();

        Enabled = true;

        base.Install(typeInfo);
      }

      public override string ProtocolID
      {
        get
        {
          return "CydaTro";
        }
      }
    }
  }
