using System;

namespace WelmeRel.Archiving.Status
{
    /// <summary>
    /// Log entry of one archiving run: an export under an archiving rule or an import under an
    /// import rule (the other rule ID is 0), when it ran, how it ended and its report.
    /// </summary>
    public class ArchivingStatus
    {
        public int ID { get; set; }

        public int ArchivingRuleID { get; set; }

        public int ImportRuleID { get; set; }

        /// <summary>
        /// The queued command that started the run (e.g. a cleanup), 0 for none.
        /// </summary>
        public long CmdQueueItemID { get; set; }

        /// <summary>
        /// End (UTC) of the period whose data the run handles.
        /// </summary>
        public DateTime PeriodEnd { get; set; }

        public ArchivingState State { get; set; }

        public DateTime Started { get; set; }

        public DateTime Finished { get; set; }

        public string Report { get; set; }

        /// <summary>
        /// A new, running export of the rule's data up to dtPeriodEnd, started now.
        /// </summary>
        public static ArchivingStatus NewExport(int iArchivingRuleID, long lCmdQueueItemID, DateTime dtPeriodEnd)
        {
            ArchivingStatus status = new ArchivingStatus();
            status.ArchivingRuleID = iArchivingRuleID;
            status.CmdQueueItemID = lCmdQueueItemID;
            status.PeriodEnd = dtPeriodEnd;
            status.State = ArchivingState.RUNNING;
            status.Started = DateTime.UtcNow;
            return status;
        }
    }
}
