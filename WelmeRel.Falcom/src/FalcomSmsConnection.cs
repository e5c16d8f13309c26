using WelmeRel.Online.Net.Sms;
using Privitix.Message;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Sms Connection Class
	/// </summary>
	public class FalcomSmsConnection: SmsConnection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="numPhone"></param>
		public FalcomSmsConnection(MSISDN numPhone): base(numPhone)
		{
		}

		/// <summary>
		/// Create Protocol
		/// </summary>
		/// <returns></returns>
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			// Each SMS connection gets its own protocol instance bound to it.
			return new FalcomProtocol(this);
		}
	}
}
