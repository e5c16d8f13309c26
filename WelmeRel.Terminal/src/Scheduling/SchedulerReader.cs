/*
 * Exposes scheduled-task descriptions read through SchedulerReaderDAO. SchedulerReader installs
 * that DAO as its base data object at construction, and GetTasks hands back whatever sequence the
 * DAO yields. Each task is carried as a TaskDescriptionBag, a struct whose values are fixed by its
 * constructor and afterwards only read through getters.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Collections;

using WelmeRel.Terminal.Scheduling.DAO;
using Privitix.Scheduling;

namespace WelmeRel.Terminal.Scheduling
{
    public class SchedulerReader : BOReaderBase
    {
        public SchedulerReader()
        {
            // The DAO property casts this object back, so DaoBaseObject must keep holding a
            // SchedulerReaderDAO; if it is replaced with another type, the cast in DAO throws
            // InvalidCastException.
            this.DaoBaseObject = new SchedulerReaderDAO();
        }

        protected virtual SchedulerReaderDAO DAO
        {
          get { return (SchedulerReaderDAO)DaoBaseObject; }
        }

        /// <summary>
        /// Returns the DAO's sequence as it comes, with no filtering or ordering applied here.
        /// </summary>
        public IEnumerable<TaskDescriptionBag> GetTasks()
        {
            return DAO.GetTasks();
        }
    }

    /// <summary>
    /// Every field is set only in the constructor, so a value never changes after it is built. A
    /// default value (new TaskDescriptionBag()) has null strings, a zero execution count and
    /// DateTime.MinValue for both times.
    /// </summary>
    public struct TaskDescriptionBag
    {
        private string m_strTaskID;
        private string m_strGroup;
        private int m_iExecutionCount;
        private DateTime m_dtLastExecuted;
        private DateTime m_dtNextExecute;
        private TaskState m_taskState;
        private string m_strSchedulerName;

        public TaskDescriptionBag (string strTaskID, string strGroup,
          int iExecutionCount,DateTime dtLastExecuted, DateTime dtNextExecute,
          TaskState taskState, string strSchedulerName) 
        {
            m_strTaskID = strTaskID;
            m_strGroup = strGroup;            
            m_iExecutionCount = iExecutionCount;
            m_dtLastExecuted = dtLastExecuted;
            m_dtNextExecute = dtNextExecute;
            m_taskState = taskState;
            m_strSchedulerName = strSchedulerName;
        }

        public string TaskID
        {
            get
            {
                return m_strTaskID;
            }
        }    

        public string Group
        {
            get
            {
                return m_strGroup;
            }
        }

        public int ExecutionCount
        {
            get
            {
                return m_iExecutionCount;
            }
        }

        public DateTime LastExecuted
        {
            get
            {
                return m_dtLastExecuted;
            }
        }

        public DateTime NextExecute
        {
            get
            {
                return m_dtNextExecute;
            }
        }

        public TaskState State
        {
            get
            {
                return m_taskState;
            }
        }

        public string SchedulerName
        {
            get
            {
                return m_strSchedulerName;
            }
        }
    }
}
