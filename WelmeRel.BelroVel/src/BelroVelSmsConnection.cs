using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.BelroVel
{
    public class BelroVelSmsConnection : SmsConnection
    {
        public BelroVelSmsConnection(MSISDN numPhone)
            : base(numPhone)
        {
        }

        /// <summary>
        /// Each connection gets its own protocol instance bound to it.
        /// </summary>
        protected override Protocol CreateProtocol()
        {
            return new BelroVelProtocol(this);
        }
    }
}
