/*
 * Lets scripts reverse-geocode a single coordinate for a fixed application ID. It borrows a
 * geocoder from the shared pool and returns it to the pool in a finally block. When the lookup
 * yields exactly one location, it wraps that location. If the pool has no geocoder for the
 * application, it logs the fact and throws a GeocodingException.
 */
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Geo.Geocoding;
using NLog;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Geocoding context
	/// </summary>
	[TopEditorObject("geocoding")]
	[EditorDescription("Geocoding context")]
	public class GeocodingExposable : Exposable
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private readonly int _applicationId;

		public GeocodingExposable(int applicationId)
		{
			_applicationId = applicationId;
		}


		/// <summary>
		/// Gets the reverse geocode of the specified coordiantion.
		/// </summary>
		/// <param name="lat">The lat.</param>
		/// <param name="lng">The lng.</param>
		/// <returns></returns>
		[EditorDescription("Returns the reverse geocode of the specified coordination.")]
		public LocationExposable reverseGeocode(double lat, double lng)
		{
			// Position takes longitude first, so the arguments are swapped relative to this
			// method's (lat, lng) order.
			var positions = new List<Position> { new Position(lng, lat) };

			ReverseGeocodeResult result;
			var geocoder = GeocoderPool.GetPool().Get(_applicationId);
			if (geocoder != null)
			{
				try
				{
					result = geocoder.ReverseGeocode(positions);
				}
				finally
				{
					// Releasing in finally returns the geocoder to the pool even if ReverseGeocode
					// throws.
					GeocoderPool.GetPool().Release(_applicationId, geocoder);
				}
			}
			else
			{
				Log.Info("No geocoder found for application id " + _applicationId);
				throw new GeocodingException("No geocoder found for application id " + _applicationId);
			}

			// Returns null when the result has no locations or more than one. Only a single match
			// is wrapped.
			return (result.Locations != null && result.Locations.Count == 1)
				? new LocationExposable(result.Locations[0])
				: null;
		}
		
		[HiddenFromEditor]
		public override string toJSON()
		{
			return null;
		}
	}
}
