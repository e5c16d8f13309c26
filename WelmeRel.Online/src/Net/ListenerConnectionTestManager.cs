using System.Collections.Generic;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net.DAO;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Stores and reads the connection test results of the listeners (table listener_conn_test),
    /// one row per listener.
    /// </summary>
    public class ListenerConnectionTestManager
    {
        private ListenerConnTestDAOSQL m_DAO
        {
            get { return GateDAOFactory.GetDAOFactory().GetListenerConnTestDAO(); }
        }

        /// <summary>
        /// Inserts the result of the listener, or overwrites the one stored for it.
        /// </summary>
        public void UpdateListenerConnectionTest(ListenerConnectionTestBag test)
        {
            m_DAO.UpdateListenerConnectionTest(test);
        }

        /// <summary>
        /// Null when the listener was never tested.
        /// </summary>
        public ListenerConnectionTestBag GetByListenerID(int iListenerID)
        {
            return m_DAO.GetByListenerID(iListenerID);
        }

        public IEnumerable<ListenerConnectionTestBag> GetAll()
        {
            return m_DAO.GetAll();
        }
    }
}
