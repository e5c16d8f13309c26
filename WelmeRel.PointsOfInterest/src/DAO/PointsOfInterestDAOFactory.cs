/*
 * Picks one of two factories by DatabaseType, MySQL or MSSQL, and each factory creates the
 * matching location reader and event expression DAO. GetDAOFactory keeps the chosen factory in a
 * static field shared by all callers and creates it at most once.
 */
using Privitix.Geo.Index;
using Privitix.DAO;
using Privitix.Threading;

namespace WelmeRel.PointsOfInterest.DAO
{
	public class PointsOfInterestMySQLDAOFactory : PointsOfInterestDAOFactory
	{
		public override LocationReaderDAO GetLocationReaderDAO()
		{
			return new LocationReaderDAOMySQL();
		}

		public override PointOfInterestEventExpressionDAOSQL GetPointOfInterestEventExpressionDAO()
		{
			return new PointOfInterestEventExpressionDAOMySQL();
		}
	}

	public class PointsOfInterestMSSQLDAOFactory : PointsOfInterestDAOFactory
	{
		public override LocationReaderDAO GetLocationReaderDAO()
		{
			return new LocationReaderDAOMSSQL();
		}

		public override PointOfInterestEventExpressionDAOSQL GetPointOfInterestEventExpressionDAO()
		{
			return new PointOfInterestEventExpressionDAOMSSQL();
		}
	}

	public abstract class PointsOfInterestDAOFactory : DAOFactory
	{
		/// <summary>
		///		Singleton implementation
		/// </summary>
		private static PointsOfInterestDAOFactory m_daoFactory = null;
		
		public abstract LocationReaderDAO GetLocationReaderDAO();
		public abstract PointOfInterestEventExpressionDAOSQL GetPointOfInterestEventExpressionDAO();
		
		/// <summary>
		///		Creates the proper DAO factory depending on Database
		///		provider.
		/// </summary>
		/// <returns>PointsOfInterestDAOFactory</returns>
		public static PointsOfInterestDAOFactory GetDAOFactory()
		{
			// Perform thread-safe double-checked locking to create an instance.
			if (m_daoFactory == null)
			{
				using (TimedLock.Lock(typeof(PointsOfInterestDAOFactory)))
				{
					if (m_daoFactory == null)
					{
						// Any other DatabaseType leaves the field null, so GetDAOFactory returns
						// null and tries the choice again on the next call.
						switch (DatabaseType)
						{
							case "MySQL":
								m_daoFactory = new PointsOfInterestMySQLDAOFactory();
								break;
							case "MSSQL":
								m_daoFactory = new PointsOfInterestMSSQLDAOFactory();
								break;
						}
					}
				}
			}

			return m_daoFactory;
		}
	}
}
