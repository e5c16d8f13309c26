using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Geo.DAO;
using System.Data;

namespace WelmeRel.PointsOfInterest.DAO
{
    class LocationMaintenanceReaderDAO : SpatialReaderDAO
    {
        private string m_strSQL;

        internal class LocationPoint
        {
            public long ID { get; set; }
            public Position Position { get; set; }
        }

        internal IEnumerable<LocationPoint> Get(long lStartID, int iCount)
        {
            // Only the MySQL type name is checked here; every other database type gets the SQL
            // Server syntax below.
            if (Privitix.DAO.DAOFactory.DatabaseType == "MySQL")
            {
                // Keyset paging: pass the last ID of the previous batch as lStartID to get the
                // next batch. Rows are ordered by ID so the last ID of a batch is its maximum.
                m_strSQL = "SELECT location_id, lon, lat FROM location WHERE location_id > " + lStartID + " ORDER BY location_id LIMIT " + iCount;
            }
            else
            {
                m_strSQL = "SELECT TOP(" + iCount + ") location_id, lon, lat FROM location WHERE location_id > " + lStartID + " ORDER BY location_id";
            }

            // The query text is stored in m_strSQL because Execute reads it back through
            // GetSqlCommand, so it must be set before Execute runs.
            foreach (IDataReader reader in Execute())
            {
                // Columns are read by position, so the select list order (id, lon, lat) must match
                // the Position constructor order.
                yield return new LocationPoint() { ID = reader.GetInt64(0), Position = new Position(reader.GetDouble(1), reader.GetDouble(2)) };
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }        
    }
}
