/*
 * UDP connection for Fendavo devices whose protocol is a new FendavoProtocol built around this
 * connection, with a parser of its own.
 */
using WelmeRel.Online.Net.Udp;
using System.Net.Sockets;

using Privitix.Nmea;

using WelmeRel.Online.Net;

namespace WelmeRel.Fendavo
{
    public class FendavoUdpConnection : UdpPoolConnection
    {
        public FendavoUdpConnection(UdpClientWrapper wrapper)
            : base(wrapper)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new FendavoProtocol(this);
        }
    }
}
