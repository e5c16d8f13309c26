/*
 * Publishes the geocoder operations as idempotent JSON-RPC methods in the "Geocoder" namespace.
 * Each method turns the JSON arguments into typed values, delegates to a GeocoderFacade and wraps
 * the result for serialization under a fixed name.
 */
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.Json;

namespace WelmeRel.Online.Services.Geo.Rpc
{
	[Loadable(Description = "Geocoder RPC Service")]
	[MigratedService]
	public class GeocoderService : RpcHandler
	{

		private GeocoderFacade _facade;

		public GeocoderFacade Facade {
			get {
				// The facade is created on first use, bound to the handler's SessionID at that
				// moment, and reused afterwards by this handler instance.
				if(_facade == null) _facade = new GeocoderFacade((int)SessionID);
				return _facade;
			}
		}

		public override string Namespace {
			get { return "Geocoder"; }
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper ReverseGeocode(int appId, JsonObject[] arrPositions) {

			List<Position> lstPositions = new List<Position>();
			foreach(JsonObject jsonPos in arrPositions) {
				// Each element is expected to hold numeric "lng" and "lat" members, and the cast
				// throws if either holds another JSON type.
				JsonNumber longitude = (JsonNumber)jsonPos["lng"];
				JsonNumber latitude = (JsonNumber)jsonPos["lat"];

				// Position takes longitude first, then latitude.
				lstPositions.Add(new Position(longitude.ToDouble(), latitude.ToDouble()));
			}

			ReverseGeocodeResult revGeoResult = Facade.ReverseGeocode(appId, lstPositions);

			return new SerializationWrapper(revGeoResult, "reverseGeocodeResult");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper Geocode(int appId, string strGeocodeQuery) {

			GeocodeResult geocodeResult = default(GeocodeResult);

			// A null query skips the facade and its session check, so the wrapper carries the
			// default GeocodeResult value.
			if(strGeocodeQuery != null) {
				geocodeResult = Facade.Geocode(appId, strGeocodeQuery);
			}

			return new SerializationWrapper(geocodeResult, "geocodeResult");
		}

	}
}
