/*
 * Ties an SMS connection for one phone number to the Robustel protocol by returning a
 * RobustelProtocol bound to this connection.
 */
using System.Net.Sockets;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.Robustel
{
    public class RobustelSmsConnection : SmsConnection
    {
        public RobustelSmsConnection(Privitix.Message.MSISDN numPhone) : base(numPhone) { }

        protected override Protocol CreateProtocol()
        {
            return new RobustelProtocol(this);
        }
    }
}
