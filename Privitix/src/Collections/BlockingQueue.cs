using System;
using System.Collections.Generic;
using System.Threading;

namespace Privitix.Collections
{
    /// <summary>
    /// Thread-safe, lock based, Blocking Queue.
    /// </summary>
    /// <typeparam name="T">Type overload for the BlockingQueue.</typeparam>
    public class BlockingQueue<T>
    {
        /// <summary>
        /// Blocks producers only when the capacity is set above zero.
        /// </summary>
        private readonly int m_iCapacity;        // Max Queue size, 0 = unlimited
        private readonly object m_oLocker = new object();
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly T _DEFAULT_ITEM = default(T);

        private bool m_bIsClosed = false;
        private int m_iCount;

        public BlockingQueue() : this( 0 ) { }

        public BlockingQueue( int capacity )
        {
            m_iCapacity = capacity;
        }

        /// <summary>
        /// Enqueue a new element to the Blocking Queue, or wait.
        /// </summary>
        /// <param name="item">New element to add.</param>
        public void Enqueue( T item )
        {
            TryEnqueue( item, -1 );
        }

        /// <summary>
        /// Try to enqueue a new element to the Blocking Queue.
        /// </summary>
        /// <param name="item">New element to add.</param>
        /// <param name="timeout">Maximum time, in milliseconds, to wait. Use -1 to wait indefinitely.</param>
        /// <returns>True if enqueued properly.</returns>
        public bool TryEnqueue( T item, int timeout )
        {
			// Checked outside the lock, so a call racing with Close can still enqueue once before
			// the queue is cleared.
			if (m_bIsClosed)
				return false;

			lock (m_oLocker)
			{
                if( m_iCapacity != 0 )
                {
                    while (m_queue.Count >= m_iCapacity)  // When bounded, block when queue is full.
                    {
                        if( timeout >= 0 )
                        {
                            // A timed wait gives up after the full timeout for each wakeup, so the
                            // total wait can be longer than the timeout.
                            if (!Monitor.Wait(m_oLocker, timeout))
						        return false;
                        }
                        else
                            Monitor.Wait(m_oLocker);

                        	if (m_bIsClosed)
						        return false;
                    }
                }

				m_queue.Enqueue(item);
				// Copied to a field so Count can be read without taking the lock.
				m_iCount = m_queue.Count;

                // Still in the Producer Lock block...

                // Will wake dequeue threads waiting for input on an empty Queue.
                if (m_queue.Count == 1)
                    Monitor.PulseAll(m_oLocker);
            }

			return true;
        }


        /// <summary>
        /// Dequeue the next element from the Blocking Queue, or wait.
        /// </summary>
        /// <returns>The next element in the queue (FIFO).</returns>
        public T Dequeue()
        {
            T oItem;

            TryDequeue( out oItem, -1 );

            return oItem;
        }

        /// <summary>
        /// Try to dequeue the next element from the Blocking Queue.
        /// </summary>
        /// <param name="item">out parameter used to return the next element in the queue (FIFO).</param>
        /// <param name="timeout">Maximum time, in milliseconds, to wait.</param>
        /// <returns>True if dequeued properly.</returns>
        public bool TryDequeue( out T item, int timeout )
        {
			// Once closed, a dequeue returns default(T) and false even when items were queued,
			// since Close clears them.
			if (m_bIsClosed)
			{
				item = _DEFAULT_ITEM;
				return false;
			}

            lock( m_oLocker )
            {
                while( m_queue.Count == 0 )
                {
                    if( timeout >= 0 )
                    {
						if (!Monitor.Wait(m_oLocker, timeout))
						{
							item = _DEFAULT_ITEM;
							return false;
						}
                    }
                    else
                        Monitor.Wait( m_oLocker );

					if (m_bIsClosed)
					{
						item = _DEFAULT_ITEM;
						return false;
					}
				}

				item = m_queue.Dequeue();
                m_iCount = m_queue.Count;

                // Still in the Consumer Lock block...

                // Will wake enqueue threads waiting for space to become available in a full Queue.
                if (m_queue.Count == m_iCapacity - 1)
                    Monitor.PulseAll(m_oLocker);
            }

            return true;
        }

        /// <summary>
        /// Close the Blocking Queue.
        /// </summary>
        /// <remarks>
        /// - Discards all elements in the queue. Note that dequeue threads waiting on an empty queue are signalled to stop waiting after the queue closes.
        /// - Enqueue/dequeue threads in this class become useless after Close() is called, and this instance should be discarded.
        /// </remarks>
        public void Close()            
        {
			// Set before the lock so that new calls fail fast; woken waiters recheck it inside the
			// lock.
			m_bIsClosed = true;

            lock( m_oLocker )
            {                
                // Just in case a dequeue thread is blocked on an empty queue...
                Monitor.PulseAll( m_oLocker ); 
                
                m_queue.Clear();
                m_iCount = 0;
            }
        }

        public int Count { get { return m_iCount; } }
        public bool IsClosed { get { return m_bIsClosed; } }

        public override string ToString()
        {
            return String.Format( "Count = {0}", this.Count );
        }
    }
}
