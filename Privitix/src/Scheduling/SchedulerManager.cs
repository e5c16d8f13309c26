/*
 * Keeps a name-keyed cache of IScheduler instances that all callers share, guarded by one
 * reader-writer lock. Lookups and start/stop sweeps take the reader lock, while creating,
 * replacing or dropping entries takes the writer lock. GetScheduler builds a missing or disposed
 * scheduler from its stored definition through SchedulerWriter, and creates that definition when
 * none is stored. Refresh and RefreshAll rebuild cached schedulers from storage and swap them in,
 * restarting the ones that were running. DisposeAll and ShutdownAll dispose the entries and leave
 * an empty cache, and ShutdownAll first stops extended schedulers and persists their tasks.
 */
namespace Privitix.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Privitix.Threading;

    using NLog;

    using Privitix.DAO;

    public class SchedulerManager
    {
        public static readonly string DEFAULT_SCHEDULER_NAME = "WelmeRelDefaultScheduler";

        /// <summary>
        /// Guards every access to m_SchedulerCache; a Dictionary is not safe for reads concurrent
        /// with writes, so all mutation happens under the writer lock.
        /// </summary>
        private ReaderWriterLock m_rwLock = new ReaderWriterLock();
        private Dictionary<string, IScheduler> m_SchedulerCache = new Dictionary<string, IScheduler>();
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        public SchedulerManager()
        {

        }
                  

        /// <summary>
        /// Returns the default scheduler
        /// </summary>
        /// <returns>IScheduler</returns>
        public IScheduler GetDefaultScheduler()
        {
            return GetScheduler(DEFAULT_SCHEDULER_NAME, true);
        }
        /// <summary>
        /// Returns the scheduler identified by the name. If the scheduler does not
        /// exist it is created. The scheduler will need to be started by calling 
        /// IScheduler.Start
        /// </summary>
        /// <param name="strName">Scheduler name</param>
        /// <param name="bPersistState">The persistent state indicates if tasks are durable longlasting objects or transient objects. Making tasks persistent only has effect if the tasks are also defined durable. Persisting state only works when used with the SchedulerManager.</param>
        /// <returns>Scheduler</returns>
        public virtual IScheduler GetScheduler(string strName, bool bPersistState)
        {
            // Stays null when the name is absent or cached under a disposed instance, which sends
            // control to the creation path below.
            IScheduler scheduler = null;

            // Check assuming Scheduler is there.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "ScheduleManager.GetScheduler(R)"))
            {
                if (m_SchedulerCache.ContainsKey(strName))
                {
                    scheduler = m_SchedulerCache[strName];
                    // A disposed entry counts as a miss, so it gets rebuilt rather than returned.
                    if (scheduler.IsDisposed)
                        scheduler = null;
                }
            }
            
            if (scheduler == null)
            {
                // Runs only on a cache miss, before the writer lock is taken.
                Privitix.DAO.DAOFactory.EnsureConnection();
                
                // If not there take write lock and check again in case scheduler was
                // created in the time between releasing reader lock 
                // and taking write lock
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "ScheduleManager.GetScheduler(X)"))
                {
                    if (!m_SchedulerCache.ContainsKey(strName) || m_SchedulerCache[strName].IsDisposed)
                    {
                        // Load or create the stored scheduler definition

                        try
                        {
                            // Loading, creating and caching share one transaction. Any exception
                            // is logged and swallowed below, so the caller gets whatever scheduler
                            // was built before the failure, or null if none was.
                            using (AutoTransaction trans = new AutoTransaction())
                            {
                                SchedulerWriter sw = new SchedulerWriter();
                                try
                                {
                                    sw.LoadByName(strName);
                                }
                                catch (NotFoundException)
                                {
                                    // No stored definition exists under this name, so a new one
                                    // holding just the name is saved, and later calls load it
                                    // instead of creating it again.
                                    sw.Name = strName;
                                    sw.Update();
                                }

                                // With bPersistState true, ToScheduler hands this writer to the
                                // Scheduler as its observer; with false it passes null.
                                scheduler = sw.ToScheduler(bPersistState);
                                m_SchedulerCache[strName] = scheduler;

                                trans.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        }
                    }
                    else
                    {
                        // Another thread built a live scheduler between the two locks, and that
                        // instance is returned.
                        scheduler = m_SchedulerCache[strName];
                    }
                }
            }

            return scheduler;
        }

        public void StartAll()
        {
            // Under the reader lock, other lookups can proceed but no entry can be added or
            // replaced mid-loop.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "ScheduleManager.StartAll"))
            {
                foreach (String name in m_SchedulerCache.Keys)
                {
                    m_SchedulerCache[name].Start();
                }
            }
        }

        public void StopAll()
        {
            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "ScheduleManager.StopAll"))
            {
                foreach (String name in m_SchedulerCache.Keys)
                {
                    m_SchedulerCache[name].Stop();
                }
            }
        }                

        public void ClearCache()
        {
            RefreshAll();
        }

        public void RefreshAll()
        {
            List<String> schedulerNames = null;
            // Get a list of all stored schedulers
            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "ScheduleManager.RefreshAll"))
            {
                // The names are copied under the reader lock, and the lock is released before
                // looping because Refresh takes the lock itself, including the writer lock.
                schedulerNames = new List<string>(m_SchedulerCache.Keys);                
            }
            // Refresh one by one
            foreach (String strName in schedulerNames)
            {
                Refresh(strName);
            }
        }

        public void Refresh(string strName)
        {
            bool found = false;
            // Only names that are already cached are refreshed; an unknown name does nothing.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                if (m_SchedulerCache.ContainsKey(strName))
                {
                    found = true;
                }
            }

            if (found)
            {
                // The definition is loaded and the new scheduler built outside any lock, so other
                // threads are not blocked meanwhile. The rebuilt scheduler always has persistence
                // enabled.
                SchedulerWriter sw = new SchedulerWriter();
                sw.LoadByName(strName);
                IScheduler newscheduler = sw.ToScheduler(true);

                using (TimedReaderWriterLock.WriterLock(m_rwLock, "ScheduleManager.Refresh"))
                {
                    // Checked again because DisposeAll or ShutdownAll may have replaced the cache
                    // after the reader lock was released; in that case the new scheduler is not
                    // stored.
                    if(m_SchedulerCache.ContainsKey(strName))
                    {
                        // A running scheduler is stopped and disposed before the swap, and the
                        // replacement is started, so the name keeps running. A stopped one is
                        // swapped and left stopped.
                        if (m_SchedulerCache[strName].IsRunning)
                        {
                            m_SchedulerCache[strName].Stop();
                            m_SchedulerCache[strName].Dispose();
                            m_SchedulerCache[strName] = newscheduler;
                            m_SchedulerCache[strName].Start();
                        }
                        else
                        {
                            m_SchedulerCache[strName].Dispose();
                            m_SchedulerCache[strName] = newscheduler;
                        }
                    }
                }
            }
        }

        public void DisposeAll()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock, "ScheduleManager.DisposeAll"))
            {
                foreach (IScheduler scheduler in m_SchedulerCache.Values)
                {
                    // Already disposed schedulers are skipped; the rest are disposed without a
                    // Stop call first.
                    if (!scheduler.IsDisposed)
                    {
                        scheduler.Dispose();
                    }
                }
                // The cache is replaced, not cleared, while the writer lock is held.
                m_SchedulerCache = new Dictionary<String, IScheduler>();
            }            
        }

        public void ShutdownAll()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock, "ScheduleManager.ShutdownAll"))
            {
                foreach (IScheduler scheduler in m_SchedulerCache.Values)
                {
                    // Each scheduler has its own try block, so a failure is logged and the loop
                    // goes on to the rest.
                    try
                    {

                        // Only ISchedulerExtended instances are stopped and have PersistTasks
                        // called; any other scheduler is only disposed.
                        ISchedulerExtended se = scheduler as ISchedulerExtended;
                        if (se != null && !se.IsDisposed)
                        {
                            se.Stop();
                            se.PersistTasks();
                        }
                        if (!scheduler.IsDisposed)
                        {
                            scheduler.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    }
                }
                m_SchedulerCache = new Dictionary<String, IScheduler>();
            }
        }
    }
}
