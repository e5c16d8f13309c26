using System;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Command;
using NLog;
using WelmeRel.Online.Notification;
using System.Net.Sockets;
using Privitix.Message;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// This command takes an email address as parameter.
    /// It matches the provided email address against all known email route-providers.
    /// </summary>
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description = "Returns the matching email provider for given email address.")]
    public class MatchEmailRouteProviderCmdExe : SystemCmd
    {
        /// <summary>
        /// Log to indicate warnings / errors etc.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override void Begin()
        {
            // Nothing to do
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Nothing to do
        }

        public override void Rollback()
        {
            // Nothing to do
        }

        public override void Commit()
        {
            // Any failure is logged and rethrown as GateCmdException, so the caller gets an error
            // instead of a reply.
            try
            {
                EmailRouteProvider erp = null;

                // Get the email address from the command
                string strEmailAddress = FRCMD.GetParameter(0);

                // Rejects the address before any provider lookup, so an invalid address never
                // reaches the provider manager.
                if (!User.IsValidEmail(strEmailAddress))
                {
                    throw new ArgumentException("Paramater 0 not a valid email address in _MatchEmailRouteProvider");
                }

                NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                // Get the matching email provider and send its name to the plugin command
                erp = nsa.ProviderManager.GetMatchingEmailProvider(
                            new WelmeRel.Online.Net.Email.EmailMessage(null, strEmailAddress, null, null, false)
                            );

                // The reply always holds exactly one field: the provider name, or an empty string
                // when no provider matches.
                FRRET ret = new FRRET(null, FRCMD.Command, new string[]{
                    erp == null? string.Empty : erp.Name    //<------Name of provider!
                });

                NmeaConnection.WelmeRelToProtocol(ret.ToSentence());
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new GateCmdException(e.Message, e);
            }
        }

        public override string Name
        {
            get { return "_MatchEmailRouteProvider"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
