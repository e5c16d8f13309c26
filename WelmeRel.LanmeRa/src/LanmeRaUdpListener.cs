/*
 * Plugin entry point for LanmeRa over UDP, set up like the TCP listener: one LanmeRaUdpConnection
 * per client wrapper, protocol registration on start and port 13513 set on install.
 */
using WelmeRel.Online.Net.Udp;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Net;
using Privitix.Reflection;

namespace WelmeRel.LanmeRa
{
    [LoadableAttribute(Installable = true, Description = "LanmeRa Protocol over UDP")]
    public class LanmeRaUdpListener : UdpNmeaListener
    {
        protected override void OnStart()
        {
            LanmeRaProtocol protocol = new LanmeRaProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new LanmeRaUdpConnection(wrapper);
        }

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // Same default port as the TCP listener; both values are set before base.Install runs.
            ServerPort = 13513;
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
