/*
 * SMS connection for one phone number whose protocol is a ConcoxProtocol, so messages take that
 * protocol's SMS path.
 */
using WelmeRel.Online.Net;
using Privitix.Message;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.Concox
{
    public class ConcoxSmsConnection : SmsConnection
    {
        public ConcoxSmsConnection(MSISDN numPhone)
            : base(numPhone)
        {
        }

        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            return new ConcoxProtocol(this);
        }
    }
}
