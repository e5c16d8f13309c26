using Privitix.Message;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using Privitix.Reflection;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Service listening for connections from Sanav Hummingbird GPRS algo units.
    /// </summary>
    [Loadable(Installable=true, Description="Sanav Protocol over TCP/IP")]
	public class SanavTcpListener: TcpNmeaListener
	{
        /// <summary>
        /// Called when listener starts.
        /// </summary>
        protected override void OnStart()
        {
            // The protocol is registered before the base class starts accepting connections.
            SanavProtocol protocol = new SanavProtocol(null);
            protocol.InstallProtocol();
            
            base.OnStart();
        }

        /// <summary>
        /// Create a connection for this accepted socket.
        /// </summary>
        /// <param name="socket">The socket that accepted this connection</param>
        /// <returns>The created connection.</returns>
        protected override TcpConnection CreateTcpConnection(System.Net.Sockets.Socket socket)
        {
            return new SanavTcpConnection(socket);
        }

        /// <summary>
        /// Install this listener.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            // TCP and UDP both default to port 1337. They can share it because they are different
            // transports.
            ServerPort = 1337;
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
