/*
 * Sends one RestarterCommand to a restarter server over TCP as XML and parses the XML reply into a
 * RestarterResponse. Each SendCommand call opens its own connection, writes and flushes the
 * command, then reads until the reply's closing Restarter element. The timeout limits each read,
 * and an optional IP address both binds the local socket and replaces the server name.
 */
using System.Xml;
using System.Net;
using System.Net.Sockets;
using NLog;

namespace Privitix.Restarter.Client
{
	public class RestarterClient
	{		
		public RestarterClient()
		{
		}

		private string m_strNMEAServiceAddress = null;
		/// <summary>
		/// Read timeout in milliseconds; with 10000, each blocking read of the reply waits at most
		/// 10 seconds.
		/// </summary>
		private int m_iTimeout = 10000;
		public RestarterClient(int iTimeout)
		{
			m_iTimeout = iTimeout;
		}
		public RestarterClient(int iTimeout, string strNMEAServiceAddress)
		{
			m_iTimeout = iTimeout;
			m_strNMEAServiceAddress = strNMEAServiceAddress;
		}		
		public RestarterClient(string strNMEAServiceAddress)
		{
			m_strNMEAServiceAddress = strNMEAServiceAddress;
		}

		virtual public RestarterResponse SendCommand(RestarterCommand cmd)
		{
			return SendCommand(cmd, "localhost", 11300);
		}
		virtual public RestarterResponse SendCommand(RestarterCommand cmd, string strServername, int iPort)
		{
			RestarterResponse rspResponse = new RestarterResponse();
			TcpClient tcpClient = null;
			IPEndPoint ipEndpoint = null;
			if((m_strNMEAServiceAddress != null) &&  (m_strNMEAServiceAddress != "localhost"))
			{
				// If a specific network interface is requested, use that
				IPAddress ipNMEAServerAddress = IPAddress.Parse(m_strNMEAServiceAddress);
				// Port 0 lets the operating system pick the local port; IPAddress.Parse throws
				// FormatException unless the address is a literal IP.
				ipEndpoint = new IPEndPoint(ipNMEAServerAddress, 0);
				tcpClient = new TcpClient(ipEndpoint);
				strServername = m_strNMEAServiceAddress;
			}
			else
			{
				tcpClient = new TcpClient();
			}
				
			using(tcpClient)
			{
				// Connect to the nmea server
				tcpClient.Connect(strServername, iPort);
			
				NetworkStream ns = tcpClient.GetStream();
				ns.ReadTimeout = m_iTimeout;

				// Write the command to the stream
				XmlTextWriter writer = new XmlTextWriter(ns, null);		// UTF-8, no indentation

				cmd.WriteXml(writer);
				// The command must be flushed before reading, otherwise it may stay buffered and
				// the server never receives it.
				writer.Flush();

				// Read the response from the stream
				XmlTextReader reader = new XmlTextReader(ns);
				reader.XmlResolver = null;

				rspResponse.ReadXml(reader);
				reader.Close();

				ns.Close();
			}
			
			return rspResponse;
		}

		static private Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
