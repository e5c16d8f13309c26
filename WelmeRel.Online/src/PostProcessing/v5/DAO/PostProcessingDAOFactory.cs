/*
 * Hands out a single factory that creates readers and writers for tracks in the v5 storage format.
 * GetDAOFactory builds it on the first call from the inherited DatabaseType, picking the MySQL or
 * MSSQL factory, and returns that same instance afterwards. Each Get method on a factory then
 * returns a new DAO for that database.
 */
using Privitix.DAO;
using Privitix.Threading;

using WelmeRel.Online.PostProcessing.DAO;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{
    public abstract class PostProcessingDAOFactory : DAOFactory
    {
		#region Declarations
        private static PostProcessingDAOFactory m_postProcessingDaoFactory = null;
		#endregion

		#region Methods
        public static PostProcessingDAOFactory GetDAOFactory()
		{
            // The unlocked check skips the lock once the factory exists. The second check, under
            // the lock, stops two threads that both saw null from each creating one.
            if (m_postProcessingDaoFactory == null)
			{
                using (TimedLock tlock = TimedLock.Lock(typeof(PostProcessingDAOFactory), "PostProcessingDAOFactory"))
                {
                    if (m_postProcessingDaoFactory == null)
                    {
                        string strDbType = DatabaseType;

                        // Only the exact strings "MySQL" and "MSSQL" are matched. Any other value
                        // leaves the field null, so null is returned and creation is tried again
                        // on the next call.
                        if (strDbType == "MySQL")
                        {
                            m_postProcessingDaoFactory = new PostProcessingDAOMySQLFactory();
                        }
                        else if (strDbType == "MSSQL")
                        {
                            m_postProcessingDaoFactory = new PostProcessingDAOMSSQLFactory();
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

    public class PostProcessingDAOMSSQLFactory : PostProcessingDAOFactory
    {
        #region Methods
    	//////////////////////////////////////////////////
		// Get DAO Method Implementations
		//////////////////////////////////////////////////
        public override ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
		{
            // A new writer on each call, so callers do not share staged rows.
            return new TrackDataModWriterMSSQL();
		}

        public override TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
        {
            return new TrackGateDataReaderDAOMSSQL();
        }
		#endregion
    }

    public class PostProcessingDAOMySQLFactory : PostProcessingDAOFactory
    {
        #region Methods
        //////////////////////////////////////////////////
        // Get DAO Method Implementations
        //////////////////////////////////////////////////
        public override ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
        {
            return new TrackDataModWriterMySQL();
        }

        public override TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
        {
            return new TrackGateDataReaderDAOMySQL();
        }
        #endregion
    }
}
