using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.BelroVel
{
    /// <summary>
    /// TCP connection of a TZ-AVL unit; pooled by IMEI (BelroVelProtocol is a PoolProtocol), so a unit that
    /// reconnects keeps its session.
    /// </summary>
    public class BelroVelTcpConnection : TcpPoolConnection
    {
        public BelroVelTcpConnection(Socket socket)
            : base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new BelroVelProtocol(this);
        }
    }
}
