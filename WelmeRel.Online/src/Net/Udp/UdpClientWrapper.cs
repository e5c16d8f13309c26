using System.Net;
using System.Net.Sockets;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// The listener's UDP socket as seen by one connection: datagrams are sent through the shared
	/// socket to the remote end point of this connection's device. The listener moves the end
	/// point when the device's datagrams come from a new address or port.
	/// </summary>
	public class UdpClientWrapper
	{
		private UdpClient m_udpClient = null;
		private volatile IPEndPoint m_remoteEP = null;

		public UdpClientWrapper(UdpClient udpClient, IPEndPoint remoteEP)
		{
			m_udpClient = udpClient;
			m_remoteEP = remoteEP;
		}

		/// <summary>
		/// Where the device's last datagram came from, and where replies go.
		/// </summary>
		public IPEndPoint RemoteEndPoint
		{
			get
			{
				return m_remoteEP;
			}
			set
			{
				m_remoteEP = value;
			}
		}

		/// <summary>
		/// Sends the bytes as one datagram to RemoteEndPoint.
		/// </summary>
		public void Send(byte[] arrData)
		{
			m_udpClient.Send(arrData, arrData.Length, m_remoteEP);
		}
	}
}
