/*
 * Wraps one device socket and supplies LanmeRaProtocol as its protocol, passing this connection to
 * the protocol's constructor.
 */
using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using NLog;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// TCP connection for one device socket, using LanmeRaProtocol.
    /// </summary>
    public class LanmeRaTcpConnection : TcpConnection
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();

        public LanmeRaTcpConnection(Socket socket) : base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new LanmeRaProtocol(this);
        }
    }
}
