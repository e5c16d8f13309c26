using WelmeRel.Online.Net.Udp;
using Privitix.Message;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Collections;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Service listening for connections from Sanav Hummingbird GPRS algo units 
    /// primarily sending queued datagrams using UDP.
    /// </summary>
    [Loadable(Installable=true, Description="Sanav Protocol over UDP")]
	public class SanavUdpListener: UdpPoolListener
	{
        /// <summary>
        /// Called when listener starts.
        /// </summary>
        protected override void OnStart()
        {
            SanavProtocol protocol = new SanavProtocol(null);
            protocol.InstallProtocol();
            
            base.OnStart();
        }

        /// <summary>
        /// Create a connection for this message.
        /// </summary>
        /// <param name="wrapper">The UDP client the datagrams arrive on.</param>
        /// <returns>The created connection.</returns>
        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new SanavUdpConnection(wrapper);
        }

        /// <summary>
        /// Install this listener.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            // The UDP listener uses the same default port as the TCP listener.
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

        /// <summary>
        /// Create the parser to be used.
        /// </summary>
        /// <returns>Parser object.</returns>
        protected override IPoolParser CreateParser()
        {
            // At the listener level only the IMEI is parsed, to route each datagram to its device
            // connection.
            return new IMEIParser();
        }

        /// <summary>
        /// Return the ID of the device based on this packet.
        /// </summary>
        /// <param name="arrData">The packet data.</param>
        /// <returns>The protocol ID of this packet if available</returns>
        protected override object GetDeviceID(byte[] arrData)
        {
            // A parser of its own is used for each datagram, so nothing is left from an earlier
            // packet. This returns null when the datagram holds no IMEI.
            IMEIParser parser = CreateParser() as IMEIParser;
            parser.Write(arrData);
            return parser.NextIMEI();
        }
	}
}
