/*
 * Delivers named operations from publishers to subscribers, keeping two kinds of subscription.
 * Persistent subscriptions are written through ObjectEventWriterDAO; each write is followed by
 * Update and then an invalidation or full clear of ObjectEventSubscriptionStore. In-memory
 * instance subscriptions live in the static m_diSubscribers, keyed by publisher type and
 * operation, so they match every publisher of that type. Signal first loads and creates each
 * persistent subscriber found for the publisher's ID and application ID, then calls the instance
 * subscribers. A per-thread CallCounter limits how deeply subscriber calls may nest. Exceptions
 * from subscribers are logged and passed to the publisher if it implements ISignalError, and the
 * remaining subscribers are still called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Functional.Linq;
using Privitix.ObjectEvent.DAO;
using Privitix.Collections;
using NLog;
using Privitix.Functional;
using Privitix.DAO;
using Privitix.Reflection;
using System.Diagnostics;
using System.Threading;
using Privitix.Threading;

namespace Privitix.ObjectEvent
{
    public class ObjectEventManager
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created lazily by WriterDAO and held per manager instance, unlike the static
        /// instance-subscription table.
        /// </summary>
        private ObjectEventWriterDAO m_wDAO;

        /// <summary>
        /// Tracks how many subscriber calls are nested on one thread during Signal. Each call
        /// increments it before OnEvent and decrements it in a finally block. A handler that
        /// signals again therefore adds to the same count, and a chain of mutual signals fails at
        /// depth 100 instead of overflowing the stack.
        /// </summary>
        private class CallCounter
        {
            /// <summary>
            /// Only the thread that owns this counter in m_diCalls touches it, so it is not locked.
            /// </summary>
            private int m_iCounter=0;

            public void Increment()
            {
                m_iCounter++;

                // The count has already been raised when this throws. Signal's finally still calls
                // Decrement, so the count stays balanced. The exception is caught and logged by
                // the Signal loop that made the call.
                if (m_iCounter >= 100)
                    throw new Exception("Circular cascading path in ObjectEventMabager.Signal()");
            }

            public void Decrement()
            {
                m_iCounter--;
            }
        }

        /// <summary>
        /// Traverses the exported types of the calling assembly below the root namespace for subscribers that contain the ObjectEvent attribute.
        /// </summary>
        public void SubscribeRange(string rootNamespace)
        {
            Type tSubscriber = typeof(ISubscriber);

            // GetCallingAssembly is the assembly of the method that called SubscribeRange, not
            // this one. Each ObjectEvent attribute on a type yields its own pair, so a type with
            // three attributes produces three subscriptions.
            var types = Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(type => type.Namespace.StartsWith(rootNamespace))
                .Where(type => tSubscriber.IsAssignableFrom(type))
                .SelectMany(type => type.GetCustomAttributes(typeof(ObjectEventAttribute), false)
                    .Cast<ObjectEventAttribute>()
                    .Select(attribute => new { SubscriberType = type, Attribute = attribute }));

            // Only enabled attributes are subscribed. Publisher and subscriber IDs come from the
            // attribute, not from any instance.
            types
                .Where(tuple => tuple.Attribute.Enabled)
                .ForEach(tuple =>
               {
                   Subscribe(
                        tuple.Attribute.PublisherID,
                        tuple.Attribute.PublisherType,
                        tuple.Attribute.SubscriberID,
                        tuple.SubscriberType,
                        tuple.Attribute.Operation);
               });
        }

        public void Subscribe(int iPublisherID, Type tPublisherType, int iSubscriberID, Type tSubscriberType, string strOperation)
        {
            // Uses application ID 0.
            Subscribe(iPublisherID, tPublisherType, iSubscriberID, tSubscriberType, strOperation, 0);
        }
        /// <summary>
        /// Both types are checked before anything is written. The cache is invalidated after the
        /// row is written so that a reload picks it up. Invalidation drops the entries for all
        /// application IDs of this publisher and operation, and a publisher ID of 0 clears the
        /// whole cache.
        /// </summary>
        public void Subscribe(int iPublisherID, Type tPublisherType, int iSubscriberID, Type tSubscriberType, string strOperation, int iApplicationID)
        {
            if (!typeof(IPublisher).IsAssignableFrom(tPublisherType))
            {
                throw new ArgumentException("tPublisherType must implement IPublisher");
            }
            if (!typeof(ISubscriber).IsAssignableFrom(tSubscriberType))
            {
                throw new ArgumentException("tSubscriberType must implement ISubscriber");
            }

            WriterDAO.Add(iPublisherID, tPublisherType, iSubscriberID, tSubscriberType, strOperation, iApplicationID);
            WriterDAO.Update();

            ObjectEventSubscriptionStore.GetInstance().Invalidate(tPublisherType, iPublisherID, strOperation);
        }

        public void Subscribe(IPublisher pub, ISubscriber sub, string strOperation)
        {
            // Uses the runtime types of both objects, so a derived instance is registered under
            // its own type.
            Subscribe(pub.ID, pub.GetType(), sub.ID, sub.GetType(), strOperation);
        }

        /// <summary>
        /// Traverses the exported types of the calling assembly below the root namespace for subscribers that contain the ObjectEvent attribute.
        /// </summary>
        public void UnsubscribeRange(string rootNamespace)
        {
            Type tSubscriber = typeof(ISubscriber);

            var types = Assembly.GetCallingAssembly().GetExportedTypes()
                .Where(type => type.Namespace.StartsWith(rootNamespace))
                .Where(type => tSubscriber.IsAssignableFrom(type))
                .SelectMany(type => type.GetCustomAttributes(typeof(ObjectEventAttribute), false)
                    .Cast<ObjectEventAttribute>()
                    .Select(attribute => new { SubscriberType = type, Attribute = attribute }));

            // Unlike SubscribeRange, this does not filter on Enabled, so disabled attributes are
            // removed too.
            types.ForEach(tuple =>
           {
               Unsubscribe(
                    tuple.Attribute.PublisherID,
                    tuple.Attribute.PublisherType,
                    tuple.Attribute.SubscriberID,
                    tuple.SubscriberType,
                    tuple.Attribute.Operation);
           });
        }

        /// <summary>
        /// Unlike Subscribe, the types are not checked here.
        /// </summary>
        public void Unsubscribe(int iPublisherID, Type tPublisherType, int iSubscriberID, Type tSubscriberType, string strOperation, int iApplicationID)
        {
            WriterDAO.Remove(iPublisherID, tPublisherType, iSubscriberID, tSubscriberType, strOperation, iApplicationID);
            WriterDAO.Update();

            ObjectEventSubscriptionStore.GetInstance().Invalidate(tPublisherType,iPublisherID,strOperation);
        }

        public void Unsubscribe(int iPublisherID, Type tPublisherType, int iSubscriberID, Type tSubscriberType, string strOperation)
        {
            Unsubscribe(iPublisherID, tPublisherType, iSubscriberID, tSubscriberType, strOperation, 0);
        }

        public void Unsubscribe(IPublisher pub, ISubscriber sub, string strOperation)
        {
            // Always removes the row with application ID 0.
            Unsubscribe(pub.ID, pub.GetType(), sub.ID, sub.GetType(), strOperation, 0);
        }

        public void UnsubscribeAll(IPublisher pub)
        {
            WriterDAO.Remove(pub);
            WriterDAO.Update();

            // The removed rows can cover any number of publisher and operation keys. The whole
            // cache is therefore cleared, and the clear is mirrored rather than invalidating one
            // key.
            ObjectEventSubscriptionStore.GetInstance().Clear(bPropagateChanges:true);
        }

        public void UnsubscribeAll(ISubscriber sub)
        {
            WriterDAO.Remove(sub);
            WriterDAO.Update();

            ObjectEventSubscriptionStore.GetInstance().Clear(bPropagateChanges:true);
        }

        public void UnsubscribeAll(int iSubscriberID, Type subscriberType)
        {
            WriterDAO.RemoveAllSubscribers(iSubscriberID, subscriberType);
            WriterDAO.Update();

            ObjectEventSubscriptionStore.GetInstance().Clear(bPropagateChanges:true);
        }

        public void UnsubscribeAll(Type subscriberType)
        {
            WriterDAO.RemoveAllSubscribersOfType(subscriberType);
            WriterDAO.Update();

            ObjectEventSubscriptionStore.GetInstance().Clear(bPropagateChanges:true);
        }

        //
        // InstanceSubscriptions
        //

        public void SubscribeInstance(ISubscriber sub)
        {
            if (sub == null)
            {
                throw new ArgumentNullException("sub");
            }

            // Only the attribute's PublisherType and Operation are used. Its IDs are ignored, so
            // the instance hears every publisher of that type.
            sub.GetType().GetCustomAttributes(typeof(ObjectEventAttribute), false)
                .Cast<ObjectEventAttribute>()
                .Where(attrObjectEvent => attrObjectEvent.Enabled)
                .ForEach(attrObjectEvent =>
                    {
                        SubscribeInstance(attrObjectEvent.PublisherType, attrObjectEvent.Operation, sub);
                    });
        }

        /// <summary>
        /// Duplicates are not checked. Subscribing the same instance twice makes Signal call it
        /// twice, and one UnsubscribeInstance removes only one occurrence.
        /// </summary>
        public void SubscribeInstance(Type tPublisherType, string strOperation, ISubscriber sub)
        {
            if (!typeof(IPublisher).IsAssignableFrom(tPublisherType))
            {
                throw new ArgumentException("tPublisherType must implement IPublisher");
            }
            if (sub == null)
            {
                throw new ArgumentNullException("sub");
            }

            // Locks the static dictionary itself, the same object Signal locks when it takes its
            // snapshot.
            using (TimedLock.Lock(m_diSubscribers))
            {
                EventKey key = new EventKey(tPublisherType, strOperation);

                List<ISubscriber> aSubs;
                if (!m_diSubscribers.ContainsKey(key))
                {
                    m_diSubscribers[key] = aSubs = new List<ISubscriber>();
                }
                else
                {
                    aSubs = m_diSubscribers[key];
                }
                aSubs.Add(sub);
            }
        }

        public void UnsubscribeInstance(ISubscriber sub)
        {
            if (sub == null)
            {
                throw new ArgumentNullException("sub");
            }

            ((ObjectEventAttribute[])sub.GetType().GetCustomAttributes(typeof(ObjectEventAttribute), false))
            .ForEach(attrObjectEvent =>
                {
                    UnsubscribeInstance(attrObjectEvent.PublisherType, attrObjectEvent.Operation, sub);
                });
        }

        public void UnsubscribeInstance(Type tPublisherType, String strOperation, ISubscriber sub)
        {
            using (TimedLock.Lock(m_diSubscribers))
            {
                EventKey key = new EventKey(tPublisherType, strOperation);

                List<ISubscriber> aSubs;
                if (!m_diSubscribers.ContainsKey(key))
                {
                    // A missing key gets an empty list, which the count check below removes again.
                    // A missing key is therefore left absent.
                    m_diSubscribers[key] = aSubs = new List<ISubscriber>();
                }
                else
                {
                    aSubs = m_diSubscribers[key];
                }
                aSubs.Remove(sub);

                // Keys are kept only while they have subscribers.
                if (aSubs.Count == 0)
                {
                    m_diSubscribers.Remove(key);
                }
            }
        }

        //
        // Signalling
        //

        private static Dictionary<int, CallCounter> m_diCalls = new Dictionary<int, CallCounter>();
        /// <summary>
        /// Guards m_diCalls, which maps a managed thread ID to the CallCounter of the outermost
        /// Signal running on that thread.
        /// </summary>
        private static object m_oLock = new Object();

        /// <summary>
        /// Dictionary key for instance subscriptions. Equality uses Type reference equality and
        /// ordinal string equality, and the hash XORs both parts, with a null part counting as 0.
        /// </summary>
        [DebuggerDisplay("PublisherType = {PublisherType}, Operation = {Operation}")]
        private class EventKey
        {
            #region Properties

            public Type PublisherType { get; private set; }
            public string Operation { get; private set; }

            #endregion


            public EventKey(Type tPublisherType, string strOperation)
            {
                PublisherType = tPublisherType;
                Operation = strOperation;
            }

            public override int GetHashCode()
            {
                return ((PublisherType!=null) ? PublisherType.GetHashCode() : 0) ^
                    ((Operation!=null) ? Operation.GetHashCode() : 0);
            }

            public override bool Equals(object obj)
            {
                EventKey k = obj as EventKey;
                if (k == null)
                    return false;

                return PublisherType == k.PublisherType && Operation == k.Operation;
            }
        };

        /// <summary>
        /// Fires an event from the source object.
        /// </summary>
        /// <param name="sender">The object sending the signal.</param>
        /// <param name="strOperation">Name of the event.</param>
        public void Signal(IPublisher sender, string strOperation, object oArgs)
        {
            // Only the outermost Signal on a thread creates and registers a counter. Nested
            // Signals find it and share it, so depth builds up across nested signals.
            CallCounter cc = null;
            bool bCreatedCounter = false;

            using (TimedLock.Lock(m_oLock, "ObjectEventManager"))
            {
                if (!m_diCalls.TryGetValue(Thread.CurrentThread.ManagedThreadId, out cc))
                {
                    cc = new CallCounter();
                    bCreatedCounter = true;
                    m_diCalls[Thread.CurrentThread.ManagedThreadId] = cc;
                }
            }

            try
            {
                ObjectEventSubscriptionStore subStore = ObjectEventSubscriptionStore.GetInstance();

                int iPubID, iAppID;
                // A removed BOItem yields ID 0 and application ID 0, so the store is asked for the
                // ID-0 subscribers.
                GetID(sender, out iPubID, out iAppID);

                // The store's list is copied before iterating, because the store returns its
                // cached list instance.
                List<SubscriberBag> aSubscribers =
                    new List<SubscriberBag>(subStore.GetSubscribers(sender.GetType(), iPubID, strOperation, iAppID));

                foreach (SubscriberBag sub in aSubscribers)
                {
                    ISubscriber o = null;

                    try
                    {
                        // Loading or creation failures are logged and leave o null. A type that
                        // does not implement ISubscriber also gives null through the as cast. The
                        // loop then skips the call but still moves the counter up and back down.
                        Assembly objAssem = AssemblyLoader.GetAssemblyLoader().Load(sub.AssemblyName);

                        o = objAssem.CreateInstance(sub.TypeName) as ISubscriber;
                    }
                    catch (Exception exc)
                    {
                        m_nlog.ErrorException(
                            string.Format("Assembly loading error {0} -> {1} OP: {2}", sender, sub, strOperation), exc);
                    }

                    try
                    {
                        cc.Increment();

                        if (o != null)
                        {
                            // Passes the persisted subscriber ID from the row, not an ID held by
                            // the new instance.
                            o.OnEvent(sub.ID, sender, strOperation, oArgs);
                        }
                    }
                    catch (Exception exc)
                    {
                        m_nlog.ErrorException(
                            String.Format("Signal error {0} -> {1} OP: {2}", sender, sub, strOperation), exc);

                        if (sender is ISignalError)
                        {
                            ((ISignalError)sender).OnError(exc, strOperation);
                        }
                    }
                    finally
                    {
                        cc.Decrement();
                    }
                }

                IEnumerable<ISubscriber> subs;

                // The list is copied to an array under the lock, and the handlers run after the
                // lock is released. A handler can therefore subscribe or unsubscribe instances
                // without changing the sequence being iterated.
                using(TimedLock.Lock(m_diSubscribers))
                {
                    EventKey eventKey = new EventKey(sender.GetType(), strOperation);
                    subs = m_diSubscribers.ContainsKey(eventKey) ? m_diSubscribers[eventKey].ToArray() : null;
                }

                subs.ForEach(sub =>
                    {
                        try
                        {
                            cc.Increment();

                            // Instance subscribers receive their own ID.
                            sub.OnEvent(sub.ID, sender, strOperation, oArgs);
                        }
                        catch (Exception exc)
                        {
                            m_nlog.ErrorException(
                                String.Format("Signal error {0} -> {1} OP: {2}", sender, sub, strOperation), exc);

                            if (sender is ISignalError)
                            {
                                ((ISignalError)sender).OnError(exc, strOperation);
                            }
                        }
                        finally
                        {
                            cc.Decrement();
                        }
                    });
            }
            finally
            {
                // Only the Signal that created the counter removes it. Nested calls leave it in
                // place for the outer call.
                using (TimedLock.Lock(m_oLock, "ObjectEventManager"))
                {
                    if (bCreatedCounter && m_diCalls.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        m_diCalls.Remove(Thread.CurrentThread.ManagedThreadId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the publisher ID and application ID, both zero for removed items.
        /// </summary>
        private static void GetID(IPublisher pub, out int iID, out int iApplicationID)
        {
            // Cases: a non-BOItem gives its ID, a live BOItem gives its ID, and a removed BOItem
            // gives 0. The application ID is set only for an IApplicationAwarePublisher that is
            // not a removed BOItem. A removed, application-aware item therefore gives (0, 0).
            iID = 0;
            iApplicationID = 0;
            BOItem boItem = pub as BOItem;

            if (boItem != null)
            {
                if (!boItem.IsRemoved)
                {
                    iID = pub.ID;
                }
            }
            else
            {
                iID = pub.ID;
            }

            if ((pub is IApplicationAwarePublisher) && (boItem == null || !boItem.IsRemoved))
            {
                iApplicationID = ((IApplicationAwarePublisher)pub).ApplicationID;
            }
        }

        /// <summary>
        /// Static, so instance subscriptions are shared by all ObjectEventManager instances in the
        /// process.
        /// </summary>
        static readonly Dictionary<EventKey, List<ISubscriber>> m_diSubscribers =
            new Dictionary<EventKey, List<ISubscriber>>();


        #region Protected Properties

        /// <summary>
        /// Virtual, so a subclass can supply another writer. Otherwise one is created on first use
        /// and reused.
        /// </summary>
        protected virtual ObjectEventWriterDAO WriterDAO
        {
            get
            {
                if (m_wDAO == null)
                {
                    m_wDAO = new ObjectEventWriterDAO();
                }
                return m_wDAO;
            }
        }

        #endregion
    }
}
