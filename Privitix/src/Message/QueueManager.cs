/*
 * Runs queued message delivery on thread-pool threads and schedules each next run with a one-shot
 * timer. Start calls DoStart, queues a first run and arms the optional failed-pending check. Each
 * run, m_Execute, takes a slot from a semaphore sized by MaxThreadCount, opens a database round
 * trip and a system-user session, calls SendAllQueues, then re-arms the timer through SetNextRun.
 * A static table of per-thread events lets WaitOne block until a given thread leaves its run.
 * Subclasses supply GetQueue and SendAllQueues and may override NextRun, MaxThreadCount,
 * GetPendingItems, DoStart and DoStop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Privitix.Threading;

namespace Privitix.Message
{
    public abstract class QueueManager
    {
        /// <summary>
        /// One-shot timer for the next scheduled run; replaced and disposed only under
        /// m_oLockNextRun.
        /// </summary>
        private Timer m_timerNextRun = null;
        /// <summary>
        /// Guards both timers in Stop, SetNextRun and the re-arm at the end of
        /// m_CheckFailedPending.
        /// </summary>
        private object m_oLockNextRun = new object();

        /// <summary>
        /// Spans passed to NextRun and SendAllQueues; m_tsKill alone fills all three arguments of
        /// the first SendAllQueues pass in each run.
        /// </summary>
        private TimeSpan m_tsFirstRetry;
        private TimeSpan m_tsRetry;
        private TimeSpan m_tsKill;
        /// <summary>
        /// Upper bound of the random extra delay before the first run does its work.
        /// </summary>
        private TimeSpan m_tsStartupSleepSeed;

        /// <summary>
        /// Static, so shared by every QueueManager instance: maps the managed thread ID of each
        /// thread inside m_Execute to an event that is set when that thread finishes;
        /// QueueItem.AbortItem waits on it through WaitOne.
        /// </summary>
        private static Dictionary<int, ManualResetEvent> m_dctThreads = new Dictionary<int, ManualResetEvent>();
        private static ReaderWriterLock m_rwDctThreads = new ReaderWriterLock();

        /// <summary>
        /// Caps concurrent runs at MaxThreadCount; initial and maximum count are equal, so all
        /// slots start free.
        /// </summary>
        private Semaphore m_semExecute = null;
        /// <summary>
        /// Number of threads currently inside the SendAllQueues loop, changed and read only through
        /// Interlocked.
        /// </summary>
        private long m_lngInTheLoopCount = 0;
        /// <summary>
        /// Milliseconds a run waits for a semaphore slot before giving up.
        /// </summary>
        private const int SEMAPHORE_MAX_WAIT = 30000;

        /// <summary>
        /// Milliseconds between failed-pending checks; 0 disables the check.
        /// </summary>
        private int m_iCheckFailedPendingInterval = 0;
        private Timer m_timerFailedPendingCheck = null;

        /// <summary>
        /// Cleared after the first run's startup delay, so only that run sleeps.
        /// </summary>
        private bool m_bFirstAccess = true;

        private bool m_bIsStarted = false;

        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tsFirstRetry"></param>
        /// <param name="tsRetry"></param>
        /// <param name="tsKill"></param>
        protected QueueManager(TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill)
            : this(tsFirstRetry, tsRetry, tsKill, TimeSpan.FromMilliseconds(2000.0))
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tsFirstRetry"></param>
        /// <param name="tsRetry"></param>
        /// <param name="tsKill"></param>
        protected QueueManager(TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill, TimeSpan tsStartupSleepSeed)
        {
            m_tsFirstRetry = tsFirstRetry;
            m_tsRetry = tsRetry;
            m_tsKill = tsKill;
            // The three-argument constructor passes 2000 ms here.
            m_tsStartupSleepSeed = tsStartupSleepSeed;

            // MaxThreadCount is virtual and read inside the base constructor, so an override runs
            // before the derived constructor body and must not depend on values that body sets.
            m_semExecute = new Semaphore(MaxThreadCount, MaxThreadCount);
        }

        public void Start()
        {
            // Calling Start on a running manager does nothing.
            if (!IsStarted)
            {
                m_nlog.Info("QueueManager started");
                // Set before DoStart and the first run, because m_Execute skips its work and
                // SetNextRun schedules nothing while the flag is false.
                m_bIsStarted = true;

                try
                {
                    DoStart();
                    ExecuteNewItems();
                    // The interval setter may already have created this timer, in which case it is
                    // kept.
                    if (m_iCheckFailedPendingInterval != 0 && m_timerFailedPendingCheck == null)
                        m_timerFailedPendingCheck = new Timer(new TimerCallback(m_CheckFailedPending), null,
                            m_iCheckFailedPendingInterval, Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    // On failure the flag is cleared so Start can be tried again, and the
                    // exception is rethrown.
                    m_bIsStarted = false;
                    throw;
                }
            }
        }

        protected virtual void DoStart()
        {
        }

        public void Stop()
        {
            // Cleared first, so runs already in progress skip their work or rescheduling, and the
            // failed-pending callback finds a null timer and does not re-arm; threads already
            // running are not waited for.
            m_bIsStarted = false;
            using (TimedLock tl = TimedLock.Lock(m_oLockNextRun, "QueueManager.Stop"))
            {
                if (m_timerNextRun != null)
                {
                    m_timerNextRun.Dispose();
                    m_timerNextRun = null;
                }
                if (m_timerFailedPendingCheck != null)
                {
                    m_timerFailedPendingCheck.Dispose();
                    m_timerFailedPendingCheck = null;
                }
            }
            DoStop();
            m_nlog.Info("QueueManager stopped");
        }

        public bool IsStarted
        {
            get { return m_bIsStarted; } 
        }

        protected virtual void DoStop()
        {
        }

        public virtual void ExecuteNewItems()
        {
            // With a transaction open on this thread, the run is postponed until the transaction
            // ends, committed or not. Each call adds another handler, so two calls inside one
            // transaction request two runs.
            Privitix.DAO.Transaction trans = Privitix.DAO.Transaction.GetThreadTransaction();
            if (trans == null)
            {
                m_ExecuteNewItems();
            }
            else
                trans.TransactionDone += new Privitix.DAO.Transaction.TransactionDoneHandler(trans_TransactionDone);
        }

        private void m_ExecuteNewItems()
        {
            // Queues a run only while fewer threads than MaxThreadCount are in the send loop: with
            // the default of 1 and one run in the loop, the request is dropped and left to that
            // run's later SendAllQueues pass and the next timer run. The count is read without the
            // semaphore, so extra requests can slip through, but the semaphore still limits how
            // many run at once.
            long lngCount = Interlocked.Read(ref m_lngInTheLoopCount);
            if (lngCount < MaxThreadCount)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(m_Execute), null);
            }
        }

        private void trans_TransactionDone(Privitix.DAO.Transaction trans, bool bSuccessful)
        {
            // The success flag is ignored; a rolled-back transaction also starts a run.
            m_ExecuteNewItems();
        }

        protected void SetNextRun()
        {
            if (m_bIsStarted)
            {
                using (TimedLock tl = TimedLock.Lock(m_oLockNextRun, "QueueManager.SetNextRun"))
                {
                    // Only one next-run timer exists at a time; a pending one is discarded and
                    // replaced.
                    if (m_timerNextRun != null)
                        m_timerNextRun.Dispose();

                    DateTime dtNext = NextRun(m_tsFirstRetry, m_tsRetry);
                    // DateTime.MaxValue from NextRun means no timed run is scheduled.
                    if (dtNext != DateTime.MaxValue)
                    {
                        // NextRun must return UTC, since the delay is measured against
                        // DateTime.UtcNow. With the default NextRun and a 10-minute retry span the
                        // delay is about 600000 ms.
                        TimeSpan ts = dtNext - DateTime.UtcNow;
                        double dLength = ts.TotalMilliseconds;
                        // A time already past falls back to one minute: a result 5 seconds ago
                        // gives -5000 ms, which becomes 60000.
                        if (dLength < 0.0)
                        {
                            dLength = 60000;
                        }

                        // A period of Timeout.Infinite makes the timer fire once; the delay must
                        // fit in an int of milliseconds, about 24.8 days.
                        m_timerNextRun = new Timer(new TimerCallback(m_Execute), null, (int)dLength, Timeout.Infinite);
                    }
                }
            }
            else
            {
                m_nlog.Info("Cannot set next run when QueueManager is stopped!");
            }
        }

        protected virtual IList<QueueItemBag> GetPendingItems()
        {
            // The default has no pending items, so the check does nothing unless this is
            // overridden.
            return new List<QueueItemBag>();
        }

        public virtual int CheckFailedPendingInterval
        {
            get { return m_iCheckFailedPendingInterval; }
            // Replaces any existing check timer; a nonzero value arms a new one whether or not the
            // manager is started.
            set
            {
                m_iCheckFailedPendingInterval = value;

                if (m_timerFailedPendingCheck != null)
                {
                    m_timerFailedPendingCheck.Dispose();
                    m_timerFailedPendingCheck = null;
                }

                if (m_iCheckFailedPendingInterval != 0)
                {
                    m_timerFailedPendingCheck = new Timer(new TimerCallback(m_CheckFailedPending), null,
                        m_iCheckFailedPendingInterval, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Timer callback on a pool thread. It opens a round trip in the queue pool and a session
        /// for the system user, asks each pending item's queue to re-check it, and requests a run
        /// when the result is Queued, QueuedRequiresAck or PermanentFailure. The outer catch logs
        /// everything, so no exception leaves the callback.
        /// </summary>
        private void m_CheckFailedPending(object oState)
        {
            try
            {
                try
                {
                    m_nlog.Info("CheckFailedPending");
                    Privitix.DAO.DAOFactory.StartRoundTrip(Privitix.DAO.DAOFactory.PoolID.Queue);

                    Directory.User user = new Privitix.Directory.User();
                    user.LoadByUsername(Directory.User.SYSTEM_USERNAME);
                    Directory.AuthenticationManager authManager = new Privitix.Directory.AuthenticationManager();
                    authManager.CreateSession(user, "void");

                    foreach (QueueItemBag bagItem in GetPendingItems())
                    {
                        Queue queue = GetQueue(bagItem.QueueID, bagItem.ClientDeviceID);
                        // Items whose queue cannot be found are skipped.
                        if (queue != null)
                        {
                            DeliveryStatus status = DeliveryStatus.Unknown;
                            try
                            {
                                status = queue.CheckFailedPending(bagItem);
                            }
                            catch (Exception ex)
                            {
                                // A check that throws counts as PermanentFailure, which also
                                // requests a run below.
                                status = DeliveryStatus.PermanentFailure;
                                m_nlog.ErrorException(String.Format("QueueItem {0} failed pending check. Set to PermanentFailure", bagItem),
                                    ex);
                            }
                            if (status == DeliveryStatus.Queued || status == DeliveryStatus.QueuedRequiresAck ||
                                status== DeliveryStatus.PermanentFailure)
                            {
                                ExecuteNewItems();
                            }
                        }
                    }
                }
                finally
                {
                    // Re-armed in finally so the check keeps running after errors. The timer is
                    // not re-created once the manager is stopped or the interval set to 0.
                    using (TimedLock tl = TimedLock.Lock(m_oLockNextRun, "QueueManager.m_CheckFailedPending"))
                    {
                        if (m_timerFailedPendingCheck != null && m_iCheckFailedPendingInterval != 0)
                        {
                            m_timerFailedPendingCheck.Dispose();
                            m_timerFailedPendingCheck = new Timer(new TimerCallback(m_CheckFailedPending), null,
                                m_iCheckFailedPendingInterval, Timeout.Infinite);
                        }
                    }
                    // The session and round trip are closed even if loading the user or a check
                    // failed.
                    Directory.Session.EndSessionRoundTrip();
                    Privitix.DAO.DAOFactory.EndRoundTrip("CheckFailedPending");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Unexpected error", ex);
            }
        }

        /// <summary>
        /// Shared callback for pool work items and the next-run timer.
        /// </summary>
        private void m_Execute(object oState)
        {
            try
            {
                // Waits up to 30 s for a slot. On timeout nothing is rescheduled here; the thread
                // holding the slot calls SetNextRun when it finishes.
                bool bLockHasBeenTaken = m_semExecute.WaitOne(SEMAPHORE_MAX_WAIT, false);
                if (bLockHasBeenTaken)
                {
                    try
                    {
                        using (TimedReaderWriterLock readerLock = TimedReaderWriterLock.WriterLock(m_rwDctThreads, "QueueManager.m_Execute(1)"))
                        {
                            // Registers this thread so WaitOne can wait for the end of its run.
                            m_dctThreads.Add(Thread.CurrentThread.ManagedThreadId, new ManualResetEvent(false));
                        }

                        Privitix.DAO.DAOFactory.StartRoundTrip(Privitix.DAO.DAOFactory.PoolID.Queue);
                        Privitix.DAO.DAOFactory.BlockRoundTrip = false;

                        Directory.User user = new Privitix.Directory.User();
                        user.LoadByUsername(Directory.User.SYSTEM_USERNAME);
                        Directory.AuthenticationManager authManager = new Privitix.Directory.AuthenticationManager();
                        authManager.CreateSession(user, "void");

                        // A queued work item or timer can still fire after Stop; then only an
                        // error is logged.
                        if (m_bIsStarted)
                        {
                            try
                            {
                                Interlocked.Increment(ref m_lngInTheLoopCount);
                                // Only the first run sleeps, a random 1000 to 1000+seed-1 ms: with
                                // the default 2000 ms seed that is 1000 to 2999 ms. A zero seed
                                // skips the sleep entirely, including the 1000 ms base.
                                if (m_bFirstAccess)
                                {
                                    if (m_tsStartupSleepSeed.TotalMilliseconds > 0)
                                    {
                                        Random rand = new Random();
                                        int i = 1000 + rand.Next((int)m_tsStartupSleepSeed.TotalMilliseconds);
                                        Thread.Sleep(i);
                                    }
                                    m_bFirstAccess = false;
                                }

                                // First pass uses m_tsKill for all three spans; the second uses
                                // the configured spans.
                                SendAllQueues(m_tsKill, m_tsKill, m_tsKill);
                                SendAllQueues(m_tsFirstRetry, m_tsRetry, m_tsKill);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                Interlocked.Decrement(ref m_lngInTheLoopCount);
                            }
                            // Third pass after the count is decremented, so m_ExecuteNewItems may
                            // queue another run meanwhile; an exception here bypasses the catch
                            // above and reaches the outer catch after the finally runs.
                            SendAllQueues(m_tsFirstRetry, m_tsRetry, m_tsKill);
                        }
                        else
                        {
                            m_nlog.Error("Item executed while QueueManager was stopped");
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Released before SetNextRun so the slot is free when the next run
                            // fires; a failed release is logged so the remaining cleanup still
                            // runs.
                            m_semExecute.Release();
                        }
                        catch (Exception eRelease)
                        {
                            m_nlog.ErrorException("m_semExecute.Release()", eRelease);
                        }
                        try
                        {
                            // Re-arms the one-shot timer; each run that got a slot schedules the
                            // next one this way.
                            SetNextRun();
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException("Error calling SetNextRun()", ex);
                        }
                        Privitix.Directory.Session.EndSessionRoundTrip();
                        Privitix.DAO.DAOFactory.EndRoundTrip("QueueManager");

                        using (TimedReaderWriterLock readerLock = TimedReaderWriterLock.WriterLock(m_rwDctThreads, "QueueManager.m_Execute(2)"))
                        {
                            // The event is set before the entry is removed, so a WaitOne caller
                            // already holding it wakes up; later callers find no entry and return
                            // at once.
                            m_dctThreads[Thread.CurrentThread.ManagedThreadId].Set();
                            m_dctThreads.Remove(Thread.CurrentThread.ManagedThreadId);
                        }
                    }
                }
                else
                {
                    m_nlog.Error("Wait for Sempahore timed out. Item has to wait for next run.");
                }
            }
            catch (ThreadAbortException)
            { 
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Unexpected error", ex);
            }
        }

        /// <param name="iThreadID"></param>
        /// <param name="iTimeout"></param>
        public static void WaitOne(int iThreadID, int iTimeout)
        {
            ManualResetEvent mre = null;

            // The event is fetched under the reader lock but waited on outside it, because
            // m_Execute needs the writer lock to set it.
            using (TimedReaderWriterLock readerLock = TimedReaderWriterLock.ReaderLock(m_rwDctThreads, "QueueManager.WaitOne"))
            {
                m_dctThreads.TryGetValue(iThreadID, out mre);
            }

            // No entry means the thread is not in a run or has already finished, so there is
            // nothing to wait for.
            if (mre != null)
            {
                // iTimeout is in milliseconds; a timeout throws instead of returning false.
                if (mre.WaitOne(iTimeout, false) == false)
                {
                    throw new InvalidOperationException(String.Format("QueueManager.WaitOne timed out. ThreadID={0}, Timeout={1}", iThreadID, iTimeout));
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tsFirstRetry"></param>
        /// <param name="tsRetry"></param>
        /// <returns></returns>
        protected virtual DateTime NextRun(TimeSpan tsFirstRetry, TimeSpan tsRetry)
        {
            // The default ignores tsFirstRetry and schedules one retry span from now, in UTC.
            return DateTime.UtcNow + tsRetry;
        }

        protected virtual int MaxThreadCount
        {
            // The default of 1 allows one run at a time; the value sizes the semaphore in the
            // constructor and bounds the queuing in m_ExecuteNewItems.
            get { return 1; }
        }

        /// <summary>
        /// May return null; m_CheckFailedPending then skips the item.
        /// </summary>
        protected abstract Queue GetQueue(int iQueueID, int iDeviceID);
        protected abstract void SendAllQueues(TimeSpan tsFirstRetry, TimeSpan dtRetry, TimeSpan dtKill);
    }
}
