using Privitix.Message;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.DAO;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Service listening for connections from Sanav Hummingbird GPRS algo units 
    /// over the mobile telephone network's SMS protocol.
    /// </summary>
    [Loadable(Installable=true, Description="Sanav Protocol over SMS")]
	public class SanavSmsListener: SmsListener
	{
        /// <summary>
        /// Create a connection.
        /// </summary>
        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new SanavSmsConnection(msisdn);
        }

        /// <summary>
        /// Called when listener starts.
        /// </summary>
        protected override void OnStart()
        {
            // A protocol without a connection is used only to register the protocol when the
            // service starts.
            SanavProtocol protocol = new SanavProtocol(null);
            protocol.InstallProtocol();
            
            base.OnStart();
        }

        /// <summary>
        /// Install this listener.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {           
            // This writes the default transport, tcp, into the Sanav settings namespace.
            SiteSettings settings = new SiteSettings();
            settings.LoadByNamespace("Sanav");
            // The SMS listener sets the default transport to tcp, not sms.
            settings.SetValue("Transport", "tcp", "Default transport for Sanav tcp, udp or sms");
            settings.Update();
            
            Enabled = true;

            base.Install(typeInfo);
        }
        /// <summary>
        /// The protocol ID.
        /// </summary>
        public override string ProtocolID{
            get{
                return "Sanav";
            }
        }
	}
}
