/*
 * Brings the stored push-listener settings in line with a given URL. ValidateAndUpdateSettings
 * reads the current ports, scheme and hostname, then writes only what differs. Scheme and hostname
 * go straight into the site settings under a shared lock, while port changes are sent to the
 * server as a command. Each write resets the SettingsManager site-settings cache, and every server
 * command is sent as SystemUser over a trusted client connection that is disconnected in a finally
 * block.
 */
using Privitix.IocSetup;
using System;
using Privitix.Directory;
using Privitix.Threading;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Http.Command;
using WelmeRel.Online.Net.Tcp;
using NLog;

namespace WelmeRel.Online.Net.Http
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Returns true if any setting was written. Example: stored ports 80 and 443 and scheme
        /// http, with a URL that is https on port 8443 and has a non-loopback host equal to
        /// URI_HOSTNAME. Then httpsPort becomes 8443, the scheme is set to https, the hostname is
        /// left alone and setListenerPort(80, 8443) runs, so the result is true.
        /// </summary>
        public static bool ValidateAndUpdateSettings(Uri url)
        {
            bool settingsChanged = false;
            try
            {
                int currentHttpPushPort;
                int currentHttpsPushPort;
                string currentScheme;
                string currentHostnames;
                getListenerPortFromSettings(out currentHttpPushPort, out currentHttpsPushPort, out currentScheme,
                                            out currentHostnames);

                // Only the port of the URL's own scheme can change; the other port keeps its
                // stored value and is passed back unchanged to setListenerPort.
                int httpPort = currentHttpPushPort;
                int httpsPort = currentHttpsPushPort;
                if (url.Scheme == Uri.UriSchemeHttp)
                {
                    if (currentHttpPushPort != url.Port)
                    {
                        httpPort = url.Port;
                    }
                }
                else if (url.Scheme == Uri.UriSchemeHttps)
                {
                    if (currentHttpsPushPort != url.Port)
                    {
                        httpsPort = url.Port;
                    }
                }

                if (url.Scheme != currentScheme)
                {
                    setUriScheme(url.Scheme);
                    settingsChanged = true;
                }

                // Loopback URLs never overwrite the stored hostname.
                if (!url.IsLoopback && url.Host != currentHostnames)
                {
                    setHostname(url.Host);
                    settingsChanged = true;
                }


                if (currentHttpPushPort != httpPort || currentHttpsPushPort != httpsPort)
                {
                    setListenerPort(httpPort, httpsPort);
                    settingsChanged = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the return value then reports only the
                // writes finished before the failure.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }

            return settingsChanged;
        }

        private static void getListenerPortFromSettings(out int iHttpPort, out int iHttpsPort, out string strUriScheme,
                                                        out string strBaseHostname)
        {
            // Reads through the SettingsManager cache, which is why the setters reset that cache
            // after writing. Missing values fall back to 80, 443, http and an empty hostname.
            var ss = SettingsManager.GetSiteSettings();
            var iValue = ss.GetValue("HTTP_PUSH_PORT");
            iHttpPort = iValue != null ? (int)iValue : 80;
            iValue = ss.GetValue("HTTPS_PUSH_PORT");
            iHttpsPort = iValue != null ? (int)iValue : 443;
            var strValue = ss.GetValue("URI_SCHEME");
            strUriScheme = strValue != null ? (string)strValue : Uri.UriSchemeHttp;
            strValue = ss.GetValue("URI_HOSTNAME");
            strBaseHostname = strValue != null ? (string)strValue : string.Empty;
        }

        private static void setListenerPort(int iHttpPort, int iHttpsPort)
        {
            var actingUser = new SystemUser();
            // The command is sent as SystemUser only for the duration of this using block.
            using (AuthenticationManager.SwitchUser(actingUser))
            {
                var client = new WelmeRelClientTrust();
                client.ConnectTrusted();
                try
                {
                    client.CmdToServer(new UpdateGenericListenerCmdBuilder(iHttpPort, iHttpsPort));
                    // Reset after the command so later cached reads reload the site settings.
                    SettingsManager.ResetSiteSettingsCache();
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        private static void setUriScheme(string strUriScheme)
        {
            // The lock keeps the load, set and Update sequences of setUriScheme and setHostname
            // from interleaving within this process.
            using (TimedLock.Lock(m_oUpdateSettingLock))
            {
                var ss = new SiteSettings();
                ss.LoadByNamespace(Settings.WelmeRelServerNamespace);
                ss.SetValue("URI_SCHEME", strUriScheme);
                ss.Update();
            }
            // The cache reset happens after the lock is released and before the Cache command is
            // sent to the server.
            SettingsManager.ResetSiteSettingsCache();
            var actingUser = new SystemUser();
            using (AuthenticationManager.SwitchUser(actingUser))
            {
                var client = new WelmeRelClientTrust();
                client.ConnectTrusted();
                try
                {
                    client.CmdToServer(new Privitix.Nmea.Command.Cache(new SettingsManager(), default(Privitix.Nmea.Command.ICacheAction), null));
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// Same sequence as setUriScheme, applied to URI_HOSTNAME.
        /// </summary>
        private static void setHostname(string strHostname)
        {
            using (TimedLock.Lock(m_oUpdateSettingLock))
            {
                var ss = new SiteSettings();
                ss.LoadByNamespace(Settings.WelmeRelServerNamespace);
                ss.SetValue("URI_HOSTNAME", strHostname);
                ss.Update();
            }
            SettingsManager.ResetSiteSettingsCache();
            var actingUser = new SystemUser();
            using (AuthenticationManager.SwitchUser(actingUser))
            {
                var client = new WelmeRelClientTrust();
                client.ConnectTrusted();
                try
                {
                    client.CmdToServer(new Privitix.Nmea.Command.Cache(new SettingsManager(), default(Privitix.Nmea.Command.ICacheAction), null));
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// Shared by setUriScheme and setHostname only.
        /// </summary>
        private static object m_oUpdateSettingLock = new object();
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
