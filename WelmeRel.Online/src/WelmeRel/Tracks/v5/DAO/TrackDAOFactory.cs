/*
 * Chooses the v5 track DAO factory for the configured database type and caches it for the process,
 * then builds DAOs for that database on request. A caller gets the factory from GetDAOFactory and
 * asks it for a list, writer, storage-info or reader DAO. Both concrete factories create a new
 * object on every call, so no returned DAO is shared.
 */
using Privitix.DAO;
using Privitix.Threading;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
    abstract class TrackDAOFactory : DAOFactory
    {
        public abstract TrackDataListDAOSQL GetTrackDataListDAO();
        public abstract TrackDataWriterDAOBase GetTrackWriterDAO();
        internal abstract TrackStorageInfoDAOSQL GetTrackStorageInfoDAO();
        public abstract TrackDataReaderDAOSQL GetTrackDataReaderDAO();

        /// <summary>
        /// Lazy singleton with double-checked locking; a database type other than "MySQL" or
        /// "MSSQL" leaves it null, so callers get null.
        /// </summary>
        public static TrackDAOFactory GetDAOFactory()
        {
			// The unlocked check lets calls skip the lock once the factory exists; the second
			// check inside the lock stops two threads that both saw null from each building one.
			if (m_daoFactory == null)
			{
				using (TimedLock l = TimedLock.Lock(typeof(TrackDAOFactory), "GetDAOFactory"))
				{
					if (m_daoFactory == null)
					{
						string strType = DAOFactory.DatabaseType;
						// Case-sensitive match here, while TrackStorageInfo compares the type
						// ignoring case.
						if (strType == "MySQL")
						{
							m_daoFactory = new TrackDAOMySQLFactory();
						}
						else if (strType == "MSSQL")
						{
							m_daoFactory = new TrackDAOMSSQLFactory();
						}
					}
				}
			}

            return m_daoFactory;
        }

		/// <summary>
		/// Shared by all callers. It stays null while no type matches, so that case is tested again
		/// on each call.
		/// </summary>
		private static TrackDAOFactory m_daoFactory = null;
    }

    #region mssql impolementation

    class TrackDAOMSSQLFactory : TrackDAOFactory
    {
        public override TrackDataListDAOSQL GetTrackDataListDAO()
        {
            return new TrackDataListDAOMSSQL();
        }

        public override TrackDataWriterDAOBase GetTrackWriterDAO()
        {
            return new TrackDataWriterDAOMSSQLV5();
        }

        internal override TrackStorageInfoDAOSQL GetTrackStorageInfoDAO()
        {
            return new TrackStorageInfoDAOMSSQL();
        }

        /// <summary>
        /// A new reader per call matters because a reader keeps one pending query in a field, so
        /// concurrent reads each need their own instance.
        /// </summary>
        public override TrackDataReaderDAOSQL GetTrackDataReaderDAO()
        {
            return new TrackDataReaderDAOMSSQL();
        }
    }
    #endregion mssql impolementation

    #region mysql impolementation

    class TrackDAOMySQLFactory : TrackDAOFactory
    {
        public override TrackDataListDAOSQL GetTrackDataListDAO()
        {
            return new TrackDataListDAOMySQL();
        }

        public override TrackDataWriterDAOBase GetTrackWriterDAO()
        {
            return new TrackDataWriterDAOMySQLV5();
        }

        internal override TrackStorageInfoDAOSQL GetTrackStorageInfoDAO()
        {
            return new TrackStorageInfoDAOMySQL();
        }

        public override TrackDataReaderDAOSQL GetTrackDataReaderDAO()
        {
            return new TrackDataReaderDAOMySQL();
        }
    }

    #endregion mysql impolementation
}
