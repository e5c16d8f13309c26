/*
 * Reads the event_presenter rows that belong to one expression evaluator and yields each one as an
 * EventPresenterBag. The query text is kept in a field that the GetSqlCommand override returns, so
 * GetByExpressionEvaluator stores it before it calls Execute.
 */
using System.Collections.Generic;
using System.Data;

namespace WelmeRel.Online.Event.DAO
{
    public class EventPresenterReaderDAOSQL : Privitix.DAO.DAOReaderBase
    {
        public IEnumerable<EventPresenterBag> GetByExpressionEvaluator(int iExpressionEvaluatorID)
        {
            // This is an iterator, so the field is set only when the caller starts enumerating,
            // not when the method is called.
            this.m_strSqlCommand = @" SELECT * 
  FROM  event_presenter ep
 WHERE ep.gate_event_expression_evaluator_id = " + iExpressionEvaluatorID;

            foreach (IDataReader record in Execute())
            {
                EventPresenterBag objBag = new EventPresenterBag(GetInteger(record, "event_presenter_id"),
                                                                 GetInteger(record, "gate_event_expression_evaluator_id"),
                                                                 GetString(record, "presenter_name"),
                                                                 GetString(record, "presenter_value"));

                yield return objBag;
            }
        }

        #region Internals

        private string m_strSqlCommand;
        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }

        #endregion Internals
    }
}
