using Privitix.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
    /// <summary>
    /// Database-specific access to auto-increment counters and table emptiness checks used by the
    /// storage switch.
    /// </summary>
    internal abstract class TrackStorageInfoDAOSQL
    {
        #region members

        private DAOBase m_dao = null;
        /// <summary>
        /// The DAO is created on first use and reused afterwards.
        /// </summary>
        protected DAOBase DAO { get { return m_dao ?? (m_dao = new DirectDAO()); } }

        #endregion

        #region public methods

        /// <summary>
        /// Check is table empty (don't have any data rows), 
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public abstract bool IsTableEmpty(string strTableName);

        /// <summary>
        /// Get next autoincrement value
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public abstract long GetNextAutoIncrementValue(string strTableName);

        /// <summary>
        /// Set next auto increment value
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="lNextAIValue"></param>
        public abstract void SetNextAutoIncrementValue(string strTableName, long lNextAIValue);

        #endregion

        #region helper classes

        /// <summary>
        /// A DAOBase with no table, used only to run raw SQL.
        /// </summary>
        protected class DirectDAO : DAOBase
        {
            public DirectDAO() : base(null) { }
        }

        #endregion
    }
}
