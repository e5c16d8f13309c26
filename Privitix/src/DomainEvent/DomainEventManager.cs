/*
 * Routes domain events from publishers to in-process handlers, keyed by the pair of publisher type
 * and event type. Subscribe, Unsubscribe and Signal each go through EnsureSubscriptionManager,
 * which finds or creates one SubscriptionManager per key in a dictionary shared by every caller of
 * the singleton. Each SubscriptionManager keeps its own handler list. For event types deriving
 * from DomainObjectEventBase it also owns an adapter that registers with ObjectEventManager while
 * handlers exist, sends signals through it and receives them back in OnEvent before invoking the
 * handlers. Other events go straight to the handlers, and the dictionary and each handler list are
 * guarded by TimedLock.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.ObjectEvent;
using Privitix.Threading;
using Privitix.Collections;
using NLog;
using System.Globalization;
using System.Diagnostics;

namespace Privitix.DomainEvent
{
    /// <summary>
    /// Represents a Domain Event manager based upon <see cref="ObjectEventManager"/>.
    /// </summary>
    /// <remarks>
    /// The class is a singleton.
    /// </remarks>
    public sealed class DomainEventManager
    {
        /// <summary>
        /// Dictionary key for one subscription slot, formed from the publisher type and the event
        /// type.
        /// </summary>
        [DebuggerDisplay("PublisherType = {PublisherType}, EventType = {EventType}")]
        private sealed class SubscriptionKey
        {
            public Type PublisherType
            {
                get;
                private set;
            }

            public Type EventType
            {
                get;
                private set;
            }

            public SubscriptionKey(Type tPublisherType, Type tEventType)
            {
                PublisherType = tPublisherType;
                EventType = tEventType;                                
            }

            /// <summary>
            /// Combines the two type hashes with XOR and treats a null type as 0, so keys that are
            /// equal under Equals also hash equally.
            /// </summary>
            public override int GetHashCode()
            {
                int iCode = (PublisherType == null ? 0 : PublisherType.GetHashCode()) ^
                            (EventType == null ? 0 : EventType.GetHashCode());
                return iCode;
            }

            /// <summary>
            /// Compares Type objects by reference, so a publisher subclass and its base class give
            /// different keys and therefore separate handler lists.
            /// </summary>
            public override bool Equals(object obj)
            {
                SubscriptionKey other = obj as SubscriptionKey;
                if (other == null) return false;
                return (PublisherType == other.PublisherType) && (EventType == other.EventType);
            }
        }

        /// <summary>
        /// Lets the outer manager reset subscription managers of any generic instantiation held in
        /// the dictionary.
        /// </summary>
        interface ISubscriptionManager
        {
            void Reset();
        }

        /// <summary>
        /// Holds the handlers for one publisher/event type pair. If it has an adapter, signals are
        /// sent through ObjectEventManager; otherwise they go directly to the handlers.
        /// </summary>
        private class SubscriptionManager<TPublisher, TEvent> : ISubscriptionManager
            where TPublisher : IPublisher
            where TEvent : DomainEventBase
        {           
            /// <summary>
            /// Non-generic view of the adapter, so the manager can hold it without knowing the
            /// TObjectEvent type argument.
            /// </summary>
            private interface IObjectEventManagerAdapter
            {
                Type PublisherType { get; }
                string Operation { get; }
                void Subscribe();
                void Unsubscribe();
                void Signal(TPublisher pub, TEvent e);              
            }

            /// <summary>
            /// Acts as the ISubscriber registered with ObjectEventManager and converts events to
            /// and from the object-event argument. The SubscriptionManager constructor creates it
            /// with TEvent as TObjectEvent.
            /// </summary>
            private sealed class ObjectEventManagerAdapter<TObjectEvent> : IObjectEventManagerAdapter, ISubscriber
                where TObjectEvent : DomainObjectEventBase, new()
            {
                private SubscriptionManager<TPublisher, TEvent> m_subscriptionManager;

                public ObjectEventManagerAdapter(SubscriptionManager<TPublisher, TEvent> subscriptionManager)
                {
                    m_subscriptionManager = subscriptionManager;
                    PublisherType = typeof(TPublisher);
                    // Takes the Operation from the first ObjectEventAttribute declared directly on
                    // TEvent whose PublisherType is TPublisher or one of its bases. For example,
                    // an attribute naming a base publisher class matches a TPublisher that derives
                    // from it.
                    Operation = typeof(TEvent).GetCustomAttributes(typeof(ObjectEventAttribute), false)
                        .Cast<ObjectEventAttribute>()
                        .Where(attrObjectEvent => attrObjectEvent.PublisherType.IsAssignableFrom(PublisherType))
                        .Select(attrObjectEvent => attrObjectEvent.Operation).FirstOrDefault();

                    // Without a matching attribute the event cannot be routed; the catch in the
                    // SubscriptionManager constructor passes this ArgumentException to the caller
                    // unwrapped.
                    if (Operation == null)
                    {
                        throw new ArgumentException(
                            string.Format(CultureInfo.InvariantCulture, 
                                "DomainObjectEvent '{0}' does not contain a valid ObjectEvent attribute", typeof(TEvent)), 
                                "TEvent"
                            );
                    }
                }

                public Type PublisherType
                {
                    get;
                    private set;
                }

                public string Operation
                {
                    get;
                    private set;
                }

                /// <summary>
                /// Called from AddHandler when the first handler arrives; registers this adapter
                /// with ObjectEventManager for PublisherType and Operation.
                /// </summary>
                public void Subscribe()
                {
                    ObjectEventManager eventManager = new ObjectEventManager();
                    eventManager.SubscribeInstance(PublisherType, Operation, this);                    
                }

                public void Unsubscribe()
                {
                    ObjectEventManager eventManager = new ObjectEventManager();
                    eventManager.UnsubscribeInstance(PublisherType, Operation, this);
                }

                /// <summary>
                /// Handlers are not invoked here. The event is converted by ToObjectEventArg and
                /// handed to ObjectEventManager, and handlers are reached when it calls back
                /// OnEvent.
                /// </summary>
                public void Signal(TPublisher pub, TEvent e)
                {
                    ObjectEventManager eventManager = new ObjectEventManager();
                    object arg = (e as TObjectEvent).ToObjectEventArg();
                    eventManager.Signal(pub, Operation, arg);                    
                }

                #region ISubscriber members

                public int ID
                {
                    get
                    {
                        return 0;
                    }
                }

                /// <summary>
                /// Builds a fresh TEvent from the argument through ParseObjectEventArg, so handlers
                /// get a new instance rather than the object passed to Signal. It then dispatches
                /// to the owning manager's handlers with the sender as publisher.
                /// </summary>
                public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
                {
                    TEvent e = DomainObjectEventBase.ParseObjectEventArg<TObjectEvent>(arg) as TEvent;
                    m_subscriptionManager.InvokeHandlers(sender, e);
                }

                #endregion                                
            }
			           
            /// <summary>
            /// Handlers in the order they were added; guarded by locking on the list itself.
            /// </summary>
            private List<DomainEventHandler<TEvent>> m_lstHandlers;
            /// <summary>
            /// Null for events that do not derive from DomainObjectEventBase; the methods below
            /// branch on it.
            /// </summary>
            private IObjectEventManagerAdapter m_adapterObjectEventManager;
                        
            public SubscriptionManager()
            {
                m_lstHandlers = new List<DomainEventHandler<TEvent>>();
                // Only object events get an adapter. TEvent fills both the event and the
                // TObjectEvent parameters of the nested generic type, and this manager is passed
                // as the constructor argument.
                if (typeof(DomainObjectEventBase).IsAssignableFrom(typeof(TEvent)))
                {                    
                    try
                    {                        
                        m_adapterObjectEventManager = Activator.CreateInstance(typeof(ObjectEventManagerAdapter<>).MakeGenericType(typeof(TPublisher), typeof(TEvent), typeof(TEvent)), this) as IObjectEventManagerAdapter;
                    }
                    catch (System.Reflection.TargetInvocationException ex)
                    {
                        // Activator wraps constructor exceptions in TargetInvocationException, so
                        // the inner exception, such as the missing-attribute ArgumentException, is
                        // thrown instead.
                        throw ex.InnerException != null ? ex.InnerException : ex;
                    }                    
                }
            }

            #region Methods
            /// <summary>
            /// Duplicates are allowed, so a handler added twice runs twice per signal.
            /// </summary>
            public void AddHandler(DomainEventHandler<TEvent> handler)
            {
                if (handler == null)
                {
                    throw new ArgumentNullException("handler");
                }
                using (TimedLock.Lock(m_lstHandlers, "SubscriptionManager"))
                {
                    // Subscribes the adapter only on the change from zero to one handler. This
                    // happens inside the lock, so concurrent adds register only once.
                    if (m_lstHandlers.Count == 0 && m_adapterObjectEventManager != null)
                    {                     
                        m_adapterObjectEventManager.Subscribe();
                    }
                    m_lstHandlers.Add(handler);
                }
            }
            /// <summary>
            /// Null is ignored here, whereas AddHandler rejects it.
            /// </summary>
            public void RemoveHandler(DomainEventHandler<TEvent> handler)
            {
                if (handler == null)
                {
                    return;
                }
                using (TimedLock.Lock(m_lstHandlers, "SubscriptionManager"))
                {
                    // Removes only the first matching delegate; a handler that was never added
                    // leaves the list unchanged.
                    m_lstHandlers.Remove(handler);
                    // Unsubscribes the adapter whenever the list is empty after the removal,
                    // matching the subscribe step in AddHandler.
                    if (m_lstHandlers.Count == 0 && m_adapterObjectEventManager != null)
                    {                     
                        m_adapterObjectEventManager.Unsubscribe();
                    }
                }
            }
            /// <summary>
            /// On the adapter path it returns right after forwarding, and the handlers are reached
            /// through OnEvent.
            /// </summary>
            public void SignalEvent(TPublisher pub, TEvent e)
            {
                if (m_adapterObjectEventManager != null)
                {
                    m_adapterObjectEventManager.Signal(pub, e);
                    return;
                }
                else
                {
                    InvokeHandlers(pub, e);
                }                
            }

            /// <summary>
            /// Clears the handlers and, for object events, unsubscribes the adapter whatever the
            /// previous handler count was.
            /// </summary>
            public void Reset()
            {
                using (TimedLock.Lock(m_lstHandlers, "SubscriptionManager"))
                {
                    m_lstHandlers.Clear();                    
                    if (m_adapterObjectEventManager != null)
                    {
                        m_adapterObjectEventManager.Unsubscribe();
                    }
                }
            }

            #endregion

            #region Privates   
                     
            /// <summary>
            /// Used both by direct signalling and by OnEvent, so the null checks also cover
            /// arguments coming from ObjectEventManager.
            /// </summary>
            private void InvokeHandlers(IPublisher pub, TEvent e)
            {
                if (pub == null)
                {
                    throw new ArgumentNullException("pub");
                }
                if (e == null)
                {
                    throw new ArgumentNullException("e");
                }
                IEnumerable<DomainEventHandler<TEvent>> enumHandlers;
                using (TimedLock.Lock(m_lstHandlers, "SubscriptionManager"))
                {
                    // Takes a snapshot under the lock, so handlers run outside it. Handlers can
                    // then subscribe or unsubscribe during dispatch without changing the sequence
                    // being enumerated.
                    enumHandlers = m_lstHandlers.ToArray();    
                }                
                enumHandlers.ForEach(
                    (handler) =>
                    {
                        // Each handler is isolated: its exception is logged, the remaining
                        // handlers still run, and nothing is rethrown to the signaller.
                        try
                        {
                            handler(pub, e);
                        }
                        catch (Exception ex)
                        {
                            if (m_adapterObjectEventManager != null)
                            {
                                m_nlog.ErrorException(
                                    string.Format("Signal error {0} -> {1} OP: {2}", pub, m_adapterObjectEventManager.PublisherType, m_adapterObjectEventManager.Operation),
                                    ex
                                );
                                // Only on the object-event path, a publisher implementing
                                // ISignalError is told of the failure along with the operation
                                // name.
                                if (pub is ISignalError)
                                {
                                    (pub as ISignalError).OnError(ex, m_adapterObjectEventManager.Operation);
                                }
                            }
                            else
                            {
                                m_nlog.ErrorException(
                                    string.Format("Signal error {0} -> {1}", pub, e), 
                                    ex
                                );
                            }                            
                        }
                    }                                        
                );
            }
            #endregion            
        }

        /// <summary>
        /// Created by the static initializer; the private constructor keeps this the only instance.
        /// </summary>
        static readonly DomainEventManager m_instance = new DomainEventManager();

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
                                                                        
        /// <summary>
        /// One subscription manager per publisher type and event type pair; guarded by locking on
        /// the dictionary.
        /// </summary>
        private readonly IDictionary<SubscriptionKey, ISubscriptionManager> m_dicSubscriptions = new Dictionary<SubscriptionKey, ISubscriptionManager>();

        private DomainEventManager()
        {
        }

        /// <summary>
        /// Gets the Singleton instance
        /// </summary>
        public static DomainEventManager Instance
        {
            get { return m_instance; }            
        }


        #region Methods

        /// <summary>
        /// Subscribes to a specified domain event
        /// </summary>
        /// <remarks>
        /// If the domain event type derives from <see cref="DomainObjectEventBase"/>
        /// its is guaranteed to be fired right after the object has been commited i.e. the <see cref="Udaf.DAO.IPersistent.Save"/> method have been called
        /// (in correct order both when adding and removing objects) unless
        /// an exception is thrown before the <see cref="Udaf.DAO.IPersistent.Save"/> method.
        /// In other words the Domain Event is always signaled when calling Save or CommitSave and guarantee that the callees of Save are
        /// in the state that the domain event describes when the event handler method is fired.
        /// 
        /// Do not store objects in class variables for later use, a new instance of these objects might be created.
        /// </remarks>
        /// <typeparam name="TPublisher">The type that fires the event</typeparam>
        /// <typeparam name="TEvent">The domain event</typeparam>
        /// <exception cref="System.ArgumentNullException">If the <paramref name="handler"/> is null</exception>        
        public void Subscribe<TPublisher, TEvent>(DomainEventHandler<TEvent> handler) 
            where TPublisher : IPublisher
            where TEvent : DomainEventBase
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            // Creates the slot on first use. For object events this throws if TEvent lacks an
            // ObjectEventAttribute that matches TPublisher.
            SubscriptionManager<TPublisher, TEvent> sm = EnsureSubscriptionManager<TPublisher, TEvent>();
            sm.AddHandler(handler);            
        }

        /// <summary>
        /// Removes a subscription to the domain event.
        /// </summary>
        /// <param name="handler">The event handler to be removed</param>
        public void Unsubscribe<TPublisher, TEvent>(DomainEventHandler<TEvent> handler)
            where TPublisher : IPublisher
            where TEvent : DomainEventBase
        {
            if (handler == null)
            {
                return;
            }
            // Unsubscribing from a pair that has never been used still creates an empty manager
            // for it.
            SubscriptionManager<TPublisher, TEvent> sm = EnsureSubscriptionManager<TPublisher, TEvent>();
            sm.RemoveHandler(handler);            
        }

        /// <summary>
        /// Signal a domain event. All subscribed event handlers will be invoked.
        /// </summary>
        /// <param name="pub">The publisher</param>
        /// <param name="e">Event description</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="pub"/> or <paramref name="e"/> is null</exception>
        public void Signal<TPublisher, TEvent>(TPublisher pub, TEvent e) 
            where TPublisher : IPublisher
            where TEvent : DomainEventBase
        {
            if (pub == null)
            {
                throw new ArgumentNullException("pub");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // Both arguments are checked before the lookup, so a null argument never creates a
            // slot.
            SubscriptionManager<TPublisher, TEvent> sm = EnsureSubscriptionManager<TPublisher, TEvent>();
            sm.SignalEvent(pub, e);
        }

        /// <summary>
        /// Reset all subscribers. This is mainly intended for debugging.
        /// </summary>
        public void Reset()
        {
            IEnumerable<ISubscriptionManager> managers;
            using (TimedLock.Lock(m_dicSubscriptions, "DomainEventManager"))
            {
                // Copies and clears the managers under the dictionary lock, then resets them
                // outside it, so adapter unsubscribes never run while the dictionary is locked.
                // Subscriptions made after the clear get new managers.
                managers = m_dicSubscriptions.Values.ToArray();
                m_dicSubscriptions.Clear();
            }
            managers.ForEach(subscriptionManager => subscriptionManager.Reset());
        }
        #endregion

        #region Private
        private SubscriptionManager<TPublisher, TEvent> EnsureSubscriptionManager<TPublisher, TEvent>() 
            where TPublisher : IPublisher
            where TEvent : DomainEventBase
        {
            SubscriptionManager<TPublisher, TEvent> m_subscriptionManager;
            using (TimedLock.Lock(m_dicSubscriptions, "DomainEventManager"))
            {
                // The key uses the generic type arguments, not the runtime types of the arguments.
                // A Signal whose TPublisher is inferred as a base class therefore reaches only
                // that base class's handlers, even for a derived instance.
                SubscriptionKey key = new SubscriptionKey(typeof(TPublisher), typeof(TEvent));
                if (!m_dicSubscriptions.ContainsKey(key))
                {
                    // The lookup and the insertion share one lock, so concurrent first callers get
                    // the same manager.
                    m_dicSubscriptions[key] = (m_subscriptionManager = new SubscriptionManager<TPublisher, TEvent>());                    
                }
                else
                {
                    // The cast holds because this method is the only place entries are created,
                    // always with the matching type arguments.
                    m_subscriptionManager = (SubscriptionManager<TPublisher, TEvent>)m_dicSubscriptions[key];
                }                
            }
            return m_subscriptionManager;
        }

        
        #endregion
    }
}
