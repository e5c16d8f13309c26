/*
 * Hooks into track data cleanup so that each track about to be deleted is first exported under
 * every track data archiving rule that applies to the cleanup's application. DoExtend loads those
 * rules, opens a status log entry and prepares a storage for each, and initializes one shared
 * exporter. These collections, keyed by rule ID, are then read by the two handlers. m_tryExportOne
 * runs per track when deletion is being approved, and m_writeReports finalizes each storage and
 * log after deletion completes, so DoExtend must run first.
 */
using WelmeRel.Online.Archiving.Tracks;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Factories;
using WelmeRel.Archiving.Export;
using WelmeRel.Archiving;
using System;
using System.Collections.Generic;
using WelmeRel.Cleanup.Providers;
using WelmeRel.Cleanup.Providers.TrackData;
using WelmeRel.Online;
using Privitix.Reflection;

namespace WelmeRel.Cleanup.Archiving
{
    [Loadable(Installable=false, Description = "Extend track cleanup to export first.")]
    public class ArchivingCleanupExtender : Extender
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        List<ArchivingRule> _rules = null;        
        DateTime _dtCleanupPeriodEnd = DateTime.MinValue;

        Dictionary<int, int> _dicReportIDs = new Dictionary<int, int>();
        Dictionary<int, IStorage> _storages = new Dictionary<int, IStorage>();
        TrackExporter exporter;
        protected override void DoExtend(Privitix.Reflection.IExtensible extensible)
        {
            exporter = new TrackExporter();
            TrackDataCleanupProvider trackCleanup = extensible as TrackDataCleanupProvider;
            ArchivingManager am = new ArchivingManager();
            // Only rules applied to this provider's ApplicationID are kept, and the handlers
            // iterate this same list.
            _rules = am.GetArchivingRules(ArchivingRuleKind.TrackData).FindAll(delegate (ArchivingRule rule) { return ArchivingManager.IsAppliedToApplication(rule, trackCleanup.ApplicationID); });

            // The bool m_tryExportOne returns is handed back to the provider through this handler.
            trackCleanup.OnApproveDelete += new ExtenderHandler<bool, WelmeRel.Tracks.TrackInfoBag>(m_tryExportOne);
            trackCleanup.OnDeleteCompleted += new ExtenderHandler(m_writeReports);

            _dtCleanupPeriodEnd = trackCleanup.PeriodDateTime;
            foreach (ArchivingRule rule in _rules)
            {
                // The new status ID is kept in _dicReportIDs so m_writeReports can update the same
                // log entry later.
                rule.CurrentStatusID = new ArchivingReportManager().AddLog(ArchivingStatus.NewExport(rule.ID, trackCleanup.CmdQueueItemID, _dtCleanupPeriodEnd));
                _dicReportIDs[rule.ID] = rule.CurrentStatusID;
                
                Storage tmpStorage = Storage.Create(rule.Target);
                Progress p = new Progress(new TrackArchivingFactory().GetSectionCount(tmpStorage));
                am.PrepareStorage(tmpStorage, rule, p);
                _storages[rule.ID] = tmpStorage;
                // One exporter serves all rules, so it is initialized once per rule with that
                // rule's storage.
                exporter.Initialize(rule, _storages[rule.ID]);
            }
        }

        bool m_tryExportOne(WelmeRel.Tracks.TrackInfoBag bag)
        {
            TrackArchivingFactory factory = new TrackArchivingFactory();
            TrackProvider prov = new TrackProvider();
            // Set by any rule that throws, which makes the method return false; true means every
            // rule exported or ignored the track without an exception.
            bool shouldDelete = false;
            foreach (ArchivingRule rule in _rules)
            {
                try
                {
                    WelmeRel.Archiving.Writers.IArchiveWriter writer = factory.CreateWriter(rule.Target.Format);
                    // A track starting before the rule's StartDate is only counted as ignored,
                    // e.g. MinTime of March 1 against a StartDate of April 1 exports nothing for
                    // that rule.
                    if (bag.BoundingBox.MinTime >= rule.StartDate)
                    {
                        WelmeRel.Archiving.Archives.IArchive ida = prov.LoadTrackData(bag, rule);
                        exporter.ExportOne((WelmeRel.Online.Archiving.Tracks.TrackInfoArchive)ida, writer, _storages[rule.ID], rule);
                    }
                    else
                        exporter.Counters.Ignore++;
                }
                catch (Exception exp)
                {
                    m_nlog.ErrorException("Error on export on cleanup: " + exp.Message, exp);
                    shouldDelete = true;
                }
            }
            return !shouldDelete;
        }

        void m_writeReports()
        {
            foreach (ArchivingRule rule in _rules)
            {
                try
                {
                    // A fresh Progress is sized like the one in DoExtend.
                    Progress p = new Progress(new TrackArchivingFactory().GetSectionCount(_storages[rule.ID]));
                    exporter.OnEndExport(_storages[rule.ID], p);
                    new ArchivingManager().ExportTemplates(_storages[rule.ID], rule);
                    // Counters belong to the shared exporter, so every rule's log receives the
                    // same combined counts.
                    new ArchivingReportManager().UpdateLog(_dicReportIDs[rule.ID], exporter.Counters.ToString(), true);
                }
                catch(Exception exp)
                {
                    // The failure is recorded with a false flag and the loop moves on, so one
                    // rule's error leaves the others to finalize.
                    new ArchivingReportManager().UpdateLog(_dicReportIDs[rule.ID], "Error finalizing export: " + exp, false);
                }
            }
        }

        #region Public properties

        /// <summary>
        /// Names the provider type this extender attaches to.
        /// </summary>
        protected override string ExtendedType
        {
            get { return typeof(WelmeRel.Cleanup.Providers.TrackData.TrackDataCleanupProvider).FullName; }
        }

        #endregion
    }
}
