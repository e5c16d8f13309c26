/*
 * System command that changes the HTTP and HTTPS push ports. DoProcessSentence collects the
 * Action, HttpPort and HttpsPort values from the incoming sentences. Commit acts only when Action
 * is SetPorts. It then saves both ports into the server site settings, clears the settings cache
 * and restarts every push and RPC listener, and after that the base commit runs.
 */
using System;
using WelmeRel.Online.Directory;
using WelmeRel.Client;
using WelmeRel.Online.Command;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using Privitix.Message;
using NLog;
using System.Transactions;
using System.Threading;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Nmea;
namespace WelmeRel.Online.Net.Http.Command
{
    [Loadable(Installable = true, Description = "Command to update Generic Http Listener settings")]
    public class UpdateGenericListenerCmdExe : SystemCmd
    {
        /// <summary>
        /// Static, so concurrent commands on any instance serialize the load, change and save of
        /// the settings.
        /// </summary>
        private static object m_oUpdateSettingLock = new object();
        /// <summary>
        /// Default used when no HttpPort value arrives or the value does not parse.
        /// </summary>
        private int m_iHttpPort = 80;
        private int m_iHttpsPort = 443;
        private string m_strAction = null;
        public static readonly string SET_PORTS_ACTION = "SetPorts";
        public override void Begin()
        {
        }
        
        public override void Rollback()
        {
        }
        
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);
                if (frVal.IsName("Action"))
                {
                    m_strAction = frVal.Value;
                }
                else if (frVal.IsName("HttpPort"))
                {
                    // TryParse writes 0 on failure, so the default is put back; for example, "abc"
                    // yields 80.
                    if (!int.TryParse(frVal.Value, out m_iHttpPort))
                    {
                        m_iHttpPort = 80;
                    }
                }
                else if (frVal.IsName("HttpsPort"))
                {
                    // Same fallback for HTTPS: a value that does not parse gives 443.
                    if (!int.TryParse(frVal.Value, out m_iHttpsPort))
                    {
                        m_iHttpsPort = 443;
                    }
                }
                
            }
        }
        
        public override void Commit()
        {
            // Any other action, or none at all, changes nothing beyond the base commit.
            if (m_strAction == SET_PORTS_ACTION)
            {
                UpdatePorts(m_iHttpPort, m_iHttpsPort);
                // Restarts run only after the settings are saved and the cache is cleared.
                NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetPushListeners()
                    .ForEach(_listener => _listener.Restart());

                NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetRpcListeners()
                    .ForEach(_listener => _listener.Restart());
            }
            base.Commit();
        }
        
        public void UpdatePorts(int iHttpPort, int iHttpsPort)
        {
            // TimedLock serializes settings updates across threads.
            using (Privitix.Threading.TimedLock tlock = Privitix.Threading.TimedLock.Lock(m_oUpdateSettingLock))
            {
                SiteSettings setting = new SiteSettings();
                setting.LoadByNamespace(Settings.WelmeRelServerNamespace);
                setting.SetValue("HTTP_PUSH_PORT", iHttpPort);
                setting.SetValue("HTTPS_PUSH_PORT", iHttpsPort);
                setting.Update();
            }
            // The cache is reset outside the lock, after Update has saved.
            SettingsManager.ResetSiteSettingsCache();
        }
        
        public override string Name
        {
            get
            {
                return "_UpdateGenericHttpListener";
            }
        }
        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
