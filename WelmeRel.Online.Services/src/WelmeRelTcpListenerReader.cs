using System.Data;
using Privitix.DAO;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Services
{
    /// <summary>
    /// Reads listener settings for the listener whose loadable type is WelmeRelTcpListener. The SQL
    /// text is set before each Execute call, so the two queries must not run at the same time on
    /// one instance.
    /// </summary>
    public class WelmeRelTcpListenerReader : DAOReaderBase
    {
        string m_strSQL;
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        public int GetWelmeRelTcpPort()
        {
            // Matches on the type's full name; renaming or moving WelmeRelTcpListener changes the
            // text and no row is found. Only the first row is used, and 0 is returned when there
            // is none.
            m_strSQL = "SELECT lst.server_port FROM listener lst JOIN loadable_type lt ON lst.type_id = lt.type_id WHERE lt.type_name = '"+typeof(WelmeRelTcpListener)+"'";
            foreach (IDataReader reader in Execute())
            {
                return GetInteger(reader, "server_port");
            }
            return 0;
        }

        public int GetGpsGatTcpListenerId()
        {
            m_strSQL = "SELECT lst.listener_id FROM listener lst JOIN loadable_type lt ON lst.type_id = lt.type_id WHERE lt.type_name = '" + typeof(WelmeRelTcpListener) + "'";
            foreach (IDataReader reader in Execute())
            {
                return GetInteger(reader, "listener_id");
            }
            return 0;
        }
    }
}
