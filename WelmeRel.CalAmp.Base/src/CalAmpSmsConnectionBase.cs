/*
 * Adds nothing over SmsConnection; the constructor passes the phone number straight to the base
 * class.
 */
using NLog;

using Privitix;
using Privitix.Message;

using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpSmsConnectionBase : SmsConnection
    {
        #region Constructor
        public CalAmpSmsConnectionBase(MSISDN numPhone) : base(numPhone)
        {
        }
        #endregion
    }
}
