/*
 * Supplies one shared map DAO factory, picked by the configured database type, whose abstract
 * getters yield the four map DAOs from that implementation.
 */
using Privitix.DAO;

namespace Privitix.Map.DAO
{
	public abstract class MapDAOFactory : DAOFactory
	{
		private static MapDAOFactory m_mapDaoFactory = null;

		public static MapDAOFactory GetDAOFactory()
		{
            lock (typeof(MapDAOFactory))
            {
                if (m_mapDaoFactory == null)
                {
                    string strDBType = DAOFactory.DatabaseType;

                    // Only "MySQL" and "MSSQL" select a factory; any other value leaves the field
                    // null, so null is returned and later calls try again.
                    if (strDBType == "MySQL")
                    {
						m_mapDaoFactory = new MapMySQLDAOFactory();
					}
					else if (strDBType == "MSSQL")
					{
                        m_mapDaoFactory = new MapMSSQLDAOFactory();
                    }
                }
            }
            return m_mapDaoFactory;
        }

        public abstract MapLibDAOSQL GetMapLibDAO();
        public abstract MapDataDAOSQL GetMapDataDAO();
        public abstract MapDataSearchDAOSQL GetMapDataSearchDAO();
        public abstract MapSearchDAOSQL GetMapSearchDAO();        
    }
}
