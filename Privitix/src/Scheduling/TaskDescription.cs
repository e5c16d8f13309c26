namespace Privitix.Scheduling
{
    using System;
    using System.Collections.Generic;

    public class TaskDescription : ITaskDescription
    {
        #region Private fields
        private string m_strTaskID;
        private string m_strGroup;
        private int m_iExecutionCount;
        private TaskState m_State;
        private DateTime m_dtLastExecuted;
        private DateTime m_dtNextExecution;
        private Type m_taskType;
        private IDictionary<string, ITaskParameter> m_parameters;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Creates a new TaskDescription
        /// </summary>
        /// <param name="strTaskID">The Task Id must be unique within the associated scheduler</param>
        /// <param name="strGroup">Can be any string value and may be used to group tasks</param>
        /// <param name="taskType">Must invoke IScheduleTask</param>
        public TaskDescription(string strTaskID, string strGroup, Type taskType)
            : this(strTaskID, strGroup, taskType, null)
        {
        }

        /// <summary>
        /// Creates a new TaskDescription
        /// </summary>
        /// <param name="strTaskID">The Task Id must be unique within the associated scheduler</param>
        /// <param name="strGroup">Can be any string value and may be used to group tasks</param>
        /// <param name="taskType">Must invoke IScheduleTask</param>
        /// <param name="parameters">Parameters for this task. Optional (may be null)</param>
        public TaskDescription(string strTaskID, string strGroup, Type taskType, 
            IDictionary<string, ITaskParameter> parameters)
        {
            // Rejects any type that does not implement IScheduledTask here, so CreateTaskInstance
            // can rely on the cast succeeding; a null taskType also fails this check, because
            // IsAssignableFrom returns false for null.
            if (!typeof(IScheduledTask).IsAssignableFrom(taskType))
            {
                throw new ArgumentException("taskType must be of type IScheduledTask");
            }

            m_strTaskID = strTaskID;
            m_strGroup = strGroup;
            m_iExecutionCount = 0;
            // A new description always starts as Virgin, with zero executions and both times at
            // DateTime.MinValue, which marks them as not yet set.
            m_State = TaskState.Virgin;
            m_dtLastExecuted = DateTime.MinValue;
            m_dtNextExecution = DateTime.MinValue;
            m_taskType = taskType;

            // The dictionary is stored by reference, not copied, so changes the caller makes later
            // show through GetParameter and GetParameters; null is allowed and means no
            // parameters.
            m_parameters = parameters;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The Task Id is unique within this scheduler
        /// </summary>
        public string TaskID
        {
            get { return m_strTaskID; }
        }

        /// <summary>
        /// Tasks can be grouped using any string
        /// </summary>
        public string Group
        {
            get { return m_strGroup; }
        }

        /// <summary>
        /// The number of times this task has been executed
        /// </summary>
        public int ExecutionCount
        {
            get
            {
                return m_iExecutionCount;
            }
            set
            {
                m_iExecutionCount = value;
            }
        }

        /// <summary>
        /// The current state of the task
        /// </summary>
        public TaskState State
        {
            get
            {
                return m_State;
            }
            set
            {
                m_State = value;
            }
        }

        /// <summary>
        /// The time the task last was executed
        /// </summary>
        public DateTime LastExecuted
        {
            get
            {
                return m_dtLastExecuted;
            }
            set
            {
                m_dtLastExecuted = value;
            }
        }

        /// <summary>
        /// The scheduled time for the next execution
        /// </summary>
        public DateTime NextExecution
        {
            get
            {
                return m_dtNextExecution;
            }
            set
            {
                m_dtNextExecution = value;
            }
        }


        /// <summary>
        /// The type of the task
        /// </summary>
        public Type TaskType
        {
            get { return m_taskType; }
        }
        
        /// <summary>
        /// Returns the parameter with the supplied key.
        /// </summary>
        /// <param name="strKey">Key</param>
        /// <returns>TaskParameter or null</returns>
        public ITaskParameter GetParameter(string strKey)
        {
            ITaskParameter parameter = null;
            
            // A null parameter map or a missing key both give null, so callers must check the
            // result.
            if (m_parameters != null && m_parameters.ContainsKey(strKey))
            {
                parameter = m_parameters[strKey];
            }

            return parameter;
        }

        /// <summary>
        /// Yields nothing when no parameters were supplied, so callers can iterate without a null
        /// check.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ITaskParameter>> GetParameters()
        {
            if (m_parameters != null)
            {
                foreach (KeyValuePair<string, ITaskParameter> par in m_parameters)
                {
                    yield return par;
                }
            }
        }
        #endregion
        #region Public methods
        public virtual IScheduledTask CreateTaskInstance()
        {
            // Passing true lets task types with a non-public parameterless constructor be created;
            // a type without a parameterless constructor throws here.
            return Activator.CreateInstance(m_taskType, true) as IScheduledTask;

        }
        #endregion

        /// <summary>
        /// This flag is used by the Scheduler to reuse an existing TaskDescription.
        /// </summary>
        public bool InMemory
        {
            get;
            set;
        }
        #region Base class overrides
        public override string ToString()
        {
            return string.Format("{0}: ExecCount: {1} State: {2} LastExecuted: {3} ",
                m_strTaskID, m_iExecutionCount, m_State, m_dtLastExecuted);
        }

        /// <summary>
        /// Equality and hashing use only TaskID, so two descriptions with the same id are treated
        /// as one task even if their state or parameters differ.
        /// </summary>
        public override bool Equals(object other)
        {
            return other != null && other is TaskDescription && ((TaskDescription)other).TaskID == TaskID;
        }

        public override int GetHashCode()
        {
            // Throws if TaskID is null, because a null id was accepted in the constructor.
            return TaskID.GetHashCode();
        }

        #endregion
    }
}
