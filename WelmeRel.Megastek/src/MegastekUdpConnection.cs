/*
 * Binds each pooled UDP peer to its own MegastekProtocol, which the base connection obtains
 * through CreateProtocol.
 */
using WelmeRel.Online.Net.Udp;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using NLog;

namespace WelmeRel.Megastek
{
    /// <summary>
    /// Each UDP peer gets its own MegastekProtocol instance.
    /// </summary>
    public class MegastekUdpConnection : UdpPoolConnection
    {
        public MegastekUdpConnection(UdpClientWrapper wrapper)
            : base(wrapper)
        {
        }
        static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected override Protocol CreateProtocol()
        {
            // Passes this connection, unlike the listener, which builds a protocol with null only
            // to register it.
            return new MegastekProtocol(this);
        }
    }
}
