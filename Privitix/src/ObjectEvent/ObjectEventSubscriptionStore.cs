/*
 * Caches, per server, the persisted subscriber lists that Signal asks for, and loads misses from
 * ObjectEventReaderDAO under a reader/writer lock. Changes arrive through Invalidate or Clear.
 * Each marks the calling thread's transaction dirty and defers the cache removal until that
 * transaction is done. It also sends the same action through the Mirrorer as a
 * MirroredMutatedArgument that HasMutated applies. While a thread is dirty, its reads go straight
 * to the database and skip the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Privitix.ObjectEvent.DAO;
using Privitix.DAO;
using Privitix.Functional;
using NLog;
using Privitix.Threading;

namespace Privitix.ObjectEvent
{
    /// <summary>
    /// A per-server cache of database subscribers, keyed by publisher ID, publisher type,
    /// operation and application ID. Changes are applied when the thread's transaction ends and
    /// are mirrored to other servers.
    /// </summary>
    public class ObjectEventSubscriptionStore : IMirrored
    {
        #region Constants

        /// <summary>
        /// Argument names and values carried in mirrored changes, read back by HasMutated.
        /// </summary>
        private const string ACTION = "action";

        private const string ACTION_CLEAR = "clear";

        private const string ACTION_INVALIDATE_PUB = "invalidate_pub";

        private const string ARG_KEY = "key";

        #endregion

        /// <summary>
        /// Per-thread marker that a subscription change was registered inside the thread's current
        /// transaction. It is cleared when that transaction reports done.
        /// </summary>
        private class TransContext
        {
            [ThreadStatic]
            private static TransContext m_currentContext;

            public static void RegisterChange()
            {
                // Nested transaction! 
                if (m_currentContext != null)
                {
                    // Already registered for this transaction, so no second handler is attached.
                    return;
                }

                // Query for current transaction
                Transaction currTransaction = Transaction.GetThreadTransaction();

                // Without a transaction nothing is marked, and IsDirty stays false.
                if (currTransaction != null)
                {
                    m_currentContext = new TransContext();

                    currTransaction.TransactionDone += (_tran, _success) =>
                    {
                        // Runs whether or not the transaction succeeded.
                        m_currentContext = null;
                    };
                }
            }

            public static bool IsDirty()
            {
                return m_currentContext != null;
            }
        }

        /// <summary>
        /// One instance per server application 
        /// </summary>
        private static readonly ObjectEventSubscriptionStore m_instance = new ObjectEventSubscriptionStore();

        /// <summary>
        /// Keys look like "5_Ns.Order_Save#3": publisher ID, type full name, operation, then "#"
        /// and the application ID. Lists are handed to callers as they are stored.
        /// </summary>
        private readonly Dictionary<string, List<SubscriberBag>> m_dicSubscribers = new Dictionary<string, List<SubscriberBag>>();

        /// <summary>
        /// Guards m_dicSubscribers. Reads take the reader lock, and inserts and removals take the
        /// writer lock.
        /// </summary>
        private readonly ReaderWriterLock m_lock = new ReaderWriterLock();

        private static readonly NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        private class ThreadSafeFlag
        {
            private const int TRUE = 1;

            private const int FALSE = 0;

            private int m_value;

            public ThreadSafeFlag(bool value)
            {
                m_value = value ? TRUE : FALSE;
            }

            public bool Value
            {
                get
                {
                    // Compare-exchange with TRUE as both value and comparand never changes the
                    // field. It returns the current value atomically, so 1 reads as true and 0 as
                    // false.
                    return Interlocked.CompareExchange(ref m_value, TRUE, TRUE) == TRUE;
                }
                set
                {
                    Interlocked.Exchange(ref m_value, value ? TRUE : FALSE);
                }
            }
        }

        private readonly ThreadSafeFlag m_bEnableMirroring = new ThreadSafeFlag(true);

        private ObjectEventSubscriptionStore()
        {
            // The singleton passes itself, so the mirrorer can deliver changes back through
            // HasMutated.
            Mirrorer = new RPCMirrorer(this);
        }

        [DebuggerStepThrough]
        public static ObjectEventSubscriptionStore GetInstance()
        {
            return m_instance;
        }

        //
        // Manipulation
        //
        public void Invalidate(Type publisherType, int iPublisherID, string strOperation)
        {
            // An ID of 0 cannot be narrowed to one key, so the whole cache is cleared and the
            // clear is mirrored.
            if (0 == iPublisherID)
            {
                Clear(bPropagateChanges:true);
                return;
            }

            if (!typeof(IPublisher).IsAssignableFrom(publisherType)) 
                throw new ArgumentException("publisherType does not implement IPublisher");

            // Is this hacky? Problem is that currently the client that
            // creates the subscription is not the one that initiates the state change.
            // The state change is initiated by a BO client.
            string key = m_CreateSubscribersKey(publisherType, iPublisherID, strOperation);

            // From here until the transaction is done, GetSubscribers on this thread reads the
            // database directly.
            TransContext.RegisterChange();

            m_DoActionAfterTransaction(() =>
            {
                m_InvalidatePublisher(key);
            });

            // The mirrorer tells other servers only once the thread's transaction has committed,
            // like the local change.
            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this)
                .AddArgument(ACTION, ACTION_INVALIDATE_PUB)
                .AddArgument(ARG_KEY, key));
        }

        private void m_InvalidatePublisher(string key)
        {
            using (TimedReaderWriterLock.WriterLock(m_lock, "InvalidatePublisher"))
            {
                // Entries are cached per application ID, as the key followed by "#" and the ID.
                foreach (string k in new List<string>(m_dicSubscribers.Keys))
                {
                    // Example: key "5_Ns.Order_Save" removes "5_Ns.Order_Save#0" and
                    // "5_Ns.Order_Save#3". The "#" keeps "5_Ns.Order_SaveAll#0" from matching.
                    if (k == key || k.StartsWith(key + "#", StringComparison.Ordinal))
                        m_dicSubscribers.Remove(k);
                }
            }
        }

        public void Clear(bool bPropagateChanges)
        {
            TransContext.RegisterChange();

            m_DoActionAfterTransaction(() =>
            {
                m_Clear();
            });

            if (bPropagateChanges)
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument(ACTION, ACTION_CLEAR));
            }
        }

        private void m_Clear()
        {
            using (TimedReaderWriterLock.WriterLock(m_lock, "Clear"))
            {
                m_dicSubscribers.Clear();
            }
        }

        /// <summary>
        /// With a transaction, the action runs on TransactionDone whatever bSuccessful is. Without
        /// one, it runs at once.
        /// </summary>
        private static void m_DoActionAfterTransaction(Privitix.Functional.Action action)
        {
            Transaction t = Transaction.GetThreadTransaction();

            if (t != null)
                t.TransactionDone += (Transaction trans, bool bSuccessful) =>
                    {
                        action();
                    };
            else
                action();
        }

        #region Read operations

        public IEnumerable<SubscriberBag> GetSubscribers(Type pubType, int pubID, string strOperation, int appID)
        {
            // For now always access DB if we are dirty (inside a transaction)
            if (TransContext.IsDirty())
            {
                // The result is not cached, so reads taken inside an unfinished transaction never
                // enter the shared cache.
                return new List<SubscriberBag>(new ObjectEventReaderDAO().GetSubscribers(pubType, pubID, strOperation, appID));
            }

            List<SubscriberBag> aCustom = null;
            string strCacheOperation = strOperation + "#" + appID;
            using (TimedReaderWriterLock.ReaderLock(m_lock, "GetSubscribers - Read "))
            {
                aCustom = m_GetCachedSubscribers(pubType, pubID, strCacheOperation);

                if (aCustom != null)
                    return aCustom;
            }

            // The database is read with no lock held, so other readers are not blocked during the
            // query.
            aCustom = new List<SubscriberBag>(new ObjectEventReaderDAO().GetSubscribers(pubType, pubID, strOperation, appID));

            using (TimedReaderWriterLock.WriterLock(m_lock, "GetSubscribers - Write"))
            {
                List<SubscriberBag> aCustomTag = m_GetCachedSubscribers(pubType, pubID, strCacheOperation);

                // Another thread may have stored a list while no lock was held. If it differs from
                // this read, the entry is dropped so the next call reloads rather than choosing
                // between them. In every case this call returns its own fresh list.
                if (aCustomTag != null)
                {
                    // We read once, then released the reader lock, and now we are here. 
                    // The subscribers is in the cache. Is it still the same now?

                    if (!m_IsEqual(aCustom, aCustomTag))
                    {
                        m_RemoveCachedSubscribers(pubType, pubID, strCacheOperation);
                    }
                }
                else
                {
                    m_UpdateCachedSubscribers(pubType, pubID, strCacheOperation, aCustom);
                }
            }
            return aCustom;
        }

        private bool m_IsEqual(List<SubscriberBag> A, List<SubscriberBag> B)
        {
            // The comparison is order-sensitive. The same bags in a different order count as
            // different.
            if (A.Count != B.Count) return false;
            for (int i = 0; i < A.Count; i++)
            {
                if (!A[i].Equals(B[i])) return false;
            }
            return true;
        }

        private static string m_CreateSubscribersKey(Type publisherType, int iPublisherID, string strOperation)
        {
            if (publisherType == null) throw new ArgumentNullException("publisher");
            if (strOperation == null) throw new ArgumentNullException("strOperation");
            // For example, ID 5, type Ns.Order and operation "Save#3" give "5_Ns.Order_Save#3".
            return string.Format("{0}_{1}_{2}", iPublisherID, publisherType.FullName, strOperation);
        }

        private List<SubscriberBag> m_GetCachedSubscribers(Type publisherType, int iPublisherID, string strOperation)
        {
            List<SubscriberBag> aCustomSubs;
            string sKey = m_CreateSubscribersKey(publisherType, iPublisherID, strOperation);
            if (m_dicSubscribers.TryGetValue(sKey, out aCustomSubs))
            {
                return aCustomSubs;
            }
            return null;
        }

        private void m_UpdateCachedSubscribers(Type publisherType, int iPublisherID, string strOperation, List<SubscriberBag> subscribers)
        {
            m_dicSubscribers[m_CreateSubscribersKey(publisherType, iPublisherID, strOperation)] = subscribers;
        }

        private void m_RemoveCachedSubscribers(Type publisherType, int iPublisherID, string strOperation)
        {
            m_dicSubscribers.Remove(m_CreateSubscribersKey(publisherType, iPublisherID, strOperation));
        }

        #endregion

        #region IMirroredSet Members

        /// <summary>
        /// Applies a mirrored change to the singleton at once, without waiting for a transaction
        /// and without propagating it again. Unknown actions are ignored.
        /// </summary>
        public void HasMutated(MirroredMutatedArgument change)
        {
            string sAction = change.GetArgument<string>(ACTION);

            if (sAction == ACTION_CLEAR)
            {
                GetInstance().m_Clear();
            }
            else if (sAction == ACTION_INVALIDATE_PUB)
            {
                string key = change.GetArgument<string>(ARG_KEY);

                GetInstance().m_InvalidatePublisher(key);
            }
        }

        public Mirrorer Mirrorer { get; set; }

        //
        // Mirroring
        //
        public bool EnableMirroring
        { 
            get 
            {
                return m_bEnableMirroring.Value;
            }
            set 
            {
                // Turning mirroring on asks the mirrored servers to clear. A failure is logged and
                // not rethrown, so the flag stays set.
                m_bEnableMirroring.Value = value;

                if(value)
                {
                    //
                    // Clear cache when enabling mirroring to prevent out of synch situations
                    //
                    try
                    {
                        Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument(ACTION, ACTION_CLEAR));
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException("Error when restarting mirroring: ", ex);
                    }
                }
            } 
        }

        #endregion
    }
}
