using System.Net.Sockets;
using Privitix.Message;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net;

namespace WelmeRel.ZalmeNex
{
    /// <summary>
    /// An SMS connection whose messages are parsed by ZalmeNexProtocol.
    /// </summary>
    public class ZalmeNexSmsConnection : SmsConnection
    {
        #region construction
        public ZalmeNexSmsConnection(MSISDN numPhone) : base(numPhone) { }

        protected override Protocol CreateProtocol()
        {
            return new ZalmeNexProtocol(this);
        }

        #endregion
    }
}
