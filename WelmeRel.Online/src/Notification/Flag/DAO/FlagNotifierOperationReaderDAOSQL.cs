/*
 * Reads the flag notifier operations that are linked to script plugins.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.Common;


namespace WelmeRel.Online.Notification.Flag.DAO
{
    public class FlagNotifierOperationReaderDAOSQL : Privitix.DAO.DAOReaderBase
    {
        private string m_strSqlCommand;

        /// <returns>A list of all operations which are used by plugins</returns>
        public IEnumerable<FlagNotifierOperationBag> GetAll()
        {
            // Returns only operations joined to a plugin that is not deleted, sorted by name. An
            // operation linked to several such plugins is returned once per link.
            m_strSqlCommand = "SELECT o.*" +
                "FROM flag_notifier_operation o " +
                "JOIN script_flag_notifier_operation so ON so.flag_notifier_operation_id = o.flag_notifier_operation_id " +
                "JOIN script_plugin p ON p.script_plugin_id = so.script_plugin_id " +
                "WHERE p.deleted = 0 " +
                "ORDER BY o.operation_name ASC";

            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }

        /// <summary>
        /// Builds a bag from the operation ID and name columns of the current row.
        /// </summary>
        private FlagNotifierOperationBag ReaderToBag(IDataReader reader)
        {
            return new FlagNotifierOperationBag(
                GetInteger(reader, "flag_notifier_operation_id"),
                GetString(reader, "operation_name"));
        }

        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }
    }
}
