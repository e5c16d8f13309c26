using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// SMS connection for one phone number, using LanmeRaProtocol.
    /// </summary>
    public class LanmeRaSmsConnection : SmsConnection
    {
        public LanmeRaSmsConnection(MSISDN numPhone) : base(numPhone)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new LanmeRaProtocol(this);
        }
    }
}
