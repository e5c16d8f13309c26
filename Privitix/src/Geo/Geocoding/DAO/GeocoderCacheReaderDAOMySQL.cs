/*
 * Looks up at most one cached Location for a position, using MySQL syntax. The position's hash
 * narrows the rows, and optional provider and language filters are added. A planar distance check
 * in degrees then drops rows outside the search tolerance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.DAO;
using Privitix.Geo.Geocoding.Providers;

namespace Privitix.Geo.Geocoding.DAO
{
	public class GeocoderCacheReaderDAOMySQL : GeocoderCacheReaderDAOSQL
	{
		public override List<Location> GetByProviderIDPositionLanguage(int iGeocoderProviderID, Position position, string strLanguageKey)
		{
			List<Location> listResults = new List<Location>();
			
			// The radius is the distance in degrees between the original position and the position
			// moved by the tolerance.
			Position position2 = position.Move(CacheGeocoderProvider.SEARCH_TOLERANCE_METERS, 90);
			double dLat = position2.Latitude - position.Latitude;
			double dLon = position2.Longitude - position.Longitude;
			double dDistance = Math.Sqrt(Math.Pow(dLat, 2) + Math.Pow(dLon, 2));
			long lHash = CacheGeocoderProvider.PositionToHash(position);
			// Values are formatted with the invariant culture so the SQL always uses a dot as
			// decimal separator. Under a comma-decimal culture, 50.5 would become 50,5 and break
			// the expression. LIMIT 1 must stay last in the statement.
			m_strSQL = "SELECT * FROM " +
				"geocoder_cache WHERE lon_lat_hash = " + lHash + " " +
				(iGeocoderProviderID > 0 ? "AND geocoder_provider_id = " + iGeocoderProviderID + " " : string.Empty) +
				(!string.IsNullOrEmpty(strLanguageKey) ? "AND language_key = '" + EscapeString(strLanguageKey) + "' " : string.Empty) +
				"AND SQRT(POWER(" + string.Format(CultureInfo.InvariantCulture, "{0}", position.Latitude) +
				" - lat, 2) + POWER(" + string.Format(CultureInfo.InvariantCulture, "{0}", position.Longitude) + " - lon, 2)) < " + dDistance.ToString("f10", System.Globalization.NumberFormatInfo.InvariantInfo) +
				" LIMIT 1";
			
			foreach (Location l in ExecuteReader())
			{
				listResults.Add(l);
			}
			
			return listResults;
		}
	}
}
