namespace WelmeRel.Jalterex
{
using WelmeRel.Online.Net.Udp;
    using Privitix.Nmea;

    /// <summary>
    /// UDP pool listener for Jalterex devices
    /// </summary>
    [Privitix.Reflection.LoadableAttribute(Installable = true, Description = "Jalterex Protocol over UDP")]
    public class TelUdpListener : UdpPoolListener
    {
        protected override void OnStart()
        {
            // Created with a null connection only to install the protocol before the pool starts.
            TelTcpProtocol protocol = new TelTcpProtocol(null);
            protocol.InstallProtocol();
            base.OnStart();
        }
        /// <summary>
        /// Return a parser for this pool;
        /// </summary>
        protected override IPoolParser CreateParser()
        {
            return new TelUdpParser();
        }

        /// <summary>
        /// Extract the ID from data
        /// </summary>
        /// <param name="arrData">Region with data sent from connection</param>
        /// <returns>Device identity</returns>
        protected override object GetDeviceID(byte[] arrData)
        {
            TelUdpParser parser = GetParser() as TelUdpParser;
            // Writing resets the pool parser's buffer to this datagram. The result is null when
            // the header or IMEI does not parse.
            parser.Write(arrData);
            return parser.IMEI;
        }

        /// <summary>
        /// Return true if the pool can handle data without an ID, but wait for the first login
        /// </summary>
        protected override bool AllowMessagesWithoutID
        {
            get
            {
                // Datagrams without a readable IMEI are still accepted, and the pool waits for a
                // later login.
                return true;
            }
        }
        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new TelUdpConnection(wrapper);
        }
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // Port and enabled state are set before base.Install so the installed settings include
            // them.
            ServerPort = 12050;
            Enabled = true;
            // Call the base Installer to actually install it.
            base.Install(typeInfo);
        }
        public override string ProtocolID
        {
            get
            {
                return "Jalterex";
            }
        }
    }
}
