using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// WelmeRel protocol connection over UDP: the device logs in with $FRLIN (or names itself in
	/// a compact $FRCMD/$FRRET) and is then found by its end point.
	/// </summary>
	public class WelmeRelUdpConnection : UdpConnection
	{
		public WelmeRelUdpConnection(UdpClientWrapper wrapper)
			: base(wrapper)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new WelmeRelTcpProtocol(this);
		}
	}
}
