using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net;
using Privitix.DAO;
using WelmeRel.Online.Directory.Sms.DAO;
using Privitix.Message.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.Sms
{
    /// <summary>
    /// Use the SMS Proxy queue to write messages to the Proxy provider's queue
    /// </summary>
    /// <remarks>
    /// For each <see cref="QueuedMessageProvider"/> a master writes messages
    /// to when communicating with a slave device, the master will also need one based on an
    /// <see cref="SmsProxy"/> registered in the database. In the our gate the site provider uses 
    /// one SMS Proxy Queue
    /// </remarks>
    [Obsolete("ProxyMessageProvider does not user SmsProxy and SmsProxy queue any more")]
    public class SmsProxyQueue : MessageQueue
    {
        /// <summary>
        /// Instantiates a new SmsProxyQueue
        /// </summary>
        /// <param name="smsProxy"></param>
        /// <param name="msgProv"></param>
        /// <param name="sender"></param>
        /// <param name="bOutgoing"></param>
        /// <param name="bCreateIfNotFound"></param>
        /// <param name="bRemoveDuplicates"></param>
        /// <returns></returns>
        public SmsProxyQueue(SmsProxy smsProxy, QueuedMessageProvider msgProv,
                            IQueueSender sender,
                            bool bOutgoing, bool bCreateIfNotFound,
                            bool bRemoveDuplicates)
            :
            base(bOutgoing, bRemoveDuplicates, sender)
        {
            // Both arguments are checked before their IDs are read.
            if (smsProxy == null || msgProv == null)
                throw new ArgumentException("SmsProxy or MessageProvider cannot be null");

            SetDaoObject(GateDAOFactory.GetDAOFactory().GetSmsProxyQueueDAO());

            // The IDs are cached from the arguments, so they are correct whether the queue row was
            // loaded or newly created.
            m_iSmsProxyID = smsProxy.ID;
            m_iProviderID = msgProv.ID;
            try
            {
                // Finds the existing queue row linking this proxy and provider.
                m_DAO.LoadBySmsProxyAndMessageProvider(smsProxy.ID, msgProv.ID);
            }
            catch (NotFoundException)
            {
                // A missing queue is created only when the caller asks for it. Otherwise the
                // NotFoundException reaches the caller.
                if (bCreateIfNotFound)
                {
                    m_DAO.MessageProviderID = msgProv.ID;
                    m_DAO.SmsProxyID = smsProxy.ID;
                    // Inserting the base queue row lets the DAO's OnRowInserted copy the new queue
                    // ID into the sms_proxy_queue row.
                    m_DAO.Update();
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Gets the SMS proxy id
        /// </summary>
        public int SmsProxyID
        {
            get
            {
                return m_iSmsProxyID;
            }
        }


        /// <summary>
        /// Gets the provider id
        /// </summary>
        public int ProviderID
        {
            get
            {
                return m_iProviderID;
            }
        }

        #region internals

        int m_iSmsProxyID = 0;
        int m_iProviderID = 0;
        /// <summary>
        /// This limit is not read anywhere in the shown code.
        /// </summary>
        int m_iMaxSMSPerProxyHour = 0;

        private SmsProxyQueueDAOSQL m_DAO
        {
            get
            {
                // Uses "as", so this is null if the factory returned another DAO type, and the
                // constructor would then throw NullReferenceException.
                return QueueDAO as SmsProxyQueueDAOSQL;
            }
        }

        /// <summary>
        /// Gets SmsProxy-DAO.
        /// </summary>
        protected override Privitix.Message.DAO.QueueItemDAOSQL QueueItemDAO
        {
            get
            {
                // Each access asks the factory for an SMS message DAO.
                return MessageDAOFactory.GetDAOFactory().GetSmsMessageDAO();
            }
        }
        #endregion
    }
}
