using WelmeRel.Online.Net.Udp;
using Privitix.Reflection;

using System.Net.Sockets;

using NLog;

namespace WelmeRel.ZalmeNex
{
    /// <summary>
    /// UDP listener for ZalmeNex; it shares port 2020 with the TCP listener, using the other
    /// transport.
    /// </summary>
    [LoadableAttribute(Installable = true, Description = "ZalmeNex Protocol over UDP")]
    public class ZalmeNexUdpListener : UdpNmeaListener
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string ProtocolID
        {
            get
            {
                return "ZalmeNex";
            }
        }

		// Start the listener
        protected override void OnStart()
        {
            // Registers the protocol before the base class starts receiving datagrams.
            ZalmeNexProtocol protocol = new ZalmeNexProtocol(null);
            protocol.InstallProtocol(); 

            base.OnStart();
        }

		// Create a connection for an endpoint
        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new ZalmeNexUdpConnection(wrapper);
        }
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // Same default port as the TCP listener. UDP and TCP ports are separate, so both can
            // bind it.
            this.ServerPort = 2020;
			// Enabled as default when installed
            this.Enabled = true; 
            base.Install(typeInfo);
        }
    }
}
