using System;
using Privitix.DAO;

namespace WelmeRel.Archiving.Status.DAO
{
    internal class ArchivingStatusWriterDAO : DAOItem
    {
        public const string TABLE_NAME = "archiving_status";

        public ArchivingStatusWriterDAO()
            : base(TABLE_NAME)
        {
        }

        /// <summary>
        /// The table has no bo_type column, so BOType is fixed empty.
        /// </summary>
        public override int ID { get { return GetInteger("archiving_status_id"); } }

        /// <summary>
        /// The table has no bo_type column.
        /// </summary>
        public override string BOType { get { return ""; } set { } }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE archiving_status_id = " + iID);
            // A missing row throws instead of leaving an empty item.
            if (IsBaseEmpty)
                throw new NotFoundException(string.Format("Archiving status with ID {0} was not found", iID));
        }

        /// <summary>
        /// Sets the columns of a new entry; Update inserts it.
        /// </summary>
        public void Add(ArchivingStatus status)
        {
            // Report and finished are left unset here; Finish fills them later together with the
            // final state.
            SetInteger("archiving_rule_id", status.ArchivingRuleID);
            SetInteger("import_rule_id", status.ImportRuleID);
            SetLong("cmd_queue_item_id", status.CmdQueueItemID);
            SetUtcDateTime("period_end", status.PeriodEnd);
            SetString("state", status.State.ToString());
            SetUtcDateTime("started", status.Started);
        }

        public void Finish(int iID, string strReport, ArchivingState state, DateTime dtFinished)
        {
            // Updates by ID without loading the item first. An unknown ID changes no row.
            ExecuteNonQuery("UPDATE " + TABLE_NAME + " SET report = ?, state = ?, finished = ? WHERE archiving_status_id = ?",
                strReport, state.ToString(), dtFinished, iID);
        }
    }
}
