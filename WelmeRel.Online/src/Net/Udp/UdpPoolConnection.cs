namespace WelmeRel.Online.Net.Udp
{
	/// <summary>
	/// Connection of a UdpPoolListener: it is found by its device's ID, so it keeps the device's
	/// session when the datagrams start coming from another end point.
	/// </summary>
	public abstract class UdpPoolConnection : UdpConnection
	{
		public UdpPoolConnection(UdpClientWrapper wrapper)
			: base(wrapper)
		{
		}
	}
}
