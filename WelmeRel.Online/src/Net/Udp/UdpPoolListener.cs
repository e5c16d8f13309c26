using System.Net;
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// UDP listener whose connections are pooled by device ID: the ID read from each datagram
	/// (GetDeviceID, using one parser of the listener) finds the device's connection wherever the
	/// datagram comes from.
	/// </summary>
	public abstract class UdpPoolListener : UdpNmeaListener
	{
		private IPoolParser m_parser = null;

		/// <summary>
		/// Creates the listener's parser, used only to read device IDs from datagrams.
		/// </summary>
		protected abstract IPoolParser CreateParser();

		/// <summary>
		/// The device ID in the datagram, or null when it holds none.
		/// </summary>
		protected abstract object GetDeviceID(byte[] arrData);

		/// <summary>
		/// The listener's parser, created on first use. Datagrams are matched one at a time, so
		/// GetDeviceID may use it without locking.
		/// </summary>
		protected IPoolParser GetParser()
		{
			if (m_parser == null)
			{
				m_parser = CreateParser();
			}
			return m_parser;
		}

		/// <summary>
		/// True when a datagram without a device ID goes to the connection that last received data
		/// from the same end point (the one that logged in); false gives it a new connection.
		/// </summary>
		protected virtual bool AllowMessagesWithoutID
		{
			get
			{
				return false;
			}
		}

		protected override UdpConnection FindConnection(IPEndPoint remoteEP, byte[] arrDatagram)
		{
			UdpConnection conn = null;
			object oDeviceID = GetDeviceID(arrDatagram);

			if (oDeviceID != null)
			{
				conn = FindConnection(oDeviceID.ToString()) as UdpConnection;
				if (conn == null)
				{
					// A connection made for an earlier datagram of this end point may still be
					// logging in; the datagram joins it rather than opening a second one.
					conn = FindConnection(remoteEP) as UdpConnection;
					if (conn != null && conn.Session != null)
					{
						conn = null;
					}
				}
			}
			else if (AllowMessagesWithoutID)
			{
				conn = FindConnection(remoteEP) as UdpConnection;
			}
			return conn;
		}
	}
}
