/*
 * A scheduled task opens a database round trip, creates a session for the system user, and sends a
 * _GeocodingMaintenance reindex command through a direct client, routed to the _BACKGROUND device
 * of the command user. The builder packs that route and the operation into an Nmea-parameter
 * command. The executor is queued, needs no acknowledgement and does its work in Commit. Commit
 * runs only for the system user, and only while the Maintenance_ReindexGeocoder site setting
 * exists. The reindex resumes from the ID stored in that setting, saves each positive progress ID
 * back, and removes the setting once the run completes.
 */
using System;
using Privitix.Geo.Geocoding;
using System.Data;
using Privitix.DAO;
using Privitix.Reflection.DAO;
using Privitix.Geo;
using Privitix.Nmea;
using System.IO;
using System.Web;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using System.Net;
using System.Net.Sockets;
using WelmeRel.Online.Directory;
using Privitix.Scheduling;
using Privitix.Geo.Geocoding.Maintenance;
using NLog;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;
using Privitix.Message;

namespace WelmeRel.Online.PostProcessing.Geocoding
{
    /// <summary>
    /// A task that runs _GeocodingMaintenance daily
    /// </summary>
    public class GeocodingMaintenanceTask : IScheduledTask
    {
        /// <summary>
        /// Shared by all task instances; the task's errors are written here instead of being passed
        /// to the caller.
        /// </summary>
        static NLog.Logger m_nlog = LogManager.GetLogger("MaintenanceService");

        /// <summary>
        /// Execute a command that updates the geocoder maintenance tables
        /// </summary>
        /// <param name="context"></param>
        public void Execute(ITaskExecutionContext context)
        {
            // The outer try logs any exception, including one thrown while ending the session or
            // round trip in the finally block, and does not rethrow it.
            try
            {
                try
                {
                    // Opens a round trip on the default pool; the finally block ends the session and the
                    // round trip even if a step fails.
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);

                    SystemUser sysuser = new SystemUser();
                    Privitix.Directory.AuthenticationManager authManagerSystem = new Privitix.Directory.AuthenticationManager();
                    // The system user session has to exist before the client connects with
                    // sysuser.
                    authManagerSystem.CreateSession(sysuser, "void");
                    GateUser user = new GateUser();
                    user.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
                    Device dev = new Device();
                    // The device is looked up by name and owner, so the command user has to be
                    // loaded first; its ID becomes the route target.
                    dev.LoadByNameAndOwner("_BACKGROUND", user);
                    WelmeRel.Online.Net.Direct.WelmeRelClientDirect client = new WelmeRel.Online.Net.Direct.WelmeRelClientDirect();
                    client.Connect(sysuser);
                    // The route is built from "device", the device ID as text, and "direct".
                    client.CmdToServer(new GeocodingMaintenanceCmdBuilder(new ROUTE("device", dev.ID.ToString(), "direct"), GeocodingMaintenanceCmdBuilder.Operation.Reindex));
                    client.Disconnect();
                }
                finally
                {
                    // The session round trip is ended before the DAO round trip that was started
                    // first.
                    Privitix.Directory.Session.EndSessionRoundTrip();
                    DAOFactory.EndRoundTrip("Maintenance");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.ToString(), ex);
            }
        }
    }

    /// <summary>
    /// Creates a _GeocodingMaintenance command
    /// </summary>
    public class GeocodingMaintenanceCmdBuilder : FRCMD
    {
        /// <summary>
        /// Only Reindex exists; as the first member its integer value is 0, and that number is what
        /// goes into the command.
        /// </summary>
        public enum Operation
        {
            Reindex
        }

        /// <summary>
        /// The command carries the name "_GeocodingMaintenance", which is the Name that
        /// GeocodingMaintenanceCmdExe returns.
        /// </summary>
        public GeocodingMaintenanceCmdBuilder(ROUTE route, Operation operation)
            : base(null, "_GeocodingMaintenance", ParameterType.Nmea, 0)
        {
            SetRoute(route);
            // The operation is sent as one FRVAL sentence named "operation" that holds the enum
            // cast to int.
            AddSentence(new FRVAL("operation", (int)operation).ToSentence());
        }
    }

    /// <summary>
    /// Executes a _GeocodingMaintenance command
    /// </summary>
    [Loadable(Installable = true, Description = "Maintenance Command")]
    public class GeocodingMaintenanceCmdExe : OutgoingSystemCmd
    {
        public override string Name
        {
            get
            {
                return "_GeocodingMaintenance";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        /// <summary>
        /// No acknowledgement is asked for this command.
        /// </summary>
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Begin, DoProcessSentence and Rollback do nothing; all of the work is in Commit.
        /// </summary>
        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
        }

        public override void Rollback()
        {
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            // Always queued: the queue runs the items of the device one after another, so two
            // reindex runs never execute at once.
            get { return Privitix.Message.QueueExecuteMode.ForceAsync; }
        }

        public override void Commit()
        {
            // Any session user other than the system user gets an AuthorizationException before a
            // setting is read.
            if (Privitix.Directory.Session.CurrentSession.User.Username != Privitix.Directory.User.SYSTEM_USERNAME)
                throw new AuthorizationException("Insuficient rights to execute _GeocodingMaintenance");

            Privitix.Directory.Settings settings = new Privitix.Directory.SiteSettings();
            settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            // Without this setting no reindex runs and Commit only calls base.Commit.
            if (settings.ContainsValueName("Maintenance_ReindexGeocoder"))
            {
                // The stored value is converted to a long and passed as the starting point of
                // ReindexCache.
                long iLastProcessed = Convert.ToInt64(settings.GetValue("Maintenance_ReindexGeocoder"));
                Reindexer ridx = new Reindexer();
                Reindexer.ReindexResult rridx = null;
                rridx = ridx.ReindexCache(iLastProcessed, 
                    new Privitix.Geo.Geocoding.Maintenance.Reindexer.ProgressChanged( (iStepCurrent, iStepTotal, message, prtResult) =>
                        {
                            UpdateProgress(iStepCurrent, iStepTotal, message, null);
                            DoFlushProgress();

                            if (prtResult != null)
                            {
                                // Only a positive LastProcessedID is saved; it is written and
                                // updated at once, so a run that stops partway leaves the last
                                // saved ID for the next run to start from.
                                if (prtResult.LastProcessedID > 0)
                                {
                                    settings.SetValue("Maintenance_ReindexGeocoder", prtResult.LastProcessedID);
                                    settings.Update();
                                }
                            }
                            }
                        ));
                // Once the reindex reports completion the setting is removed, so later runs skip
                // the reindex until the setting is created again.
                if (rridx.Completed == true)
                {
                    settings.RemoveValue("Maintenance_ReindexGeocoder");
                    settings.Update();
                }
            }
            // base.Commit runs after the reindex, whether or not the setting was present.
            base.Commit();
        }
    }
}
