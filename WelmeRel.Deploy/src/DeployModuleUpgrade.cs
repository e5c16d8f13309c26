/*
 * Writes a fixed deploy repository URL into the site settings loaded for the WelmeRel server
 * namespace. Install always writes the URL, while Upgrade writes it only when the key is absent,
 * so an existing value is kept. Both methods log and swallow any exception rather than rethrowing
 * it.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Directory;
using NLog;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// This class contains code to update settings when database is upgraded.
    /// </summary>
    [LoadableAttribute(Installable = true)]
    public class DeployModuleUpgrade : ILoadable
    {
        private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loading does nothing; only Install and Upgrade touch settings.
        /// </summary>
        virtual public void Load(LoadableType loadableType)
        {
        }

        virtual public void Install(LoadableType loadableType)
        {
            try
            {
                string strRepositoryURL = "http://update.example/";

                SiteSettings siteSettings = new SiteSettings();
                siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                siteSettings.SetValue(SettingsKeys.DEPLOY_REPOSITORY_URL, strRepositoryURL);
                siteSettings.Update();
            }
            catch (Exception ex)
            {
                // Each failure is logged twice: once formatted, and once with the exception type
                // name as the message.
                m_nlog.Error("Error executing Install {0}", ex);
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

        virtual public void Upgrade(LoadableType loadableType)
        {
            try
            {
                string strRepositoryURL = "http://update.example/";
             
                SiteSettings siteSettings = new SiteSettings();
                siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                // Only an absent key is filled in, so a URL set earlier survives upgrades.
                if(!siteSettings.ContainsValueName(SettingsKeys.DEPLOY_REPOSITORY_URL))
                {
                    siteSettings.SetValue(SettingsKeys.DEPLOY_REPOSITORY_URL, strRepositoryURL);
                    siteSettings.Update();
                }

            }
            catch (Exception ex)
            {
                m_nlog.Error("Error executing Upgrade {0}", ex);
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }

        }

        public virtual System.Collections.Generic.List<Type> Dependencies
        {
            get
            {
                // Returns null, not an empty list, so callers reading Dependencies must allow for
                // null.
                return null;
            }
        }
    }


}
