using System;
using Privitix.DAO;
using Privitix.Threading;
using NLog;

namespace WelmeRel.Tracks.DAO
{
	/// <summary>
    /// Factory to create the associated DAO object for each concrete database (MySQL, MSSQL, etc).
    /// All connections to the database use a DAO object that holds methods to modify/query the database.
	/// </summary>
	public abstract class TrackDAOFactory : DAOFactory
	{

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		static private TrackDAOFactory m_daoFactory = null;

		#region Factory methods

		/// <summary>
		/// Get a TrackDAOFactory based on your database type.
		/// </summary>
		/// <returns>A TrackDAOFactory.</returns>
		public static TrackDAOFactory GetDAOFactory()
		{
			if (m_daoFactory == null)
			{
				using ( TimedLock.Lock(typeof(TrackDAOFactory), "GetDAOFactory") )
				{
					if (m_daoFactory == null)
					{
                        // Only "MySQL" and "MSSQL" are matched; any other value leaves the factory
                        // null, so this method returns null and tries again on the next call.
                        switch (TrackDAOFactory.DatabaseType)
                        {
                            case "MySQL":
                                m_daoFactory = new TrackDAOMySQLFactory();
                                break;

                            case "MSSQL":
                                m_daoFactory = new TrackDAOMSSQLFactory();
                                break;
                        }
                    }
				}
			}
			return m_daoFactory;
		}
        #endregion Factory methods

        #region Abstract Daos

        /// <summary>
        /// Get the Data Access Object for manipulating FatPoints
        /// </summary>
        /// <returns>A FatPointReaderDAO.</returns>
        public abstract FatPointReaderDAOSQL GetFatPointReaderDAO();

        /// <summary>
        /// Get the Data Access Object for manipulating FatPoints
        /// </summary>
        /// <returns>A FatPointWriterDAO.</returns>
        public abstract FatPointWriterDAOSQL GetFatPointWriterDAO();

        public abstract TrackRecorderListDAOSQL GetTrackRecorderListDAO();
        public abstract TrackRecorderDAOSQL GetTrackRecorderDAO();
        public abstract TrackInfoDAOSQL GetTrackInfoDAO();
        public abstract TrackDataListDAOSQL GetTrackDataListDAO();
        public abstract TrackCategoryDAOSQL GetTrackCategoryDAO();

        public abstract TrackInfoReaderDAOSQL GetTrackInfoReaderDAO();

        internal abstract TrackDataWriterDAOBase GetTrackDataWriterDAO();

        public abstract TrackDataReaderDAOSQL GetTrackDataReaderDAO();

        #endregion Abstract Daos

	}
}
