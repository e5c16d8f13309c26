/*
 * Queues a _PostProcessor command to the _BACKGROUND device of the command user from m_Process,
 * then arms a one-shot timer that calls m_Process again after 3 * 3600 * 1000 = 10,800,000 ms,
 * which is three hours. Each run opens a DAO roundtrip and a system-user session and closes both
 * in a finally block. It logs errors instead of throwing, so a failed run still arms the next one.
 * Install enables the plugin; Upgrade disables it and re-enables it only for old versions up to a
 * fixed one.
 */
using System;
using System.Threading;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Directory.Service;
using NLog;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.PostProcessing
{
    [Loadable(Description = "Tracks processing service", Installable = true)]
    public class GatePostProcessorService : ServicePlugin
    {
        public GatePostProcessorService()
        {
        }

        public bool NoStartDelay
        {
            get { return m_bNoStartDelay; }
            set { m_bNoStartDelay = value;  }
        }


        protected override void OnStart()
        {
        }

        protected override void OnStop()
        {
        }

        private Logger m_nlog = LogManager.GetLogger("GatePostProcessorService");
        private Timer m_timer = null;
        private bool m_bNoStartDelay = false;
        private bool m_bIsStarted = false;


        /// <summary>
        /// Sends a _PostProcessor command to the _BACKGROUND device owned by the command user,
        /// using a system-user session.
        /// </summary>
        private void m_Process(object oState)
        {
            try
            {
                // The timer is armed in the finally block before the roundtrips end. It is
                // therefore re-armed even when a load, the send or ending a roundtrip throws; the
                // outer catch only logs.
                try
                {
                    // Start a roundtrip
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);

                    SystemUser su = new SystemUser();
                    AuthenticationManager am = new AuthenticationManager();
                    // Session.EndSessionRoundTrip in the finally block closes this session, and
                    // the direct client below connects as this same system user.
                    am.CreateSession(su, "void");

                    // Load the command user

                    GateUser gu = new GateUser();
                    gu.LoadByUsername(GateUser.CMD_USERNAME);

                    Device dev = new Device();
                    dev.LoadByNameAndOwner("_BACKGROUND", gu);

                    WelmeRelClientDirect client = new WelmeRelClientDirect();
                    client.Connect(su);


                    PostProcessorCmdBuilder cmd3 = new PostProcessorCmdBuilder(
                        new Privitix.Nmea.ROUTE(
                        "device",
                        dev.ID.ToString(), "direct"));

                    client.CmdToServer(cmd3);

                    client.Disconnect();
                }
                finally
                {
                    // Process the tracks every now and then
                    m_timer = new Timer(
                        new TimerCallback(m_Process),
                        null,
                        3 * 3600 * 1000,
                        Timeout.Infinite);


                    // Always end roundtrip
                    Session.EndSessionRoundTrip();
                    DAOFactory.EndRoundTrip("PostProcessor");
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.ToString(), e);
            }
        }

        // Install the service
        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);

            // Set the service to enabled
            Enabled = true;
            Update();
        }


        // Upgrade the service
        public override void Upgrade(LoadableType typeInfo)
        {
            // Always disable the plugin when upgrading
            Enabled = false;

            // Enabled is cleared before base.Upgrade runs, so upgrades from newer versions end
            // with the plugin disabled.
            base.Upgrade(typeInfo);

            // Version compares each part as a number, so only old versions at or below this one
            // are re-enabled and saved.
            if (new Version(typeInfo.OldVersion) <= new Version("3.0.0.2660"))
            {
                // enabled
                Enabled = true;
                Update();
            }
        }


        private static bool m_bOneInstance = false;
    }
}
