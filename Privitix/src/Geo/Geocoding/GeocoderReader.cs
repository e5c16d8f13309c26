using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Collections;
using Privitix.Directory;

namespace Privitix.Geo.Geocoding {
    /// <summary>
    ///  Representation af Geocoder.
    /// </summary>
    public class GeocoderReader : BOReaderBase {

        public GeocoderReader()
		{
            DaoBaseObject = Privitix.Geo.Geocoding.DAO.GeocodingDAOFactory.GetDAOFactory().GetGeocoderReaderDAO();
        }

        public Geocoder GetById(int geocoderId) {
            return DAO.GetById(geocoderId);
        }

        /// <summary>
        /// Get the geocoder by application id.
        /// </summary>
        public List<Geocoder> GetByApplicationId(int applicationId) {
            // The result may be null or empty; the factory handles both.
            return DAO.GetByApplicationId(applicationId);
        }

        public Geocoder GetByName(string name) {
            return DAO.GetByName(name);
        }

        public IEnumerable<Geocoder> GetAll() {
            return DAO.GetAll();
        }

        /// <summary>
        /// Get casted DAO.
        /// </summary>
        /// <remarks>
        /// Needed if there are some special methods that can be used in DAO.
        /// </remarks>
		protected DAO.GeocoderReaderDAOSQL DAO {
            // The cast throws if the factory supplied a different DAO type.
            get { return (DAO.GeocoderReaderDAOSQL)DaoBaseObject; }
        }
    }
}
