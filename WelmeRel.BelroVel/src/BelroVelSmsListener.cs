using Privitix.Reflection;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.BelroVel
{
    [Loadable(Installable = true, Description = "BelroVel Protocol over SMS")]
    public class BelroVelSmsListener : SmsListener
    {
        public override SmsConnection CreateSmsConnection(Privitix.Message.MSISDN msisdn)
        {
            return new BelroVelSmsConnection(msisdn);
        }

        protected override void OnStart()
        {
            // Built without a connection, only to install the protocol before the listener starts.
            BelroVelProtocol prot = new BelroVelProtocol(null);
            prot.InstallProtocol();
            base.OnStart();
        }

        public override void Install(LoadableType typeInfo)
        {
            // Set first, so Enabled is already true when base.Install runs.
            base.Enabled = true;

            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "BelroVel"; }
        }
    }
}
