/*
 * SMS connection that uses the Jalneria SMS protocol and passes outgoing data through that
 * protocol's CheckResponse before sending.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Message;
using WelmeRel.Online.Net;

namespace WelmeRel.Jalneria
{
	public class JalneriaSmsConnection : SmsConnection
	{
		public JalneriaSmsConnection(MSISDN numPhone)
			: base(numPhone)
		{
		}
		protected override Protocol CreateProtocol()
		{
			return new JalneriaSmsProtocol(this);
		}
		protected override void DoProtocolToDevice(byte[] arrData)
		{
			byte[] arrResponse = ((JalneriaSmsProtocol)Protocol).CheckResponse(arrData);
			// When CheckResponse changes the length, the rewritten bytes are also raised as raw
			// outgoing data; an equal length counts as unchanged.
			if (arrResponse.Length != arrData.Length)
			{
				TriggerRawDataToDevice(arrResponse);
			}

			base.DoProtocolToDevice(arrResponse);
		}
	}
}
