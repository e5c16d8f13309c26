/*
 * Finds deletable event IDs for an application. GetEventRules lists its rule IDs, GetDateInfo
 * lists one rule's date-info rows that are older than a given day, and GetEventIDInDateInfo maps
 * those rows to events that are no longer ongoing. All three methods are lazy iterators that
 * assign the shared m_strSQL, which GetSqlCommand hands to Execute, only once enumeration starts.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Cleanup.Providers.Alarm
{
    public class EventCleanupReader : DAOReaderBase
    {
        public IEnumerable<int> GetDateInfo(int iEventRuleID, DateTime dtTo)
        {
            // The cutoff uses dtTo.Date, so a dtTo of 15:30 still cuts off at 00:00 of that day.
            m_strSQL = "SELECT * FROM event_date_info WHERE date < " + BuildDateTimeString(dtTo.Date) + " AND expression_evaluator_id = " + iEventRuleID;

            foreach (IDataReader dr in Execute())
            {                
                int iCurrentDateInfoID = GetInteger(dr, "event_date_info_id");
                yield return iCurrentDateInfoID;
            }
        }

        public IEnumerable<long> GetEventIDInDateInfo(IEnumerable<int> arrInfoID)
        {
            string strWhereInSQL = BuildWhereInSQLString<int>(arrInfoID);
            // A null or empty IN-list yields nothing instead of running a query.
            if (!string.IsNullOrEmpty(strWhereInSQL))
            {
                m_strSQL = "SELECT m.event_id FROM event_info_map m JOIN event e ON e.event_id = m.event_id WHERE e.ongoing = 0 AND m.event_info_id IN " + strWhereInSQL;


                foreach (IDataReader dr in Execute())
                {
                    long lEventID = GetLong(dr, "event_id");
                    yield return lEventID;
                }
            }
        }

        public IEnumerable<int> GetEventRules(int iApplicationID)
        {
            m_strSQL = "SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE application_id = " + iApplicationID;

            foreach (IDataReader dr in Execute())
            {                
                int iCurrentRuleID = GetInteger(dr, "gate_event_expression_evaluator_id");
                yield return iCurrentRuleID;
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        private string m_strSQL = null;
    }
}
