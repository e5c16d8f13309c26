using WelmeRel.Archiving.Import;
using WelmeRel.Archiving.Status;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.ScheduledReportProgress;
using WelmeRel.Reporting.v3.ScheduledReportProgress.Command;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Functional;

namespace WelmeRel.Reporting.Archiving
{
    [Loadable(Description = "Reporting Import Finalizer", Installable = true)]
    public class ReportingImportFinalizer : ImportFinalizer
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        ///  We just check all existing scheduled reports that are in waitForData state since the start of the local day.
        ///  if the imports since prev day is complete then the report parentcustomer would have already tried to send the report
        ///  but failed due to FAILED_LICENSE_CHECK_DATA_IMPORTED. In that situation we need to retry these reports.
        /// </summary>
        /// <param name="rule">Rule.</param>
        /// <param name="importOutcome">Import outcome.</param>
        public override void PostImport(ImportRule rule, ImportOutcome importOutcome)
        {
            // Errors are only logged and never rethrown, so retrying reports can't fail the
            // import. Because the try wraps the whole loop, one failing application skips the
            // rest.
            try
            {
                var applicationIDs = new List<int>(Privitix.Directory.ApplicationTagReader.GetApplicationIDs(rule.ApplicationTagIDs));

                // One system session is shared by every client connection made below.
                var user = new SystemUser();
                new AuthenticationManager().CreateSession(user, null);

                foreach (var appId in applicationIDs)
                {
                    var tzm = new TimeZoneManager();
                    var tz = tzm.GetUserResource(0, appId);
                    // Local midnight is converted back to UTC. For example, in a UTC+2 zone at
                    // 01:30 local, the window starts at 22:00 UTC on the previous day.
                    var localToday = tz.ToLocalTime(DateTime.UtcNow).Date;
                    var from = tz.ToUniversalTime(localToday);
                    // Only reports scheduled from the start of the application's local day up to
                    // now are considered.
                    var all = new ScheduledReportReader().GetByApplication(appId, from,DateTime.UtcNow);
                    
                    var waitForDataScheduledReports = all.ToList()
                        .FindAll(x => x.ReportState == ScheduledReportState.WaitForData);
                    var idsToRetry = waitForDataScheduledReports.Select(x => x.ID);
                    // The server is contacted only when there is at least one report to retry.
                    if (idsToRetry.Count() > 0)
                    {
                        var cmd = new RetryScheduledReportsCmdBuilder(idsToRetry);
                        var client = new WelmeRelClientDirect();
                        client.Connect(user);
                        client.CmdToServer(cmd);
                        client.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed in PostImport RuleId:{0}. ({1}) {2}", rule.ID, ex.Message, ex.StackTrace));
            }
        }
    }
}
