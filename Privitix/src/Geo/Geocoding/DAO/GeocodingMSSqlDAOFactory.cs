/*
 * Supplies the MSSQL writer, reader and cache DAOs, and each call returns a new instance.
 */
#region Using directives

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Directory;
using Privitix.Reflection;

#endregion

namespace Privitix.Geo.Geocoding.DAO
{
    public class GeocodingMSSqlDAOFactory : GeocodingDAOFactory
    {
        /// <summary>
        /// A new writer is returned on every call, so callers share no loaded state.
        /// </summary>
        public override GeocoderWriterDAOSQL GetGeocoderWriterDAO()
        {
            return new GeocoderWriterDAOMSSQL();
        }

        public override GeocoderReaderDAOSQL GetGeocoderReaderDAO()
        {
            return new GeocoderReaderDAOMSSQL();
        }
        public override GeocoderCacheWriterDAOSQL GetGeocoderCacheWriterDAO()
        {
            return new GeocoderCacheWriterDAOMSSQL();
        }

        public override GeocoderCacheReaderDAOSQL GetGeocoderCacheReaderDAO()
        {
            return new GeocoderCacheReaderDAOMSSQL();
        }
    }
}
