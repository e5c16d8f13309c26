/*
 * Describes a task held by a scheduler: its ID and group, settable bookkeeping (execution count,
 * state, last and next execution, in-memory flag), its task type and parameters, and a method that
 * creates a runnable instance.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Scheduling
{
    /// <summary>
    /// Describes a scheduled task.
    /// </summary>
    public interface ITaskDescription
    {
        string TaskID
        {
            get;
        }

        string Group
        {
            get;
        }

        int ExecutionCount
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a TaskState, from Virgin (0) through Removed (6).
        /// </summary>
        TaskState State
        {
            get;
            set;
        }

        DateTime LastExecuted
        {
            get;
            set;
        }

        DateTime NextExecution
        {
            get;
            set;
        }

        Type TaskType
        {
            get;
        }

        /// <summary>
        /// Looks up a single parameter by key; GetParameters returns all parameters as key and
        /// value pairs.
        /// </summary>
        ITaskParameter GetParameter(string strKey);

        IEnumerable<KeyValuePair<string, ITaskParameter>> GetParameters();

        /// <summary>
        /// Returns an IScheduledTask, whose Execute takes an ITaskExecutionContext.
        /// </summary>
        IScheduledTask CreateTaskInstance();

        bool InMemory
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A parameter of a task.
    /// </summary>
    public interface ITaskParameter
    {
        bool IsPersitent
        {
            get;
        }
    }
}
