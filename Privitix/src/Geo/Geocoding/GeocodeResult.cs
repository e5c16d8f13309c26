/*
 * Immutable value holding the outcome of a forward geocode: the matched locations, a text naming
 * the provider source, the query as given and a status string. Each is exposed through a read-only
 * property serialized under a short name.
 */
using System.Collections.Generic;
using Privitix.Serialization;
namespace Privitix.Geo.Geocoding {

	/// <summary>
	/// Geocoding result
	/// </summary>
	[Serialize("geocodeResult")]
	public struct GeocodeResult
	{
		string m_strGeocoderProviderSource;
		/// <summary>
		/// Null when the struct is default-constructed, as Geocoder.Geocode does before calling a
		/// provider, so callers test Locations for null before use.
		/// </summary>
		List<Location> m_lstLocations;
		string m_strQuery;
		string m_strStatus;

		public GeocodeResult(List<Location> lstLocations, string strGeocoderProviderSource, string strQuery, string strStatus)
		{
			m_strGeocoderProviderSource = strGeocoderProviderSource;
			m_lstLocations = lstLocations;
			m_strQuery = strQuery;
			m_strStatus = strStatus;
		}

		[Serialize(Name="gcProviderSource")]
		public string GeocoderProviderSource {
			get { return m_strGeocoderProviderSource; } 
		}

		[Serialize(Name = "locations")]
		public List<Location> Locations {
			get { return m_lstLocations; } 
		}

		[Serialize(Name = "query")]
		public string Query {
			get { return m_strQuery; }
		}

		[Serialize(Name="status")]
		public string Status
		{
			get { return m_strStatus; }
		}
	}
}
