/*
 * Queues push messages and drains them in batches on a thread-pool worker, passing each through
 * the store and raising TriggerMessageAvailable with the results. EnqueueMessage calls
 * m_processQueue, which waits for the store's ready event if the store is not initialized.
 * Otherwise it starts at most one worker, using _iThreadWaitingCount as a 0/1 latch. The worker
 * releases the latch when done and schedules itself again if messages arrived meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.Collections;

namespace WelmeRel.Online.Net.Http.Push
{
    public abstract class AsyncMessagePublisher<T> : MessagePublisher where T : IPushMessage
    {
        private static readonly NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        private readonly BlockingQueue<T> _messageQueue;
        /// <summary>
        /// 0 when no worker is scheduled, 1 while one is queued or running.
        /// </summary>
        private Int32 _iThreadWaitingCount;

        protected abstract IPushStore<T> Store { get; }

        protected abstract Boolean IsStoreInitialized { get; }

        protected abstract event OnStoreReady OnStoreReady;
        
        protected AsyncMessagePublisher()
        {
            _messageQueue = new BlockingQueue<T>();
        }

        protected virtual Int32 MaxBatchSize
        {
            get { return 2000; }
        }

        public virtual void EnqueueMessage(T message)
        {
            _messageQueue.Enqueue(message);
            m_processQueue();
        }

        private void m_processQueue()
        {
            if (!IsStoreInitialized)
            {
                // Removing before adding keeps the handler subscribed once, however many messages
                // arrive before the store is ready.
                OnStoreReady -= _OnOnStoreReady;
                OnStoreReady += _OnOnStoreReady;
            }

            if (IsStoreInitialized && Interlocked.CompareExchange(ref _iThreadWaitingCount, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(m_doProcessQueue);
            }
        }

        private void m_doProcessQueue(Object state)
        {
            try
            {
                m_doProcessMessages();
            }
            catch (Exception e)
            {
                _nlog.ErrorException("Failed processing queue messages", e);
            }
        }

        private void _OnOnStoreReady()
        {
            OnStoreReady -= _OnOnStoreReady;
            m_processQueue();
        }

        private void m_doProcessMessages()
        {
            try
            {
                if (_messageQueue.Count == 0)
                {
                    return;
                }

                T message;

                while (_messageQueue.TryDequeue(out message, 1))
                {
                    List<T> messageList = new List<T>();

                    // UpdateStore may return null, and then the message is left out of the batch.
                    message = Store.UpdateStore(message);
                    if (message != null)
                    {
                        messageList.Add(message);
                    }

                    // Later messages are taken without waiting until the batch holds MaxBatchSize.
                    // With the default 2000 and 4500 messages queued, the batches are 2000, 2000
                    // and 500 when none are dropped.
                    while (messageList.Count < MaxBatchSize && _messageQueue.TryDequeue(out message, 0))
                    {
                        message = Store.UpdateStore(message);
                        if (message != null)
                        {
                            messageList.Add(message);
                        }
                    }

                    TriggerMessageAvailable(messageList.ToArray() as IPushMessage[]);
                }
            }
            finally
            {
                // An EnqueueMessage that ran while the latch was 1 started no worker, so the queue
                // is checked again after the latch is released.
                Interlocked.Exchange(ref _iThreadWaitingCount, 0);
                if (_messageQueue.Count > 0)
                {
                    m_processQueue();
                }
            }
        }
    }
}
