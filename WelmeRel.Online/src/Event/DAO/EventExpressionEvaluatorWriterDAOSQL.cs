/*
 * Maps one event expression evaluator row and its child rows onto an in-memory DataSet and writes
 * changes back. The child rows are the expressions, tag links, notifier links and condition links.
 * LoadByID fills only the evaluator row and its tag rows. Expressions, notifiers and conditions
 * are read lazily by their getters, each guarded by a loaded flag, and are turned into typed
 * objects through the joined loadable_type columns. Update first writes the evaluator row so child
 * rows can use its ID, then syncs each child collection against the in-memory lists, and finally
 * clears the flags so the next read reloads. Remove marks all children and linked presenters for
 * removal, and the following Update flushes them before the evaluator row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Event.DAO
{
    public class EventExpressionEvaluatorWriterDAOSQL : DAOItem
    {
        // Table and relations names.
        private const string PARENT_TABLE_NAME = "gate_event_expression_evaluator";
        private const string CHILD_EXPRESSION_TABLE_NAME = "gate_event_expression";
        private const string CHILD_TAGS_TABLE_NAME = "gate_event_expression_evaluator_tags";
        private const string CHILD_NOTIFIERS = "gate_event_expression_evaluator_notifier";
        private const string CHILD_CONDITIONS = "gate_event_expression_evaluator_evaluator_condition";

        // Column names.
        private const string EXPRESSION_EVAL_ID_COLUMN_NAME = "gate_event_expression_evaluator_id";
        private const string EXPRESSION_ID_COLUMN_NAME = "gate_event_expression_id";
        private const string EXPRESSION_EVAL_NAME_COLUMN_NAME = "name";
        private const string DESCRIPTION_COLUMN_NAME = "description";
        private const string SUPPORT_UI_COLUMN_NAME = "support_ui";
        private const string DISABLED_COLUMN_NAME = "disabled";
        private const string AUTO_CLOSE_COLUMN_NAME = "auto_close";
        private const string EXPRESSION_EVAL_FINISH_ON_PRE_COND_COLUMN_NAME = "finish_on_precond";
        private const string EXPRESSION_EVAL_FINISH_ON_PRE_COND_TIME_COLUMN_NAME = "finish_on_precond_time";
        private const string EVALUATION_USER_MATCH_METHOD_COLUMN_NAME = "user_match_method";
        private const string APPLICATION_ID_COLUMN_NAME = "application_id";
        private const string DELETED_COLUMN_NAME = "deleted";
        private const string EXPRESSION_BOOL_OPERATOR_COLUMN_NAME = "expression_bool_operator";
        private const string EXPRESSION_END_BOOL_OPERATOR_COLUMN_NAME = "end_expression_bool_operator";
        private const string TAG_ID_COLUMN_NAME = "tag_id";
        private const string EVALUATOR_CONDITION_ID_COLUMN_NAME = "evaluator_condition_id";

        /// <summary>
        /// One flag per lazily loaded collection; a getter queries only while its flag is false,
        /// and LoadByID and Update reset the flags to force a fresh read.
        /// </summary>
        private bool m_bIsTagsLoaded = false;
        private bool m_bIsExpressionLoaded = false;
        private bool m_bIsNotifiersLoaded = false;
        private bool m_bIsEvaluatorConditionsLoaded = false;

        /// <summary>
        /// Cached child collections, each returned as the same mutable list by its getter; callers
        /// edit these lists and Update reconciles the stored rows with them.
        /// </summary>
        private List<int> m_listTags = new List<int>();
        private List<EventExpression> m_listExpressions = new List<EventExpression>();
        private List<Notification.Notifier> m_listInternalNotifiers = new List<Notification.Notifier>();
        private List<EvaluatorCondition> m_lstEvaluatorConditions = new List<EvaluatorCondition>();

        // Conditions wrappers
        private GenericBOItemsWrapper<EvaluatorPreCondition, EvaluatorCondition> m_lstEvaluatorPreConditions;
        private GenericBOItemsWrapper<EvaluatorPostCondition, EvaluatorCondition> m_lstEvaluatorPostConditions;

        // Remember what to remove.
        private List<EventPresenterWriter> m_lstPresentersToRemove = null;

        /// <summary>
        /// Registers the four child tables with the base so that its Fill and Update calls cover
        /// them alongside the evaluator table.
        /// </summary>
        public EventExpressionEvaluatorWriterDAOSQL()
            : base(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME)
        {
            // Add the tables.
            AddTable(EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME);
            AddTable(EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME);
            AddTable(EventExpressionEvaluatorWriterDAOSQL.CHILD_NOTIFIERS);
            AddTable(EventExpressionEvaluatorWriterDAOSQL.CHILD_CONDITIONS);

            // Set the primary key.
            this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME].AutoIncrement = true;
            // A seed of -1 and a step of -1 give new evaluator rows the in-memory IDs -1, -2, -3
            // and so on, so several unsaved rows never clash with each other or with the positive
            // IDs already stored.
            this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME].AutoIncrementSeed = -1;
            this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME].AutoIncrementStep = -1;
            // Keying the expression table by expression ID lets m_SyncExpressions locate an
            // expression's row with Rows.Find(new object[] { e.ID }).
            this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].PrimaryKey =
                new DataColumn[] { this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].Columns[EXPRESSION_ID_COLUMN_NAME] };

            // Set up the relations.
            DataSet.Relations.Add(
                "gate_event_expression_evaluator_expressions",
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME],
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME]);

            // Each relation ties a child table to the evaluator ID column; by default
            // DataRelations.Add also creates a foreign key constraint whose update rule cascades,
            // so a changed parent ID is carried into the child rows that reference it.
            DataSet.Relations.Add(
                EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME,
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME],
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME]);

            DataSet.Relations.Add(
                "gate_event_expression_evaluator_notifiers",
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME],
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_NOTIFIERS].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME]);

            DataSet.Relations.Add(
                "gate_event_expression_evaluator_evaluator_conditions",
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME],
                DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_CONDITIONS].Columns[EXPRESSION_EVAL_ID_COLUMN_NAME]);

            // Create evaluator condition wrappers
            m_lstEvaluatorPreConditions = new GenericBOItemsWrapper<EvaluatorPreCondition, EvaluatorCondition>(m_lstEvaluatorConditions);
            // Both wrappers receive the same list instance, so filling or clearing
            // m_lstEvaluatorConditions changes the pre- and post-condition views together.
            m_lstEvaluatorPostConditions = new GenericBOItemsWrapper<EvaluatorPostCondition, EvaluatorCondition>(m_lstEvaluatorConditions);
        }

        /// <summary>
        /// Resets every lazy flag so that children of a previously loaded evaluator are re-read on
        /// next access, then queries only the evaluator row and its tag links.
        /// </summary>
        public override void LoadByID(int iID)
        {
            // Reset the tables.
            m_bIsTagsLoaded = false;
            m_bIsExpressionLoaded = false;
            m_bIsNotifiersLoaded = false;
            m_bIsEvaluatorConditionsLoaded = false;

            // Fill the main info table.
            String query = String.Format("SELECT * FROM {0} WHERE {1} = {2}", EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_ID_COLUMN_NAME, iID);
            Fill(query, EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME);

            //// Fill the tags table.
            query = String.Format("SELECT * FROM {0} WHERE {1} = {2}", EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME, EXPRESSION_EVAL_ID_COLUMN_NAME, iID);
            Fill(query, EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME);

            // The tag query has already run when this check is reached, so an unknown ID runs both
            // queries before NotFoundException is thrown.
            if (IsBaseEmpty)
            {
                throw new NotFoundException("EventExpressionEvaluator ID = " +
                    iID + " was not found");
            }
        }

        public override int ID
        {
            get
            {
                return GetInteger(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_ID_COLUMN_NAME);
            }
        }

        public string Name
        {
            get { return GetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_NAME_COLUMN_NAME); }
            set { SetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_NAME_COLUMN_NAME, value); }
        }

        public string Description
        {
            get { return GetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DESCRIPTION_COLUMN_NAME); }
            set { SetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DESCRIPTION_COLUMN_NAME, value); }
        }

        public bool SupportUI
        {
            get { return GetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, SUPPORT_UI_COLUMN_NAME); }
            set { SetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, SUPPORT_UI_COLUMN_NAME, value); }
        }

        public bool Disabled
        {
            get { return GetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DISABLED_COLUMN_NAME); }
            set { SetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DISABLED_COLUMN_NAME, value); }
        }

        public bool AutoClose
        {
            get { return GetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, AUTO_CLOSE_COLUMN_NAME); }
            set { SetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, AUTO_CLOSE_COLUMN_NAME, value); }
        }

        public bool FinishOnPreCondition
        {
            get { return GetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_FINISH_ON_PRE_COND_COLUMN_NAME); }
            set { SetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_FINISH_ON_PRE_COND_COLUMN_NAME, value); }
        }

        public DateTime FinishOnPreConditionTime
        {
            // Stored as UTC through the base helpers; SetFinishOnPreConditionTime writes the same
            // column straight to the database instead.
            get { return GetUtcDateTime(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_FINISH_ON_PRE_COND_TIME_COLUMN_NAME); }
            set { SetUtcDateTime(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_EVAL_FINISH_ON_PRE_COND_TIME_COLUMN_NAME, value); }
        }

        public UserMatchMethod UserMatchMethod
        {
            // Enum.Parse throws if the stored text is null or is not a UserMatchMethod member
            // name; the operator properties below instead map null to NONE.
            get { return (UserMatchMethod)Enum.Parse(typeof(UserMatchMethod), GetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EVALUATION_USER_MATCH_METHOD_COLUMN_NAME)); }
            set { SetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EVALUATION_USER_MATCH_METHOD_COLUMN_NAME, value.ToString()); }
        }

        /// <summary>
        /// Runs an immediate UPDATE for the given ID without touching the loaded DataSet, so
        /// FinishOnPreConditionTime on this instance keeps its old value until the row is loaded
        /// again.
        /// </summary>
        public void SetFinishOnPreConditionTime(int iID, DateTime dtFinishOnPreConditionTime)
        {
            String query = String.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4}",
                EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME,
                EXPRESSION_EVAL_FINISH_ON_PRE_COND_TIME_COLUMN_NAME,
                DAOBase.BuildDateTimeString(dtFinishOnPreConditionTime),
                EXPRESSION_EVAL_ID_COLUMN_NAME,
                iID);
            ExecuteNonQuery(query);
        }

        public int ApplicationID
        {
            get { return GetInteger(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, APPLICATION_ID_COLUMN_NAME); }
            set { SetInteger(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, APPLICATION_ID_COLUMN_NAME, value); }
        }

        public Boolean Deleted
        {
            get { return GetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DELETED_COLUMN_NAME); }
            set { SetBool(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, DELETED_COLUMN_NAME, value); }
        }

        // Get and set the properties here.
        public BooleanOperator EvaluationOperator
        {
            get
            {
                String strOperator = GetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_BOOL_OPERATOR_COLUMN_NAME);
                // When GetString yields null, the getter returns BooleanOperator.NONE; any other
                // text must match a member name exactly, or Enum.Parse throws.
                if (strOperator == null)
                    return BooleanOperator.NONE;
                return (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strOperator);
            }
            set
            {
                // Stored as the member name, which is the form the getter parses back.
                String strOperator = value.ToString();
                SetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_BOOL_OPERATOR_COLUMN_NAME, strOperator);
            }
        }

        public BooleanOperator EndEvaluationOperator
        {
            get
            {
                String strOperator = GetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_END_BOOL_OPERATOR_COLUMN_NAME);
                if (strOperator == null)
                    return BooleanOperator.NONE;
                return (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strOperator);
            }
            set
            {
                String strOperator = value.ToString();
                SetString(EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME, EXPRESSION_END_BOOL_OPERATOR_COLUMN_NAME, strOperator);
            }
        }

        public List<int> TagIDs
        {
            get
            {
                // The list is built once from the tag rows and then returned as is; callers add or
                // remove IDs on it, and Update rewrites the tag rows to match. For a new evaluator
                // nothing is read, so the list holds only what callers added.
                if (!m_bIsTagsLoaded && !IsBaseNew)
                {
                    m_listTags.Clear();
                    foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].Rows)
                    {
                        m_listTags.Add(GetInteger(TAG_ID_COLUMN_NAME, dr));
                    }
                    m_bIsTagsLoaded = true;
                }
                return m_listTags;
            }
        }

        public List<EventExpression> Expressions
        {
            get
            {
                // The join with loadable_type supplies the type metadata that
                // m_DataRowToTypedExpression needs, and filters out expressions whose type is
                // marked deleted.
                if (!m_bIsExpressionLoaded && !IsBaseNew)
                {
                    m_listExpressions.Clear();
                    string sqlStrExpressions;
                    sqlStrExpressions = "SELECT * FROM " + EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME + " gee " +
                        "join loadable_type lt on lt.type_id = gee.type_id " +
                        "WHERE lt.deleted = 0 " +
                        "and gee.gate_event_expression_evaluator_id = " + ID;
                    Fill(sqlStrExpressions, EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME);

                    foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].Rows)
                    {
                        m_listExpressions.Add(m_DataRowToTypedExpression(dr));
                    }
                }

                // The flag is set even for a new evaluator, so its in-memory list is kept as is
                // until Update clears the flag after the first save.
                m_bIsExpressionLoaded = true;
                return m_listExpressions;
            }
        }

        public IList<Notification.Notifier> Notifiers
        {
            get
            {
                // Notifier links are joined to notifier and loadable_type, skip types marked
                // deleted, and come back ordered by notifier ID.
                if (!m_bIsNotifiersLoaded && !IsBaseNew)
                {
                    m_listInternalNotifiers.Clear();
                    string sqlStrNotifier;
                    sqlStrNotifier = "SELECT en.*, lt.* FROM " + CHILD_NOTIFIERS + " en " +
                        "JOIN notifier n on n.notifier_id= en.notifier_id JOIN loadable_type lt on n.type_id=lt.type_id " +
                        "WHERE lt.deleted = 0 and en.gate_event_expression_evaluator_id = " + ID + " ORDER BY n.notifier_id";
                    Fill(sqlStrNotifier, EventExpressionEvaluatorWriterDAOSQL.CHILD_NOTIFIERS);

                    foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_NOTIFIERS].Rows)
                    {
                        Notification.Notifier notifier = m_DataRowToTypedNotifier(dr); // to get the proper IDs.
                        //// if ID == 0, the notifier must have been deleted in manager...
                        if (notifier.ID > 0)
                        {
                            m_listInternalNotifiers.Add(notifier);
                        }
                    }
                }

                m_bIsNotifiersLoaded = true;

                return m_listInternalNotifiers;
            }
        }

        public IList<EvaluatorPreCondition> PreConditions
        {
            get
            {
                // Pre- and post-conditions share one loaded flag and one backing list, so reading
                // either property loads both kinds, and a later read of the other property does
                // not query again.
                if (!m_bIsEvaluatorConditionsLoaded && !IsBaseNew)
                {
                    m_lstEvaluatorConditions.Clear();
                    FillEvaluatorConditions();
                }

                m_bIsEvaluatorConditionsLoaded = true;

                return m_lstEvaluatorPreConditions;
            }
        }

        public IList<EvaluatorPostCondition> PostConditions
        {
            get
            {
                if (!m_bIsEvaluatorConditionsLoaded && !IsBaseNew)
                {
                    m_lstEvaluatorConditions.Clear();
                    FillEvaluatorConditions();
                }

                m_bIsEvaluatorConditionsLoaded = true;

                return m_lstEvaluatorPostConditions;
            }
        }

        /// <summary>
        /// Fills the row containing the evaluator conditions.
        /// </summary>
        private void FillEvaluatorConditions()
        {
            // Unlike the expression and notifier queries, this one has no filter on lt.deleted, so
            // conditions are loaded whatever their type's deleted flag. Rows are appended to the
            // shared list, so each caller clears it first.
            string sqlStrEvaluatorCondition = "SELECT eeeecond.*, lt.* FROM " + CHILD_CONDITIONS + " eeeecond " +
                        "JOIN evaluator_condition cond on cond.evaluator_condition_id = eeeecond.evaluator_condition_id " +
                        "JOIN loadable_type lt on cond.type_id=lt.type_id "+
                        "WHERE eeeecond.gate_event_expression_evaluator_id = " + ID + " ORDER BY cond.evaluator_condition_id";
            Fill(sqlStrEvaluatorCondition, EventExpressionEvaluatorWriterDAOSQL.CHILD_CONDITIONS);

            foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_CONDITIONS].Rows)
            {
                EvaluatorCondition evalCondition = m_DataRowToTypedEvaluatorCondition(dr);
                m_lstEvaluatorConditions.Add(evalCondition);
            }

        }

        /// <summary>
        /// Instanciates a typed EventExpression containing all dr fields.
        /// </summary>
        /// <param name="dr">The DataRow used to produce the Expression.</param>
        /// <returns>The typed EventExpression.</returns>
        private EventExpression m_DataRowToTypedExpression(DataRow dr)
        {
            // The row must carry the loadable_type columns, which only the joined query in the
            // Expressions getter supplies. The six metadata entries plus the expression's own ID
            // are handed to TypeManager.Load. Its result is cast to EventExpression, so an
            // incompatible stored type throws InvalidCastException.
            Dictionary<string, object> dic = new Dictionary<string,object>();
            dic.Add("type_id", GetInteger("type_id", dr));
            dic.Add("assembly_name", GetString("assembly_name", dr));
            dic.Add("type_name", GetString("type_name", dr));
            dic.Add("type_description", GetString("type_description", dr));
            dic.Add("base_type_name", GetString("base_type_name", dr));
            dic.Add("base_type_description", GetString("base_type_description", dr));
            Privitix.Reflection.LoadableType loadableType = new Privitix.Reflection.LoadableType(dic, GetInteger("gate_event_expression_id", dr));
            EventExpression expression = (EventExpression)Privitix.Reflection.TypeManager.Load(loadableType);

            return expression;
        }

        private Notification.Notifier m_DataRowToTypedNotifier(DataRow dr)
        {
            // Built the same way as m_DataRowToTypedExpression, with notifier_id as the item ID.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("type_id", GetInteger("type_id", dr));
            dic.Add("assembly_name", GetString("assembly_name", dr));
            dic.Add("type_name", GetString("type_name", dr));
            dic.Add("type_description", GetString("type_description", dr));
            dic.Add("base_type_name", GetString("base_type_name", dr));
            dic.Add("base_type_description", GetString("base_type_description", dr));
            Privitix.Reflection.LoadableType loadableType = new Privitix.Reflection.LoadableType(dic, GetInteger("notifier_id", dr));
            Notification.Notifier notifier = (Notification.Notifier)Privitix.Reflection.TypeManager.Load(loadableType);

            return notifier;
        }

        private EvaluatorCondition m_DataRowToTypedEvaluatorCondition(DataRow dr)
        {
            // Built the same way as m_DataRowToTypedExpression, with evaluator_condition_id as the
            // item ID.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("type_id", GetInteger("type_id", dr));
            dic.Add("assembly_name", GetString("assembly_name", dr));
            dic.Add("type_name", GetString("type_name", dr));
            dic.Add("type_description", GetString("type_description", dr));
            dic.Add("base_type_name", GetString("base_type_name", dr));
            dic.Add("base_type_description", GetString("base_type_description", dr));
            Privitix.Reflection.LoadableType loadableType = new Privitix.Reflection.LoadableType(dic, GetInteger("evaluator_condition_id", dr));
            return (EvaluatorCondition)Privitix.Reflection.TypeManager.Load(loadableType);
        }

        /// <summary>
        /// Calls Remove on every child and linked presenter, then on the evaluator itself. The
        /// database writes happen in the following Update, whose deleted branch calls Update on
        /// each of these children.
        /// </summary>
        public override void Remove()
        {
            // Remove childs
            foreach (EventExpression expression in this.Expressions)
            {
                expression.Remove();
            }

            foreach (Notification.Notifier notifier in this.Notifiers)
            {
                notifier.Remove();
            }

            // Conditions are loaded here if no getter has run yet, so that they are also removed;
            // expressions and notifiers load themselves through their getters in the loops above.
            if (!m_bIsEvaluatorConditionsLoaded)
            {
                m_lstEvaluatorConditions.Clear();
                FillEvaluatorConditions();
            }
            foreach (EvaluatorCondition evalCond in m_lstEvaluatorConditions)
            {
                evalCond.Remove();
            }

            // Let the presenters unregister themselves by simulating the stoppping of the presenter.
            m_lstPresentersToRemove = new List<EventPresenterWriter>();
            // The presenters are kept because Update's deleted branch iterates
            // m_lstPresentersToRemove, so an Update of a removed evaluator needs Remove to have
            // run on this same instance.
            var evtPresenterDAO = new EventPresenterReader();
            foreach (EventPresenterBag presenterInfoBag in evtPresenterDAO.GetByExpressionEvaluator(this.ID))
            {
                // The LoadByID will fail in the last parts since the presenter will 
                // have removed the running presenters table info.
                EventPresenterWriter presenter = new EventPresenterWriter();
                presenter.LoadByID(presenterInfoBag.ID);
                presenter.Remove();

                m_lstPresentersToRemove.Add(presenter);
            }

            // The evaluator row is marked last, after every child has been marked for removal.
            base.Remove();
        }

        /// <summary>
        /// Takes one of three paths. A removed row flushes its children and then the evaluator row.
        /// A row flagged Deleted writes only itself. Any other row is validated and written, and
        /// its child collections are then synced.
        /// </summary>
        public override void Update()
        {
            bool isNew = IsBaseNew;
            // A new evaluator's row is attached to the parent table here so that base.Update
            // inserts it.
            if (IsBaseNew)
            {
                this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME].Rows.Add(this.BaseDataRow);
            }

            // Each child writes its own removal before base.Update writes the evaluator's
            // deletion.
            if (this.BaseDataRow.RowState == DataRowState.Deleted)
            {
                // Remove childs
                foreach (EventExpression expression in this.Expressions)
                {
                    expression.Update();
                }

                foreach (Notification.Notifier notifier in this.Notifiers)
                {
                    notifier.Update();
                }

                foreach (EvaluatorCondition evalCond in m_lstEvaluatorConditions)
                {
                    evalCond.Update();
                }

                foreach (EventPresenterWriter evtPres in m_lstPresentersToRemove)
                {
                    evtPres.Update();
                }

                base.Update();
            }
            // Do not create entries for deleted exprs.
            else if (this.Deleted)
            {
                base.Update();
            }
            else
            {
                // Both checks run before the tag rows are edited or any child is written. For
                // example, one one-shot expression plus one end expression throws here. The Has*
                // properties read Expressions, so the expressions are loaded here if they were not
                // loaded yet.
                if (this.HasOneShotExpression && this.HasEndExpressions)
                {
                    throw new OneShotExpressionConfigurationException("A one shot expression may not be used with end expressions");
                }

                if (this.HasOneShotEndExpression)
                {
                    throw new OneShotExpressionConfigurationException("A one shot expression may not be an end expression");
                }
                // Check for changes in tags

                // Remove all rows in the tags table that are not in the current list.
                foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].Rows)
                {
                    // Existing tag rows are compared with the caller's list. For example, with
                    // rows {3, 5} and TagIDs {5, 7}, the row for 3 is deleted, and 5 is kept and
                    // dropped from the list, which leaves {7} for the next loop.
                    int tagID = GetInteger(TAG_ID_COLUMN_NAME, dr);
                    if (!TagIDs.Contains(tagID))
                    {
                        // Clean the data layer
                        dr.Delete();
                    }
                    // Dropping every stored tag from the list, kept or not, leaves only IDs that
                    // have no row yet.
                    TagIDs.Remove(tagID);
                }

                // There are some new tags.
                foreach (int newTagID in TagIDs)
                {
                    // Find on the composite key (evaluator ID, tag ID) keeps a tag from getting a
                    // second row.
                    DataRow dr = DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].Rows.Find(
                        new object[] { ID, newTagID });
                    if (dr == null)
                    {
                        dr = DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].NewRow();
                        SetInteger(dr, TAG_ID_COLUMN_NAME, newTagID);
                        SetInteger(dr, EXPRESSION_EVAL_ID_COLUMN_NAME, ID);
                        DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_TAGS_TABLE_NAME].Rows.Add(dr);
                    }
                }

                // Writes the evaluator row and its tag changes. The sync steps run after this
                // because they copy ID into child rows and child objects.
                base.Update();

                // Update the notifiers and expressions (add some code the same way as tags if needed).

                m_SyncExpressions();
                // The notifier and condition syncs follow the expression sync, because both rely
                // on expression updates having run first.
                m_SyncNotifiers();
                m_SyncEvaluatorConditions();


                // Setting these to false forces a reload.
                m_bIsNotifiersLoaded = false;
                m_bIsEvaluatorConditionsLoaded = false;
                m_bIsTagsLoaded = false;
                m_bIsExpressionLoaded = false;
            }
        }

        /// <summary>
        /// Compares the expression rows in the DataSet with the IDs in the Expressions list. Rows
        /// whose ID is gone are rebuilt as objects, removed and written. New expressions are
        /// attached to this evaluator and written. Existing ones are written and have their states
        /// cleared when they differ from the stored row.
        /// </summary>
        private void m_SyncExpressions()
        {
            List<int> newIds = Expressions.ConvertAll<int>(
                delegate(EventExpression exp)
                {
                    return exp.ID;
                });

            // Check if the expression are to be deleted.
            foreach (DataRow dr in DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].Rows)
            {
                int expressionID = GetInteger(EXPRESSION_ID_COLUMN_NAME, dr);
                if (!newIds.Contains(expressionID))
                {
                    EventExpression deletedExpr = m_DataRowToTypedExpression(dr);
                    // Remove followed by Update writes the expression's own deletion before its
                    // row here is marked deleted.
                    deletedExpr.Remove();
                    deletedExpr.Update();
                    dr.Delete();
                }
            }
            // Commits the deleted rows before any new or changed expression is written.
            base.Update();

            // Update the existing with new info.
            foreach (EventExpression e in Expressions)
            {
                DataRow dr = this.DataSet.Tables[EventExpressionEvaluatorWriterDAOSQL.CHILD_EXPRESSION_TABLE_NAME].Rows.Find(new object[] { e.ID });
                // No row means the expression was added after the last load, so it is attached to
                // this evaluator before its first write.
                if (dr == null)
                {
                    e.EventExpressionEvaluatorID = this.ID;
                    e.Update();
                }
                else
                {
                    // Since all variables of the expression are not exposed to the 
                    // base interface it is not easy to se if the current expression 
                    // is equal to the one in the database.
                    // That is why we always clear the states by checking if the data 
                    // has changed in the database layer. (which it has allways done here).
                    EventExpression expr = m_DataRowToTypedExpression(dr);
                    // The stored version in expr was built from the DataSet row before this write,
                    // so the comparison is against the values as they were loaded.
                    e.Update();
                    if (!expr.Equals(e))
                    {
                        e.ClearStates();
                    }
                }
            }
        }

        private void m_SyncNotifiers()
        {
			// Reads m_listInternalNotifiers directly instead of the Notifiers getter, so no load
			// is triggered; link rows are compared with the notifiers already in the list.
			List<int> newIds = m_listInternalNotifiers.ConvertAll<int>(
                delegate(Notification.Notifier not)
				{
					return not.ID;
				});
			
			List<Notification.Notifier> lstOfDeletedNotifiers = new List<Notification.Notifier>(); 
			
			// Delete non existing.
            foreach (DataRow dr in DataSet.Tables[CHILD_NOTIFIERS].Rows)
            {
            	int iNotifierID = GetInteger("notifier_id", dr);
            	if (!newIds.Contains(iNotifierID))
        		{
            		// The notifier is loaded by its ID. If it reports an ID of 0, nothing is
            		// removed and its link row stays. For example, with the list {4, 9} and rows
            		// {4, 6}, notifier 6 is removed here if it still exists, 4 keeps its row, and
            		// 9 gets a new link row below.
            		Notification.Notifier deletedNotifier = 
						(Notification.Notifier) Privitix.DAO.BOItem.CreateBoItem("notifier", "notifier_id", iNotifierID);
					// we are updating 
					// 1) expression evaluator from which the notifier will be deleted if still exists
					// 2) notifier. 
            		if (deletedNotifier.ID > 0)
            		{                        
						deletedNotifier.Remove();                                           
						lstOfDeletedNotifiers.Add(deletedNotifier);
						dr.Delete();
            		} 
        		}
            }
            // Link rows are deleted first; only afterwards does each removed notifier write its
            // own deletion.
            base.Update();
			// this update commits ExpressionEvaluator changes NOTE parent item (expression evaluator) updated first!
			foreach (Notification.Notifier deletedNotifier in lstOfDeletedNotifiers)
			{			
				deletedNotifier.Update();
			}
			// in other words, all notifier updates go after expression updates 

            // Update existing. This have to be done after expression updates
            foreach (Notification.Notifier not in m_listInternalNotifiers)
            {
                if (not is Notification.Channel.ChannelNotifier)
                {
                    // Channel notifiers are handled separatley.
                    continue;
                }
                // A notifier marked for removal is written without defaults and gets no link row.
                if (not.IsMarkedForRemoval)
                {
                    not.Update();
                    continue;
                }

                // An ApplicationID of 0 is replaced by the evaluator's own, and an empty name by
                // the notifier type name, before the write.
                if (not.ApplicationID == 0)
                {
                    not.ApplicationID = ApplicationID;
                }

                if(string.IsNullOrEmpty(not.Name))
                {
                	not.Name = not.NotifierTypeName;
                }
                // Writing before the lookup gives a new notifier its ID, which the link row needs.
                not.Update();

                // The lookup uses the composite key (evaluator ID, notifier ID); a missing row
                // means this notifier is not yet linked.
                DataRow dr = DataSet.Tables[CHILD_NOTIFIERS].Rows.Find(
                    new object[] { ID, not.ID });
                if (dr == null)
                {
                    dr = DataSet.Tables[CHILD_NOTIFIERS].NewRow();
                    SetInteger(dr, "notifier_id", not.ID);
                    SetInteger(dr, EXPRESSION_EVAL_ID_COLUMN_NAME, ID);
                    DataSet.Tables[CHILD_NOTIFIERS].Rows.Add(dr);
                }

            }
			// this update commits DataRow changes to CHILD_NOTIFIERS
            base.Update();
        }

        private void m_SyncEvaluatorConditions()
        {
            // IDs are collected from both wrappers over the shared list, so a link row survives if
            // its condition appears in either view.
            List<int> newIds = new List<int>();
            foreach(EvaluatorPreCondition item in m_lstEvaluatorPreConditions) newIds.Add(item.ID);
            foreach (EvaluatorPostCondition item in m_lstEvaluatorPostConditions) newIds.Add(item.ID);

            List<EvaluatorCondition> lstOfDeletedConditions = new List<EvaluatorCondition>();

            // Delete non existing.
            foreach (DataRow dr in DataSet.Tables[CHILD_CONDITIONS].Rows)
            {
                int iEvalCondID = GetInteger("evaluator_condition_id", dr);
                if (!newIds.Contains(iEvalCondID))
                {
                    // EvaluatorConditions can not be null. There is no evaluator with id = 0! Update will fail on treatTables:
                    EvaluatorCondition deletedEvaluatorCond = (EvaluatorCondition)Privitix.DAO.BOItem.CreateBoItem("evaluator_condition", "evaluator_condition_id", iEvalCondID);
                    // Any link row whose condition ID is absent from the list has its condition
                    // loaded by ID, removed, queued for writing, and its row deleted.
                    deletedEvaluatorCond.Remove();
                    lstOfDeletedConditions.Add(deletedEvaluatorCond);
                    dr.Delete();
                }
            }
            // As with notifiers, link rows are committed first, and then each removed condition
            // writes its own deletion.
            base.Update();
            foreach (EvaluatorCondition deletedEvalCond in lstOfDeletedConditions)
            {
                deletedEvalCond.Update();
            }

            // Update existing with new info. This have to be done after expression updates. Only ADD new!
            List<EvaluatorCondition> lstOfNewConditions = new List<EvaluatorCondition>();
            // Every condition is written, but only those without a link row get one and are
            // collected as new.
            foreach (EvaluatorCondition evalCond in m_lstEvaluatorConditions)
            {
                evalCond.Update();
                DataRow dr = DataSet.Tables[CHILD_CONDITIONS].Rows.Find(
                    new object[] { ID, evalCond.ID });
                if (dr == null)
                {
                    dr = DataSet.Tables[CHILD_CONDITIONS].NewRow();
                    SetInteger(dr, EVALUATOR_CONDITION_ID_COLUMN_NAME, evalCond.ID);
                    SetInteger(dr, EXPRESSION_EVAL_ID_COLUMN_NAME, ID);
                    DataSet.Tables[CHILD_CONDITIONS].Rows.Add(dr);
                    lstOfNewConditions.Add(evalCond);
                }

            }
            base.Update();

            foreach (EvaluatorCondition newEvalCond in lstOfNewConditions)
            {
                // UpdateTemplate(true) runs only for the newly linked conditions, and only after
                // their link rows have been committed.
                newEvalCond.UpdateTemplate(true);
            }
        }

        /// <summary>
        /// Only inserts into the evaluator table reach the base handler; inserts into any child
        /// table skip it.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == EventExpressionEvaluatorWriterDAOSQL.PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
            }
        }

        /// <summary>
        /// Each of the three Has* checks reads Expressions, so calling one loads the expressions if
        /// they are not loaded yet.
        /// </summary>
        private bool HasOneShotExpression
        {
            get 
            {
                bool b = false;
                foreach (EventExpression e in Expressions)
                {
                    if (e.IsOneShot)
                    {
                        b = true;
                        break;
                    }
                }
                return b;
            }   
        }

        private bool HasOneShotEndExpression
        {
            get
            {
                bool b = false;
                foreach (EventExpression e in Expressions)
                {
                    // True only when a single expression is both an end expression and one-shot.
                    if (e.IsEndExpression && e.IsOneShot)
                    {
                        b = true;
                        break;
                    }
                }
                return b;
            }
        }

        private bool HasEndExpressions
        {
            get
            {
                bool b = false;
                foreach (EventExpression e in Expressions)
                {
                    if (e.IsEndExpression)
                    {
                        b = true;
                        break;
                    }
                }
                return b;
            }
        }
    }
}
