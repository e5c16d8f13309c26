/*
 * Runs a TCP listener for the Fendavo protocol: starting installs a FendavoProtocol built without
 * a connection, each socket passed to CreateTcpConnection becomes a FendavoTcpConnection, and
 * installing enables the listener on port 4025.
 */
using System.Net.Sockets;

using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

using Privitix.Reflection;

namespace WelmeRel.Fendavo
{
    [Loadable(Installable = true, Description = "Fendavo Protocol over TCP/IP")]
    public class FendavoTcpListener : TcpNmeaListener
    {
        protected override void OnStart()
        {
            // Installs the protocol once with no connection before listening starts.
            FendavoProtocol protocol = new FendavoProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new FendavoTcpConnection(socket);
        }

        public override void Install(LoadableType typeInfo)
        {
            // Defaults to port 4025, the same as the UDP listener.
            this.ServerPort = 4025;
            Enabled = true;
            // Port and Enabled are assigned before the base install runs, so it sees them.
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            // Same text as FendavoProtocol.StringID and the UDP listener's ProtocolID.
            get { return "Fendavo"; }
        }
    }
}
