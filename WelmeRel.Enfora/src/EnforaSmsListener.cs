using WelmeRel.Online;
using WelmeRel.Online.Net.Sms;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Reflection;

namespace WelmeRel.Enfora
{
    /// <summary>
    /// Listen for SMS:es from Enfora protocol devices
    /// </summary>
    [Loadable(Installable = true, Description = "Enfora Protocol over SMS")]
    public class EnforaSmsListener : SmsListener
    {
        /// <summary>
        /// Create a new session
        /// </summary>
        /// <returns></returns>
        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new EnforaSmsConnection(msisdn);
        }

        /// <summary>
        /// Verify Enfora protocol installation
        /// </summary>
        protected override void OnStart()
        {
            // A protocol built with a null connection has no parser and serves only to install the
            // protocol.
            EnforaProtocol ep = new EnforaProtocol(null);
            ep.InstallProtocol();
            // The protocol is installed before the base listener starts.
            base.OnStart();
        }

        /// <summary>
        /// Install the loadable
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            // Default enabled
            Enabled = true;
            // Enabled is set before the base installation runs, so the loadable is installed
            // enabled.
            base.Install(typeInfo);
        }

        /// <summary>
        /// Protocol id
        /// </summary>
        public override string ProtocolID
        {
            get { return "Enfora"; }
        }
    }
}
