/*
 * Exposes geocoding as JSON-RPC methods. ReverseGeocode turns each {lng, lat} JSON object into a
 * Position and passes the list to a facade, while Geocode passes a query string. Both wrap the
 * facade's result under a fixed name. The facade is created on first use and reused by this
 * instance.
 */
using Privitix.Json.Rpc;
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Serialization;

using Jayrock.Json;
using Jayrock.JsonRpc;

namespace WelmeRel.Directory.Service.json
{
	public class Geocoder : JsonServiceBase
	{
		private GeocoderFacade m_GeocoderFacade;

		/// <summary>
		/// Reverse geocode a position
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="arrPositions">The position to geocode</param>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper ReverseGeocode(int appId, JsonObject[] arrPositions)
		{
			List<Position> listPositions = new List<Position>();
			foreach (JsonObject joPosition in arrPositions)
			{
                // Each object must carry numeric "lng" and "lat" members; a value of another type
                // makes the cast throw.
                JsonNumber jnLongitude = (JsonNumber)joPosition["lng"];
                JsonNumber jnLatitude = (JsonNumber)joPosition["lat"];
				// Longitude comes first, so {lng: 18.07, lat: 59.33} becomes Position(18.07,
				// 59.33).
				listPositions.Add(new Position(jnLongitude.ToDouble(), jnLatitude.ToDouble()));
			}

			ReverseGeocodeResult iggrResult = this.GeocoderFacade.ReverseGeocode(
				appId, listPositions);

			return new SerializationWrapper(iggrResult, "reverseGeocodeResult");
		}

		/// <summary>
		/// Geocode a query string.
		/// </summary>
		/// <param name="appId">The application identifier.</param>
		/// <param name="strGeocodeQuery">The query string.</param>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper Geocode(int appId, string strGeocodeQuery)
		{
			GeocodeResult ggrResult = default(GeocodeResult);
			// A null query never reaches the facade, and the wrapper then holds
			// default(GeocodeResult).
			if (strGeocodeQuery != null)
			{
				ggrResult = this.GeocoderFacade.Geocode(appId, strGeocodeQuery);
			}

			return new SerializationWrapper(ggrResult, "geocodeResult");
		}


		protected GeocoderFacade GeocoderFacade
		{
			get
			{
				// Whichever method runs first creates the facade, and later calls share it.
				if (m_GeocoderFacade == null)
				{
					m_GeocoderFacade = new JsonGeocoderFacade();
				}
				return m_GeocoderFacade;
			}
		}
	}


}
