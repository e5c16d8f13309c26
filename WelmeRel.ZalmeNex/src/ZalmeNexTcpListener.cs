/*
 * Listens over TCP for ZalmeNex devices. On start it installs the protocol before the base
 * listener starts, and it wraps each accepted socket in a ZalmeNexTcpConnection. On install it
 * sets port 2020 and enables itself, both before the base install runs.
 */
using WelmeRel.Online.Net.Tcp;
using Privitix.Reflection;
using System.Net.Sockets;

namespace WelmeRel.ZalmeNex
{
    /// <summary>
    /// TCP listener for ZalmeNex that creates one ZalmeNexTcpConnection per accepted socket.
    /// </summary>
    [LoadableAttribute(Installable = true, Description = "ZalmeNex Protocol over TCP/IP")]
    public class ZalmeNexTcpListener : TcpNmeaListener
    {
        public override string ProtocolID
        {
            get
            {
                return "ZalmeNex";
            }
        }

        #region START
        protected override void OnStart()
        {
            ZalmeNexProtocol protocol = new ZalmeNexProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            // One connection is created per socket, and each connection creates its own protocol.
            return new ZalmeNexTcpConnection(socket);
        }

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
			// Default port
            this.ServerPort = 2020;
			// Enabled as default when installed
            this.Enabled = true; 
            base.Install(typeInfo);
        }
        #endregion
    }
}
