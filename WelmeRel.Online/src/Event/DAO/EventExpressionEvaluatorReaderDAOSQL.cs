/*
 * Loads event expression evaluators, their presenter values, tags and some related ids from the
 * database through a DAOReaderBase subclass. Every public method first stores its SQL text in
 * m_strSQL, which GetSqlCommand hands back to the base class, and then enumerates the rows from
 * Execute. GetById and GetByApplication call GetTagsInRule before setting their own query, because
 * it overwrites the same field; they then let m_ExecuteExpressionReader fold joined rows into one
 * EventExpressionEvaluator per evaluator id. m_ExecuteExpressionReader and the presenter-value
 * methods group consecutive rows that share an evaluator id, so each query must return one
 * evaluator's rows together. Three private helpers turn each prefixed set of loadable_type columns
 * into a LoadableType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Reflection;
using System.Data.Common;

namespace WelmeRel.Online.Event.DAO
{
	public class EventExpressionEvaluatorReaderDAOSQL: DAOReaderBase
    {
        #region Private fields

        /// <summary>
        /// Holds the SQL for the next Execute call and is shared by every method of the instance. A
        /// method must assign it immediately before enumerating Execute, because any other query
        /// method called in between replaces it.
        /// </summary>
        private string m_strSQL;

        #endregion

        #region Public methods

        public EventExpressionEvaluatorReaderDAOSQL() : base(true)
        {
        }

        /// <summary>
        /// Returns the first evaluator built from the rows for this id, or null when the id is zero
        /// or negative or no non-deleted row matches. Its tag ids come from a separate tags query.
        /// When bIncludeHidden is false, an evaluator whose writer template is marked hidden is
        /// filtered out, while one with no template still passes because the template join is a
        /// LEFT JOIN.
        /// </summary>
        public EventExpressionEvaluator GetById(int iEventExpressionEvaluatorId, bool bIncludeHidden)
        {
            if (iEventExpressionEvaluatorId <= 0)
                return null;

            EventExpressionEvaluator evaluator = null;

            // Tags are read completely into a dictionary before m_strSQL is set below, since
            // GetTagsInRule writes its own query into that field.
            Dictionary<int, List<int>> dict = GetTagsInRule(0, iEventExpressionEvaluatorId);

            // Notifiers and evaluator conditions are LEFT JOINed, so an evaluator with none still
            // returns rows with NULL n_notifier_id and ec_evaluator_condition_id. Each row is one
            // combination of expression, notifier and condition, so an evaluator has many rows.
            m_strSQL = @"SELECT DISTINCT eee.*,lt.type_id as ee_type_id, lt.assembly_name as ee_assembly_name, lt.type_name as ee_type_name, lt.type_description as ee_type_description, lt.base_type_name as ee_base_type_name, lt.base_type_description as ee_base_type_description, nlt.type_id as n_type_id, nlt.assembly_name as n_assembly_name, nlt.type_name as n_type_name, nlt.type_description as n_type_description, nlt.base_type_name as n_base_type_name, nlt.base_type_description as n_base_type_description, eclt.type_id as eclt_type_id, eclt.assembly_name as eclt_assembly_name, eclt.type_name as eclt_type_name, eclt.type_description as eclt_type_description, eclt.base_type_name as eclt_base_type_name, eclt.base_type_description as eclt_base_type_description, ee.*, eeen.notifier_id,n.notifier_id as n_notifier_id, n.name as n_name, n.type_id as n_type_id, ec.evaluator_condition_id as ec_evaluator_condition_id, ec.type_id as ec_type_id FROM gate_event_expression_evaluator eee JOIN gate_event_expression ee ON eee.gate_event_expression_evaluator_id = ee.gate_event_expression_evaluator_id JOIN loadable_type lt ON lt.type_id = ee.type_id LEFT JOIN gate_event_expression_evaluator_notifier eeen ON eee.gate_event_expression_evaluator_id=eeen.gate_event_expression_evaluator_id LEFT JOIN notifier n ON eeen.notifier_id=n.notifier_id LEFT JOIN gate_event_expression_evaluator_evaluator_condition eeeec ON eee.gate_event_expression_evaluator_id= eeeec.gate_event_expression_evaluator_id LEFT JOIN evaluator_condition ec ON eeeec.evaluator_condition_id=ec.evaluator_condition_id LEFT JOIN loadable_type nlt ON nlt.type_id = n.type_id LEFT JOIN loadable_type eclt ON eclt.type_id = ec.type_id LEFT JOIN template t ON t.object_id = eee.gate_event_expression_evaluator_id AND t.object_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter' WHERE eee.gate_event_expression_evaluator_id= " + iEventExpressionEvaluatorId
                + " AND (eee.deleted IS NULL OR eee.deleted = 0) " + (!bIncludeHidden ? "AND (t.template_id IS NULL OR t.hidden=0)" : "");

            foreach (var eee in m_ExecuteExpressionReader())
            {
                // Evaluators with no tag rows are absent from the dictionary, and their TagIDs
                // list is left as the constructor built it.
                if (dict.ContainsKey(eee.ID))
                    eee.TagIDs.AddRange(dict[eee.ID]);

                evaluator = eee;
                // Only one evaluator id is queried, so the first yielded object is the complete
                // result, and stopping here ends the enumeration.
                break;
            }

            return evaluator;
        }

        /// <summary>
        /// A lazy iterator, so neither the tags query nor the main query runs until the caller
        /// starts enumerating. An application id of zero or less produces an empty sequence. The
        /// hidden-template filter works the same way as in GetById.
        /// </summary>
        public IEnumerable<EventExpressionEvaluator> GetByApplication(int iApplicationID, bool bIncludeHidden)
        {
            if (iApplicationID > 0)
            {
                Dictionary<int, List<int>> dict = GetTagsInRule(iApplicationID, 0);

                // The ORDER BY keeps every evaluator's rows contiguous, which
                // m_ExecuteExpressionReader needs to detect where one evaluator ends. Within an
                // evaluator it also puts rows for the same expression and notifier next to each
                // other, which reduces the duplicate checks.
                m_strSQL = @"SELECT DISTINCT eee.*, lt.type_id as ee_type_id, lt.assembly_name as ee_assembly_name, lt.type_name as ee_type_name, lt.type_description as ee_type_description, lt.base_type_name as ee_base_type_name, lt.base_type_description as ee_base_type_description, nlt.type_id as n_type_id, nlt.assembly_name as n_assembly_name, nlt.type_name as n_type_name, nlt.type_description as n_type_description, nlt.base_type_name as n_base_type_name, nlt.base_type_description as n_base_type_description, eclt.type_id as eclt_type_id, eclt.assembly_name as eclt_assembly_name, eclt.type_name as eclt_type_name, eclt.type_description as eclt_type_description, eclt.base_type_name as eclt_base_type_name, eclt.base_type_description as eclt_base_type_description, ee.gate_event_expression_id, n.notifier_id as n_notifier_id, ec.evaluator_condition_id as ec_evaluator_condition_id, ec.type_id as ec_type_id FROM gate_event_expression_evaluator eee JOIN gate_event_expression ee ON eee.gate_event_expression_evaluator_id = ee.gate_event_expression_evaluator_id JOIN loadable_type lt ON lt.type_id = ee.type_id LEFT JOIN gate_event_expression_evaluator_notifier eeen ON eee.gate_event_expression_evaluator_id=eeen.gate_event_expression_evaluator_id LEFT JOIN notifier n ON eeen.notifier_id=n.notifier_id LEFT JOIN gate_event_expression_evaluator_evaluator_condition eeeec ON eee.gate_event_expression_evaluator_id= eeeec.gate_event_expression_evaluator_id LEFT JOIN evaluator_condition ec ON eeeec.evaluator_condition_id=ec.evaluator_condition_id LEFT JOIN loadable_type nlt ON nlt.type_id = n.type_id LEFT JOIN loadable_type eclt ON eclt.type_id = ec.type_id LEFT JOIN template t ON t.object_id = eee.gate_event_expression_evaluator_id AND t.object_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter' WHERE (eee.deleted IS NULL OR eee.deleted = 0) AND eee.application_id = " + iApplicationID + " "
                    + (!bIncludeHidden ? "AND (t.template_id IS NULL OR t.hidden=0)" : "") + "ORDER BY eee.gate_event_expression_evaluator_id, ee.gate_event_expression_id, n.notifier_id, ec_evaluator_condition_id";

                foreach (var eee in m_ExecuteExpressionReader())
                {
                    if (dict.ContainsKey(eee.ID))
                        eee.TagIDs.AddRange(dict[eee.ID]);

                    yield return eee;
                }
            }
        }

        /// <summary>
        /// Streams one EventExpressionEvaluatorBag per non-deleted, non-hidden evaluator of the
        /// application, with a dictionary of presenter names to values. The query sorts by
        /// evaluator id, and the loop closes a bag whenever that id changes. Example: rows (5,
        /// a=1), (5, b=2), (7, no presenter) yield bag 5 with {a:1, b:2} and then bag 7 with an
        /// empty dictionary.
        /// </summary>
        public IEnumerable<EventExpressionEvaluatorBag> GetByApplicationWithPresenterValues(int iApplicationID)
        {
            m_strSQL = @"SELECT ee.gate_event_expression_evaluator_id, 
						 ee.name,
						 ee.support_ui,
						 ep.event_presenter_id, 
						 ep.presenter_name, 
						 ep.presenter_value
					FROM gate_event_expression_evaluator ee
						 LEFT JOIN event_presenter ep 
						   ON ep.gate_event_expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN template t 
						   ON t.object_id = ee.gate_event_expression_evaluator_id 
						   AND t.object_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter'
				   WHERE ee.application_id =  " + iApplicationID + @"
						 AND (ee.deleted IS NULL OR ee.deleted = 0)
						 AND (t.template_id IS NULL OR t.hidden = 0)
				   ORDER BY ee.gate_event_expression_evaluator_id ASC";

            // An m_iID of 0 means no evaluator is open yet. An evaluator stored with id 0 would
            // therefore never be emitted.
            int m_iID = 0;
            string m_strName = string.Empty;
            bool m_bSupportUI = false;
            Dictionary<string, string> m_Param = new Dictionary<string, string>();

            foreach (IDataReader reader in Execute())
            {
                int tempID = GetInteger(reader, "gate_event_expression_evaluator_id");

                // The id has changed, so the collected evaluator is complete. The dictionary is
                // replaced rather than cleared because the yielded bag has already received this
                // instance.
                if (m_iID > 0 && m_iID != tempID)
                {
                    yield return new EventExpressionEvaluatorBag(m_iID, m_strName, m_bSupportUI, m_Param);         
					
					m_iID = 0;
					m_strName = string.Empty;
					m_bSupportUI = false;
					m_Param = new Dictionary<string, string>();
                }

                // Name and support_ui repeat on every row of an evaluator, so overwriting them on
                // each row keeps the same values.
                m_iID = tempID;
                m_strName = GetString(reader, "name");
                m_bSupportUI = GetBool(reader, "support_ui");

                // The LEFT JOIN gives evaluators without presenters one row with NULL presenter
                // columns. Skipping that row keeps the dictionary empty but still records the
                // evaluator itself.
                if (ContainColumn("event_presenter_id") && !IsDBNull("event_presenter_id"))
                {
                    String presName = GetString(reader, "presenter_name");
                    String presValue = GetString(reader, "presenter_value");

                    // The indexer is used rather than Add, so a duplicate presenter name does not
                    // throw: the value from the later row wins.
                    m_Param[presName] = presValue;
                }
            }

            // The final group is never closed by an id change inside the loop, so it is emitted
            // here. An empty result yields nothing.
            if (m_iID > 0)
            {
                yield return new EventExpressionEvaluatorBag(m_iID, m_strName, m_bSupportUI, m_Param);
            }
        }

        /// <summary>
        /// Returns the bag for one evaluator only when it is not deleted, not hidden by its
        /// template and has support_ui set to 1. Otherwise it returns null. All rows share the same
        /// id, so no grouping is needed, and presenter values collect into one dictionary with
        /// later duplicates overwriting earlier ones.
        /// </summary>
        public EventExpressionEvaluatorBag GetByIDWithPresenterValues(int iEventExpressionEvaluatorID)
        {
            m_strSQL = @"SELECT ee.gate_event_expression_evaluator_id, 
						 ee.name,
						 ee.support_ui,
						 ep.event_presenter_id, 
						 ep.presenter_name, 
						 ep.presenter_value
					FROM gate_event_expression_evaluator ee
						 LEFT JOIN event_presenter ep 
						   ON ep.gate_event_expression_evaluator_id = ee.gate_event_expression_evaluator_id
						 LEFT JOIN template t 
						   ON t.object_id = ee.gate_event_expression_evaluator_id 
						   AND t.object_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter'
				   WHERE ee.gate_event_expression_evaluator_id =  " + iEventExpressionEvaluatorID + @"
						 AND ee.support_ui = 1
						 AND (ee.deleted IS NULL OR ee.deleted = 0)
						 AND (t.template_id IS NULL OR t.hidden = 0)";

            int m_iID = 0;
            string m_strName = string.Empty;
            bool m_bSupportUI = false;
            Dictionary<string, string> m_Param = new Dictionary<string, string>();

            foreach (IDataReader reader in Execute())
            {
                m_iID = GetInteger(reader, "gate_event_expression_evaluator_id");
                m_strName = GetString(reader, "name");
                m_bSupportUI = GetBool(reader, "support_ui");

                if (ContainColumn("event_presenter_id") && !IsDBNull("event_presenter_id"))
                {
                    String presName = GetString(reader, "presenter_name");
                    String presValue = GetString(reader, "presenter_value");

                    m_Param[presName] = presValue;
                }
            }

            // m_iID is set only by a matching row, so 0 here means nothing qualified.
            if (m_iID > 0)
            {
                return new EventExpressionEvaluatorBag(m_iID, m_strName, m_bSupportUI, m_Param);
            }

            return null;
        }

        /// <summary>
        /// Finds the application of the evaluator linked to an evaluator condition through the link
        /// table. It returns 0 when no link exists, and it takes the first row if the condition is
        /// linked to several evaluators.
        /// </summary>
        public Int32 GetApplicationByEvaluatorCondition(Int32 iEvaluatorConditionID)
        {
            Int32 iApplicationID = 0;

            this.m_strSQL = "SELECT e.application_id " +
                            "FROM evaluator_condition c " +
                            "JOIN gate_event_expression_evaluator_evaluator_condition ec " +
                            "ON ec.evaluator_condition_id = c.evaluator_condition_id " +
                            "JOIN gate_event_expression_evaluator e " +
                            "ON e.gate_event_expression_evaluator_id = ec.gate_event_expression_evaluator_id " +
                            "WHERE c.evaluator_condition_id = " + iEvaluatorConditionID;

            foreach (IDataReader reader in Execute())
            {
                iApplicationID = GetInteger(reader, "application_id");
                break;
            }

            return iApplicationID;
        }
		
		/// <summary>
		/// Yields the evaluator id of each gate_event row for this application and user whose stage
		/// is EventStage.Pending or EventStage.New. An id repeats when several such events share
		/// one rule, and the caller must remove duplicates if it needs to.
		/// </summary>
		public IEnumerable<int> GetRuleIdOfActiveEvents(int iApplicationID, int iUserID)
        {
            //NOTE: 0 = Pending, 2 = Started. The "disabled" and "hidden" columns are ignored here.
            m_strSQL = "SELECT ge.* FROM gate_event ge " +
                "WHERE (ge.stage = " + (int)EventStage.Pending + " OR ge.stage = " + (int)EventStage.New + ") " +
                "AND ge.application_id = " + iApplicationID + " " +
                "AND ge.user_id = " + iUserID + " ";

            foreach (IDataReader reader in Execute())
            {
                yield return GetInteger(reader, "gate_event_expression_evaluator_id");
            }
		}
		
		/// <summary>
		/// Yields ids of evaluators whose deleted flag is exactly 1. Rows with a NULL flag are left
		/// out, just as the other queries treat NULL as not deleted.
		/// </summary>
		internal IEnumerable<Int32> GetRuleIdOfDeleted()
        {
            this.m_strSQL = "SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE deleted = 1";

            foreach (IDataReader reader in Execute())
            {
                Int32 iID = Privitix.DAO.DAOReaderBase.GetInteger(reader, "gate_event_expression_evaluator_id");
                yield return iID;
            }
        }
        #endregion


        #region Protected methods
        /// <summary>
        /// Builds a map from evaluator id to its tag ids, optionally filtered by application,
        /// evaluator or both, and removes the WHERE keyword when neither filter is positive.
        /// Examples: (3, 0) gives "WHERE ee.application_id = 3 ORDER BY ..."; (0, 9) filters on
        /// t.gate_event_expression_evaluator_id = 9; (0, 0) reads the tags of every evaluator. Tag
        /// ids keep row order, and the method overwrites m_strSQL as a side effect.
        /// </summary>
        protected virtual Dictionary<int, List<int>> GetTagsInRule(int iApplicationID, int iEvaluatorID)
        {
            m_strSQL = @"SELECT t.* FROM gate_event_expression_evaluator_tags t " +
                    "JOIN gate_event_expression_evaluator ee ON ee.gate_event_expression_evaluator_id = t.gate_event_expression_evaluator_id " +
                    (!(iApplicationID <= 0 && iEvaluatorID <= 0) ? "WHERE " : "") +
                    (iApplicationID > 0 ? "ee.application_id = " + iApplicationID + " " : "") +
                    ((iApplicationID > 0 && iEvaluatorID > 0) ? " AND " : "") +
                    (iEvaluatorID > 0 ? " t.gate_event_expression_evaluator_id = " + iEvaluatorID + " " : "") +
                    "ORDER BY gate_event_expression_evaluator_id";

            // Evaluators with no tags get no key, so callers must check ContainsKey before
            // reading.
            var ret = new Dictionary<int, List<int>>();

            foreach (IDataReader reader in Execute())
            {
                var iTagID = GetInteger(reader, "tag_id");
                var iExpressionEvaluatorID = GetInteger(reader, "gate_event_expression_evaluator_id");
                if (!ret.ContainsKey(iExpressionEvaluatorID))
                    ret[iExpressionEvaluatorID] = new List<int>();

                ret[iExpressionEvaluatorID].Add(iTagID);
            }

            return ret;
        }

        /// <summary>
        /// Folds the joined rows of the query already in m_strSQL into EventExpressionEvaluator
        /// objects, yielding one each time the evaluator id changes and one more after the last
        /// row. The join multiplies rows: two expressions, two notifiers and three conditions give
        /// up to twelve rows. The Exists checks on InstanceID reduce them to 2, 2 and 3 distinct
        /// entries. Rows for one evaluator must arrive together, or that evaluator would be yielded
        /// more than once.
        /// </summary>
        private IEnumerable<EventExpressionEvaluator> m_ExecuteExpressionReader()
        {
            Int32 iCurrEvaluatorID = 0;
            Int32 iCurrExpressionID = 0;
            UserMatchMethod persons = UserMatchMethod.Tags;
            String strEvaluatorName = string.Empty;
            String strEvaluatorDescription = string.Empty;
            Boolean bEvaluatorSupportUI = false;
            Boolean bAutoClose = false;
            Boolean bFinishOnFirstPrecond = false;
            DateTime dtFinishOnFirstPrecondTime = DateTime.MinValue;
            String strEvaluatorBoolOp = string.Empty;
            String strEndEvaluatorBoolOp = string.Empty;
            Int32 iEvaluatorNotifierId = 0;
            Int32 iEvaluatorApplicationId = 0;
            Int32 iEvaluatorEvaluatorConditionId = 0;
            bool bIsDisabled = false;

            List<LoadableType> lstNewTypedExpressions = new List<LoadableType>();
            List<Int32> lstNewTagIDs = new List<Int32>();
            List<LoadableType> lstNewTypedNotifiers = new List<LoadableType>();
            List<LoadableType> lstNewTypedEvaluatorConditions = new List<LoadableType>();

            // Every scalar variable is overwritten from each row, so the values in use are those
            // of the group's last row. The evaluator columns are the same on all of that
            // evaluator's rows.
            foreach (IDataReader reader in Execute())
            {
                //Have hit a new event expression evaluator.
                if (iCurrEvaluatorID != 0 && iCurrEvaluatorID != GetInteger("gate_event_expression_evaluator_id"))
                {
                    // The boolean operator columns are parsed only when the evaluator is finished.
                    // Enum.Parse throws if the stored text is not a BooleanOperator name, and that
                    // exception ends the enumeration.
                    yield return new EventExpressionEvaluator(iCurrEvaluatorID, lstNewTypedExpressions, persons, lstNewTagIDs,
                                strEvaluatorName, strEvaluatorDescription, bEvaluatorSupportUI, bAutoClose, bFinishOnFirstPrecond, dtFinishOnFirstPrecondTime,
                                (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strEvaluatorBoolOp), (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strEndEvaluatorBoolOp), lstNewTypedNotifiers, 
                                lstNewTypedEvaluatorConditions, iEvaluatorApplicationId, bIsDisabled);

                    // New lists are made instead of clearing the old ones, because the yielded
                    // evaluator was given the previous instances.
                    lstNewTypedExpressions = new List<LoadableType>();
                    lstNewTagIDs = new List<Int32>();

                    lstNewTypedNotifiers = new List<LoadableType>();
                    iEvaluatorNotifierId = 0;

                    lstNewTypedEvaluatorConditions = new List<LoadableType>();
                    iEvaluatorEvaluatorConditionId = 0;

                    
                    iCurrEvaluatorID = 0;
                    iCurrExpressionID = 0;
                    strEvaluatorName = string.Empty;
                    strEvaluatorBoolOp = string.Empty;
                    strEndEvaluatorBoolOp = string.Empty;
                    iEvaluatorApplicationId = 0;
                }

                // The id comparison skips the list search while consecutive rows repeat the same
                // expression. The Exists check still catches an expression that comes back after
                // other rows.
                if (iCurrExpressionID == 0 || iCurrExpressionID != GetInteger("gate_event_expression_id"))
                {
                    Int32 iCurrID = GetInteger("gate_event_expression_id");
                    if (!lstNewTypedExpressions.Exists(exp => exp.InstanceID == iCurrID))
                    {
                        LoadableType lt = m_ReaderToTypedExpression(reader);
                        lstNewTypedExpressions.Add(lt);
                    }
                }

                // A NULL notifier id comes from the LEFT JOIN when the evaluator has no notifier,
                // and such rows add nothing.
                if (!IsDBNull("n_notifier_id"))
                {
                    if (iEvaluatorNotifierId == 0 || iEvaluatorNotifierId != GetInteger("n_notifier_id"))
                    {
                        Int32 iCurrNotifierID = GetInteger("n_notifier_id");
                        if (!lstNewTypedNotifiers.Exists(not => not.InstanceID == iCurrNotifierID))
                        {
                            LoadableType lt = m_ReaderToTypedNotifier(reader);
                            lstNewTypedNotifiers.Add(lt);
                        }
                    }

                    // The last notifier seen is remembered so that the next row with the same
                    // notifier can skip the list search.
                    iEvaluatorNotifierId = GetInteger("n_notifier_id");
                }

                // Evaluator conditions follow the same pattern as notifiers: NULL ids from the
                // LEFT JOIN are ignored, and duplicates are caught both by comparing with the
                // previous id and by searching the list.
                if (!IsDBNull("ec_evaluator_condition_id"))
                {
                    if (iEvaluatorEvaluatorConditionId == 0 || iEvaluatorEvaluatorConditionId != GetInteger("ec_evaluator_condition_id"))
                    {
                        Int32 iCurrEvaluatorConditionID = GetInteger("ec_evaluator_condition_id");
                        if (!lstNewTypedEvaluatorConditions.Exists(cond => cond.InstanceID == iCurrEvaluatorConditionID))
                        {
                            LoadableType lt = m_ReaderToTypedEvaluatorCondition(reader);
                            lstNewTypedEvaluatorConditions.Add(lt);
                        }
                    }

                    iEvaluatorEvaluatorConditionId = GetInteger("ec_evaluator_condition_id");
                }

                // Enum.Parse throws if user_match_method holds text that is not a UserMatchMethod
                // name.
                persons = (UserMatchMethod)Enum.Parse(typeof(UserMatchMethod), GetString("user_match_method"));
                // The evaluator and expression ids are recorded after the row's checks, so the
                // comparisons at the top of the next iteration see this row's values.
                iCurrEvaluatorID = GetInteger("gate_event_expression_evaluator_id");
                iCurrExpressionID = GetInteger("gate_event_expression_id");

                strEvaluatorDescription = GetString("description");
                strEvaluatorName = GetString("name");
                
                bEvaluatorSupportUI = GetBool("support_ui");
                bAutoClose = GetBool("auto_close");
                bFinishOnFirstPrecond = GetBool("finish_on_precond");
                dtFinishOnFirstPrecondTime = GetUtcDateTime("finish_on_precond_time");
                strEvaluatorBoolOp = GetString("expression_bool_operator");
                strEndEvaluatorBoolOp = GetString("end_expression_bool_operator");
                iEvaluatorApplicationId = GetInteger("application_id");
                bIsDisabled = GetBool("disabled");
            }
            // The last evaluator is never closed by an id change, so it is yielded here. No rows
            // means nothing is yielded.
            if (iCurrEvaluatorID != 0)
            {
                yield return new EventExpressionEvaluator(iCurrEvaluatorID, lstNewTypedExpressions, persons, lstNewTagIDs,
                        strEvaluatorName, strEvaluatorDescription, bEvaluatorSupportUI, bAutoClose, bFinishOnFirstPrecond, dtFinishOnFirstPrecondTime,
                        (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strEvaluatorBoolOp), (BooleanOperator)Enum.Parse(typeof(BooleanOperator), strEndEvaluatorBoolOp), 
                        lstNewTypedNotifiers, lstNewTypedEvaluatorConditions, iEvaluatorApplicationId, bIsDisabled);
            }
        }

        /// <summary>
        /// Gives the base class whatever query the most recent method call stored.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        #endregion


        #region Private reader methods

        /// <summary>
        /// Reads the n_-prefixed columns of the notifier's loadable_type join into the parameter
        /// dictionary and passes the notifier id along with it. The prefixes keep these columns
        /// apart from the two other loadable_type joins in the same row.
        /// </summary>
        private LoadableType m_ReaderToTypedNotifier(IDataReader reader)
        {
            Dictionary<String, Object> runtimeParameters = new Dictionary<String, Object>();
            runtimeParameters.Add("type_id", GetInteger(reader, "n_type_id"));
            runtimeParameters.Add("assembly_name", GetString(reader, "n_assembly_name"));
            runtimeParameters.Add("type_name", GetString(reader, "n_type_name"));
            runtimeParameters.Add("type_description", GetString(reader, "n_type_description"));
            runtimeParameters.Add("base_type_name", GetString(reader, "n_base_type_name"));
            runtimeParameters.Add("base_type_description", GetString(reader, "n_base_type_description"));

            return new LoadableType(runtimeParameters, GetInteger(reader, "n_notifier_id"));
        }

        /// <summary>
        /// Same mapping for the expression's type from the ee_-prefixed columns, paired with the
        /// row's gate_event_expression_id.
        /// </summary>
        private LoadableType m_ReaderToTypedExpression(IDataReader reader)
        {
            Dictionary<String, Object> runtimeParameters = new Dictionary<String, Object>();
            runtimeParameters.Add("type_id", GetInteger(reader, "ee_type_id"));
            runtimeParameters.Add("assembly_name", GetString(reader, "ee_assembly_name"));
            runtimeParameters.Add("type_name", GetString(reader, "ee_type_name"));
            runtimeParameters.Add("type_description", GetString(reader, "ee_type_description"));
            runtimeParameters.Add("base_type_name", GetString(reader, "ee_base_type_name"));
            runtimeParameters.Add("base_type_description", GetString(reader, "ee_base_type_description"));

            return new LoadableType(runtimeParameters, GetInteger(reader, "gate_event_expression_id"));
        }

        /// <summary>
        /// Same mapping for the evaluator condition's type from the eclt_-prefixed columns, paired
        /// with ec_evaluator_condition_id. It is only called when that id is not NULL.
        /// </summary>
        private LoadableType m_ReaderToTypedEvaluatorCondition(IDataReader reader)
        {
            Dictionary<String, Object> runtimeParameters = new Dictionary<String, Object>();
            runtimeParameters.Add("type_id", GetInteger(reader, "eclt_type_id"));
            runtimeParameters.Add("assembly_name", GetString(reader, "eclt_assembly_name"));
            runtimeParameters.Add("type_name", GetString(reader, "eclt_type_name"));
            runtimeParameters.Add("type_description", GetString(reader, "eclt_type_description"));
            runtimeParameters.Add("base_type_name", GetString(reader, "eclt_base_type_name"));
            runtimeParameters.Add("base_type_description", GetString(reader, "eclt_base_type_description"));

            return new LoadableType(runtimeParameters, GetInteger(reader, "ec_evaluator_condition_id"));
        }
        #endregion
    }
}
