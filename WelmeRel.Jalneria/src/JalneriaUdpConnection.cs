using WelmeRel.Online.Net.Udp;
using WelmeRel.Online.Net;

using NLog;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// UDP connection for Jalneria devices.
	/// Wraps outgoing data in the device's protocol format.
	/// </summary>
	public class JalneriaUdpConnection : UdpPoolConnection
	{
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		public JalneriaUdpConnection(UdpClientWrapper wrapper) : base(wrapper)
		{ }


		protected override Protocol CreateProtocol()
		{
			return new JalneriaTcpProtocol(this);
		}

		/// <summary>
		/// Outgoing data is framed first; a raw-data event fires only when framing changed the
		/// length.
		/// </summary>
		protected override void DoProtocolToDevice(byte[] arrData)
		{
			byte[] arrResp = ((JalneriaTcpProtocol)Protocol).CheckResponse(arrData);
			if (arrResp.Length != arrData.Length)
				TriggerRawDataToDevice(arrResp);

			base.DoProtocolToDevice(arrResp);
		}
	}
}
