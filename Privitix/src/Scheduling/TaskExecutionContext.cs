/*
 * Pairs a task description with its trigger and owning scheduler as one unit of queued work.
 * CompareTo orders contexts by NextExecution; TaskQueue sorts with a reversed comparer, so the
 * earliest time sits at the list end and is dequeued first. Equals and GetHashCode use only the
 * task id captured at construction, which TaskQueue relies on to find the right item among equal
 * times.
 */
namespace Privitix.Scheduling
{
    using System;

    public class TaskExecutionContext : ITaskExecutionContext
    {
        #region Private fields
        private IScheduler m_Scheduler;
        private ITaskDescription m_TaskDescription;
        private IScheduleTrigger m_Trigger;

        // Keep the task name as a member so IQueue::Remove does not have to call
        // IScheduler::TaskDescription::TaskID every time
        private string m_strTaskName;
        #endregion

        #region Public constructor
        public TaskExecutionContext(IScheduler scheduler, 
            ITaskDescription taskDescription, 
            IScheduleTrigger trigger)
        {
            m_Scheduler = scheduler;
            m_TaskDescription = taskDescription;
            m_Trigger = trigger;
            // Read once here, so a null taskDescription throws at this point.
            m_strTaskName = taskDescription.TaskID;
        }
        #endregion

        #region Public properties
        public IScheduler Scheduler
        {
            get { return m_Scheduler; }
        }
        public ITaskDescription TaskDescription
        {
            get { return m_TaskDescription; }
        }
        public IScheduleTrigger Trigger
        {
            get { return m_Trigger; }
        }
        #endregion

        #region IComparable implementation
        public int CompareTo(ITaskExecutionContext other)
        {
            // For example, 10:00 against 10:05 gives a negative result. Equal times give 0, which
            // leaves Equals to tell the contexts apart.
            return this.TaskDescription.NextExecution.CompareTo(other.TaskDescription.NextExecution);
        }
        #endregion

        #region IWork implementation
        public void Execute()
        {
            // A new task instance is created for each execution and receives this context.
            IScheduledTask task = this.TaskDescription.CreateTaskInstance();
            task.Execute(this);
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0} {1}", Scheduler, TaskDescription);
        }

        public override bool Equals(object obj)
        {
            // Two contexts for the same task id are equal even with different triggers or
            // schedulers.
            return obj is TaskExecutionContext && ((TaskExecutionContext)obj).m_strTaskName.Equals(m_strTaskName);
        }

        public override int GetHashCode()
        {
            return m_strTaskName.GetHashCode();
        }
    }
}
