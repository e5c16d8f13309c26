using System.Net.Sockets;
using NLog;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom TCP Connection Class
	/// </summary>
	public class FalcomTcpConnection: TcpPoolConnection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="socket"></param>
		public FalcomTcpConnection(Socket socket): base(socket)
		{
		}

		/// <summary>
		/// Create Protocol
		/// </summary>
		/// <returns></returns>
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			// Each TCP connection gets its own protocol instance bound to it.
			return new FalcomProtocol(this);
		}

		/// <summary>
		/// Shared by all instances of this class.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
