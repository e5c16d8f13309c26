using System.Net.Sockets;

namespace WelmeRel.Online.Net.Tcp
{
	/// <summary>
	/// TCP connection of a device protocol whose connections are pooled by device ID: when the
	/// device comes back on a new socket, the login there is handed to this connection (see
	/// PoolProtocol.PoolLogin and TcpConnection.UsePooledConnection), which takes over the socket
	/// and keeps its session.
	/// </summary>
	public abstract class TcpPoolConnection : TcpConnection
	{
		private bool m_bRestartPending = false;
		private bool m_bJustRestarted = false;

		public TcpPoolConnection(Socket socket)
			: base(socket)
		{
		}

		/// <summary>
		/// Always pooled: a new connection offers its login to the pool, and a logged-in one keeps
		/// its session when its socket closes.
		/// </summary>
		public override bool PoolConnection
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True while the first data after a pooled restart (the replayed login) goes through the
		/// protocol, so a PoolProtocol drops what its parser held from the old socket.
		/// </summary>
		public bool IsJustRestarted
		{
			get
			{
				return m_bJustRestarted;
			}
		}

		public override bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
		{
			m_bRestartPending = true;
			return base.RestartPooledConnection(connNew, arrData);
		}

		/// <summary>
		/// Raised by DeviceToProtocol before the protocol parses the data; IsJustRestarted holds
		/// for exactly that data.
		/// </summary>
		protected override void TriggerRawDataToWelmeRelEvent(byte[] arrData)
		{
			m_bJustRestarted = m_bRestartPending;
			m_bRestartPending = false;
			base.TriggerRawDataToWelmeRelEvent(arrData);
		}
	}
}
