using System.Collections.Generic;
using System.Data;
using System.Collections;

using Privitix.Threading;

namespace Privitix.DAO
{
    /// <summary>
    /// A process-wide store of reusable DataSets, with one stack per key string.
    /// </summary>
    public class DataSetPool
    {
        public static DataSetPool GetSingleton()
        {
            // Double-checked locking means the lock is taken only while the singleton is still
            // null.
            if (m_singleton == null )
            {
                using (TimedLock.Lock(m_oLockSingleton))
                {
                    if (m_singleton == null) 
                        m_singleton = new DataSetPool();
                }
            }

            return m_singleton;
        }

        public static void Clear()
        {
            // After Clear, the next GetSingleton call builds a new, empty pool, and any datasets
            // pooled before are no longer reachable through it.
            m_singleton = null;
        }

        //hastable containing keys and stacks with datasets
        private Hashtable m_htPool = new Hashtable();
        //This constructor cannot be called, because this is a singleton.
        //Instead, call DataSetPool.GetSingleton();
        private DataSetPool(){}
        private static DataSetPool m_singleton = null;
        private static object m_oLockSingleton = new object();

        /// <summary>
        /// Pops a Dataset with a specified key from the pool. If the key does not exist
        /// or if it doesn't contain any datasets, null will be returned. 
        /// </summary>
        /// <param name="strKey">The key specifying which Dataset to get</param>
        /// <returns>A Dataset or null</returns>
        public DataSet PopDataset(string strKey)
        {
            DataSet dsReturn = null;
            // The Hashtable is read without a lock, and only the stack it holds is locked.
            Stack<DataSet> dsStack = m_htPool[strKey] as Stack<DataSet>;
            if (dsStack != null)
            {
                using (TimedLock.Lock(dsStack))
                {
                    // An empty stack gives back null, the same as a key that was never pushed.
                    dsReturn = (dsStack.Count > 0 ? dsStack.Pop() : null);
                }
            }
           return dsReturn;
        }
        
        /// <summary>
        /// Push a Dataset that will be reused
        /// </summary>
        /// <param name="dataset">The Dataset to push</param>
        /// <param name="strKey">The key to insert the Dataset into</param>        
        public void PushDataset( DataSet dataset, string strKey )
        {
            if (dataset == null) return;

            // Child tables in relations are cleared first so that clearing a parent does not trip
            // over constraints on rows that still refer to it.
            foreach (DataRelation rel in dataset.Relations)
                rel.ChildTable.Clear();
            foreach (DataTable tbl in dataset.Tables)
                tbl.Clear();

            Stack<DataSet> dsStack = m_htPool[strKey] as Stack<DataSet>;
            // The first push for a key creates its stack, and this check-and-insert step is
            // done under a lock on the table.
            if( dsStack == null )
            {
                using (TimedLock.Lock(m_htPool.SyncRoot))
                {
                    dsStack = m_htPool[strKey] as Stack<DataSet>;
                    if (dsStack == null)
                    {
                        dsStack = new Stack<DataSet>();
                        m_htPool[strKey] = dsStack;
                    }
                }
            }
            using (TimedLock.Lock(dsStack))
            {
                dsStack.Push(dataset);
            }
        }

        public int GetPoolSize(string strKey)
        {
            Stack<DataSet> dsStack = m_htPool[strKey] as Stack<DataSet>;
            // A result of -1 means the key has never been pushed, and 0 means the key exists but
            // its stack is empty.
            return (dsStack != null ? dsStack.Count : -1);
        }
     }
}
