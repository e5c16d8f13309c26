using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Nmea;

using Privitix.Directory;

namespace WelmeRel.Online.Net.Sms
{
	/// <summary>
	/// SMS connection that speaks the WelmeRel protocol to a device number.
	/// </summary>
	public class WelmeRelSmsConnection : SmsConnection
	{
		public WelmeRelSmsConnection(MSISDN numDevice)
			: base(numDevice)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new WelmeRelSmsProtocol(this);
		}
	}
}
