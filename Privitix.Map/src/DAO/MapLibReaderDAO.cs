using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Map.DAO
{
    /// <summary>
    /// Class that serves as a DAO reader for all maplibs in the database.
    /// Each result row is represented as an MapLibBag.
    /// Can be overridden for database-specific performance enhancements.
    /// </summary>
    public class MapLibReaderDAO: DAOReaderBase
    {
        string m_strSQL = null;

        protected override string GetSqlCommand()
        {
            // Execute reads the query through this method, so m_strSQL must be set before Execute
            // is called.
            return m_strSQL;
        }

        /// <summary>
        /// Gets all MapLibs contained
        /// </summary>
        public IEnumerable<MapLibBag> GetMaps()
        {
            // This runs only when enumeration starts, because the method is an iterator.
            m_strSQL = "SELECT * FROM map_lib";
            foreach (IDataReader idr in Execute())
            {
                // One bag is created per row, holding the id and name columns.
                yield return new MapLibBag(GetInteger(idr, "map_lib_id"), 
                    GetString(idr, "name"));
            }
        }
    }
}
