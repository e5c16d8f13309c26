using System.Linq;
using System.Xml;
using NLog;
using System.Net;
using System.Net.Sockets;

namespace Privitix.Restarter.Client
{
    /// <summary>
    /// This class is used to send commands to the Restart Service.
    /// Instantiate the class and use the SendCommand functions to communicate with the Restart Service.
    /// </summary>
    public class RestarterClient
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private string m_strNMEAServiceAddress;

        #region Constructors

        /// <summary>
        /// Constructor for the RestarterClient class.
        /// Read and send commnads via the TCP/IP protocol.
        /// </summary>
        public RestarterClient()
            : this(10000)
        {
        }

        /// <summary>
        /// Default read timeout in milliseconds. Every constructor sets it again, directly or
        /// through chaining.
        /// </summary>
        private int m_iTimeout = 10000;

        /// <summary>
        /// Constructor for the RestarterClient class.
        /// Read and send commnads via the TCP/IP protocol.
        /// </summary>
        /// <param name="iTimeout"> Time in ms after which a connection without any response will be closed</param>
        public RestarterClient(int iTimeout)
        {
            this.m_iTimeout = iTimeout;
        }

        /// <summary>
        /// Constructor for the RestarterClient class.
        /// Read and send commnads via the TCP/IP protocol and by reading client dynamic ip address.
        /// </summary>
        /// <param name="iTimeout">Time in ms after which a connection without any response will be closed</param>
        /// <param name="strNMEAServiceAddress">Nmea Service Address</param>
        public RestarterClient(int iTimeout, string strNMEAServiceAddress)
            : this(iTimeout)
        {
            this.m_strNMEAServiceAddress = strNMEAServiceAddress;
        }

        /// <summary>
        /// Constructor for the RestarterClient class.
        /// Read and send commnads via the TCP/IP protocol and by reading client dynamic ip address.
        /// </summary>
        /// <param name="strNMEAServiceAddress"> Nmea Service Address</param>
        public RestarterClient(string strNMEAServiceAddress)
            : this()
        {
            this.m_strNMEAServiceAddress = strNMEAServiceAddress;
        }

        #endregion

        #region Send command

        /// <summary>
        /// Lets you send a command to the Restarter.
        /// </summary>
        /// <param name="cmd">Command to send</param>
        /// <returns>Response from Restarter</returns>
        public virtual RestarterResponse SendCommand(RestarterCommand cmd)
        {
            // Uses localhost port 11300. A configured service address still replaces the server
            // name in the overload.
            return this.SendCommand(cmd,"localhost", 11300);
        }

        /// <summary>
        /// Lets you send a command to the Restarter. Use this function to connect to a remote service.
        /// </summary>
        /// <param name="cmd">Command to send</param>
        /// <param name="strServername">Name of the remote server, running the restarter service</param>
        /// <param name="iPort">TCP/IP port used to connect to the service</param>
        /// <returns>Response from Restarter</returns>
        public virtual RestarterResponse SendCommand(RestarterCommand cmd, string strServername, int iPort)
        {
            RestarterResponse response = new RestarterResponse();
            TcpClient client = null;
            IPEndPoint oEndpoint = null;
            // A configured address other than "localhost" must be an IP literal, or
            // IPAddress.Parse throws FormatException. Port 0 binds the local socket to that
            // address on any free port. The address also replaces strServername as the connect
            // target.
            if ((this.m_strNMEAServiceAddress != null) && (this.m_strNMEAServiceAddress != "localhost"))
            {
                IPAddress ipAdd = IPAddress.Parse(this.m_strNMEAServiceAddress);
                oEndpoint = new IPEndPoint(ipAdd, 0); //bind to only one IP address
                client = new TcpClient(oEndpoint);
                strServername = this.m_strNMEAServiceAddress;
            }
            else
            {
                client = new TcpClient();
            }

            using (client)
            {
                // Connect errors such as SocketException are not caught here and reach the caller.
                client.Connect(strServername, iPort);

                NetworkStream networkst = client.GetStream();

                // Only reads are limited by the timeout; connecting and writing are not.
                networkst.ReadTimeout = this.m_iTimeout;

                XmlTextWriter xmltext = new XmlTextWriter(networkst, null);
                cmd.WriteXml(xmltext);
                // Flushing sends the whole command before the reply is read from the same stream.
                xmltext.Flush();
                            
                XmlTextReader textreader = new XmlTextReader(networkst);
                // A null resolver stops the reader from fetching external resources that the reply
                // refers to.
                textreader.XmlResolver = null;
                response.ReadXml(textreader);
                textreader.Close();

                networkst.Close();
            }

            return response;
        }

        #endregion

    }
}
