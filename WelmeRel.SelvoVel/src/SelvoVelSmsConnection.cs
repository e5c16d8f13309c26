/*
 * Binds an SMS connection to one MSISDN and supplies, as its protocol, a SelvoVelProtocol built on
 * this connection.
 */
using WelmeRel.Online.Net.Sms;
using Privitix.Message;

namespace WelmeRel.SelvoVel
{
    public class SelvoVelSmsConnection : SmsConnection
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public SelvoVelSmsConnection(MSISDN msisdn)
            : base(msisdn)
        {
        }

        protected override WelmeRel.Online.Net.Protocol CreateProtocol()
        {
            return new SelvoVelProtocol(this);
        }
    }
}
