/*
 * Installable SMS listener for Concox. It creates a ConcoxSmsConnection per phone number and
 * installs the protocol definition on start, before the base listener starts.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Concox
{
    [LoadableAttribute(Installable = true, Description = "Concox Protocol over SMS")]
    public class ConcoxSmsListener : SmsListener
    {
        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new ConcoxSmsConnection(msisdn);
        }

        protected override void OnStart()
        {
            //Protocol may not initialized yet, create a textual protocol to initialize
            ConcoxProtocol protocol = new ConcoxProtocol(null);
            protocol.InstallProtocol();
            base.OnStart();
        }

        #region Setup & Settings
        public override void Install(LoadableType typeInfo)
        {
            // Set before base install so the listener is registered as enabled.
            this.Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "Concox";
            }
        }
        #endregion
    }
}
