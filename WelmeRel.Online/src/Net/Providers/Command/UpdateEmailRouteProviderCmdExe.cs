/*
 * Applies an update to an e-mail route provider from command sentences. ProcessSentence stores
 * each recognised routing or SMTP setting in a field, after the base has seen the sentence.
 * GetProviderBag wraps the base bag with those fields, and UpdateProvider saves the change while
 * taking the provider out of, and back into, the running service's provider manager.
 */
using System;

using Privitix.Nmea;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.DAO;

using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Updates email route provider parameters.
    /// </summary>        
    [Loadable(Installable = true, Description = "Updates email route provider parameters.")]
    public class UpdateEmailRouteProviderCmdExe : UpdateProviderCmdExe
    {
        private int[] m_arrApplicationTagIDs = null;
        private string[] m_arrEmailAddressPatterns = null;

        /// <summary>
        /// Stays 0 if no ExecutionOrder sentence arrives.
        /// </summary>
        private int m_iExecutionOrder;

        private string m_strSmtpSender = null;
        private string m_strSmtpHostname = null;
        /// <summary>
        /// Nullable, so an absent port or SSL setting stays null and can be told apart from a given
        /// value.
        /// </summary>
        private int? m_iSmtpPortNumber = null;
        private string m_strSmtpUsername = null;
        private string m_strSmtpPassword = null;
        private bool? m_bSmtpSslEnabled = null;

        protected override void ProcessSentence(FRVAL val)
        {
            // The base sees every sentence first; the route-specific names are checked afterwards.
            base.ProcessSentence(val);

            if (val.IsName("ExecutionOrder"))
            {
                m_iExecutionOrder = (int)FRVAL.ToValue(val.Value, typeof(int));
            }
            else if (val.IsName("ApplicationTagIDs"))
            {                
                if (!String.IsNullOrEmpty(val.Value))
                {                    
                    // Semicolon-separated IDs: '3;;7' gives [3, 7] because empty entries are
                    // dropped, while a non-integer entry throws FormatException. An empty value
                    // leaves the array null.
                    m_arrApplicationTagIDs = Array.ConvertAll(val.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), item => int.Parse(item));
                }
            }
            else if (val.IsName("EmailAddressPatterns"))
            {
                if (!String.IsNullOrEmpty(val.Value))
                {
                    m_arrEmailAddressPatterns = val.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            else if (val.IsName("SmtpSender"))
            {
                m_strSmtpSender = val.Value;
            }
            else if (val.IsName("SmtpHostname"))
            {
                m_strSmtpHostname = val.Value;
            }
            else if (val.IsName("SmtpPortNumber"))
            {
                m_iSmtpPortNumber = (int)FRVAL.ToValue(val.Value, typeof(int));
            }
            else if (val.IsName("SmtpUsername"))
            {
                m_strSmtpUsername = val.Value;
            }
            else if (val.IsName("SmtpPassword"))
            {
                m_strSmtpPassword = val.Value;
            }
            else if (val.IsName("SmtpSslEnabled"))
            {
                m_bSmtpSslEnabled = (bool)FRVAL.ToValue(val.Value, typeof(bool));
            }
        }

        protected override ProviderBag GetProviderBag()
        {            
            return new EmailRouteProviderBag(base.GetProviderBag(),
                                            m_iExecutionOrder,
                                            m_arrApplicationTagIDs,
                                            m_arrEmailAddressPatterns,
                                            m_strSmtpSender,
                                            m_strSmtpHostname,
                                            m_iSmtpPortNumber,
                                            m_strSmtpUsername,
                                            m_strSmtpPassword,
                                            m_bSmtpSslEnabled);
        }        

        protected override void UpdateProvider()
        {
            using (AutoTransaction atr = new AutoTransaction())
            {                
                NmeaServiceApplication nmeaService = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                bool bRegister = false;
                // An existing provider is unregistered before the update and is registered again
                // later only if that call returned true. A new provider has no ID yet and is
                // always marked for registration.
                if (this.ProviderID > 0)
                {
                    bRegister = nmeaService.ProviderManager.UnregisterProvider(this.ProviderID);
                }
                else
                {
                    bRegister = true; //Always register new providers.   
                }

                try
                {
                    base.UpdateProvider();
                }
                finally
                {
                    // Runs even if the base update throws, so a provider taken out of the manager
                    // is put back. The ID check skips registration when no saved provider exists.
                    if (bRegister && this.ProviderID > 0) //Check if we should try to register and if the provider is in db.
                    {
                        nmeaService.ProviderManager.RegisterProvider(this.ProviderID);
                    }
                }

                // Reached only when the base update did not throw; an exception leaves the using
                // block without Commit.
                atr.Commit();
            }
        }

        public override string Name
        {
            get { return "_UpdateEmailRouteProvider"; }
        }
    }
}
