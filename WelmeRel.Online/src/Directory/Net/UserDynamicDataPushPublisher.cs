/*
 * Publishes per-user dynamic data bags after the user data store has folded each one in. On start
 * it subscribes to the store's ready event and begins the store's asynchronous init. Until the
 * dynamic store reports initialized, incoming bags wait in a queue. The ready handler drains that
 * queue on a thread-pool thread, and a later caller drains any leftovers before its own bag, so
 * queued bags reach UpdateDynamicData in arrival order. Each update and publish runs under one
 * lock, and a bag the store returns as null is not published.
 */
using System;
using System.Threading;
using Privitix.Collections;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Profiling;
using Privitix.Reflection;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Http.Push;
using NLog;

namespace WelmeRel.Online.Directory.Net
{
    /// <summary>
    /// Publisher of user data. Receives MessageRecord data from GateMessages to push to other parts using the
    /// UserDataMessagePublishPipe system.
    /// </summary>
    [Loadable(Description = "User Dynamic data updates message publisher")]
    public class UserDynamicDataPushPublisher : MessagePublisher
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private BlockingQueue<UserDynamicDataPushBag> _initBuffer = new BlockingQueue<Directory.Net.UserDynamicDataPushBag>();
        private readonly object _drainLock = new object();
        
        /// <summary>
        /// To create the Publisher using the loadable framework.
        /// </summary>
        public UserDynamicDataPushPublisher(  ) {}

        protected override void DoStart()
        {
            m_init();
            base.DoStart();
        }

        private void m_init()
        {
            UserDataStore userDataStore = UserDataStore.GetInstance();
            // Removing before adding keeps a repeated start from registering the handler twice.
            userDataStore.OnDynamicStoreReady -= UserDynamicDataStore_OnStoreReady;
            userDataStore.OnDynamicStoreReady += UserDynamicDataStore_OnStoreReady;
            // Init runs asynchronously; bags that arrive before it finishes are buffered by
            // m_processMessage.
            userDataStore.AsyncInitDynamicStore();
        }

        protected void UserDynamicDataStore_OnStoreReady()
        {
            // Draining runs on a thread-pool thread, so the code raising the event is not held up.
            // An exception escaping a pool thread would end the process, so it is caught and
            // logged here.
            System.Threading.ThreadPool.QueueUserWorkItem(state=>
            {
                try
                {
                    var userDataStore = UserDataStore.GetInstance();
                    UserDynamicDataPushBag message;
                    lock (_drainLock)
                    {
                        while (_initBuffer.TryDequeue(out message, 0))
                        {
                            message = userDataStore.UpdateDynamicData(message);
                            if (message != null)
                                TriggerMessageAvailable(message);
                        }
                    }
                }
                catch(Exception e)
                {
                    _log.ErrorException("Error while processing init buffer",e);
                }
            });
        }

        /// <summary>
        /// Processing runs on the caller's thread; only the drain started by the ready event runs
        /// elsewhere.
        /// </summary>
        public void EnqueueMessage(UserDynamicDataPushBag message)
        {
            m_processMessage(message);
        }

        private void m_processMessage(UserDynamicDataPushBag message)
        {
            UserDataStore userDataStore = UserDataStore.GetInstance();
            if(!userDataStore.IsDynamicStoreInitialized)
            {
                ProfilerManager.Profile("Push", "UserDataPublisher: Push to init buffer");
                _initBuffer.Enqueue(message);
                ProfilerManager.EndProfile("Push");
            }
            else if(_initBuffer.Count>0)
            {
                ProfilerManager.Profile("Push", "UserDataPublisher: Process init buffer");
                _initBuffer.Enqueue(message);
                UserDynamicDataPushBag bufferedMessage;
                lock (_drainLock)
                {
                    while (_initBuffer.TryDequeue(out bufferedMessage, 0))
                    {
                        bufferedMessage = userDataStore.UpdateDynamicData(bufferedMessage);
                        if (bufferedMessage != null)
                            TriggerMessageAvailable(bufferedMessage);
                    }
                }
                ProfilerManager.EndProfile("Push");
            }
            else
            {
                // Nothing is buffered, but the lock is still taken so this update cannot
                // interleave with a drain running on the pool thread.
                lock (_drainLock)
                {
                    message = userDataStore.UpdateDynamicData(message);
                    if (message != null)
                        TriggerMessageAvailable(message);
                }
            }            
        }

        /// <summary>
        /// Name of publisher
        /// </summary>
        public override string Name
        {
            get { return "UserDynamicData"; }
        }

        public override string Namespace
        {
            get { return "Users"; }
        }
    }
}
