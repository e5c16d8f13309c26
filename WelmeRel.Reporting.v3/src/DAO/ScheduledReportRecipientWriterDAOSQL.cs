using System;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    /// <summary>
    /// One row of reportv3_scheduled_report_recipient: the delivery of a scheduled run to a user.
    /// </summary>
    public class ScheduledReportRecipientWriterDAOSQL : DAOItem
    {
        /// <summary>
        /// The item is bound to this table; Add clears its rows by the same name.
        /// </summary>
        private const string TABLE = "reportv3_scheduled_report_recipient";

        public ScheduledReportRecipientWriterDAOSQL()
            : base(TABLE)
        {
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE + " WHERE scheduled_report_recipient_id = " + iID, TABLE);
            // An empty load means no row has this ID.
            if (IsBaseEmpty)
                throw new NotFoundException("Scheduled report recipient ID = " + iID + " does not exist");
        }

        /// <summary>
        /// Loads the recipient row of a user in a run; the item stays new when there is none.
        /// </summary>
        public void LoadByStateIDAndUserID(int iReportStateID, int iUserID)
        {
            Fill("SELECT * FROM " + TABLE + " WHERE scheduled_report_status_id = " + iReportStateID + " AND user_id = " + iUserID, TABLE);
        }

        public void Add(ScheduledReportRecipient recipient)
        {
            // Drops the rows of any earlier load, so the values below are not set on a loaded
            // recipient.
            DataSet.Tables[TABLE].Clear();
            SetInteger("scheduled_report_status_id", recipient.ScheduledReportStatusID);
            SetInteger("user_id", recipient.UserID);
            FilePath = recipient.FilePath;
            RecipientStatus = recipient.RecipientState;
            ErrorMessage = recipient.ErrorMessage;
            // An unset LastUpdated (DateTime.MinValue) is replaced by the current UTC time, so a
            // new row never stores the minimum date.
            LastUpdated = recipient.LastUpdated == DateTime.MinValue ? DateTime.UtcNow : recipient.LastUpdated;
        }

        /// <summary>
        /// Status ID and user ID have no setters; they are written only through Add.
        /// </summary>
        public int ScheduledReportStatusID
        {
            get { return GetInteger("scheduled_report_status_id"); }
        }

        public int UserID
        {
            get { return GetInteger("user_id"); }
        }

        public string FilePath
        {
            get { return GetString("file_path"); }
            set { SetString("file_path", value); }
        }

        /// <summary>
        /// Stored as the integer of the enum, so renumbering ScheduledReportRecipientState changes
        /// the meaning of existing rows.
        /// </summary>
        public ScheduledReportRecipientState RecipientStatus
        {
            get { return (ScheduledReportRecipientState)GetInteger("recipient_state"); }
            set { SetInteger("recipient_state", (int)value); }
        }

        public string ErrorMessage
        {
            get { return GetString("error_message"); }
            set { SetString("error_message", value); }
        }

        public DateTime LastUpdated
        {
            get { return GetUtcDateTime("last_updated"); }
            set { SetUtcDateTime("last_updated", value); }
        }
    }
}
