using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Net.DAO
{
    public abstract class ListenerReaderDAOSQL : TypeInstanceReaderDAOSQL
    {
        /// <summary>
        /// Only affects queries built after the call. When true only enabled listeners are returned;
        /// when false, listeners are returned regardless of enabled.
        /// </summary>
        public void LoadEnabled(bool bEnabled)
        {
            m_bLoadEnabled = bEnabled;
        }
		private bool m_bLoadEnabled = false;

        protected ListenerReaderDAOSQL()
        {
        }

        protected override string GetSqlCommand()
        {
            // Rows whose loadable type is marked deleted are always excluded.
            return "SELECT * FROM loadable_type t JOIN listener li ON t.type_id = li.type_id WHERE " +
				(m_bLoadEnabled ? "li.enabled = 1 AND " : string.Empty) + "t.deleted = 0";
        }
    }
}
