/*
 * Plugin entry point for LanmeRa over SMS: it creates a LanmeRaSmsConnection for each phone
 * number, registers the protocol on start and seeds the LanmeRa site settings on install.
 */
using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net;

namespace WelmeRel.LanmeRa
{
    [LoadableAttribute(Installable = true, Description = "LanmeRa Protocol over SMS")]
    public class LanmeRaSmsListener : SmsListener
    {
        public LanmeRaSmsListener()
        {
        }

        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new LanmeRaSmsConnection(msisdn);
        }

        protected override void OnStart()
        {
            // A protocol instance with no connection is created only to run InstallProtocol before
            // the base listener starts.
            LanmeRaProtocol protocol = new LanmeRaProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
            // Loads the LanmeRa namespace so the SetValue calls and Update write into it;
            // ReportMode defaults to 0.
            settings.LoadByNamespace("LanmeRa");
            // Default settings are stored under the LanmeRa namespace before the base install
            // runs.
            settings.SetValue("DevicePassword", "xxxxx", "Device password");
            settings.SetValue("ReportMode", 0, "Report mode; 0=GPRS with SMS backup, 1=Force GPRS, 2=Force SMS");
            settings.Update();

            Enabled = true;

            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "LanmeRa";
            }
        }
    }
}
