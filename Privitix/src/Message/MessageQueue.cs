/*
 * Persistent queue tied to one message provider that also carries the sender used to deliver its
 * items. The public constructor loads the provider's queue row and creates one when none is found.
 * Queue items are handled through the provider message DAO.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privitix.Message.DAO;

namespace Privitix.Message
{
    public class MessageQueue : Queue
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private IQueueSender m_sender = null;

        #region Constructors
        /// <summary>
        /// This constructor does not set a DAO object; only the public constructor does.
        /// </summary>
        protected MessageQueue(bool bOutgoing, bool bRemoveDuplicates, IQueueSender sender)
            : base(bOutgoing, bRemoveDuplicates)
        {
            m_sender = sender;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msgProv">The message provider to load a queue for</param>
        /// <param name="bOutgoing">If true then creates a queue for outgoing (to server or device), 
        /// if false creates a queue for incoming, from server or device </param>
        public MessageQueue(MessageProvider msgProv, bool bOutgoing, bool bRemoveDuplicates, IQueueSender sender)
            : this(bOutgoing, bRemoveDuplicates, sender)
        {
            // Must be checked before msgProv.ID is read below.
            if (msgProv == null)
            {
                throw new ArgumentException("MessageProvider cannot be null");
            }

            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageQueueDAO());
            // If no queue row exists for the provider, one is inserted with the provider ID, so
            // later constructions load it instead.
            try
            {
                m_DAO.LoadByMessageProvider(msgProv.ID);
            }
            catch (Privitix.DAO.NotFoundException)
            {
                m_DAO.MessageProviderID = msgProv.ID;
                m_DAO.Update();
            }
        }
        #endregion

        protected override int WaitTimeout
        {
            // Given in milliseconds: 90 * 1000 = 90,000 ms.
            get { return 90 * 1000; } // 90 seconds
        }

        public IQueueSender Sender
        {
            get
            {
                return m_sender;
            }
        }

        private MessageQueueDAOSQL m_DAO
        {
            get
            {
                return QueueDAO as MessageQueueDAOSQL;
            }
        }

        protected override QueueItemDAOSQL QueueItemDAO
        {
            get
            {
                return MessageDAOFactory.GetDAOFactory().GetProviderMessageDAO();
            }
        }
    }
}
