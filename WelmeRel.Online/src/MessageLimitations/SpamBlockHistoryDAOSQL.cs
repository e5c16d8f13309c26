/*
 * Maps rows of the spam_block_history table, one row per spam-block notification, keyed by
 * spam_block_history_id. The constructor makes that key count downward in the local data set. The
 * properties read and write columns of the loaded row, and LoadByID and Load fill the row from SQL
 * queries.
 */
using System;
using System.Data;
using System.Data.Common;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.MessageLimitations
{
    public class SpamBlockHistoryDAOSQL : DAOItem
    {
        const string TABLE_NAME = "spam_block_history";
        public SpamBlockHistoryDAOSQL()
            : base(TABLE_NAME)
        {
            // With a seed of -1 and a step of -1, new local rows get the IDs -1, -2, -3 and so on,
            // so unsaved rows carry negative IDs.
            this.DataSet.Tables[TABLE_NAME].Columns["spam_block_history_id"].AutoIncrement = true;
            this.DataSet.Tables[TABLE_NAME].Columns["spam_block_history_id"].AutoIncrementSeed = -1;
            this.DataSet.Tables[TABLE_NAME].Columns["spam_block_history_id"].AutoIncrementStep = -1;
        }

        public int RecipientUserID
        {
            get { return GetInteger(TABLE_NAME, "recipient_user_id"); }
            set { SetIntegerNull(TABLE_NAME, "recipient_user_id", value); }
        }
        public string OutgoingItemType
        {
            get { return GetString(TABLE_NAME, "outgoing_item_type"); }
            set { SetString(TABLE_NAME, "outgoing_item_type", value); }
        }
        public DateTime NotificationTimestamp
        {
            get { return GetUtcDateTime(TABLE_NAME, "notification_timestamp"); }
            set { SetUtcDateTime(TABLE_NAME, "notification_timestamp", value); }
        }

        public override string BOType
        {
            get { return String.Empty; }
            set { }
        }

        public override void LoadByID(int iID)
        {
            // The integer ID is concatenated straight into the query. A missing ID leaves the row
            // unfilled.
            string query = "SELECT * FROM spam_block_history WHERE spam_block_history_id = " + iID;
            Fill(query);
        }

        /// <summary>
        /// Finds notifications for this recipient and item type at or after dtSince. The type text
        /// is escaped before it is quoted, and dtSince is formatted as passed in.
        /// </summary>
        public void Load(string strOutgoingType, int iRecipientUserID, DateTime dtSince)
        {
            string query = @"SELECT * 
                   FROM   spam_block_history
                   WHERE  recipient_user_id = " + iRecipientUserID + @"
                          AND outgoing_item_type = '" + DAOBase.EscapeString(strOutgoingType) + @"'
                          AND notification_timestamp >= " + DAOBase.BuildDateTimeString(dtSince);
            Fill(query);
        }
    }
}
