using Privitix.Message;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// A connection for the Sanav Hummingbird GPRS algo unit.
    /// </summary>
	public class SanavSmsConnection: WelmeRel.Online.Net.Sms.SmsConnection
	{
        /// <summary>
        /// Create a connection
        /// </summary>
        /// <param name="numPhone">The GSM number to communicate with.</param>
		public SanavSmsConnection(MSISDN numPhone)
            : base(numPhone)
		{
		}

        /// <summary>
        /// Create the parser that will be used.
        /// </summary>
        /// <returns>The parser to be used.</returns>
        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            // SMS reports are parsed by the same protocol used for TCP and UDP.
            return new SanavProtocol(this);
        }


	}
}
