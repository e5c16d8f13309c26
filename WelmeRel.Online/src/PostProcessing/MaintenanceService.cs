/*
 * Schedules maintenance work when the service starts. OnStart clears the Maintenance scheduler and
 * adds a daily NightlyMaintenance task at 03:00 local time. When the site setting
 * Maintenance_ReindexGeocoder exists, it also adds a GeocodingMaintenanceTask every five minutes.
 * Install enables the service. Install and Upgrade both write that setting with value 0 when the
 * old version is at or below a fixed one, so the geocoder task is scheduled from the next start
 * on.
 */
using System;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Tracks;
using NLog;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;
using WelmeRel.Online.PostProcessing.Geocoding;

namespace WelmeRel.Online.PostProcessing
{
    [Loadable(Description = "Maintenance service", Installable = true)]
    public class MaintenanceService : ServicePlugin
    {
        public MaintenanceService()
        {
        }


        protected override void OnStart()
        {
            Locale locale = Session.CurrentSession.Locale;
            // The offset is used as seconds; (long)gmtOffset * 10,000,000 converts it to ticks.
            // For example, an offset of 3600 moves 03:00 UTC to 02:00 UTC, which is 03:00 local.
            double gmtOffset = locale.TimeZone.GetUTCOffset(DateTime.UtcNow);
            DateTime startToday = DateTime.UtcNow;

            // Only the hour, minute and second of the shifted time reach the trigger, so the date
            // taken from UtcNow does not affect the schedule.
            DateTime datetime0300GMT = new DateTime(startToday.Year, startToday.Month, startToday.Day, 3, 0, 0, DateTimeKind.Utc);
            // For an offset of -18000 seconds, 03:00 UTC minus -5 hours gives 08:00 UTC, which is
            // 03:00 at that offset.
            DateTime datetime0300local = datetime0300GMT - new TimeSpan((long)gmtOffset * 10000000);

            
            SchedulerManager schedulerManager = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager();

            IScheduler scheduler = schedulerManager.GetScheduler("Maintenance", true);
            // Clears tasks from any earlier start so a restart does not schedule the nightly job
            // twice.
            scheduler.RemoveAllTasks();

            // Daily at 03:00
            scheduler.Schedule(new TaskDescription("NightlyMaintenance", "Group", typeof(NightlyMaintenance)), 
                new DailyTrigger(datetime0300local.Hour, datetime0300local.Minute, datetime0300local.Second, 0, true));


            // Maintenance_ReindexGeocoder
            Settings settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

            // Only the presence of the setting is checked. The value 0 written on upgrade still
            // enables reindexing.
            if (settings.ContainsValueName("Maintenance_ReindexGeocoder"))
            {
                // Every 5 minutes
                scheduler.Schedule(new TaskDescription("ReindexGeocoder", "Group", typeof(GeocodingMaintenanceTask)),
                    new IntervalTrigger(5 * 60 * 1000, DateTime.UtcNow, 0, false));
            }
        }

        /// <summary>
        /// Scheduled tasks are left in place here; the next OnStart clears them before scheduling
        /// again.
        /// </summary>
        protected override void OnStop()
        {
        }

        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);

            Enabled = true;
            Update();

            // Runs after Enabled is saved with Update, so the setting is written on install as
            // well as on upgrade.
            m_UpgradeOrInstall(typeInfo);
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            base.Upgrade(typeInfo);

            m_UpgradeOrInstall(typeInfo);
        }

        private void m_UpgradeOrInstall(LoadableType typeInfo)
        {
            Version oldVersion = new Version(typeInfo.OldVersion);

            // Maintenance_ReindexGeocoder
            if (oldVersion <= new Version("3.1.0.3995"))
            {
                Settings settings = new SiteSettings();
                settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                // The value 0 only creates the setting; OnStart tests whether the name exists and
                // never reads the value.
                settings.SetValue("Maintenance_ReindexGeocoder", 0);
                settings.Update();
            }
        }

    
        private Logger m_nlog = LogManager.GetLogger("MaintenanceService");
    }
}
