/*
 * Business object over a SchedulerWriterDAO that persists one scheduler's task definitions and
 * acts as that scheduler's observer. ToScheduler replays the stored tasks into a new Scheduler and
 * hands itself over as observer when persistence is wanted. Add, Remove and Update each apply one
 * DAO change and save it in a single transaction. GetTaskWriter hands out per-task writers cached
 * in a map shared with every writer it creates, and a failing save by such a writer removes it
 * from that map before rethrowing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NLog;

using Privitix.DAO;
using Privitix.Threading;
using Privitix.Scheduling.DAO;

namespace Privitix.Scheduling         
{
    class SchedulerWriter : BOItem, ISchedulerObserver
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public SchedulerWriter()
        {
            // Every other member forwards to this DAO, so it must be set before any of them run.
            this.SetDaoObject(MainDAOFactory.GetDAOFactory().GetSchedulerWriterDAO());
        }


        public void LoadByName(string strName)
        {
            this.DAO.LoadByName(strName);
        }

        public void LoadForTask(string strName, string strTaskID)
        {
            // The stored task id marks this instance as a per-task writer, which lets Update evict
            // it from the shared map on failure.
            m_strTaskID = strTaskID;
            this.DAO.LoadForTask(strName, strTaskID);
        }

        private string m_strTaskID;
        

        /// <summary>
        /// Maps task id to per-task writer. It is shared by reference, together with its lock, with
        /// every writer that loadForTask creates.
        /// </summary>
        private Hashtable _taskWriterMap = new Hashtable();
        private object _taskWriterMapLock = new object();
        public string Name 
        {
            get { return this.DAO.Name; }
            set { this.DAO.Name = value; }        
        }



        public void AddTask(ITaskDescription task, IScheduleTrigger trigger)
        {
            this.DAO.AddTask(task, trigger);
        }

        public void RemoveTask(ITaskDescription task)
        {
            this.DAO.RemoveTask(task);
        }

        public void UpdateTask(ITaskDescription task, IScheduleTrigger trigger)
        {
            this.DAO.UpdateTask(task, trigger);
        }


        public virtual IEnumerable<KeyValuePair<ITaskDescription, IScheduleTrigger>> Tasks
        {
            get { return DAO.Tasks; }
        }
        
        
        protected virtual SchedulerWriterDAO DAO
        {            
            get { return (SchedulerWriterDAO)this.DaoBaseObject;        }
        }

        public IScheduler ToScheduler(bool bPersistent)
        {            
            // With bPersistent false, the scheduler gets null instead of this writer as its
            // observer.
            Scheduler sch = new Scheduler(Name, bPersistent?this:null);
            try
            {
                // Notification stays off while the stored tasks are replayed, and the finally
                // block turns it back on even if Schedule throws. The loop walks a copy of
                // DAO.Tasks, not the live sequence.
                sch.DisableObserverNotification = true;
                List<KeyValuePair<ITaskDescription, IScheduleTrigger>> tasks =
                    new List<KeyValuePair<ITaskDescription, IScheduleTrigger>>(DAO.Tasks);
                foreach (KeyValuePair<ITaskDescription, IScheduleTrigger> pair in tasks)
                {
                    sch.Schedule(pair.Key, pair.Value);
                }
            }
            finally
            {
                sch.DisableObserverNotification = false;
            }

            return sch;
        }


        public virtual void Update(ITaskDescription task, IScheduleTrigger trigger)
        {
            // UpdateTask only changes the DAO's task set and Update then saves it; Commit runs
            // only if both succeed.
            using (AutoTransaction trans = new AutoTransaction())
            {
                UpdateTask(task, trigger);
                Update();
                trans.Commit();
            }
        }

        public virtual void Remove(ITaskDescription task)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                RemoveTask(task);
                Update();
                trans.Commit();
            }
        }

        public virtual void Add(ITaskDescription task, IScheduleTrigger trigger)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                AddTask(task, trigger);
                Update();
                trans.Commit();
            }
        }

        public virtual ISchedulerObserver GetTaskWriter(string strTaskID)
        {
            string key = m_GetCacheKey(strTaskID);
           
            // The first lookup runs without the lock. On a miss, a new writer is loaded, also
            // outside the lock, and the map is checked again under the lock.
            ISchedulerObserver writer = _taskWriterMap[strTaskID] as ISchedulerObserver;

            if (writer == null)
            {
                SchedulerWriter newWriter = loadForTask(strTaskID);
                using (TimedLock lk = TimedLock.Lock(_taskWriterMapLock, "ScheduolerWriter.GetTaskWriter(X)"))
                {
                    
                    writer = _taskWriterMap[strTaskID] as ISchedulerObserver;
                    
                    // If another thread stored a writer meanwhile, that one is returned and the
                    // freshly loaded writer is dropped.
                    if (writer == null)
                    {
                        _taskWriterMap[strTaskID] = newWriter;
                        writer = newWriter;
                    }
                }
            }

            return writer;
        }
        

        private SchedulerWriter loadForTask(string strTaskID)
        {
            SchedulerWriter writer = new SchedulerWriter();
            // The task writer shares this writer's map, so a failed Update drops it from there.
            writer._taskWriterMap = _taskWriterMap;
            writer._taskWriterMapLock = _taskWriterMapLock;
            // Loaded by this scheduler's Name plus the task id.
            writer.LoadForTask(Name, strTaskID);
            return writer;
        }

        private string m_GetCacheKey(string strTaskID)
        {
            return Name + strTaskID;
        }

        
        /// <summary>
        /// StartRoundTrip and EndRoundTrip forward to the static DAOFactory and touch no state of
        /// this writer.
        /// </summary>
        public void StartRoundTrip()
        {
            DAOFactory.StartRoundTrip();
        }

        public void EndRoundTrip(string strLabel)
        {
            DAOFactory.EndRoundTrip(strLabel);
        }
        
        public override void Update()
        {
            try
            {
                base.Update();
            }
            catch 
            {
                // Only per-task writers, the ones that have a task id, evict themselves; the
                // scheduler-level writer just rethrows.
                if (!String.IsNullOrEmpty(m_strTaskID))
                {
                    using (TimedLock lk = TimedLock.Lock(_taskWriterMapLock, "ScheduleWriter.Update.RemoveCachedWriter"))
                    {
                        _taskWriterMap.Remove(m_strTaskID);
                    }
                }
                throw;
            }
        }
    }
}
