using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Map.DAO
{
    /// <summary>
    /// Abstract base class for MapLibSearch's
    /// </summary>
    public abstract class MapDataSearchDAOSQL: DAOSearch
    {
        private const string m_strMapDataTable = "map_data";

        /// <summary>
        /// Default cosntructor
        /// </summary>
        public MapDataSearchDAOSQL()
        {
        }

        /// <summary>
        /// Loads all map data
        /// </summary>
        public void LoadAllMapData()
        {
            string strSql = "SELECT * FROM " + m_strMapDataTable;

            Fill(strSql, BaseTableName);
        }

        /// <summary>
        /// Loads all data that aren't mapped in a map library
        /// </summary>
        public virtual void LoadOrphanMapData()
        {               
            // Returns only map_data rows whose id is absent from map_lib_map_data.
            string strSql = "SELECT * FROM " + m_strMapDataTable +
                " md WHERE md.map_data_id" +
                " NOT IN (SELECT map_data_id FROM map_lib_map_data)";

            Fill(strSql, BaseTableName);
        }

        /// <summary>
        /// Loads all data that is mapped in a map library
        /// </summary>
        public virtual void LoadUsedMapData()
        {             
            // The join returns one row per library link, so map data linked several times appears
            // several times. The rows also carry the link columns.
            string strSql = "SELECT * FROM " + m_strMapDataTable + 
                " md JOIN map_lib_map_data mlmd ON" +
                " mlmd.map_data_id = md.map_data_id";

            Fill(strSql, BaseTableName);
        }

        /// <summary>
        /// Gets an enumerator that returns MapDataDAO:s
        /// </summary>
        public IEnumerable<MapDataDAOSQL> MapDatasDao
        {
            get
            {
                foreach (DataRow dr in BaseTable.Rows)
                {
                    
                    // Clone copies only the schema and ImportRow adds this one row, so each
                    // yielded DAO holds its own single-row table.
                    DataTable dt = BaseTable.Clone();
                    dt.ImportRow(dr);
                    // The DAO is created lazily for each row as the enumeration advances.
                    MapDataDAOSQL mdd = MapDAOFactory.GetDAOFactory().GetMapDataDAO();
                    mdd.SetTable(dt);

                    yield return mdd;
                }
            }
        }
    }

    public class MapDataSearchDAOMSSQL:MapDataSearchDAOSQL
    {
        public MapDataSearchDAOMSSQL()
        { 
        }
    }

    public class MapDataSearchDAOMySQL : MapDataSearchDAOSQL
    {
        public MapDataSearchDAOMySQL()
        {
        }
    }
}
