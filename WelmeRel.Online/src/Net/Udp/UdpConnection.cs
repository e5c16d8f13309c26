using System;
using System.Net;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// Connection of one device over UDP. It has no socket of its own: the listener hands it the
	/// datagrams of its device (DatagramReceived), which the RoundTripDispatcher feeds to the
	/// protocol in order per ShardKey, and replies go out through the listener's socket
	/// (UdpClientWrapper) to the device's last end point.
	/// </summary>
	public abstract class UdpConnection : NmeaConnection
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private UdpClientWrapper m_wrapper = null;

		public UdpConnection(UdpClientWrapper wrapper)
		{
			if (wrapper == null) throw new ArgumentNullException("wrapper");
			m_wrapper = wrapper;
		}

		public UdpClientWrapper Wrapper
		{
			get
			{
				return m_wrapper;
			}
		}

		public override string Transport
		{
			get
			{
				return "udp";
			}
		}

		/// <summary>
		/// The device's end point, "address:port".
		/// </summary>
		public override string ClientAddress
		{
			get
			{
				return m_wrapper.RemoteEndPoint.ToString();
			}
		}

		/// <summary>
		/// Nothing to open: the datagrams arrive through the listener.
		/// </summary>
		public override void Start()
		{
		}

		protected override void DoProtocolToDevice(byte[] arrData)
		{
			CheckDisposed();
			m_wrapper.Send(arrData);
		}

		/// <summary>
		/// Queues one datagram of this connection's device for the protocol.
		/// </summary>
		internal void DatagramReceived(byte[] arrDatagram)
		{
			bool bEnqueued = RoundTripDispatcher.GetInstance().Enqueue(ShardKey, () => { m_ToProtocol(arrDatagram); });
			if (!bEnqueued)
			{
				m_nlog.Error(string.Format("Failed to Enqueue message in {0}. RoundTripDispatcher has been disposed.", GetType()));
			}
		}

		/// <summary>
		/// Runs one datagram through the protocol inside a round trip. A failed login, a block or a
		/// device that is not found ends the connection, as does any unexpected error.
		/// </summary>
		private void m_ToProtocol(byte[] arrDatagram)
		{
			bool bDispose = false;

			// A datagram queued before the connection was disposed is dropped.
			if (IsDisposing() || IsDisposed())
				return;

			DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);
			try
			{
				StartConnectionRoundTrip();
				DeviceToProtocol(arrDatagram);
			}
			catch (BlockException e)
			{
				m_nlog.InfoException("Block", e);
				bDispose = true;
			}
			catch (Privitix.Directory.AuthenticationException e)
			{
				m_nlog.InfoException("Authentication", e);
				bDispose = true;
			}
			catch (AuthorizationException e)
			{
				m_nlog.InfoException("Authorization", e);
				bDispose = true;
			}
			catch (DeviceNotFoundException e)
			{
				m_nlog.InfoException("Device not found", e);
				bDispose = true;
			}
			catch (Exception e)
			{
				// Errors raised while disposing are expected and not logged.
				if (!(IsDisposing() || IsDisposed()))
				{
					m_nlog.ErrorException(string.Format("{0}, {1}", this, ClientAddress), e);
					bDispose = true;
				}
			}
			finally
			{
				try
				{
					if (bDispose)
					{
						Dispose();
					}
				}
				catch (Exception e)
				{
					m_nlog.ErrorException(string.Format("Error disposing connection {0}", this), e);
				}
				finally
				{
					EndConnectionRoundTrip();
					DAOFactory.EndRoundTrip(null);
				}
			}
		}

		/// <summary>
		/// Equal to an IPEndPoint that is the device's current end point, so the listener finds the
		/// connection by the sender of a datagram.
		/// </summary>
		public override bool Equals(object obj)
		{
			IPEndPoint remoteEP = obj as IPEndPoint;
			if (remoteEP != null)
			{
				return remoteEP.Equals(m_wrapper.RemoteEndPoint);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			if (GateUser == null)
				return base.ToString();

			return GateUser + "@UdpConnection";
		}
	}
}
