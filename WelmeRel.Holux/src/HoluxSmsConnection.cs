using System.Net.Sockets;
using WelmeRel.Online.Net.Sms;
using Privitix.Message;
using WelmeRel.Online;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using NLog;
using WelmeRel.Online.Net;


namespace WelmeRel.Holux
{
	/// <summary>
	/// The Holux SMS Connection
	/// </summary>
	public class HoluxSmsConnection : SmsConnection
	{

		/// <summary>
		/// Create a new Holux connection.
		/// </summary>
		public HoluxSmsConnection(MSISDN numPhone):base(numPhone)
		{
		}


		/// <summary>
		/// Create the Holux protocol
		/// </summary>
		protected override Protocol CreateProtocol()
		{
			// SMS uses the same HoluxProtocol as TCP, UDP and HTTP, so format detection and
			// acknowledgements behave the same.
			return new HoluxProtocol(this);
		}
	}
}
