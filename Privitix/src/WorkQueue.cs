using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Privitix.Threading;

namespace Privitix
{
    /// <summary>
    /// A queue of IWork objects that are only executed when is time to execute them. The IWork are excuted as Thread from the ThradPool
    /// but the number of working threads is controlled, so you can limit the concurrent executions of work items.
    /// 
    /// </summary>
    public class WorkQueue
    {
        #region Wrapper for Work and its observer
        /// <summary>
        /// A struct, so each work item is copied when it is boxed as the pool callback's state.
        /// </summary>
        private struct WorkWrapper
        {
            public IWork Work { get; set; }
            public IWorkObserver Observer { get; set; }
        }

        #endregion

        #region Private Types

        private delegate void AsyncMethodInvoker(object o);
        private delegate void ExecuteHandler(object sender,IWork context);
        #endregion

        #region Private Static Variables

        /// <summary>
        /// Shared queue that allows 4 concurrent items. ClearSingleton can replace it.
        /// </summary>
        private static WorkQueue m_WorkQueueSingleton = new WorkQueue();
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region Private Variables

        private Queue<WorkWrapper> m_WorkQueue = new Queue<WorkWrapper>();
        /// <summary>
        /// Must be at least 1. With 0 or less, the dispatcher keeps sleeping while items remain
        /// queued.
        /// </summary>
        private int m_iMaxThreadCount = 4;
        private int m_iCurrentThreadCount = 0;
        private volatile bool m_bWorking = false;
        private object sync = new object();
        
        #endregion

        #region Static Methods
        /// <summary>
        /// Gets a singleton insctance of the work queue
        /// </summary>
        /// <returns>A WorkQueue object</returns>
        public static WorkQueue GetWorkQueue()
        {
            return m_WorkQueueSingleton;
        }

        /// <summary>
        /// Clears the singleton instance and creates a new one.
        /// </summary>
        public static void ClearSingleton()
        {
            // Only the reference is replaced. The old queue keeps running its pending items for
            // anyone still holding it.
            m_WorkQueueSingleton = new WorkQueue();
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor. Sets the maximum number of simultaneously executing threads to be 4.
        /// </summary>
        public WorkQueue()
            :this(4)
        {
        }

        /// <summary>
        /// Constructor. Sets the maximum for simultaneously executing threads to the given number
        /// </summary>
        /// <param name="iMaxThreads">
        /// <see cref="Int32"/>
        /// </param>
        public WorkQueue(int iMaxThreads)
        {
            m_iMaxThreadCount = iMaxThreads;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Enqueue a work item in this work queue. An optional Oberver can also be provided
        /// </summary>
        /// <param name="work">An IWork object</param>
        /// <param name="observer">An optional IWorkObserver.</param>
        public void EnqueueWork(IWork work,IWorkObserver observer)
        {
            this.EnqueueWork(new WorkWrapper(){
                Work=work,
                Observer=observer
            });
        }

        /// <summary>
        /// Enqueue a work item in this work queue. No Observer are support in this overload.
        /// </summary>
        /// <param name="work">An IWork object</param>
        public void EnqueueWork(IWork work)
        {
            this.EnqueueWork(new WorkWrapper(){
                Work = work,
                Observer = null
            });
        }
        #endregion

        private void EnqueueWork(WorkWrapper work)
        {
            try
            {
                // The item is queued under its own lock, then the sync lock decides whether to
                // start a dispatcher. m_bWorking keeps this to at most one dispatcher at a time.
                using (TimedLock.Lock(m_WorkQueue))
                {
                    m_WorkQueue.Enqueue(work);
                }
                using (TimedLock.Lock(sync))
                {
                    if (!m_bWorking)
                    {
                        m_bWorking = true;
                        AsyncMethodInvoker d = new AsyncMethodInvoker(m_ProcessWorks);
                        // Runs the dispatcher asynchronously, so the caller returns without
                        // waiting for any work.
                        d.BeginInvoke(null, null, null);
                    }
                }
            }
            catch (Exception oExcep)
            {
                // Errors are only logged. The item may already be queued when this happens.
                m_nlog.ErrorException(oExcep.GetType().ToString(), oExcep);
                m_nlog.Error("Error EnqueueWork");
            }
        }

        #region Private Methods

        private void m_ProcessWorks(object o)
        {
            try
            {
                // Hands items to the pool while fewer than the maximum are running. Otherwise it
                // polls every 50 ms.
                while (m_WorkQueue.Count > 0)
                {
                    if (m_iCurrentThreadCount < m_iMaxThreadCount)
                    {
                        // The slot is taken before the dequeue and released in m_ExecuteWork's
                        // finally, so every dispatched item holds one slot until it finishes.
                        Interlocked.Increment(ref m_iCurrentThreadCount);
                        using (TimedLock.Lock(m_WorkQueue))
                        {
                            WorkWrapper workItem = m_WorkQueue.Dequeue();
                            ThreadPool.QueueUserWorkItem(new WaitCallback(m_ExecuteWork), workItem);
                        }
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            catch (Exception oExcep)
            {
                m_nlog.ErrorException(oExcep.GetType().ToString(), oExcep);
                m_nlog.Error("Exception processing WorkQueue works. Message = {0}", oExcep.Message);
            }
            finally
            {
                // Rechecked under sync, so an item queued after the loop ended, while m_bWorking
                // was still true, gets a new dispatcher.
                using (TimedLock.Lock(sync))
                {
                    m_bWorking = m_WorkQueue.Count > 0;
                    if (m_bWorking)
                    {
                        AsyncMethodInvoker d = new AsyncMethodInvoker(m_ProcessWorks);
                        d.BeginInvoke(null, null, null);
                    }
                }
            }
        }

        private void m_ExecuteWork(object state)
        {
            try
            {
                if (state != null)
                {
                    WorkWrapper workWrapper = (WorkWrapper)state;
                    IWork work = workWrapper.Work;
                    IWorkObserver observer = workWrapper.Observer;
                    if (work != null)
                    {
                        // Callback order: begin, then failure if Execute throws, then end in every
                        // case.
                        if (observer != null)
                            this.CallObserverAction(observer.OnBeginExecuteWork,work);
                        try
                        {
                            work.Execute();
                        }
                        catch (Exception oExcep)
                        {
                            m_nlog.ErrorException(oExcep.GetType().ToString(), oExcep);
                            m_nlog.Error(oExcep.Message);
                            if (observer != null)
                                this.CallObserverAction(observer.OnFailureExecuteWork, work);
                        }
                        finally
                        {
                            if (observer != null)
                                this.CallObserverAction(observer.OnEndExecuteWork,work);
                        }
                    }
                }
            }
            catch (Exception oExcep)
            {
                m_nlog.ErrorException(oExcep.GetType().ToString(), oExcep);
                m_nlog.Error("Exception thrown Executing work");
            }
            finally
            {
                // Releases the slot even when the work or an observer throws.
                Interlocked.Decrement(ref m_iCurrentThreadCount);
            }
        }

        private void CallObserverAction(ExecuteHandler handler, IWork work)
        {
            try
            {
                // Observer exceptions are logged and swallowed, so later callbacks and the slot
                // release still run.
                handler(this,work);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error call work observer",e);
            }
        }

        #endregion
    }
}
