using System.Net.Sockets;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Accepts the GPRS connections of CydaTro units (the "tcp" transport the GPRS settings
    /// command gives them). Connections are pooled by unit ID; the listener keys them by the last
    /// 8 characters (NmeaListener does so for this namespace).
    /// </summary>
    [Loadable(Installable = true, Description = "IntelliTrac (CydaTro) Protocol over TCP/IP")]
    public class CydaTroTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            // Created with no connection, only to register the protocol.
            CydaTroProtocol protocol = new CydaTroProtocol(null);
            protocol.InstallProtocol();
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new CydaTroTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            ServerPort = 20085;
            Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get { return "CydaTro"; }
        }
    }
}
