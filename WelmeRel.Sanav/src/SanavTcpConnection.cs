using System.Net.Sockets;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using Privitix.Nmea;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// A connection for the Sanav Hummingbird GPRS algo unit.
    /// </summary>
	public class SanavTcpConnection: TcpPoolConnection
	{
        /// <summary>
        /// Create a connection
        /// </summary>
        /// <param name="socket">The socket that accepted this connection.</param>
        public SanavTcpConnection(Socket socket)
            : base(socket)
		{
		}

        /// <summary>
        /// Create the parser that will be used.
        /// </summary>
        /// <returns>The parser to be used.</returns>
        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            return new SanavProtocol(this);
        }
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handles the event for sending protocol data to the device.
        /// We need to check if the data is going to be UDP or TCP.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // Commands are wrapped before they are sent. The wrapped bytes are raised as raw data
            // only when wrapping changed the length.
            byte[] arrFinalPacket = SanavProtocol.WrapCommand(arrData);
            if (arrFinalPacket.Length != arrData.Length){
                    //Trigger event to get pristine data for logging
                TriggerRawDataToDevice(arrFinalPacket);
            }
            
            // Trigger event so that the original protocol commands may be 
            // logged in non-binary format
            base.DoProtocolToDevice(arrFinalPacket);
        }

	}
}
