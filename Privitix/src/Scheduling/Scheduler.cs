/*
 * Runs timed tasks by spreading them over a fixed number of workers, picking each task's worker
 * from the hash of its TaskID. Each worker keeps its own task queue and a one-shot timer armed for
 * the context at the head of that queue. When the timer fires, the worker takes the due context
 * and hands it to a shared WorkQueue, registering itself as the observer. When the work ends, the
 * worker removes one-shot tasks and reschedules repeating ones. Add, update and remove notices go
 * to an optional observer that stores task state. Scheduler.Start and Stop start and stop every
 * existing worker, and a worker created while the scheduler runs starts at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Timers;

using Privitix.Threading;
using NLog;
using Privitix.Collections;
using Privitix.Functional.Linq;


namespace Privitix.Scheduling
{
    public class Scheduler : ISchedulerExtended2
    {
        #region Declarations

        /// <summary>
        /// Pool size read lazily from the SchedulerWorkerPoolSize app setting, or 5 when the
        /// setting is absent; int.Parse throws if the setting is not a number. The backing field's
        /// 0 means not yet read.
        /// </summary>
        public static int DefaultiPoolSize
        {
            get {
                if (_DefaultiPoolSize == 0)
                {
                    string strValue = ConfigurationManager.AppSettings["SchedulerWorkerPoolSize"];
                    if (strValue == null)
                        _DefaultiPoolSize = 5;
                    else
                        _DefaultiPoolSize = int.Parse(strValue);
                }
                return _DefaultiPoolSize;
            }
        }
        private static int _DefaultiPoolSize = 0;

        /// <summary>
        /// Zero until first read; a 0 passed to the pool-size constructor also falls back to
        /// DefaultiPoolSize here.
        /// </summary>
        private int _iPoolSize = 0;
        public int PoolSize
        {
            get
            {
                if (_iPoolSize == 0)
                    _iPoolSize = DefaultiPoolSize;
                return _iPoolSize;
            }
        }

        private static readonly Logger _nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps pool key (0 to PoolSize-1) to its SchedulerWorker; workers are created on first
        /// use, so some keys may have no entry.
        /// </summary>
        private Hashtable _workerPool = new Hashtable();

        /// <summary>
        /// Returns the worker that owns a task ID, creating it if needed. The first lookup runs
        /// without a lock, since a Hashtable allows reads alongside a single writer. The second
        /// check under the pool lock keeps two threads from each creating a worker for the same
        /// key.
        /// </summary>
        protected SchedulerWorker GetSchedulerWorker(string strTaskID)
        {
            int key = GetPoolKey(strTaskID);
            SchedulerWorker worker = _workerPool[key] as SchedulerWorker;
            if(worker == null)
            {
                using(TimedLock.Lock(_workerPool, "SchedulerWorker.Pool.Create"))
                {
                    worker = _workerPool[key] as SchedulerWorker;
                    if(worker == null)
                    {
                        worker = new SchedulerWorker(this, key);

                        // Scheduler.Start holds this same lock while it starts workers and sets
                        // _isRunning, so a worker added here either sees IsRunning true or is
                        // started by Start.
                        if (IsRunning)
                            worker.Start();

                        _workerPool[key] = worker;
                    }
                }
            }
            return worker;
        }

        /// <summary>
        /// Example: with PoolSize 4 and a hash code of -7, Math.Abs gives 7 and 7 % 4 gives key 3,
        /// so the same ID always maps to the same worker.
        /// </summary>
        private int GetPoolKey(string strTaskID)
        {
            return Math.Abs(strTaskID.GetHashCode()) % PoolSize;
        }

        /// <summary>
        /// Yields only the workers created so far, walking keys 0 to PoolSize-1, which are the only
        /// keys GetPoolKey produces.
        /// </summary>
        protected IEnumerable<SchedulerWorker> GetAllWorkers()
        {
            for (int i = 0; i < PoolSize; ++i)
            {
                SchedulerWorker worker = _workerPool[i] as SchedulerWorker;
                if (worker != null)
                    yield return worker;
            }
        }
        #endregion


        /// <summary>
        /// Raised from OnBeginExecuteWork just before a task runs; exceptions thrown by handlers
        /// are swallowed.
        /// </summary>
        public event SchedulerEventHandler BeginExecuteTask;
        /// <summary>
        /// Raised from OnEndExecuteWork after the task has been removed or rescheduled; exceptions
        /// thrown by handlers are swallowed.
        /// </summary>
        public event SchedulerEventHandler EndExecuteTask;

        /// <summary>
        /// Owns one slice of the tasks: a task queue guarded by _rwLock, a one-shot timer for the
        /// head context, and a buffer for scheduling done off the caller's thread. It also acts as
        /// the IWorkObserver the WorkQueue calls back when a task begins and ends.
        /// </summary>
        protected class SchedulerWorker : IWorkObserver
        {
            /// <summary>
            /// Upper limit for the timer interval in milliseconds (about 24.8 days); longer waits
            /// are covered by repeated capped timer runs.
            /// </summary>
            private static readonly int MAX_INTERVAL = Int32.MaxValue;

            private WorkQueue _workerQueue;
            private TaskQueue _taskQueue;
            private System.Timers.Timer _timer;
            private ReaderWriterLock _rwLock;
            private int _poolID;
            private Scheduler _scheduler = null;
            /// <summary>
            /// Set by GetNextInterval when the head's true wait exceeded MAX_INTERVAL, so the next
            /// elapse only re-arms the timer and does not run anything.
            /// </summary>
            private bool _bLongInterval = false;

            /// <summary>
            /// Contexts waiting to enter _taskQueue when scheduling is buffered; drained in batches
            /// on thread-pool threads.
            /// </summary>
            private BlockingQueue<TaskExecutionContext> _schedulingBuffer = new BlockingQueue<TaskExecutionContext>();
            /// <summary>
            /// 1 while a drain of _schedulingBuffer is queued or running, 0 otherwise; changed only
            /// through Interlocked so that at most one drain loop is active.
            /// </summary>
            private int _bufferLatch = 0;
            /// <summary>
            /// Only while true does the timer get armed and due tasks get dispatched; tasks can
            /// still be queued while false.
            /// </summary>
            private bool _isStarted = false;

            public SchedulerWorker(Scheduler scheduler, int poolId)
            {
                _poolID = poolId;
                _scheduler = scheduler;
                _rwLock = new ReaderWriterLock();
                _workerQueue = WorkQueue.GetWorkQueue();
                _taskQueue = new TaskQueue();

                _timer = new System.Timers.Timer();
                // One-shot: each elapse re-arms the timer explicitly through RescheduleTimer for
                // the new head of the queue.
                _timer.AutoReset = false;
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
            }

            /// <summary>
            /// Under the writer lock, decides whether the head context is due. It is due when at
            /// most 200 ms remain, and is then dequeued and the timer re-armed for the next head.
            /// Dispatch happens after the lock is released, so a short sleep for an early firing
            /// does not block scheduling on this worker.
            /// </summary>
            private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                try
                {
                    ITaskExecutionContext execContext = null;
                    using (TimedReaderWriterLock.WriterLock(_rwLock))
                    {
                        // An empty queue or a stopped worker leaves the timer off; the next
                        // DoSchedule or Start arms it again.
                        int c = _taskQueue.Count;
                        if (c == 0 || !_isStarted)
                        {
                            // When count reaches 0, just do not step the timer back - removes attempting
                            // to be queued until the next task is actually scheduled.
                            _timer.Enabled = false;
                        }
                        else if (c > 0)
                        {
                            // The timer fired at the MAX_INTERVAL cap rather than at the task's
                            // time, so only recompute and re-arm.
                            if (_bLongInterval)
                            {
                                _nlog.Info("Part of long interval. Reschedule...");
                                RescheduleTimer();
                                return;
                            }



                            // What is at the top of the queue?
                            execContext = _taskQueue.Peek();

                            // Is the nextrun time less than now?  If not reschedule the timer for the
                            // interval returned bvy GetNextExecutionInterval.
                            // If the next schedule is overdue (e.g time has already passed), yet the
                            // context has not yet been marked Queued, Executing, or Removed (indicates not yet ready
                            // to execute) execute it now.
                            if ((execContext.TaskDescription.NextExecution - DateTime.UtcNow).TotalMilliseconds > 200)
                            {
                                // Fired too early by more than 200 ms: wait again for the
                                // remaining interval instead of dispatching.
                                RescheduleTimer();
                                return;
                            }

                            _taskQueue.Dequeue();

                            // Regardless, reschedule the timer per the new interval
                            RescheduleTimer();
                        }
                    }

                    if (execContext != null)
                    {
                        DateTime now = DateTime.UtcNow;
                        // Example: NextExecution 150.2 ms away gives diff 151, so the thread
                        // sleeps 151 ms; a diff of 0 or less dispatches at once.
                        int diff = (int)Math.Ceiling((execContext.TaskDescription.NextExecution - now).TotalMilliseconds);
                        if (diff > 0 && diff <= 1000)
                        {
                            if(_nlog.IsInfoEnabled)
                                _nlog.Info("Premature execution of {0}. Expected timer event at {1} rasied at {2}, sleep for {3} ms",
                                    execContext.TaskDescription.TaskID,
                                    execContext.TaskDescription.NextExecution.ToString("o"),
                                    now.ToString("o"),
                                    diff);

                            // We have premature execution of this work item
                            // Should be no more than a 1second difference though...
                            System.Threading.Thread.Sleep(diff);
                        }

                        // A task that is not canceled or removed is marked Queued before it is handed
                        // off, so the state shows that it has left the task queue but has not started yet.
                        if (execContext.TaskDescription.State != TaskState.Canceled && execContext.TaskDescription.State != TaskState.Removed)
                            execContext.TaskDescription.State = TaskState.Queued;
                        // Hands the context to the shared work queue, with this worker as
                        // observer, so OnBeginExecuteWork and OnEndExecuteWork are called for it.
                        _workerQueue.EnqueueWork(execContext, this);
                    }
                }
                catch(Exception ex)
                {
                    // Failures are logged and not rethrown, because this runs on the timer's
                    // thread.
                    _nlog.ErrorException("Exception thrown in Timer.Elapsed", ex);
                }
            }

            /// <summary>
            /// A task that was canceled or removed keeps that state, so OnEndExecuteWork can still
            /// see it after the run.
            /// </summary>
            public virtual void OnBeginExecuteWork(object sender, IWork task)
            {
                if (task is ITaskExecutionContext)
                {
                    ITaskExecutionContext execContext = task as ITaskExecutionContext;
                    if (execContext != null)
                    {
                        if (execContext.TaskDescription.State != TaskState.Canceled && execContext.TaskDescription.State != TaskState.Removed)
                            execContext.TaskDescription.State = TaskState.Executing;
                        try
                        {
                            if (_scheduler.BeginExecuteTask != null)
                            {
                                _scheduler.BeginExecuteTask(_scheduler, execContext.TaskDescription);
                            }
                        }
                        catch { }
                    }
                }
            }

            /// <summary>
            /// Decides what follows a run, between StartRoundTrip and EndRoundTrip on the observer,
            /// with EndRoundTrip in finally so it runs even on failure. Nothing is done once the
            /// scheduler is disposed.
            /// </summary>
            public virtual void OnEndExecuteWork(object sender, IWork task)
            {
                if (!_scheduler.IsDisposed)
                {
                    ITaskExecutionContext execContext = task as ITaskExecutionContext;
                    if (execContext != null)
                    {
                        try
                        {
                            if (_scheduler._taskObserver != null)
                                _scheduler._taskObserver.StartRoundTrip();

                            // One-shot triggers are removed here and the observer is told, so
                            // their stored copy goes too.
                            if (!execContext.Trigger.Repeat)
                            {
                                // If the trigger is not going to retry, remove the task from both
                                // the scheduler and the persistent store
                                RemoveTask(execContext.TaskDescription, true);
                            }
                            else
                            {
                                // Removed tasks were already reported to the observer by
                                // RemoveTask, so nothing is rescheduled or written here.
                                if (execContext.TaskDescription.State == TaskState.Removed)
                                {
                                    // When a task is removed via a call to RemoveTask, we only
                                    // mark the state as TaskState.Removed.  In addition we
                                    // notify the observers to removed effectuate in the data store
                                    // helps prevent some race conditions - or at least it makes
                                    // them less harmful.
                                }
                                else if (execContext.Trigger.Repeat && execContext.TaskDescription.State != TaskState.Canceled)
                                {
                                    // Passing true for bRescheduled makes _CreateTaskContext use
                                    // the next trigger time as is, without the 120-second catch-up
                                    // delay used for first scheduling.
                                    execContext.TaskDescription.LastExecuted = DateTime.UtcNow;
                                    execContext.TaskDescription.ExecutionCount++;

                                    // Reschedule with the same description. schedule trigger regenerated to retrigger on the same server boundary.
                                    execContext = DoSchedule(execContext.TaskDescription, execContext.Trigger, true);

                                    // Update last task execution, next execution, etc.
                                    _scheduler.NotifyObserverUpdate(execContext);
                                }
                                else if (execContext.TaskDescription.State == TaskState.Canceled)
                                {
                                    // Canceled...remove from persistent store and do not reschedule.
                                    _scheduler.NotifyObserverUpdate(execContext);
                                }
                            }

                            // execContext may now be the new context from DoSchedule; it wraps the
                            // same TaskDescription, so handlers get the same task object.
                            try
                            {
                                if (_scheduler.EndExecuteTask != null)
                                {
                                    _scheduler.EndExecuteTask(_scheduler, execContext.TaskDescription);
                                }
                            }
                            catch { }
                        }
                        finally
                        {
                            if (_scheduler._taskObserver != null)
                                _scheduler._taskObserver.EndRoundTrip("Scheduler");
                        }
                    }
                }
            }

            public void OnFailureExecuteWork(object sender, IWork work)
            {
            }

            /// <summary>
            /// Arms the timer for the head context, or turns it off when the queue is empty; does
            /// nothing after the scheduler is disposed. Callers hold the writer lock.
            /// </summary>
            protected virtual void RescheduleTimer()
            {
                if (!_scheduler._isDisposed)
                {
                    double interval = GetNextInterval();
                    if (interval < 0)
                    {
                        _timer.Enabled = false;
                        return;
                    }

                    if (interval > MAX_INTERVAL)
                    {
                        interval = MAX_INTERVAL;
                    }

                    _timer.Interval = interval;
                    _timer.Enabled = true;
                }
            }

            /// <summary>
            /// Returns milliseconds until the head context is due: -1 for an empty queue, otherwise
            /// clamped to the range 1 to MAX_INTERVAL. Example: a head 30 days away is
            /// 2,592,000,000 ms; this is capped to MAX_INTERVAL and _bLongInterval is set.
            /// </summary>
            private double GetNextInterval()
            {
                // Make sure one occurs right away if it should.
                double nextInterval = -1;
                if (_taskQueue.Count > 0)
                {
                    ITaskExecutionContext next = _taskQueue.Peek();

                    DateTime nextExecution = next.TaskDescription.NextExecution;
                    DateTime now = DateTime.UtcNow;

                    nextInterval = (nextExecution - now).TotalMilliseconds;

                    // Set from the value before clamping, so it records whether the timer will
                    // fire before the task is actually due.
                    _bLongInterval = nextInterval > MAX_INTERVAL;

                    // Do not allow negative intervals, this influces the timer to fire a Elapsed
                    // event immedietaly upon RescheduleTimer leading to infinite loops.
                    if (nextInterval < 1)
                    {
                        nextInterval = 1;
                    }
                    else if(nextInterval > MAX_INTERVAL)
                    {
                        nextInterval = MAX_INTERVAL;
                    }
                }
                
                return nextInterval;
            }

            /// <summary>
            /// Drains up to 10 buffered contexts per pass into the task queue under the writer
            /// lock. It then clears _bufferLatch, and if contexts remain it starts another pass
            /// through the thread pool.
            /// </summary>
            private void _DoProcessSchedulingBuffer(object nothing)
            {
                try
                {
                    try
                    {
                        if (_schedulingBuffer.Count > 0)
                        {
                            try
                            {
                                int count = 0;
                                using (TimedReaderWriterLock.WriterLock(_rwLock, "Process scheduler buffer"))
                                {
                                    bool bRescheduleTimer = false;

                                    TaskExecutionContext tc;
                                    // count++ < 10 allows at most 10 dequeues per pass, so the
                                    // writer lock is not held for an unbounded batch; TryDequeue
                                    // with timeout 0 does not wait for new items.
                                    while (count++ < 10 && _schedulingBuffer.TryDequeue(out tc, 0))
                                    {
                                        if (_EnqueueToTaskQueue(tc))
                                            bRescheduleTimer = true;
                                    }

                                    // If we scheduled on this thread, but the timer was started at the time,
                                    // then reschedule now - however, if the timer is NOT started, then don't
                                    // worry about it - the timer will pick up at the next start of context.
                                    if (_isStarted & bRescheduleTimer)
                                    {
                                        RescheduleTimer();
                                    }
                                }
                            }
                            catch(LockTimeoutException ex)
                            {
                                _nlog.ErrorException("Lock timeout while consuming SchedulerBuffer", ex);
                            }
                        }

                        // The latch is released before the count is checked again. A context
                        // buffered while the latch was still set had its own start attempt
                        // refused, so this second check is what picks it up.
                        Interlocked.Exchange(ref _bufferLatch, 0);

                        if (_schedulingBuffer.Count > 0)
                        {
                            _ProcessSchedulingBuffer();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Releases the latch on failure so later buffered contexts can start a new
                        // drain.
                        _nlog.ErrorException("Error while consuming SchedulerBuffer", ex);
                        Interlocked.Exchange(ref _bufferLatch, 0);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Starts a drain on the thread pool only if the latch moves from 0 to 1; when a drain
            /// is already active, it will pick up the new items.
            /// </summary>
            private void _ProcessSchedulingBuffer()
            {
                // Try to terminate an existing loop...
                if (Interlocked.CompareExchange(ref _bufferLatch, 1, 0) == 0)
                    // Start a new loop...
                    ThreadPool.QueueUserWorkItem(_DoProcessSchedulingBuffer);
            }

            /// <summary>
            /// Works out NextExecution and state on the caller's thread, but the context enters the
            /// task queue later, on a thread-pool drain. The returned context may therefore not yet
            /// be findable. Returns null when task or trigger is null.
            /// </summary>
            public TaskExecutionContext DoScheduleBuffered(ITaskDescription task, IScheduleTrigger trigger, bool bRescheduled)
            {
                TaskExecutionContext context = _CreateTaskContext(task, trigger, bRescheduled);

                if(context != null)
                {
                    _schedulingBuffer.Enqueue(context);
                    _ProcessSchedulingBuffer();
                }
                return context;
            }

            /// <summary>
            /// Queues the context right away under the writer lock, and re-arms the timer when the
            /// worker is started and _EnqueueToTaskQueue asks for it. Returns null and queues
            /// nothing when task or trigger is null.
            /// </summary>
            public virtual TaskExecutionContext DoSchedule(ITaskDescription task, IScheduleTrigger trigger, bool bRescheduled)
            {
                TaskExecutionContext context = _CreateTaskContext(task, trigger, bRescheduled);

                if (context != null)
                {
                    using (TimedReaderWriterLock.WriterLock(_rwLock))
                    {
                        bool bRescheduleTimer = _EnqueueToTaskQueue(context);
                    
                        // Only schedule the timer if the worker queue has been started
                        // We always want the timer running so we can reflect correct numbers 
                        // regardless of being stopped or not. However, use this flag to govern the
                        // scheduling of execution work.
                        if (_isStarted & bRescheduleTimer)
                        {
                            RescheduleTimer();
                        }
                    }
                }
                return context;
            }

            /// <summary>
            /// Any entry with the same TaskID is removed before the new context is added. A result
            /// of 0 from either Remove or Enqueue asks the caller to re-arm the timer; other
            /// results leave it alone.
            /// </summary>
            private bool _EnqueueToTaskQueue(TaskExecutionContext context)
            {
                bool bRescheduleTimer = false;

                // The task might already be running, clear it out
                if (_taskQueue.Remove(context.TaskDescription.TaskID) == 0)
                {
                    bRescheduleTimer = true;
                }

                if (_taskQueue.Enqueue(context) == 0)
                {
                    bRescheduleTimer = true;
                }
                return bRescheduleTimer;
            }

            /// <summary>
            /// Advances the trigger past the present and sets the task's NextExecution and
            /// Scheduled state, then wraps both in a new context. The context keeps the advanced
            /// trigger, not the one passed in.
            /// </summary>
            private TaskExecutionContext _CreateTaskContext(ITaskDescription task, IScheduleTrigger trigger, bool bRescheduled)
            {
                TaskExecutionContext context = null;

                if (task != null && trigger != null)
                {
                    // Schedule unless the date/time for this instance
                    // is in the past
                    IScheduleTrigger t = trigger;
                    int i = 0;
                    // Each Next() moves to the following trigger time; the loop stops at the first
                    // one not in the past.
                    while (t.TriggerTime < DateTime.UtcNow)
                    {
                        t = t.Next();

                        // Guards against a trigger chain that never reaches the future; the
                        // exception goes to the caller of Schedule.
                        if (++i > 10000)
                        {
                            throw new Exception("Could not find a future trigger time for Trigger: " + t.GetType().ToString());
                        }
                    }

                    // Catch-up for a missed run on first scheduling. Example: NextExecution was 10
                    // minutes ago and the next trigger is an hour away, so the task runs in 120
                    // seconds instead of waiting the hour. With bRescheduled true, or a
                    // NextExecution of MinValue, the trigger time is used.
                    if (!bRescheduled &&
                        task.NextExecution > DateTime.MinValue &&
                        task.NextExecution < DateTime.UtcNow &&
                        t.TriggerTime > DateTime.UtcNow.AddSeconds(120))
                    {
                        task.NextExecution = DateTime.UtcNow.AddSeconds(120);
                    }
                    else
                    {
                        task.NextExecution = t.TriggerTime;
                    }

                    task.State = TaskState.Scheduled;

                    // Create the task execution context
                    context = new TaskExecutionContext(_scheduler, task, t);
                }
                return context;
            }

            private bool IsLongInterval
            {
                get { return _bLongInterval; }
            }
            #region ISchedulerExtended Members

            /// <summary>
            /// Marks the task Removed first, then takes its context out of the queue when found,
            /// re-arming the timer if Remove returns 0 and the worker is started. When bNotify is
            /// true, the observer is told even if no context was queued.
            /// </summary>
            public void RemoveTask(ITaskDescription task, bool bNotify)
            {
                if (task != null)
                {
                    string strTaskID = task.TaskID;

                    // Find the task
                    ITaskExecutionContext execContext = FindTaskContext(strTaskID);
                    // A running task has already left the queue, so it is marked even when not found.
                    task.State = TaskState.Removed;
                    if (execContext != null)
                    {
                        // The task has been found.
                        using (TimedReaderWriterLock.WriterLock(_rwLock))
                        {
                            // Adjusting the timer is only critical if the task was found and removed,
                            // if task already removed, and timer was running, do not miss a scheduled
                            // execution.
                            if(_taskQueue.Remove(strTaskID) == 0 && _isStarted)
                            {
                                RescheduleTimer();
                            }
                        }
                    }

                    if (bNotify)
                    {
                        _scheduler.NotifyObserverRemove(task);
                    }
                }
            }

            /// <summary>
            /// Clears the queue without telling the observer and without touching the timer; a
            /// later elapse finds the queue empty and turns the timer off.
            /// </summary>
            public void RemoveAllTasks()
            {
                using (TimedReaderWriterLock.WriterLock(_rwLock))
                {
                    _taskQueue.Clear();
                }
            }

            /// <summary>
            /// Taken under the reader lock so the queue is not changed while its items are read.
            /// </summary>
            public List<ITaskExecutionContext> TaskContexts
            {
                get
                {
                    List<ITaskExecutionContext> taskList = null;
                    // Return the count of tasks
                    using (TimedReaderWriterLock.ReaderLock(_rwLock))
                    {
                        taskList = _taskQueue.GetUnderlyingItems();
                    }
                    return taskList;
                }
            }

            public ITaskExecutionContext FindTaskContext(string taskId)
            {
                ITaskExecutionContext context = null;
                using (TimedReaderWriterLock.ReaderLock(_rwLock))
                {
                    context = _taskQueue.Find(taskId);
                }
                return context;
            }

            public int TaskCount
            {
                get
                {
                    int count = 0;
                    using (TimedReaderWriterLock.ReaderLock(_rwLock))
                    {
                        count = _taskQueue.Count;
                    }
                    return count;
                }
            }

            /// <summary>
            /// Timer.Start enables the timer with its current interval, so it is turned off again
            /// before RescheduleTimer sets the real interval. With an empty queue the timer stays
            /// off.
            /// </summary>
            public void Start()
            {
                using (TimedReaderWriterLock.WriterLock(_rwLock))
                {
                    _timer.Start();
                    _timer.Enabled = false;
                    _timer.AutoReset = false;
                    _isStarted = true;
                    RescheduleTimer();
                }
            }

            /// <summary>
            /// Drains one batch of buffered contexts synchronously before clearing _isStarted, so
            /// those contexts are queued, though no timer is armed until the next Start.
            /// </summary>
            public void Stop()
            {
                using (TimedReaderWriterLock.WriterLock(_rwLock))
                {
                    _DoProcessSchedulingBuffer(null);
                    _isStarted = false;
                    _timer.Stop();
                }

            }


            /// <summary>
            /// Only the timer is released; queued contexts stay in place.
            /// </summary>
            public void Dispose()
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
            #endregion

        }

        #region Constructors

        /// <summary>
        /// A poolSize of 0 falls back to DefaultiPoolSize when PoolSize is first read.
        /// </summary>
        public Scheduler(string strName, int poolSize) : this(strName, null)
        {
            _iPoolSize = poolSize;
        }

        public Scheduler(string strName) : this(strName, null)
        {
        }

        /// <summary>
        /// With no observer, notifications start disabled, and every NotifyObserver call also skips
        /// a null observer.
        /// </summary>
        public Scheduler(string strName, ISchedulerObserver observer)
        {
            _name = strName;
            _taskObserver = observer;
            _disableObserverNotifications = (_taskObserver == null);
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion
        #region ISchedulerExtended members

        /// <summary>
        /// Persists the task and schedules it directly, without buffering.
        /// </summary>
        public void Schedule(ITaskDescription task, IScheduleTrigger trigger)
        {
            Schedule(task, trigger, true, false);
        }

        /// <summary>
        /// Schedules directly, without buffering; persist chooses between an observer Add and
        /// marking the task InMemory.
        /// </summary>
        public void Schedule(ITaskDescription task, IScheduleTrigger trigger, bool persist)
        {
            Schedule(task, trigger, persist, false);
        }

        /// <summary>
        /// Schedule a task
        /// </summary>
        /// <remarks>
        /// OBS!  This is not equal to schedule.add, as this method will schedule even if the date in question
        /// has been passed - which allows for manual triggers (immediate schedule).
        /// </remarks>
        /// <param name="task"></param>
        /// <param name="trigger"></param>
        /// <param name="persist"></param>
        public void Schedule(ITaskDescription task, IScheduleTrigger trigger, bool persist, bool buffered)
        {
            // Null task or trigger is ignored with no error.
            if (task != null && trigger != null)
            {
                SchedulerWorker worker = GetSchedulerWorker(task.TaskID);
                // Schedule unless the date/time for this instance is in the past and
                // the trigger chain is exhausted.  This allows for testing as well
                // as manual triggers, while preventing the "Retry Oncall" from running
                // immedietaly upon schedule import.
                if (trigger.TriggerTime < DateTime.UtcNow && !trigger.Repeat)
                {
                    // An expired one-shot trigger removes the task instead. Notifications are
                    // turned on just for this call, so the observer drops the stored task even
                    // when they are switched off, as long as an observer exists.
                    bool bDisabled = _disableObserverNotifications;
                    _disableObserverNotifications = false;
                    worker.RemoveTask(task, true);
                    _disableObserverNotifications = bDisabled;
                }
                else
                {
                    TaskExecutionContext executioncontext;
                    // Buffered scheduling returns at once, and the context reaches the task queue
                    // on a thread-pool drain.
                    if (buffered)
                    {
                        executioncontext = worker.DoScheduleBuffered(task, trigger, false);
                    }
                    else
                    {
                        executioncontext = worker.DoSchedule(task, trigger, false);
                    }
                    if (persist)
                    {
                        NotifyObserverAdd(executioncontext.TaskDescription, executioncontext.Trigger);
                    }
                    else
                    {
                        // InMemory tasks are not written by Schedule; PersistTasks writes them
                        // later through NotifyObserverUpdate.
                        executioncontext.TaskDescription.InMemory = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only the state changes, and the context stays queued. After a run, OnEndExecuteWork
        /// writes a canceled repeating task through the observer and does not queue it again.
        /// </summary>
        public void Cancel(ITaskDescription task)
        {
            if (task != null)
            {
                // Just set the state of the execution context, no reason
                // to track remove
                task.State = TaskState.Canceled;
            }
        }

        /// <summary>
        /// Marks the task Removed, takes it out of its worker's queue and tells the observer.
        /// </summary>
        public void RemoveTask(ITaskDescription task)
        {
            if (task != null)
            {
                SchedulerWorker worker = GetSchedulerWorker(task.TaskID);
                worker.RemoveTask(task, true);
            }
        }

        /// <summary>
        /// Clears every existing worker's queue; the observer is not told.
        /// </summary>
        public void RemoveAllTasks()
        {
            GetAllWorkers().ForEach(worker => worker.RemoveAllTasks());
        }

        #endregion

        #region ISchedulerExtended2 members




        /// <summary>
        /// Looks only in the owning worker's queue, so a task that has been dequeued for running is
        /// not found.
        /// </summary>
        public ITaskDescription GetTask(string strTaskID)
        {
            ITaskExecutionContext context = FindTaskContext(strTaskID);
            if (context != null)
            {
                return context.TaskDescription;
            }

            return null;
        }

        /// <summary>
        /// Scans every worker's queue and matches Group with string equality, so a null strGroup
        /// matches tasks whose Group is null.
        /// </summary>
        public IEnumerable<ITaskDescription> GetTasks(string strGroup)
        {
            foreach(ITaskExecutionContext execcontext in TaskContexts)
            {
                if (execcontext.TaskDescription.Group == strGroup)
                    yield return execcontext.TaskDescription;
            }
        }

        public IScheduleTrigger GetTrigger(string strTaskID)
        {
            ITaskExecutionContext context = FindTaskContext(strTaskID);
            if (context != null)
            {
                return context.Trigger;
            }

            return null;
        }

        /// <summary>
        /// Built from the TaskContexts list, so it reflects the queues at the time the property is
        /// read.
        /// </summary>
        public IEnumerable<ITaskDescription> Tasks
        {
            get
            {
                return TaskContexts.Select(taskContext => taskContext.TaskDescription);
            }

        }

        /// <summary>
        /// Combines the queued contexts of all existing workers into one list.
        /// </summary>
        protected List<ITaskExecutionContext> TaskContexts
        {
            get
            {
                return GetAllWorkers().SelectMany(worker => worker.TaskContexts).ToList();
            }
        }

        /// <summary>
        /// GetSchedulerWorker creates the owning worker if it does not exist yet, so looking up an
        /// unknown ID can add an empty worker to the pool.
        /// </summary>
        protected ITaskExecutionContext FindTaskContext(string taskId)
        {
            SchedulerWorker worker = GetSchedulerWorker(taskId);
            return worker.FindTaskContext(taskId);
        }

        /// <summary>
        /// Sum of queued contexts over existing workers; contexts still in a scheduling buffer or
        /// being run are not counted.
        /// </summary>
        public int TaskCount
        {
            get
            {
                return GetAllWorkers().Sum(worker => worker.TaskCount);
            }
        }

        /// <summary>
        /// _stateTransitionLock orders Start, Stop and Dispose. The pool lock is held as well so
        /// GetSchedulerWorker cannot add a worker between starting the workers and setting
        /// _isRunning.
        /// </summary>
        public void Start()
        {
            using (TimedLock.Lock(_stateTransitionLock, "Scheduler.Start"))
            {
                if (!_isRunning)
                {
                    using (TimedLock.Lock(_workerPool, "Scheduler.Start.Workers"))
                    {
                        GetAllWorkers().ForEach(worker => worker.Start());
                        _isRunning = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each worker drains one batch of its buffer and stops its timer; queued contexts are kept
        /// and run after the next Start.
        /// </summary>
        public void Stop()
        {
            using (TimedLock.Lock(_stateTransitionLock, "Scheduler.Stop"))
            {
                if (_isRunning)
                {
                    GetAllWorkers().ForEach(worker => worker.Stop());
                    _isRunning = false;
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        /// <summary>
        /// Lets callers pause observer writes; Schedule turns this on briefly when it removes an
        /// expired one-shot task.
        /// </summary>
        public bool DisableObserverNotification
        {
            get
            {
                return _disableObserverNotifications;
            }
            set
            {
                _disableObserverNotifications = value;
            }
        }

        /// <summary>
        /// Writes the task's current description and trigger through the writer the observer
        /// returns for the task ID. The writer is locked so writes through it happen one at a time.
        /// Failures are logged and not rethrown, so a storage error does not stop scheduling.
        /// </summary>
        protected virtual void NotifyObserverUpdate(ITaskExecutionContext context)
        {
            try 
            {
                if (_taskObserver != null && !_disableObserverNotifications)
                {
                    ISchedulerObserver localObserver = _taskObserver.GetTaskWriter(context.TaskDescription.TaskID);
                    using (TimedLock.Lock(localObserver, "NotifyObserverUpdate"))
                    {
                        localObserver.Update(context.TaskDescription, context.Trigger);
                    }
                }
            }
            catch (Exception e)
            {
                _nlog.ErrorException("Error persisting Scheduler task state (Update).", e);
                if (context != null && context.TaskDescription != null)
                {
                    _nlog.Error("Task: {0}", context.TaskDescription);
                }
            }
        }

        /// <summary>
        /// Same pattern as NotifyObserverUpdate, but asks the per-task writer to remove the task;
        /// failures are logged with their message.
        /// </summary>
        protected virtual void NotifyObserverRemove(ITaskDescription task)
        {
            try 
            {
                if (_taskObserver != null && !_disableObserverNotifications)
                {
                    ISchedulerObserver localObserver = _taskObserver.GetTaskWriter(task.TaskID);
                    using (TimedLock.Lock(localObserver, "NotifyObserverRemove"))
                    {
                        localObserver.Remove(task);
                    }
                }
            }
            catch (Exception e)
            {
                _nlog.ErrorException(string.Format("Error persisting Scheduler task state (Removing). Message = {0}", e.Message), e);
                if (task != null)
                {
                    _nlog.Error("Task: {0}", task);
                }
            }
        }

        /// <summary>
        /// Same pattern as NotifyObserverUpdate, but adds the task with its trigger; Schedule calls
        /// it when persist is true.
        /// </summary>
        protected virtual void NotifyObserverAdd(ITaskDescription task, IScheduleTrigger trigger)
        {
            try 
            {
                if (_taskObserver != null && !_disableObserverNotifications)
                {
                    ISchedulerObserver localObserver = _taskObserver.GetTaskWriter(task.TaskID);
                    using (TimedLock.Lock(localObserver, "NotifyObserverAdd"))
                    {
                        localObserver.Add(task, trigger);
                    }
                }
            }
            catch (Exception e)
            {
                _nlog.ErrorException(string.Format("Error persisting Scheduler task state (Adding). Message = {0}", e.Message), e);
                if (task != null)
                {
                    _nlog.Error("Task: {0}", task);
                }
            }
        }

        /// <summary>
        /// Writes the current state of every queued InMemory task; the InMemory flag is left set,
        /// so each call writes them again.
        /// </summary>
        public void PersistTasks()
        {
            foreach (ITaskExecutionContext context in TaskContexts)
            {
                if (context.TaskDescription.InMemory)
                {
                    NotifyObserverUpdate(context);
                }
            }
        }

        /// <summary>
        /// Marks the scheduler not running, disposes each worker's timer and drops the observer,
        /// all under _stateTransitionLock. Setting _isDisposed stops later RescheduleTimer calls
        /// and end-of-work handling.
        /// </summary>
        public void Dispose()
        {
            using (TimedLock.Lock(_stateTransitionLock, "Scheduler.Dispose"))
            {
                _isRunning = false;

                GetAllWorkers().ForEach(worker => worker.Dispose());

                // With the observer gone, every NotifyObserver call and the round-trip calls in
                // OnEndExecuteWork skip it.
                if (_taskObserver != null)
                    _taskObserver = null;
                _isDisposed = true;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region Declarations
        private string _name;
        private bool _isRunning;
        /// <summary>
        /// Optional store for task state; null disables every notification and round trip.
        /// </summary>
        private ISchedulerObserver _taskObserver;
        /// <summary>
        /// When true, NotifyObserverAdd, Update and Remove do nothing even though an observer
        /// exists.
        /// </summary>
        private bool _disableObserverNotifications = false;
        
        private bool _isDisposed = false;
        /// <summary>
        /// Held by Start, Stop and Dispose so that changes to running state do not interleave.
        /// </summary>
        private object _stateTransitionLock = new object();


        #endregion

    }
}
