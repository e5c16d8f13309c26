/*
 * Reads flag notifier events from the database. Each query method stores its SQL in
 * m_strSqlCommand, and the base reader gets it through GetSqlCommand when Execute runs.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.Common;


namespace WelmeRel.Online.Notification.Flag.DAO
{
    public class FlagNotifierEventReaderDAOSQL : Privitix.DAO.DAOReaderBase
    {
        private string m_strSqlCommand;

        public IEnumerable<long> GetIDsByOperationAndUser(string strOperation, int iUserID)
        {
            // Because the method is an iterator, the SQL is set only when enumeration begins. The
            // WHERE conditions on the joined tables drop events that have no matching operation or
            // gate event.
            m_strSqlCommand = "SELECT e.* FROM flag_notifier_event e " +
                "LEFT JOIN flag_notifier_operation o ON o.flag_notifier_operation_id = e.flag_notifier_operation_id " +
                "LEFT JOIN gate_event ge ON ge.gate_event_id = e.gate_event_id " +
                "WHERE o.operation_name = '" + EscapeString(strOperation) + "' AND ge.user_id = " + iUserID;
            foreach (IDataReader reader in Execute())
            {
                yield return GetLong(reader, "gate_event_id");
            }
        }

        public IEnumerable<int> GetUsersWithNewMessages(string strOperation, int iApplicationID)
        {
            // Returns one user ID per matching event row, so a user with several events for the
            // operation in this application appears several times.
            m_strSqlCommand = "SELECT ge.user_id FROM flag_notifier_event fne " +
                "JOIN flag_notifier_operation fno ON fno.flag_notifier_operation_id = fne.flag_notifier_operation_id " +
                "JOIN gate_event ge ON ge.gate_event_id = fne.gate_event_id " +
                "WHERE fno.operation_name = '" + EscapeString(strOperation) + "' AND ge.application_id = " + iApplicationID;
            foreach (IDataReader reader in Execute())
            {
                yield return GetInteger(reader, "user_id");
            }
        }


        private FlagNotifierEventBag ReaderToBag(IDataReader reader)
        {
            return new FlagNotifierEventBag(
                GetInteger(reader, "flag_notifier_operation_id"),
                GetLong(reader, "gate_event_id"));
        }

        /// <summary>
        /// Returns whichever query was set last, so the most recently started query on this
        /// instance is the one that runs.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }



    }
}
