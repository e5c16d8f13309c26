/*
 * Represents one SMS peer, identified by its phone number, whose messages are handled by a
 * MegastekProtocol bound to this connection.
 */
using Privitix.Message;
using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net;

namespace WelmeRel.Megastek
{
	public class MegastekSmsConnection : SmsConnection 
	{
        public MegastekSmsConnection(MSISDN numPhone) 
            : base(numPhone)
		{
		}
		protected override Protocol CreateProtocol() 
		{
            return new MegastekProtocol(this);
		}
	}
}
