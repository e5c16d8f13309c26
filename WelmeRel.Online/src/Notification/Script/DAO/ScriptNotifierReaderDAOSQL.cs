/*
 * Script notifiers are fetched for a set of rule IDs, that is, gate_event_expression_evaluator
 * IDs, along with each rule's application. GetEventScriptNotifiers builds the SQL and stores it in
 * m_strSQL, which the base reads through GetSqlCommand. ExecuteScriptNotifierReader then maps each
 * result row lazily into a ScriptNotifierBag.
 */
using System.Data;
using System.Collections.Generic;

using Privitix.DAO;

namespace WelmeRel.Online.Notification.Script.DAO
{
	public class ScriptNotifierReaderDAOSQL : DAOReaderBase
	{
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		/// <summary>
		/// Set by GetEventScriptNotifiers and read when Execute runs, so it always holds the most
		/// recently built query.
		/// </summary>
		private string m_strSQL;

        /// <summary>
        /// The bo_type filter keeps only notifiers stored as ScriptNotifier. A null or empty rules
        /// array becomes IN (0), which matches only an evaluator with ID 0.
        /// </summary>
        public IEnumerable<ScriptNotifierBag> GetEventScriptNotifiers(int[] rules)
		{
			/* SQL identical on SQL server and MySQL */ 
            m_strSQL = @"SELECT sn.*,
                         ev.application_id,
                         en.gate_event_expression_evaluator_id
                  FROM   script_notifier sn
                         INNER JOIN notifier n 
						   ON n.notifier_id = sn.notifier_id
							  AND n.bo_type = '" + typeof(ScriptNotifier).FullName + @"'
                         INNER JOIN gate_event_expression_evaluator_notifier en 
						   ON en.notifier_id = n.notifier_id
                         INNER JOIN gate_event_expression_evaluator ev 
						   ON ev.gate_event_expression_evaluator_id = en.gate_event_expression_evaluator_id
                  WHERE  en.gate_event_expression_evaluator_id IN " + (rules != null && rules.Length > 0 ? DAOBase.BuildWhereInSQLString(rules) : "(0)");

            return ExecuteScriptNotifierReader();
		}

        /// <summary>
        /// This is an iterator, so the query runs only when the result is enumerated, and it uses
        /// whatever m_strSQL holds at that moment. Each Get call reads a column from the current
        /// row of Execute.
        /// </summary>
        protected IEnumerable<ScriptNotifierBag> ExecuteScriptNotifierReader()
        {
            foreach (IDataReader dr in Execute())
            {
                yield return new ScriptNotifierBag(
                    GetInteger("script_notifier_id"),
                    GetInteger("notifier_id"),
                    GetInteger("gate_event_expression_evaluator_id"),
                    GetInteger("application_id"),
                    GetString("script"),
                    new ScriptExecutionModeWriter(GetInteger("script_execution_mode")),
                    GetUtcDateTime("server_time_stamp"));
            }
        }
	}
}
