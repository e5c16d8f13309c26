using System;
using System.Configuration;
using System.Web;
using NLog;
using WelmeRel.Client;


namespace WelmeRel.Online 
{
    /// <summary>
    /// Contains a set of settings that should be added here. Not in app.config.
    /// </summary>
    public class GateConfig
    {
        /// <summary>
        /// Static field initializer; constructing this object is what reads the pool setting, so it
        /// runs once, before the first use of any static member of GateConfig.
        /// </summary>
        private static EnableWelmeRelClientConnectionPooling m_oDummy = new EnableWelmeRelClientConnectionPooling();

        /// <summary>
        /// Used by WelmeRelClient
        /// </summary>
        public static int AuthenticationTimeout = 60000;

        /// <summary>
        /// Used by WelmeRelClient
        /// </summary>
        public static int CommandTimeout = 5 * 60000;
    }

    /// <summary>
    /// Enable connection pooling for WelmeRel clients
    /// </summary>
    internal class EnableWelmeRelClientConnectionPooling
    {
        /// <summary>
        /// Turns pooling on only when the app setting WelmeRelClientPool is exactly "1"; any other
        /// value or a missing key leaves ConnectionPoolEnabled as it was.
        /// </summary>
        public EnableWelmeRelClientConnectionPooling()
        {
            // Any failure reading configuration or logging is swallowed, so a bad config never
            // stops GateConfig from being initialized.
            try
            {
                string strAppSetting = System.Configuration.ConfigurationManager.AppSettings["WelmeRelClientPool"];

                if (strAppSetting != null && strAppSetting == "1")
                {
                    LogManager.GetCurrentClassLogger().Info("WelmeRelClient pooling enabled");
                    WelmeRelClient.ConnectionPoolEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
