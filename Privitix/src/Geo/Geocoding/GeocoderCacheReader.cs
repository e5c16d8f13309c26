using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Collections;

namespace Privitix.Geo.Geocoding {
	/// <summary>
	///  Representation af geocoderCacheReader.
	/// </summary>
	public class GeocoderCacheReader : BOReaderBase {

		/// <summary>
		/// Constructor
		/// </summary>
		public GeocoderCacheReader() {
			DaoBaseObject = Privitix.Geo.Geocoding.DAO.GeocodingDAOFactory.GetDAOFactory().GetGeocoderCacheReaderDAO();
		}

		/// <summary>
		/// Read a location from the database cache by ProviderId, Longitude, Latitude and LanguageKey.
		/// </summary>
		/// <param name="iGeocoderProviderID">GeocodeProvider to use.</param>
		/// <param name="position">Exact position to look for.</param>
		/// <param name="strLanguageKey">Language the result should be in.</param>
		/// <returns>The locations found in the database cache.</returns>
		public List<Location> GetByProviderIDPositionLanguage(int iGeocoderProviderID, Position position, string strLanguageKey) {
			return DAO.GetByProviderIDPositionLanguage(iGeocoderProviderID, position, strLanguageKey);
		}

		/// <summary>
		/// Get casted DAO.
		/// </summary>
		/// <remarks>
		/// Needed if there are some special methods that can be used in DAO.
		/// </remarks>
		public DAO.GeocoderCacheReaderDAOSQL DAO {
			// The cast throws if the factory returned a different DAO type.
			get { return (DAO.GeocoderCacheReaderDAOSQL)DaoBaseObject; }
		}
	}
}
