/*
 * Binds an accepted socket to a ZalmeNexProtocol that the connection creates for itself through
 * CreateProtocol.
 */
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
    /// A TCP connection whose data is parsed by ZalmeNexProtocol.
    /// </summary>
    public class ZalmeNexTcpConnection : TcpConnection
    {

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger(); 

        public ZalmeNexTcpConnection(Socket socket) : base(socket) { }

        protected override Protocol CreateProtocol()
        {
            // Each call returns a new protocol bound to this connection.
            return new ZalmeNexProtocol(this);
        }

		
		
    }
}
