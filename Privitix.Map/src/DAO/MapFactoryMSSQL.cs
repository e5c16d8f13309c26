/*
 * Pairs each map DAO role with its MS SQL or MySQL class. Both factories override the same four
 * MapDAOFactory methods and return a new object on every call, so no two callers share one DAO's
 * DataSet.
 */
using System.Data.Common;
using Privitix.DAO;

namespace Privitix.Map.DAO
{
    public class MapMSSQLDAOFactory:MapDAOFactory
    {
        public override MapLibDAOSQL GetMapLibDAO()
        {
            return new MapLibDAOMSSQL();
        }

        /// <summary>
        /// MapDataSearchDAOSQL.MapDatasDao and MapLibDAOSQL call this once per row and then
        /// SetTable on the result, relying on getting a separate DAO each time.
        /// </summary>
        public override MapDataDAOSQL GetMapDataDAO()
        {
            return new MapDataDAOMSSQL();
        }

        public override MapDataSearchDAOSQL GetMapDataSearchDAO()
        {
            return new MapDataSearchDAOMSSQL();
        }

        public override MapSearchDAOSQL GetMapSearchDAO()
        {
            return new MapSearchDAOMSSQL();
        }
    }
   
    public class MapMySQLDAOFactory : MapDAOFactory
    {
        public override MapLibDAOSQL GetMapLibDAO()
        {
            return new MapLibDAOMySQL();
        }

        public override MapDataDAOSQL GetMapDataDAO()
        {
            return new MapDataDAOMySQL();
        }

        public override MapDataSearchDAOSQL GetMapDataSearchDAO()
        {
            return new MapDataSearchDAOMySQL();
        }

        public override MapSearchDAOSQL GetMapSearchDAO()
        {
            return new MapSearchDAOMySQL();
        }
    }
}
