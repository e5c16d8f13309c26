/*
 * Listens for Robustel devices over UDP: starting installs the protocol before the base start, and
 * each client wrapper becomes a RobustelUdpConnection.
 */
using WelmeRel.Online.Net.Udp;
using System.Net.Sockets;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Net;

namespace WelmeRel.Robustel
{
    [Loadable(Installable = true, Description = "Robustel Protocol over UDP")]
    public class RobustelUdpListener : UdpNmeaListener
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();


        protected override void OnStart()
        {
            // This protocol instance has no connection and is used only to call InstallProtocol.
            RobustelProtocol p = new RobustelProtocol(null);
            p.InstallProtocol();
            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new RobustelUdpConnection(wrapper);

        }

        public override void Install(LoadableType typeInfo)
        {
            // The default port 8821 matches the TCP listener, and installation also enables the
            // listener.
            base.ServerPort = 8821;
            base.Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "Robustel"; }
        }
    }
}
