/*
 * Queue DAO for message providers. It names provider_message_queue and provider_message as the
 * queue and item tables for the base class, and it loads a provider's queue. It also answers two
 * counting questions, and both counting queries filter by ID, so they look only at the loaded
 * queue's items.
 */
using System;

using Privitix.DAO;


namespace Privitix.Message.DAO
{
    public class MessageQueueDAOSQL : QueueDAOSQL
    {
        #region MemberVariables
        private const string TABLE_NAME = "provider_message_queue";
        #endregion


        #region MessageQueue_Members
        public int MessageProviderID
        {
            set { SetInteger(TABLE_NAME, "msg_prov_id", value); }
            get { return GetInteger(TABLE_NAME, "msg_prov_id"); }
        }

        public void LoadByMessageProvider(int iMsgProvID)
        {
            // Throws NotFoundException when the provider has no queue row.
            string strSQL = "SELECT * FROM provider_message_queue WHERE msg_prov_id = " + iMsgProvID;
            Fill(strSQL);

            if (IsBaseEmpty)
            {
                throw new NotFoundException("No queue found for MessageProvider " + iMsgProvID);
            }
        }

        /// <summary>
        /// A message counts as a duplicate when this queue already holds one with the same client
        /// timestamp, address and text whose status is not Unknown. Items that are not
        /// ProviderMessage are never duplicates.
        /// </summary>
        public override bool IsDuplicate(QueueItem item)
        {
            ProviderMessage message = item as ProviderMessage;
            bool dub = false;

            if (message != null)
            {
                // The client timestamp, address and text must all match. The COUNT result is
                // parsed through its text, which accepts whichever integer type the driver
                // returns.
                string strSQL = "SELECT COUNT(*) FROM provider_message WHERE queue_id = "+ID+" "+
                                "AND timestamp_client = " + DAOBase.BuildDateTimeString(message.TimestampClient) + " " +
                                "AND client_address = '" + DAOBase.EscapeString(message.ClientAddress) + "' " +
                                "AND delivery_status <> "+(int)DeliveryStatus.Unknown+" " +                    
                                "AND message = '" + DAOBase.EscapeString(message.Message) + "'";

                object result = ExecuteScalar(strSQL);     

                int count = int.Parse(result.ToString());
                dub = count > 0;
            }

            return dub;
        }

        public override int CountQueuedOutgoingItemsSince(string strClientAddress, DateTime dtSince)
        {
			
			// These are the statuses that count as sent or on their way. Any other status, Unknown
			// included, is left out of the count.
			int[] iSentStatus = new int[] 
			{ 
				(int)DeliveryStatus.Delivered,
				(int)DeliveryStatus.Pending,
				(int)DeliveryStatus.QueuedRequiresAck,
				(int)DeliveryStatus.Queued
			};

            // Counts outgoing items for the address queued at or after dtSince. For example, two
            // Queued, one Pending and one Delivered item since then give 4, while an item queued
            // one second before dtSince does not count.
            string strSQL = @"SELECT COUNT(*)
                    FROM " + QueueItemTableName + @"
                   WHERE outgoing = 1
                         AND queue_id = " + ID + @"
                         AND client_address = '" + DAOBase.EscapeString(strClientAddress) + @"'
                         AND timestamp_queued >= " + DAOBase.BuildDateTimeString(dtSince) + @"
                         AND delivery_status IN " + DAOBase.BuildWhereInSQLString(iSentStatus);

            object result = ExecuteScalar(strSQL);

            return (int.Parse(result.ToString()));
        }
        #endregion



        #region Construction
        public MessageQueueDAOSQL()
            : base()
        {
        }
        #endregion

		#region Properties
		/// <summary>
		/// These two overrides give the base class its table names.
		/// </summary>
		protected override string QueueTableName
		{
			get { return TABLE_NAME; }
		}

		protected override string QueueItemTableName
		{
			get { return "provider_message"; }
		}

		#endregion
	}
}
