/*
 * Hands out a single factory that creates readers and writers for tracks in the v6 storage format,
 * chosen by database type. The first call to GetDAOFactory picks the MySQL or MSSQL factory from
 * the inherited DatabaseType under a lock. Later calls return the same instance, and each Get
 * method then builds a new DAO for that database.
 */
using Privitix.DAO;
using Privitix.Threading;
using WelmeRel.Online.PostProcessing.DAO;

namespace WelmeRel.Online.PostProcessing.v6.DAO
{
    public abstract class PostProcessingDAOFactoryV6 : DAOFactory
    {
		#region Declarations
        private static PostProcessingDAOFactoryV6 m_postProcessingDaoFactory = null;
		#endregion

		#region Methods
        public static PostProcessingDAOFactoryV6 GetDAOFactory()
		{
            if (m_postProcessingDaoFactory == null)
			{
                // The outer check avoids the lock once the factory exists. The inner check stops
                // two threads that both saw null from creating two factories.
                using (TimedLock tlock = TimedLock.Lock(typeof(PostProcessingDAOFactoryV6), "PostProcessingDAOFactory"))
                {
                    if (m_postProcessingDaoFactory == null)
                    {
                        string strDbType = DatabaseType;

                        // Any value other than "MySQL" or "MSSQL" leaves the field null, so null
                        // is returned and creation is retried on the next call.
                        if (strDbType == "MySQL")
                        {
                            m_postProcessingDaoFactory = new PostProcessingDAOMySQLFactoryV6();
                        }
                        else if (strDbType == "MSSQL")
                        {
                            m_postProcessingDaoFactory = new PostProcessingDAOMSSQLFactoryV6();
                        }
                    }
                }
			}

            return m_postProcessingDaoFactory;
		}

        public abstract ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO();
        public abstract TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO();
		#endregion
    }

    public class PostProcessingDAOMySQLFactoryV6 : PostProcessingDAOFactoryV6
    {
        #region Methods
        //////////////////////////////////////////////////
        // Get DAO Method Implementations
        //////////////////////////////////////////////////
        public override ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
        {
            // Each call returns a new writer, so callers never share staged rows.
            return new TrackDataModWriterMySQLV6();
        }

        public override TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
        {
            return new TrackGateDataReaderDAOMySQLV6();
        }
        #endregion
    }

    public class PostProcessingDAOMSSQLFactoryV6 : PostProcessingDAOFactoryV6
    {
        #region Methods
    	//////////////////////////////////////////////////
		// Get DAO Method Implementations
		//////////////////////////////////////////////////
        public override ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
		{
            return new TrackDataModWriterMSSQLV6();
		}

        public override TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
        {
            return new TrackGateDataReaderDAOMSSQLV6();
        }
		#endregion
    }
}
