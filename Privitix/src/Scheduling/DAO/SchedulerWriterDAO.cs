/*
 * Stores the tasks of one named scheduler in four related DataTables: the scheduler row, its task
 * rows, one trigger row per task, and the task's persistent parameter rows. LoadByID, LoadByName
 * or LoadForTask selects the scheduler row, and OnLoaded then fills the child tables for that
 * scheduler, limited to a single task name when LoadForTask was used. UpdateTask writes a task
 * row, its trigger row and its parameters, storing triggers and parameters as XML together with
 * their assembly and type names. Tasks reads the rows back by resolving those types through a
 * per-instance cache and deserializing the XML. A load must come first, since every written task
 * row takes the loaded scheduler ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Privitix.DAO;

using NLog;

namespace Privitix.Scheduling.DAO
{
    /// <summary>
    /// Data access class used by SchedulerService implementations to persist scheduled task 
    /// information. Due to the fact that there may exists multiple scheduled services (even on 
    /// separate computers), this DAO requires that the scheduler be identified by name. Task will
    /// then be stored and retrieved in the context of that scheduler.
    /// </summary>
    public abstract class SchedulerWriterDAO : DAOItem
    {
        #region Static and constant variables
        //===============================================================
        private static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These names serve both as DataTable names in the DataSet and as table names in the
        /// generated SQL, so they must match the database tables.
        /// </summary>
        protected static readonly string BASE_TABLE_NAME = "scheduler";
        protected static readonly string TASK_TABLE_NAME = "scheduler_task";
        protected static readonly string TASK_TRIGGER_TABLE_NAME = "scheduler_task_trigger";
        protected static readonly string TASK_PARAMETER_TABLE_NAME = "scheduler_task_parameter";
        //===============================================================
        #endregion

        #region Member variables
        //===============================================================

        // Lookup table for types we have loaded during the lifetime of this scheduler
        private Dictionary<string, Type> m_TypeCache;

        // If set to something other than null, when loading the scheduler, we must as well the specified task
        // fro the task table. This is needed by the SchedulerWriterService when reading SQL definitions off
        // the disk (because it means that tasks uploaded at a later timestamp has not been processed)
        private string m_strTaskID = null;
        //===============================================================
        #endregion

        #region Abstract and partially implemented methods
        //===============================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="SchedulerWriterDAO" /> class.
        /// </summary>
        public SchedulerWriterDAO() : base(BASE_TABLE_NAME)
        {
            // The child tables must be registered before their key columns and the relations below
            // can be configured.
            AddTable(TASK_TABLE_NAME);
            AddTable(TASK_TRIGGER_TABLE_NAME);
            AddTable(TASK_PARAMETER_TABLE_NAME);

            // The negative seed and step make rows created in memory get IDs -1, -2, -3 and so on,
            // taken when NewRow is called. UpdateTask relies on this: it reads the new task's ID
            // right after creating the row and uses it to link the trigger and parameter rows.
            DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_task_id"].AutoIncrement = true;
            DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_task_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_task_id"].AutoIncrementStep = -1;

            DataSet.Tables[TASK_TRIGGER_TABLE_NAME].Columns["scheduler_task_trigger_id"].AutoIncrement = true;
            DataSet.Tables[TASK_TRIGGER_TABLE_NAME].Columns["scheduler_task_trigger_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TASK_TRIGGER_TABLE_NAME].Columns["scheduler_task_trigger_id"].AutoIncrementStep = -1;

            DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Columns["scheduler_task_parameter_id"].AutoIncrement = true;
            DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Columns["scheduler_task_parameter_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Columns["scheduler_task_parameter_id"].AutoIncrementStep = -1;

            // With the default constraints these relations create, a child row can only be added
            // when its parent key is present in the parent table. Their default cascade rules also
            // carry a changed task ID, or a task row deletion, over to its trigger and parameter
            // rows.
            DataSet.Relations.Add("FK_scheduler_task", DataSet.Tables[BASE_TABLE_NAME].Columns["scheduler_id"], DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_id"]);
            DataSet.Relations.Add("FK_scheduler_task_trigger", DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_task_id"], DataSet.Tables[TASK_TRIGGER_TABLE_NAME].Columns["scheduler_task_id"]);
            DataSet.Relations.Add("FK_scheduler_task_parameters", DataSet.Tables[TASK_TABLE_NAME].Columns["scheduler_task_id"], DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Columns["scheduler_task_id"]);
        }
        // -------------------------------------------------------------
        /// <summary>
        /// Loads by ID.
        /// </summary>
        /// <param name="iID">The i ID.</param>
        public override void LoadByID(int iID)
        {
            // This clears any task filter left by an earlier LoadForTask. OnLoaded reads the
            // filter when the base table is reported loaded, so it must be set before Fill.
            m_strTaskID = null;
            // The ID is an int, so it is written into the SQL without quotes or escaping.
            Fill("SELECT * FROM " + BASE_TABLE_NAME + " WHERE scheduler_id = " + iID, BASE_TABLE_NAME);
            // If no scheduler row matched, the caller gets NotFoundException. It is not given an
            // empty scheduler.
            if (IsBaseEmpty)
            {
                throw new NotFoundException("Scheduler ID = " + iID + " was not found");
            }
        }

        /// <summary>
        /// Loads the by name.
        /// </summary>
        /// <param name="strName">Name of the STR.</param>
        public virtual void LoadByName(string strName)
        {
            m_strTaskID = null;
            // The name is escaped and quoted because it is placed directly inside the SQL string.
            Fill("SELECT * FROM " + BASE_TABLE_NAME + " WHERE scheduler_name = '" + DAOBase.EscapeString(strName) + "'", BASE_TABLE_NAME);
            if (IsBaseEmpty)
            {
                throw new NotFoundException("Scheduler = " + strName + " was not found");
            }
        }

        /// <summary>
        /// Loads the specified scheduler for the specified task only.
        /// 
        /// <para>This is used when the writer is asked to process a task entry that not
        /// has any record in the scheduler and for which normally nothing would be loaded</para>
        /// </summary>
        /// <param name="strName">Name of the STR.</param>
        /// <param name="strTaskID">Task ID to load for scheduler if not already loaded</param>
        /// <exception cref="NotFoundException">Scheduler = strName was not found</exception>
        public void LoadForTask(string strName, string strTaskID)
        {
            // This keeps the task name so that OnLoaded fills only that task's rows, together with
            // its trigger and parameters, instead of every task of the scheduler.
            m_strTaskID = strTaskID;
            Fill("SELECT * FROM " + BASE_TABLE_NAME + " WHERE scheduler_name = '" + DAOBase.EscapeString(strName) + "'", BASE_TABLE_NAME);
            if (IsBaseEmpty)
            {
                throw new NotFoundException("Scheduler = " + strName + " was not found");
            }
        }

        // -------------------------------------------------------------
        #region Field properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Reads or writes scheduler_name on the loaded base row.
            get { return GetString(BASE_TABLE_NAME, "scheduler_name"); }
            set { SetString(BASE_TABLE_NAME, "scheduler_name", value); }
        }

        // -------------------------------------------------------------
        #endregion

        // -------------------------------------------------------------

        /// <summary>
        /// Adds the task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="trigger"></param>
        public void AddTask(ITaskDescription task, IScheduleTrigger trigger)
        {
            // Adding and updating are the same upsert. It is keyed on the task name, so adding a
            // TaskID that already exists overwrites that task.
            UpdateTask(task, trigger);
        }

        /// <summary>
        /// Updates the task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="trigger"></param>
        public void UpdateTask(ITaskDescription task, IScheduleTrigger trigger)
        {
            // A task is matched by task_name equal to TaskID. A null result means the scheduler
            // does not yet hold this task.
            DataRow drTask = FindRow(TASK_TABLE_NAME, dr => GetString("task_name", dr) == task.TaskID);
            if (drTask == null)
            {
                // NewRow returns a detached row that already carries the next negative
                // scheduler_task_id. m_UpdateTaskRow attaches it to the table.
                drTask = DataSet.Tables[TASK_TABLE_NAME].NewRow();

                // The task row is written first because the trigger and parameter rows carry its
                // ID, and the relations require the parent row to be in the table before its
                // children.
                m_UpdateTaskRow(drTask, task, trigger);
                m_UpdateTaskTrigger(GetInteger("scheduler_task_id", drTask), trigger);
                m_UpdateTaskParams(GetInteger("scheduler_task_id", drTask), task.GetParameters());
               
            }
            else
            {
                // An existing task keeps its ID. Its trigger row and same-named parameter rows are
                // found by that ID and overwritten in place.
                m_UpdateTaskRow(drTask, task, trigger);
                m_UpdateTaskTrigger(GetInteger("scheduler_task_id", drTask), trigger);
                m_UpdateTaskParams(GetInteger("scheduler_task_id", drTask), task.GetParameters());
            }
        }

        /// <summary>
        /// Removes a task from the DB.
        /// </summary>
        /// <param name="task"></param>
        public void RemoveTask(ITaskDescription task)
        {
            // Deleted rows are skipped because reading a field of a deleted DataRow throws
            // DeletedRowInaccessibleException. The deleted check must come before GetString.
            DataRow drTask = FindRow(TASK_TABLE_NAME, dr => dr.RowState == DataRowState.Deleted ? false : GetString("task_name", dr) == task.TaskID);
            if (drTask != null)
            {
                // A row that was added but never saved is removed at once. A loaded row is marked
                // Deleted, and the cascade rule marks its trigger and parameter rows as well.
                drTask.Delete();
            }
        }

        /// <summary>
        /// Gets the enumeration of tasks that needs to be scheduled by the
        /// service.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<KeyValuePair<ITaskDescription, IScheduleTrigger>> Tasks
        {
            // As an iterator this is evaluated lazily on each enumeration, from the DataSet's
            // current rows, so unsaved adds and removals are reflected.
            get
            {
                foreach (DataRow drTask in DataSet.Tables[TASK_TABLE_NAME].Rows)
                {
                    if (drTask.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    int iTaskID = GetInteger("scheduler_task_id", drTask);
                    Dictionary<string, ITaskParameter> mapParams = new Dictionary<string, ITaskParameter>();

                    // The whole parameter table is scanned once for each task, collecting the rows
                    // whose scheduler_task_id matches.
                    foreach (DataRow drParam in DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Rows)
                    {
                        if (drParam.RowState != DataRowState.Deleted && GetInteger("scheduler_task_id", drParam) == iTaskID)
                        {
                            // A parameter whose type cannot be resolved is left out of the map,
                            // and the task still loads without it. Add throws if two rows of one
                            // task share a parameter_name.
                            Type t = FindType(GetString("parameter_assembly_name", drParam), GetString("parameter_type_name", drParam));
                            if (t != null)
                            {
                                // Exceptions from XML deserialization are not caught here, so
                                // malformed data ends the enumeration.
                                ITaskParameter p = DeserializeXML<ITaskParameter>(t, GetString("parameter_data", drParam));
                                mapParams.Add(GetString("parameter_name", drParam), p);
                            }
                        }
                    }

                    // A task whose type cannot be resolved is skipped, and so is a task with no
                    // trigger row or with an unresolvable trigger type. None of these cases is
                    // reported to the caller.
                    Type type = FindType(GetString("task_assembly_name", drTask), GetString("task_type_name", drTask));
                    if (type == null)
                    {
                        continue;
                    }

                    TaskDescription task = new TaskDescription(GetString("task_name", drTask), GetString("task_group", drTask), type, mapParams);
                    // The stored runtime state is copied back onto the description. The state
                    // column holds the TaskState enum as an int, the same way m_UpdateTaskRow
                    // writes it.
                    task.ExecutionCount = GetInteger("exec_count", drTask);
                    task.LastExecuted = GetUtcDateTime("last_exec_time_stamp", drTask);
                    task.NextExecution = GetUtcDateTime("next_exec_time_stamp", drTask);
                    task.State = (TaskState)GetInteger("state", drTask);

                    // Each task is expected to have one trigger. The first non-deleted row with
                    // the task's ID is used.
                    DataRow drTrigger = FindRow(TASK_TRIGGER_TABLE_NAME, dr => dr.RowState == DataRowState.Deleted ? false : GetInteger("scheduler_task_id", dr) == iTaskID);
                    if (drTrigger == null)
                    {
                        continue;
                    }

                    Type triggerType = FindType(GetString("trigger_assembly_name", drTrigger), GetString("trigger_type_name", drTrigger));
                    if (triggerType == null)
                    {
                        continue;
                    }

                    IScheduleTrigger trigger = DeserializeXML<IScheduleTrigger>(triggerType, GetString("trigger_data", drTrigger));
                    yield return new KeyValuePair<ITaskDescription, IScheduleTrigger>(task, trigger);
                }

            }
        }

        // -------------------------------------------------------------
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="strTypeName">Name of the STR type.</param>
        /// <returns></returns>
        private Type FindType(string strAssemblyName, string strTypeName)
        {
            // The cache is keyed by type name only, so the assembly name matters only on the first
            // lookup of each type name. A null result from GetType is cached too, so a missing
            // type is not looked up again.
            Type type = null;

            try
            {           
                // The cache is created on first use and lives as long as this DAO instance.
                if(m_TypeCache == null)
                    m_TypeCache = new Dictionary<string, Type>();

                if(!m_TypeCache.TryGetValue(strTypeName, out type))
                {                    
                    // Writers store Assembly.GetName().Name, the simple name, so the assembly is
                    // loaded by that simple name.
                    AssemblyName anObj = new AssemblyName(strAssemblyName);
                    Assembly aObj = Assembly.Load(anObj);
                    type = aObj.GetType(strTypeName);

                    m_TypeCache[strTypeName] = type;
                }
            }
            catch(Exception ex)
            {
                // When Assembly.Load fails, the exception is logged, the method returns null and
                // nothing is cached, so the next call tries the load again.
                m_nlog.ErrorException(String.Format("Could not load Type. AssmeblyName = {0}, TypeName = {1}", strAssemblyName, strTypeName), ex);
            }

            return type;
        }

        // -------------------------------------------------------------
        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="strTableName">Name of the STR table.</param>
        protected override void OnLoaded(string strTableName)
        {
            // The child tables are filled only after the base table, because their queries need
            // ID, which comes from the scheduler row just loaded.
            base.OnLoaded(strTableName);
            if (strTableName == BASE_TABLE_NAME)
            {
                // Re-read the tables but only include data for this scheduler
                if (m_strTaskID != null)
                {
                    // The task name is escaped because it is placed inside quotes in the three
                    // queries below.
                    string strTaskID = DAOBase.EscapeString(m_strTaskID);
                    // The task table is filled before the trigger and parameter tables so their
                    // rows find their parents under the relations. Those two queries join to the
                    // task table to select only rows of the matching tasks.
                    Fill("SELECT * FROM " + TASK_TABLE_NAME + " WHERE scheduler_id = " +  ID + " AND task_name = '" + strTaskID + "'", TASK_TABLE_NAME);
                    Fill("SELECT tr.* FROM " + TASK_TRIGGER_TABLE_NAME + " tr JOIN " + TASK_TABLE_NAME + " t ON t.scheduler_task_id = tr.scheduler_task_id " +
                        " WHERE t.scheduler_id = " + ID + " AND t.task_name = '" + strTaskID + "'", TASK_TRIGGER_TABLE_NAME);
                    Fill("SELECT tp.* FROM " + TASK_PARAMETER_TABLE_NAME + " tp JOIN " + TASK_TABLE_NAME + " t ON t.scheduler_task_id = tp.scheduler_task_id " +
                        " WHERE t.scheduler_id = " + ID + " AND t.task_name = '" + strTaskID + "'", TASK_PARAMETER_TABLE_NAME);
                }
                else
                {
                    // Without a task filter, every task of this scheduler is loaded with its
                    // triggers and parameters.
                    Fill("SELECT * FROM " + TASK_TABLE_NAME + " WHERE scheduler_id = " + ID, TASK_TABLE_NAME);
                    Fill("SELECT tr.* FROM " + TASK_TRIGGER_TABLE_NAME + " tr JOIN " + TASK_TABLE_NAME + " t ON t.scheduler_task_id = tr.scheduler_task_id " +
                        " WHERE t.scheduler_id = " + ID, TASK_TRIGGER_TABLE_NAME);
                    Fill("SELECT tp.* FROM " + TASK_PARAMETER_TABLE_NAME + " tp JOIN " + TASK_TABLE_NAME + " t ON t.scheduler_task_id = tp.scheduler_task_id " +
                        " WHERE t.scheduler_id = " + ID, TASK_PARAMETER_TABLE_NAME);
                }
            }
        }

        // -------------------------------------------------------------
        /// <summary>
        /// Updates the task table with the new task information.
        /// </summary>
        /// <param name="drTask"></param>
        /// <param name="task"></param>
        /// <param name="trigger"></param>
        private void m_UpdateTaskRow(DataRow drTask, ITaskDescription task, IScheduleTrigger trigger)
        {
            // Linking the row to the loaded scheduler's ID ties it to that scheduler under
            // FK_scheduler_task.
            SetInteger(drTask, "scheduler_id", ID);
            SetString(drTask, "task_name", task.TaskID);
            SetString(drTask, "task_group", task.Group);
            SetInteger(drTask, "exec_count", task.ExecutionCount);
            SetUtcDateTime(drTask, "last_exec_time_stamp", task.LastExecuted);
            SetUtcDateTime(drTask, "next_exec_time_stamp", task.NextExecution);
            SetInteger(drTask, "state", (int)task.State);
            // The simple assembly name and the full type name are what FindType later uses to
            // rebuild the task type.
            SetString(drTask, "task_assembly_name", task.TaskType.Assembly.GetName().Name);
            SetString(drTask, "task_type_name", task.TaskType.FullName);

            // Only a row from NewRow is still Detached. A row already in the table has been edited
            // in place and must not be added twice.
            if (drTask.RowState == DataRowState.Detached)
            {
                DataSet.Tables[TASK_TABLE_NAME].Rows.Add(drTask);
            }
        }

        // -------------------------------------------------------------
        private void m_UpdateTaskTrigger(int iTaskID, IScheduleTrigger trigger)
        {
            // At most one trigger row is kept per task. An existing one is overwritten with the
            // new trigger's type and data.
            DataRow drTrigger = FindRow(TASK_TRIGGER_TABLE_NAME, dr => dr.RowState == DataRowState.Deleted ? false : GetInteger("scheduler_task_id", dr) == iTaskID);
            if (drTrigger == null)
                drTrigger = DataSet.Tables[TASK_TRIGGER_TABLE_NAME].NewRow();

            SetInteger(drTrigger, "scheduler_task_id", iTaskID);
            SetString(drTrigger, "trigger_assembly_name", trigger.GetType().Assembly.GetName().Name);
            SetString(drTrigger, "trigger_type_name", trigger.GetType().FullName);
            // The trigger is serialized with its runtime type, so that concrete type needs a
            // public parameterless constructor for XmlSerializer.
            SetString(drTrigger, "trigger_data", SerializeXML(trigger));

            if (drTrigger.RowState == DataRowState.Detached)
            {
                DataSet.Tables[TASK_TRIGGER_TABLE_NAME].Rows.Add(drTrigger);
            }
        }

        // -------------------------------------------------------------
        private void m_UpdateTaskParams(int iTaskID, IEnumerable<KeyValuePair<string, ITaskParameter>> parameters)
        {           
            // Only parameters whose IsPersitent is true are written. Stored rows for names absent
            // from this set are left unchanged.
            foreach (var param in parameters)
            {
                // Only store persistent parameters
                if (param.Value.IsPersitent)
                {
                    // A parameter row is matched by both task ID and parameter name, so each task
                    // holds at most one row per name.
                    DataRow drParam = FindRow(TASK_PARAMETER_TABLE_NAME, dr => dr.RowState == DataRowState.Deleted ? false : 
                            GetInteger("scheduler_task_id", dr) == iTaskID && GetString("parameter_name", dr) == param.Key);
                    if (drParam == null)
                    {
                        drParam = DataSet.Tables[TASK_PARAMETER_TABLE_NAME].NewRow();
                    }

                    SetInteger(drParam, "scheduler_task_id", iTaskID);
                    SetString(drParam, "parameter_name", param.Key);
                    SetString(drParam, "parameter_assembly_name", param.Value.GetType().Assembly.GetName().Name);
                    SetString(drParam, "parameter_type_name", param.Value.GetType().FullName);
                    SetString(drParam, "parameter_data", SerializeXML(param.Value));

                    if (drParam.RowState == DataRowState.Detached)
                    {
                        DataSet.Tables[TASK_PARAMETER_TABLE_NAME].Rows.Add(drParam);
                    }

                }
            }
        }

        // -------------------------------------------------------------
        protected virtual string SerializeXML(object o)
        {
            // The XML declaration and indentation are turned off so the stored value is one
            // compact string in a single column.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.OmitXmlDeclaration = true;
            xmlSettings.Indent = false;

            StringBuilder sb = new StringBuilder();

            using (TextWriter sWriter = new StringWriter(sb))
            {
                using (XmlWriter xWriter = XmlWriter.Create(sWriter, xmlSettings))
                {
                    Type type = o.GetType();
                    // The serializer is built for the runtime type rather than the declared one,
                    // so the root element and members follow the concrete class.
                    XmlSerializer s = new XmlSerializer(type);
                    s.Serialize(xWriter, o);
                }
            }

            return sb.ToString();
        }

        // -------------------------------------------------------------
        protected T DeserializeXML<T>(Type type, string strXML)
        {
            T o = default(T);

            // The concrete type comes from the stored assembly and type names. The cast to T
            // throws InvalidCastException if that type does not implement T.
            XmlSerializer s = new XmlSerializer(type);
            using (StringReader reader = new StringReader(strXML))
            {
                o = (T)s.Deserialize(reader);
            }

            return o;
        }
        //===============================================================
        #endregion
    }
}
