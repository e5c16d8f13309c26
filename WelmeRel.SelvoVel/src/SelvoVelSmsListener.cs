/*
 * Loadable SMS listener for SelvoVel: on start it installs the protocol and then goes online, and
 * it creates one SelvoVelSmsConnection for each MSISDN it is asked for.
 */
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Message.Sms;
using WelmeRel.Online.Net.Sms;

namespace WelmeRel.SelvoVel  
{
    [LoadableAttribute(Installable = true, Description = "SelvoVel Protocol over SMS")]
    public class SelvoVelSmsListener : SmsListener
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void OnStart()
        {
            // install protocols first
            SelvoVelProtocol protSelvoVel = new SelvoVelProtocol(null);
            // This protocol instance has no connection and is used only to run InstallProtocol.
            protSelvoVel.InstallProtocol();

            // notify process that we're online
            base.OnStart();
        }

        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new SelvoVelSmsConnection(msisdn);
        }

        #region ILoadable Members

        /// <summary>
        /// Enabled is set before base.Install runs, so the value is already in place during
        /// registration.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            base.Enabled = true;
            // then do the registration
            base.Install(typeInfo);
            
        }

        /// <summary>
        /// Same identifier as the protocol's StringID.
        /// </summary>
        public override string ProtocolID
        {
            get { return "SelvoVel"; }
        }

        #endregion
    }
}
