/*
 * Binds an SMS connection for a phone number to a new VelvoTroProtocol that is given this
 * connection.
 */
using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroSmsConnection : SmsConnection
	{
		public VelvoTroSmsConnection(MSISDN numPhone)
			: base(numPhone)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new VelvoTroProtocol(this);
		}
	}
}
