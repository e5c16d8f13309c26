/*
 * Scheduled task that turns the nightly trigger into a queued command. It opens a DAO roundtrip
 * and a system-user session, loads the _BACKGROUND device owned by the command user, and sends a
 * _Maintenance command to it over a direct client. MaintenanceCmdExe does the actual maintenance
 * when the queue runs that command.
 */
using System;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Tracks;
using NLog;
using Privitix.Scheduling;

namespace WelmeRel.Online.PostProcessing
{
    public class NightlyMaintenance : IScheduledTask
    {
        /// <summary>
        /// Runs from the scheduler and queues a _Maintenance command to the _BACKGROUND device.
        /// Errors are logged and never reach the scheduler.
        /// </summary>
        public void Execute(ITaskExecutionContext context)
        {            
            try
            {
                // Session.EndSessionRoundTrip and DAOFactory.EndRoundTrip run even when a load or
                // the send throws. The outer catch logs such errors, including ones from the
                // finally block.
                try
                {
                    // Start a roundtrip
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);

                    SystemUser su = new SystemUser();
                    AuthenticationManager am = new AuthenticationManager();
                    am.CreateSession(su, "void");

                    // Load the command user

                    GateUser gu = new GateUser();
                    gu.LoadByUsername(GateUser.CMD_USERNAME);

                    Device dev = new Device();
                    dev.LoadByNameAndOwner("_BACKGROUND", gu);

                    WelmeRelClientDirect client = new WelmeRelClientDirect();
                    client.Connect(su);

                    WelmeRel.Online.PostProcessing.MaintenanceCmdBuilder cmd3 = new MaintenanceCmdBuilder(
                        new Privitix.Nmea.ROUTE(
                        "device",
                        dev.ID.ToString(), "direct"));

                    // MaintenanceCmdExe is ForceAsync, so this call does not wait for the
                    // maintenance work.
                    client.CmdToServer(cmd3);

                    client.Disconnect();
                }
                finally
                {
                    // Always end roundtrip
                    Session.EndSessionRoundTrip();
                    DAOFactory.EndRoundTrip("Maintenance");
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.ToString(), e);
            }
        }

        private Logger m_nlog = LogManager.GetLogger("MaintenanceService");
    }

    public class MaintenanceCmdBuilder : FRCMD
    {
        /// <summary>
        /// No sentences are added, only the route is set, and MaintenanceCmdExe ignores any
        /// sentences it receives.
        /// </summary>
        public MaintenanceCmdBuilder(ROUTE route) 
            : base(null, "_Maintenance", ParameterType.Inline)
        {
            // The route to the _BACKGROUND device decides which queue executes the command.
            SetRoute(route);
        }
    }
}
