/*
 * Binds an SMS connection for one phone number to the Enfora protocol, which handles its traffic.
 */
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;
using Privitix.Message;

namespace WelmeRel.Enfora
{
    public class EnforaSmsConnection : SmsConnection
    {
        public EnforaSmsConnection(MSISDN numPhone) : base(numPhone)
        {
        }

        protected override Protocol CreateProtocol()
        {
            // Passing a non-null connection makes the protocol create its stream parser.
            return new EnforaProtocol(this);
        }
    }
}
