using WelmeRel.Online.Net.Udp;
using Privitix.Reflection;

namespace WelmeRel.SelvoVel
{
    /// <summary>
    /// SelvoVel reports over UDP, one connection a sender. Installed off: the service turns it on
    /// at its first start with the port of its App.config setting SelvoVelUdpPort.
    /// </summary>
    [LoadableAttribute(Installable = true, Description = "SelvoVel Protocol over UDP")]
    public class SelvoVelUdpListener : UdpNmeaListener
    {
        protected override void OnStart()
        {
            SelvoVelProtocol protSelvoVel = new SelvoVelProtocol(null);
            protSelvoVel.InstallProtocol();
            base.OnStart();
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new SelvoVelUdpConnection(wrapper);
        }

        public override void Install(LoadableType typeInfo)
        {
            ServerPort = 6082; // SelvoVel
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "SelvoVel"; }
        }
    }
}
