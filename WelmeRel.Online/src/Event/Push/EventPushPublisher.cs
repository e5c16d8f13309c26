/*
 * Connects the base asynchronous push publisher to the open UI events store, passing it the store
 * singleton, its initialised flag and its ready event. Starting the publisher begins store
 * initialisation before base start-up. Updates are published under namespace Event with name
 * Update.
 */
using WelmeRel.Online.Net.Http.Push;
using Privitix.Reflection;
using Privitix.Configuration;
using WelmeRel.Online.Configuration;

namespace WelmeRel.Online.Event.Push
{
    /// <summary>
    /// Publishes event updates from the open UI events store.
    /// </summary>
    [Loadable(Description = "Updated UI Events Message Push Publisher")]
    public class EventPushPublisher : AsyncMessagePublisher<EventPushMessageBag>
    {
        protected override IPushStore<EventPushMessageBag> Store
        {
            get { return OpenUIEventsStore.GetSingleton(); }
        }
        protected override bool IsStoreInitialized
        {
            // Reads the store's static initiated flag rather than any state held by this
            // publisher.
            get { return OpenUIEventsStore.IsInitiated; }
        }
        /// <summary>
        /// Subscriptions are forwarded to the store's static ready event, so handlers are held by
        /// the store and not by this publisher.
        /// </summary>
        protected override event OnStoreReady OnStoreReady
        {
            add
            {
                OpenUIEventsStore.OnStoreReady += value;
            }
            remove
            {
                OpenUIEventsStore.OnStoreReady -= value;
            }
        }

        public override string Name
        {
            get { return "Update"; }
        }

        public override string Namespace
        {
            get { return "Event"; }
        }

        #region overrides

        protected override void DoStart()
        {
            // Store initialisation starts asynchronously before the base publisher starts.
            // Readiness is signalled through OnStoreReady.
            m_init();
            base.DoStart();
        }

        private void m_init()
        {
            OpenUIEventsStore.AsyncInitStore();
        }

        #endregion
    }
}
