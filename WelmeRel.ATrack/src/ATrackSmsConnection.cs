/*
 * Ties SMS traffic for one phone number to the ATrack protocol by creating an ATrackProtocol bound
 * to this connection.
 */
using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.ATrack
{
	public class ATrackSmsConnection : SmsConnection
	{
		public ATrackSmsConnection(MSISDN numPhone)
			: base(numPhone)
		{

		}

		protected override Protocol CreateProtocol()
		{
			return new ATrackProtocol(this);
		}

	}
}
