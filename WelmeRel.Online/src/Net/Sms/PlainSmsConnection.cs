/*
 * SMS connection to one MSISDN whose protocol is a PlainSmsProtocol bound to this connection.
 */
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Message.Sms;

using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Net.Sms
{
	public class PlainSmsConnection : SmsConnection
	{
		public PlainSmsConnection( MSISDN msisdn )
			: base(msisdn)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new PlainSmsProtocol(this);
		}
	}
}
