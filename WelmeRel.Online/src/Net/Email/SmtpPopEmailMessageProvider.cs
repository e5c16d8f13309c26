using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Mail;
using WelmeRel.Online.Net.Providers;
using Privitix.Message;
using WelmeRel.Online.Directory;
using NLog;
using Privitix.DAO;
using Ionic.Zip;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Provider that handles email sending. Will use settings configured in Applications/Settings
    /// </summary>
    [Loadable(Installable = true, Description = "Plain text Email provider. Routes messages to and from SMTP and POP email server.")]
    public class SmtpPopEmailMessageProvider : EmailRouteProvider
    {
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Installs the email route provider
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
        }

        /// <summary>
        /// Migration: when upgrading from an older version, global SMTP settings move onto each
        /// provider, or every provider is removed when there are none.
        /// </summary>
        public override void Upgrade(Privitix.Reflection.LoadableType typeInfo)
        {
            base.Upgrade(typeInfo);
            if (new Version(typeInfo.OldVersion) < MigrationVersionNumber)
            {
                ProviderBagReader br = new ProviderBagReader();
                // The list is copied up front so providers can be removed or updated while it is
                // being walked.
                List<ProviderBag> lbag = new List<ProviderBag>(br.GetByType(GetType()));
                // Get the SMTPSettings Object (this is SiteSettings that are saved within the correct namespace)
                SMTPSettings smtpSettings = MailSettingsFactory.GetSMTPSettings();
                // With no global settings, a provider would have nothing to send with, so all of
                // them are removed to keep the old no-data behaviour.
                if (smtpSettings.IsEmpty)
                {
                    // If the Setting object has no data, remove all SmtpPopEmailMessageProviders
                    foreach (ProviderBag bag in lbag)
                    {
                        EmailRouteProvider prov = LoadProviderByID(bag.ID);
                        prov.Remove();
                        prov.Update();
                    }
                }
                else
                {
                    // Move the settings from Settings go to each provider. We need to keep the no data behavior
                    foreach (ProviderBag bag in lbag)
                    {
                        // Bags whose provider is not an SmtpPopEmailMessageProvider give null here
                        // and are skipped.
                        SmtpPopEmailMessageProvider prov =
                            LoadProviderByID(bag.ID)
                                as SmtpPopEmailMessageProvider;
                        if (prov != null)
                        {
                            prov.SmtpSender = smtpSettings.Sender;
                            prov.SmtpHostname = smtpSettings.SMTPHostname;
                            prov.SmtpPortNumber = smtpSettings.SMTPPort;
                            prov.SmtpUsername = smtpSettings.SMTPUsername;
                            prov.SmtpPassword = smtpSettings.SMTPPassword;
                            prov.SmtpSslEnabled = smtpSettings.SSL;
                            prov.Update();
                        }
                    }
                }
            }
        }

        protected override void DoStart()
        {
        }
        protected override void DoStop()
        {
        }

        /// <summary>
        /// Path to user interface
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get
            {
                return "~/WebControls/Providers/Controls/EmailSmtpProviderControl.ascx";
            }
        }
    }
}
