/*
 * Wraps one accepted TCP socket as a pooled connection whose data is handled by a MegastekProtocol
 * bound to this connection.
 */
using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using NLog;

namespace WelmeRel.Megastek
{
    public class MegastekTcpConnection : TcpPoolConnection
    {
        public MegastekTcpConnection(Socket socket)
            : base(socket)
        {
        }
        protected override Protocol CreateProtocol()
        {
            return new MegastekProtocol(this);
        }

        static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

    }
}
