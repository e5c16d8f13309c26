/*
 * Runs delivery and retry for a single MessageQueue. It sends that queue through the given sender
 * and computes the next run time from its provider messages. It also collects the pending items
 * that belong to that queue. Retry timings go to the base QueueManager, and one worker thread is
 * used.
 */
using System;
using System.Collections.Generic;

using Privitix.Message.DAO;
using Privitix.Configuration;
using Privitix.Message;

namespace Privitix.Message
{
    public class MessageQueueManager : QueueManager
    {
        private IQueueSender m_sender = null;

        private MessageQueue m_msgQueue = null;

        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public MessageQueueManager(TimeSpan tsFirstRetry, TimeSpan tsRetry,
            TimeSpan tsKill, IQueueSender sender, MessageQueue msgQueue)
            : base(tsFirstRetry, tsRetry, tsKill)
        {
            m_sender = sender;
            m_msgQueue = msgQueue;
        }
        protected override void DoStart()
        {
            base.DoStart();

            // Zero means no interval was set. Since base.DoStart runs first, a value it sets is
            // kept; otherwise the default is 1,200,000 ms, which is 20 minutes.
            if (CheckFailedPendingInterval == 0)
            {
                CheckFailedPendingInterval = 1200000; // 20 minutes
            }
        }

        protected override void SendAllQueues(TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill)
        {
            m_msgQueue.SendQueue(m_sender, tsFirstRetry, tsRetry, tsKill);
        }

        /// <summary>
        /// This manager knows only its own queue: any other queue ID gives null, and the device ID
        /// is ignored.
        /// </summary>
        protected override Queue GetQueue(int iQueueID, int iDeviceID)
        {
            if (m_msgQueue != null && m_msgQueue.ID == iQueueID)
                return m_msgQueue;
            else
                return null;
        }

        protected override DateTime NextRun(TimeSpan tsFirstRetry, TimeSpan tsRetry)
        {
            ProviderMessageReaderDAO m_DAO = MessageDAOFactory.GetDAOFactory().GetProviderMessageReaderDAOSQL();
            /// Special for now, for not checking if message in wrong direction 
            DateTime nextRun = m_DAO.GetNextRun(m_msgQueue.ID, tsFirstRetry, tsRetry, m_msgQueue.Outgoing, -1);
            // Logs each computed time together with the queue ID.
            m_nlog.Info("Message NextRun: {0} Queue {1}", nextRun, m_msgQueue.ID);
            return nextRun;
        }

        protected override int MaxThreadCount
        {
            get 
            {
                // Limits processing to one thread.
                return 1;
            }
        }

        protected override IList<QueueItemBag> GetPendingItems()
        {
            ProviderMessageReader reader = new ProviderMessageReader();

            List<DeliveryStatus> deliveryStatus = new List<DeliveryStatus>();
            deliveryStatus.Add(DeliveryStatus.Pending);

            List<QueueItemBag> lstFailedQueueItems = new List<QueueItemBag>();
            // Fetches pending items from every queue over the full date range, then keeps only
            // those whose QueueID matches this manager's queue.
            foreach (QueueItemBag item in reader.GetQueueList(DateTime.MinValue, DateTime.MaxValue, deliveryStatus, null))
            {
                if (item.QueueID == m_msgQueue.ID)
                {
                    lstFailedQueueItems.Add(item);
                }
            }

            return lstFailedQueueItems;
        }
    }
}
