using System;
using System.Collections.Generic;

namespace Privitix.Scheduling
{
    /// <summary>
    /// Handler for task execution events of a scheduler.
    /// </summary>
    public delegate void SchedulerEventHandler(IScheduler scheduler, ITaskDescription task);

    /// <summary>
    /// Schedules tasks and executes them when their triggers fire.
    /// </summary>
    public interface IScheduler : IDisposable
    {
        /// <summary>
        /// Raised around each task execution.
        /// </summary>
        event SchedulerEventHandler BeginExecuteTask;

        event SchedulerEventHandler EndExecuteTask;

        string Name
        {
            get;
        }

        /// <summary>
        /// Replaces or adds the trigger for the task.
        /// </summary>
        void Schedule(ITaskDescription task, IScheduleTrigger trigger);

        /// <summary>
        /// Cancel is separate from RemoveTask and RemoveAllTasks.
        /// </summary>
        void Cancel(ITaskDescription task);

        void RemoveTask(ITaskDescription task);

        void RemoveAllTasks();

        /// <summary>
        /// Start and Stop control execution, and IsRunning reports the current state.
        /// </summary>
        void Start();

        void Stop();

        bool IsRunning
        {
            get;
        }

        /// <summary>
        /// Looks up by task ID, or returns all tasks of a group.
        /// </summary>
        ITaskDescription GetTask(string strTaskID);

        IEnumerable<ITaskDescription> GetTasks(string strGroup);

        IScheduleTrigger GetTrigger(string strTaskID);

        IEnumerable<ITaskDescription> Tasks
        {
            get;
        }

        bool IsDisposed
        {
            get;
        }

        /// <summary>
        /// When true, scheduler changes are not reported to observers.
        /// </summary>
        bool DisableObserverNotification
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Scheduler that can persist its tasks.
    /// </summary>
    public interface ISchedulerExtended : IScheduler
    {
        /// <summary>
        /// bPersist controls whether the task is saved. PersistTasks saves all tasks.
        /// </summary>
        void Schedule(ITaskDescription task, IScheduleTrigger trigger, bool bPersist);

        void PersistTasks();
    }

    /// <summary>
    /// Scheduler that can buffer scheduling.
    /// </summary>
    public interface ISchedulerExtended2 : ISchedulerExtended
    {
        /// <summary>
        /// buffered lets scheduling be buffered instead of applied at once.
        /// </summary>
        void Schedule(ITaskDescription task, IScheduleTrigger trigger, bool bPersist, bool buffered);
    }
}
