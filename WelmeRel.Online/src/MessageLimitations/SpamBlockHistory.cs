/*
 * Business-object record of one spam-block notification: the recipient user, the outgoing item
 * type and the send time. It is stored in spam_block_history through SpamBlockHistoryDAOSQL.
 * SpamBlockManager loads it for a user, type and start time. An ID of zero or less there means no
 * notification has been sent yet, and in that case SpamBlockManager fills in a new record and
 * saves it.
 */
using Privitix.DAO;

namespace WelmeRel.Online.MessageLimitations
{
    /// <summary>
    /// Spam block notifications sent for a recipient and outgoing
    /// message type
    /// </summary>
    public class SpamBlockHistory : BOItem
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public SpamBlockHistory()
        {
            SetDaoObject(new SpamBlockHistoryDAOSQL());
        }

        public int RecipientUserID
        {
            get { return DAO.RecipientUserID; }
            set { DAO.RecipientUserID = value; }
        }
        public string OutgoingItemType
        {
            get { return DAO.OutgoingItemType; }
            set { DAO.OutgoingItemType = value; }
        }
        public System.DateTime NotificationTimestamp
        {
            get { return DAO.NotificationTimestamp; }
            set { DAO.NotificationTimestamp = value; }
        }

        /// <summary>
        /// Forwards the call to the DAO query, which matches notifications at or after dtSince.
        /// </summary>
        public void Load(string strOutgoingType, int iRecipientUserID, System.DateTime dtSince)
        {
            DAO.Load(strOutgoingType, iRecipientUserID, dtSince);
        }

        /// Data access object
        protected SpamBlockHistoryDAOSQL DAO
        {
            get { return (SpamBlockHistoryDAOSQL)DaoBaseObject; }
        }
    }
}
