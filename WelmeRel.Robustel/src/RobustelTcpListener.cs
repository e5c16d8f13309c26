/*
 * Accepts Robustel devices over TCP: the protocol is installed each time the listener starts, and
 * each accepted socket becomes a RobustelTcpConnection.
 */
using System.Net.Sockets;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;


namespace WelmeRel.Robustel
{
    [Loadable(Installable = true, Description = "Robustel Protocol over TCP/IP")]
    public class RobustelTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            RobustelProtocol p = new RobustelProtocol(null);
            p.InstallProtocol();
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new RobustelTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            // Installing sets the default server port to 8821, the same port the UDP listener
            // uses, and enables the listener before the base installation.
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
