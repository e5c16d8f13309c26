using WelmeRel.Online.Net.Udp;
using NLog;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom UDP Connection Class
	/// </summary>
	public class FalcomUdpConnection: UdpConnection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="wrapper"></param>
		public FalcomUdpConnection(UdpClientWrapper wrapper): base(wrapper)
		{
		}

		/// <summary>
		/// Create Protocol
		/// </summary>
		/// <returns></returns>
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			// Each UDP connection gets its own protocol instance bound to it.
			return new FalcomProtocol(this);
		}

		/// <summary>
		/// Shared by all instances of this class.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
