using System.Collections.Generic;
using Privitix.Message.DAO;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Directory.DAO;
using System.Data.Common;
using System.Data;

namespace WelmeRel.Online.Directory.Sms.DAO
{
    /// <summary>
    /// Defines the basic behavior of an SmsProxyQueue
    /// </summary>   
    public abstract class SmsProxyQueueDAOSQL : MessageQueueDAOSQL
    {
        /// <summary>
        /// Link table joining a provider queue to an SMS proxy.
        /// </summary>
        private const string SMS_PROXY_QUEUE = "sms_proxy_queue";

        /// <summary>
        /// Instantiates a new SmsProxyDAO
        /// </summary>
        public SmsProxyQueueDAOSQL()
            : base()
        {
            // The link table is registered in addition to the base queue table, so both tables are
            // saved together.
            AddTable(SMS_PROXY_QUEUE);
        }

        /// <summary>
        /// Loads a queue item by SmsProxy ID and provider ID
        /// </summary>
        /// <param name="iSmsProxyID">The unique id of the SmsProxy</param>
        /// <param name="iMessageProviderID">The unique id of the Provider</param>
        public virtual void LoadBySmsProxyAndMessageProvider(int iSmsProxyID, int iMessageProviderID)
        {
            // Selects only the base queue columns. OnLoaded then fills the matching
            // sms_proxy_queue row.
            string strSql = "SELECT pmq.* " +
                "FROM sms_proxy_queue spq " +
                "INNER JOIN provider_message_queue pmq " + 
                "ON pmq.provider_message_queue_id = spq.provider_message_queue_id " + 
                "WHERE sms_proxy_id = " + iSmsProxyID + " AND pmq.msg_prov_id = " + iMessageProviderID;
            // An empty join means this proxy and provider pair has no queue, so NotFoundException
            // is thrown.
            Fill(strSql, BaseTableName);
            if (IsBaseEmpty)
                throw new NotFoundException("Queue not found for this SMS Proxy");
        }

        /// <summary>
        /// Gets or sets the SMS proxy id
        /// </summary>
        public int SmsProxyID
        {
            get { return GetInteger(SMS_PROXY_QUEUE, "sms_proxy_id"); }
            set { SetInteger(SMS_PROXY_QUEUE, "sms_proxy_id", value); }
        }

        #region internals
        /// <summary>
        /// Called when loading either a proxy queue, then loads a base queue (MsgProviderQueue)
        /// or when loading a queue (MsgProviderQueue) then loads a proxy queue
        /// </summary>
        /// <param name="strTableName">The name of the table being loaded</param>
        protected override void OnLoaded(string strTableName)
        {
            // After the base queue table loads, ID is known, so the link row is filled by ID. This
            // runs before base.OnLoaded.
            if (strTableName == BaseTableName)
            {
                //when proxy queue has been loaded, load the queue
                string strSql = "SELECT * FROM sms_proxy_queue WHERE provider_message_queue_id = " + ID;
                // Filling SMS_PROXY_QUEUE does not match BaseTableName, so it does not trigger
                // this branch again.
                Fill(strSql, SMS_PROXY_QUEUE);
            }
            base.OnLoaded(strTableName);
        }

        /// <summary>
        /// OnRowInserted is called after the base class has effected its change into the database
        /// </summary>
        /// <param name="e">contains state information for the event</param>     
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            // The base call runs first so that ID holds the key generated for the inserted base
            // row.
            base.OnRowInserted(e);

            DataRow dr = e.Row;
            if (dr.Table.TableName == BaseTableName)
            {                
                // Writes the new queue ID into the link row, so the link row refers to the base
                // queue just created.
                SetInteger(SMS_PROXY_QUEUE, "provider_message_queue_id", ID);
            }
        }
        #endregion
    }

    /// <summary>
    /// Internal DAO object used when saving an SMS Proxy Queue in MS SQL Server
    /// </summary>
    public class SmsProxyQueueDAOMSSQL : SmsProxyQueueDAOSQL
    {
           /// <summary>
        /// Instantiates a new SmsProxyQueueDAOMSSQL
        /// </summary>
        public SmsProxyQueueDAOMSSQL()
            : base()
        { }
    }

    /// <summary>
    /// Internal DAO object used when saving an SMS Proxy Queue in MySQL
    /// </summary>
    public class SmsProxyQueueDAOMySQL : SmsProxyQueueDAOSQL
    {
        /// <summary>
        /// Instantiates a new SmsProxyQueueDAOMySQL
        /// </summary>
        public SmsProxyQueueDAOMySQL()
            : base()
        { }
    }
}
