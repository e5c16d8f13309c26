/*
 * Decides whether report work for an application should hold off because today's imports are not
 * finished, and hooks that check into two report commands. CheckIncompleteImports walks every
 * import rule, keeps those whose tags cover the application or are site-admin tags, and returns
 * true on the first one with no finished archiving status for today. Each extender sets this
 * method as the ShouldAbort delegate of its command type.
 */
using WelmeRel.Archiving.Import;
using WelmeRel.Archiving.Status;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeRel.Reporting.Archiving
{
    public abstract class RequiresImportExtender : Extender
    {
        public static bool CheckIncompleteImports(int iApplicationID)
        {
            ApplicationTagReader applicationReader = new ApplicationTagReader();
            // First() throws if no application has the site-admin BO type.
            int iAdminApplicationID = new ApplicationReader().GetByBOType(ApplicationTagReader.SiteAdminBOType).First().ID;
            // Loaded lazily, so the status query runs only once a matching rule is found, then
            // reused for later rules.
            List<ArchivingStatus> retlist = null;

            var tzm = new TimeZoneManager();
            var tz = tzm.GetUserResource(0, iApplicationID);
            // The window is the application's local calendar day in UTC. For example, at 01:00 UTC
            // on day D with local time UTC+2, the local date is D, so todayStart is 22:00 UTC on
            // D-1.
            var todayStart = tz.ToUniversalTime(tz.ToLocalTime(DateTime.UtcNow).Date);
            var tomorrowStart = todayStart.AddDays(1);


            foreach (ImportRule rule in new ImportRuleReader().GetAll())
            {
                // Rules with no application tags are skipped.
                if (rule.ApplicationTagIDs.Count() > 0)
                {
                    foreach (var appTag in applicationReader.GetByApplicationAndApplicationTag(iAdminApplicationID, rule.ApplicationTagIDs))
                    {
                        // A site-admin tag counts even when the application is not in it.
                        if (appTag.IsInTag(iApplicationID) || appTag.ApplicationTagKind == ApplicationTagKind.SiteAdmin)
                        {
                            if (retlist == null)
                                retlist = new ArchivingStatusReader().GetRange(todayStart, tomorrowStart).ToList();
                            ArchivingStatus status = retlist.Find(x => x.ImportRuleID == rule.ID);
                            // A rule with no status today counts as incomplete, as does any state
                            // other than FINISHED.
                            if (status == null || status.State != ArchivingState.FINISHED)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }


    /// <summary>
    /// For ReportDataProviderProcessCmdExe - abort while there are incomplete imports.
    /// </summary>
    [Loadable(Description = "Extends ReportDataProviderProcessCmdExe with ShouldAbort if there are incomplete imports")]
    public class ReportDataProviderProcessCmdRequiresImportExtender : RequiresImportExtender
    {
        protected override string ExtendedType
        {
            get { return typeof(v3.Command.ReportDataProviderProcessCmdExe).FullName; }
        }


        protected override void DoExtend(IExtensible extensible)
        {
            v3.Command.ReportDataProviderProcessCmdExe obj = extensible as v3.Command.ReportDataProviderProcessCmdExe;
            // The method group is assigned, so imports are checked each time ShouldAbort is
            // invoked, not here.
            obj.ShouldAbort = RequiresImportExtender.CheckIncompleteImports ;

        }
    }

    /// <summary>
    /// For SendReportCmdExeOutgoing - abort while there are incomplete imports.
    /// </summary>
    [Loadable(Description = "Extends SendReportCmdExeOutgoing with ShouldAbort if there are incomplete imports")]
    public class SendReportCmdRequiresImportExtender : RequiresImportExtender
    {
        protected override string ExtendedType
        {
            get { return typeof(v3.Command.SendReportCmdExeOutgoing).FullName; }
        }


        protected override void DoExtend(IExtensible extensible)
        {
            v3.Command.SendReportCmdExeOutgoing obj = extensible as v3.Command.SendReportCmdExeOutgoing;
            obj.ShouldAbort = RequiresImportExtender.CheckIncompleteImports;
        }
    }
}
