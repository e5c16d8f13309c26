namespace WelmeRel.Enfora
{
using WelmeRel.Online.Net.Udp;
    using System.Net;
    using System.Net.Sockets;

    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using NLog;
    using WelmeRel.Online;
    using WelmeRel.Online.Net;
    using WelmeRel.Online.Net.Tcp;

    /// <summary>
    /// Listener for the Enfora protocol over UDP.
    /// </summary>
    [Loadable(Description = "Enfora Protocol over UDP", Installable = true)]
    public class EnforaUdpListener : UdpPoolListener
    {
        /// <summary>
		/// Default constructor.
		/// </summary>
		public EnforaUdpListener()
        {
        }

        #region Methods
        /// <summary>
        /// Install the Enfora protocol when the server is started.
        /// </summary>
        protected override void OnStart()
        {
            // The protocol is installed with no connection before the base listener starts.
            EnforaProtocol protocol = new EnforaProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        protected override UdpConnection FindConnection(IPEndPoint remoteEP, byte[] arrData)
        {
            // The base lookup goes first; the address-only lookup is a fallback.
            UdpConnection conn = base.FindConnection(remoteEP, arrData);
            // try to find device by ip in pool
            // needed for devices that does not send a device identifier after every message
            if (conn == null && GetDeviceID(arrData) == null)
            {
                conn = FindConnection(remoteEP) as UdpPoolConnection;
            }
            return conn;
        }

        protected override IPoolParser CreateParser()
        {
            // A new parser is created on each call; GetDeviceID takes its own per datagram.
            return new EnforaParser(false);
        }

        protected override object GetDeviceID(byte[] arrData)
        {
            string modemID = null;

            // A fresh parser is fed each datagram, and only its first complete message supplies
            // the ID; null means no ID was found.
            EnforaParser parser = CreateParser() as EnforaParser;
            parser.Write(arrData);
            EnforaMessage msg = parser.NextMessage();

            if (msg != null)
                modemID = msg.ModemID;

            return modemID;
        }

        protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
        {
            return new EnforaUdpConnection(wrapper);
        }

        /// <summary>
        /// Install the listener on its default port.
        /// </summary>
        /// <param name="typeInfo">LoadableType holding information about Loadable.</param>      
        public override void Install(LoadableType typeInfo)
        {
            ServerPort = 1721;
            Enabled = true;
            base.Install(typeInfo);
        }

        public override string ProtocolID
        {
            get
            {
                return "Enfora";
            }
        }

        #endregion
    }
}
