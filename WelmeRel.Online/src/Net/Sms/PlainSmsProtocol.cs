/*
 * Plain SMS protocol that handles an incoming message only by logging the connection in, using the
 * sender's address as the MSISDN.
 */
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Nmea;

using Privitix.Directory;
using WelmeRel.Online;

namespace WelmeRel.Online.Net.Sms
{
	public class PlainSmsProtocol : PlainProtocol
	{
		public PlainSmsProtocol( NmeaConnection conn ) : base( conn )
		{
		}
		public override void TranslateFromDevice(ProviderMessage msg)
		{
			this.NmeaConnection.Login("MSISDN",msg.ClientAddress,null);
		}
	}
}
