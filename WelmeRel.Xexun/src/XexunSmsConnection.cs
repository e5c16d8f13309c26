using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.Xexun
{
	public class XexunSmsConnection : SmsConnection
	{
		public XexunSmsConnection(MSISDN numPhone)
			: base(numPhone)
		{
		}

		protected override Protocol CreateProtocol()
		{
			// Each connection gets its own protocol, bound to this connection.
			return new XexunProtocol(this);
		}
	}
}
