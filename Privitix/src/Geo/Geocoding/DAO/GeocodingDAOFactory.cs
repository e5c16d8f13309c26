/*
 * Abstract factory for the geocoding DAOs, with one subclass per database type. GetDAOFactory
 * builds the process-wide instance on its first call, choosing the subclass from
 * DAOFactory.DatabaseType. It does this under a lock so concurrent first calls create one
 * instance.
 */
#region Using directives

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Threading;


using NLog;
#endregion

namespace Privitix.Geo.Geocoding.DAO
{
	public abstract class GeocodingDAOFactory : DAOFactory
	{
		public abstract GeocoderWriterDAOSQL GetGeocoderWriterDAO();
		public abstract GeocoderReaderDAOSQL GetGeocoderReaderDAO();
		public abstract GeocoderCacheWriterDAOSQL GetGeocoderCacheWriterDAO();
		public abstract GeocoderCacheReaderDAOSQL GetGeocoderCacheReaderDAO();
		#region Private member variables
		private static object m_Lock = new object();
		#endregion
		#region Public methods
		/// <summary>Gets the DAO factory.</summary>
		/// <returns>The instance being retrieved.</returns>
		public static GeocodingDAOFactory GetDAOFactory()
		{
			using (TimedLock.Lock(m_Lock))
			{
				if (m_DAOFactory == null)
				{
					string strDatabaseType = DAOFactory.DatabaseType;					
					// Any database type other than these two leaves the factory null, and null is
					// returned.
					switch (strDatabaseType)
					{
						case "MySQL":
							m_DAOFactory = new GeocodingMySQLDAOFactory();
							break;
						case "MSSQL":
							m_DAOFactory = new GeocodingMSSqlDAOFactory();
							break;
					}
				}
			}
			return m_DAOFactory;
		}
		#endregion

		#region Private class variables
		private static GeocodingDAOFactory m_DAOFactory;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		#endregion

		protected GeocodingDAOFactory()
			: base()
		{
		}
	}
}
