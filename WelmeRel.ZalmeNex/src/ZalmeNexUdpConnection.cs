using WelmeRel.Online.Net.Udp;
using Privitix.Nmea;
using Privitix.Geo;
using System.Net.Sockets;

using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;

using Privitix.Message;
using NLog;

namespace WelmeRel.ZalmeNex
{
    /// <summary>
    /// A UDP connection whose datagrams are parsed by ZalmeNexProtocol, one per endpoint.
    /// </summary>
    public class ZalmeNexUdpConnection : UdpConnection
    {

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger(); 

        public ZalmeNexUdpConnection(UdpClientWrapper wrapper) : base(wrapper) { }
        
		protected override Protocol CreateProtocol()
        {
            // Each endpoint gets its own protocol object bound to this connection.
            return new ZalmeNexProtocol(this);
        }

		
		
    }
}
