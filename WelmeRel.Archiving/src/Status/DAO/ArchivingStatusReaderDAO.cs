using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Archiving.Status.DAO
{
    internal class ArchivingStatusReaderDAO : DAOReaderBase
    {
        private string m_strSQL;

        protected override string GetSqlCommand() { return m_strSQL; }

        /// <summary>
        /// The range is half-open: dtFrom is included, dtTo is not. Results come newest first, with
        /// ties by higher ID. The body runs lazily, so the SQL is set and executed only when
        /// enumerated.
        /// </summary>
        public IEnumerable<ArchivingStatus> GetRange(DateTime dtFrom, DateTime dtTo)
        {
            m_strSQL = "SELECT * FROM " + ArchivingStatusWriterDAO.TABLE_NAME + " WHERE started >= ? AND started < ? ORDER BY started DESC, archiving_status_id DESC";
            foreach (IDataReader dr in Execute(dtFrom, dtTo))
            {
                ArchivingStatus status = new ArchivingStatus();
                status.ID = GetInteger(dr, "archiving_status_id");
                status.ArchivingRuleID = GetInteger(dr, "archiving_rule_id");
                status.ImportRuleID = GetInteger(dr, "import_rule_id");
                status.CmdQueueItemID = GetLong(dr, "cmd_queue_item_id");
                status.PeriodEnd = GetUTCDateTime(dr, "period_end");
                // Case-sensitive: the stored text must match an ArchivingState name exactly, or
                // Enum.Parse throws.
                status.State = (ArchivingState)Enum.Parse(typeof(ArchivingState), GetString(dr, "state"));
                status.Started = GetUTCDateTime(dr, "started");
                status.Finished = GetUTCDateTime(dr, "finished");
                status.Report = GetString(dr, "report");
                yield return status;
            }
        }
    }
}
