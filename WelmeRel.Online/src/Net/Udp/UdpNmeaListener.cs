using System;
using System.Net;
using System.Net.Sockets;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// Listener of a device protocol over UDP. One socket receives the datagrams of all devices;
	/// each datagram goes to the connection FindConnection names, or to a new one from
	/// CreateUdpConnection, whose protocol then logs the device in.
	/// </summary>
	public abstract class UdpNmeaListener : NmeaListener
	{
		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private UdpClient m_udpClient = null;

		private int m_iNewConnectionCount = 0;

		protected override void OnStart()
		{
			m_nlog.Info("ipAddress = {0}, Port = {1}, class: {2}", ServerAddress, ServerPort, GetType());
			m_udpClient = new UdpClient(new IPEndPoint(ServerAddress, ServerPort));

			m_udpClient.BeginReceive(new AsyncCallback(m_Receive), m_udpClient);
		}

		protected override void OnStop()
		{
			m_udpClient.Close();
		}

		protected abstract UdpConnection CreateUdpConnection(UdpClientWrapper wrapper);

		public override string Transport
		{
			get
			{
				return "udp";
			}
		}

		/// <summary>
		/// Finds the connection a datagram belongs to; null makes a new connection. By default the
		/// connection whose device last sent from remoteEP. Protocols with a device ID in every
		/// datagram look it up by that ID instead.
		/// </summary>
		protected virtual UdpConnection FindConnection(IPEndPoint remoteEP, byte[] arrDatagram)
		{
			return FindConnection(remoteEP) as UdpConnection;
		}

		/// <summary>
		/// Receive loop: handles one datagram, then waits for the next, so datagrams are matched to
		/// connections one at a time.
		/// </summary>
		private void m_Receive(IAsyncResult asyncResult)
		{
			UdpClient udpClient = (UdpClient)asyncResult.AsyncState;
			try
			{
				IPEndPoint remoteEP = null;
				byte[] arrDatagram = null;
				try
				{
					arrDatagram = udpClient.EndReceive(asyncResult, ref remoteEP);
				}
				catch (SocketException e)
				{
					// For example an ICMP "port unreachable" for an earlier reply, which some
					// stacks report on the next receive. Receiving goes on.
					m_nlog.InfoException(string.Format("EndReceive WinSock error code: {0}", e.ErrorCode), e);
				}

				if (arrDatagram != null && arrDatagram.Length > 0)
				{
					try
					{
						m_Dispatch(udpClient, remoteEP, arrDatagram);
					}
					catch (Exception e)
					{
						m_nlog.ErrorException(string.Format("Datagram from {0}, type = {1}", remoteEP, GetType()), e);
					}
				}

				// An ObjectDisposedException from Stop ends the loop quietly.
				udpClient.BeginReceive(new AsyncCallback(m_Receive), udpClient);
			}
			catch (ObjectDisposedException)
			{
				m_nlog.Info("Listener closed");
			}
			catch (Exception e)
			{
				m_nlog.FatalException(e.GetType().ToString(), e);
			}
		}

		private void m_Dispatch(UdpClient udpClient, IPEndPoint remoteEP, byte[] arrDatagram)
		{
			UdpConnection connection = FindConnection(remoteEP, arrDatagram);
			if (connection != null && (connection.IsDisposing() || connection.IsDisposed()))
			{
				connection = null;
			}

			if (connection == null)
			{
				m_nlog.Info("New UDP connection! count = {0}, remoteEP = {1}, type = {2}", ++m_iNewConnectionCount, remoteEP, GetType());
				connection = CreateUdpConnection(new UdpClientWrapper(udpClient, remoteEP));
				StartConnection(connection);
			}
			else if (!remoteEP.Equals(connection.Wrapper.RemoteEndPoint))
			{
				// The device sends from a new address or port (NAT); replies follow it.
				m_nlog.Info("{0} moved from {1} to {2}", connection, connection.Wrapper.RemoteEndPoint, remoteEP);
				connection.Wrapper.RemoteEndPoint = remoteEP;
			}

			connection.DatagramReceived(arrDatagram);
		}
	}
}
