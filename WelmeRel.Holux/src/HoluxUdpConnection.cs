/*
 * UDP connection whose only change is creating a HoluxProtocol bound to itself, so UDP data goes
 * through the same decoding as the other transports.
 */
using WelmeRel.Online.Net.Udp;
using NLog;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Holux UDP connection
	/// </summary>
	public class HoluxUdpConnection : UdpConnection
	{
		private Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public HoluxUdpConnection(UdpClientWrapper wrapper) : base (wrapper)
		{
	
		}	
		
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			return new HoluxProtocol(this);
		}
	}
}
