/*
 * Reads all gate_event_state rows as EventState objects. GetAll sets the query that GetSqlCommand
 * hands to the base Execute. For each row that comes back, ReaderToEventState builds an object
 * from the id, name and description columns. The query string is only assigned once the caller
 * starts enumerating.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;

#pragma warning disable 1591

namespace WelmeRel.Online.Event.DAO
{
    public class EventStateReaderDAOSQL : DAOReaderBase
    {
        #region constants
        private const string TABLE_EVENT_STATE = "gate_event_state";
        #endregion

        #region Fields
        private string m_strSQL;
        #endregion

        #region Public Methods

        public virtual IEnumerable<EventState> GetAll()
        {
            m_strSQL = "SELECT * FROM gate_event_state";
            foreach(System.Data.IDataReader reader in Execute())
            {
                yield return ReaderToEventState();
            }

        }

        #endregion

        #region Protected & Private Methods

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
        /// <summary>
        /// Builds an EventState from the current row, using the gate_event_state_id, name and
        /// description columns in that order.
        /// </summary>
        protected virtual EventState ReaderToEventState()
        {
            return new EventState(GetInteger("gate_event_state_id"),
                                  (string)GetString("name"),
                                  (string)GetString("description"));
        }

        #endregion
    }

    /// <summary>
    /// Inherits the SQL unchanged.
    /// </summary>
    public class EventStateReaderDAOMSSQL : EventStateReaderDAOSQL
    {
    }
    
    public class EventStateReaderDAOMySQL : EventStateReaderDAOSQL
    {

    }

}
