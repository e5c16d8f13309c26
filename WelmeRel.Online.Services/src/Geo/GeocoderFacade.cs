/*
 * Provides reverse and forward geocoding for an application, and each call first validates the
 * session through the base class using the session id given at construction. Reverse geocoding
 * borrows a geocoder from a shared pool and hands it back in a finally block. Forward geocoding
 * builds a geocoder through a new factory on every call. Both methods log and throw a
 * GeocodingException when no geocoder exists for the application id.
 */
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Web.Services;

using NLog;


namespace WelmeRel.Online.Services.Geo
{
	public class GeocoderFacade : ServiceFacadeBase
	{
		private readonly int _iSessionID;

		public GeocoderFacade(int iSessionID)
		{
			_iSessionID = iSessionID;
		}

		/// <summary>
		/// Passes the session id given to the constructor on to the base class.
		/// </summary>
		protected override int GetSessionID
		{
			get { return _iSessionID; }
		}

		/// <summary>
		/// Invokes Reverse Geocoding
		/// </summary>
		public ReverseGeocodeResult ReverseGeocode(int iApplicationID, List<Position> lstPositions)
		{
			// Validate session.
			Session sess = GetSession(iApplicationID);

			ReverseGeocodeResult revGeoResult;

			// The borrowed geocoder must be released under the same application id it was taken
			// with, which the finally block below does.
			var geocoder = GeocoderPool.GetPool().Get(iApplicationID);
			if (geocoder != null) {
				try {
					revGeoResult = geocoder.ReverseGeocode(lstPositions);
				} finally {
					// Release runs whether ReverseGeocode succeeds or throws.
					GeocoderPool.GetPool().Release(iApplicationID, geocoder);
				}
			} else {
				m_nlog.Info("No geocoder found for application id " + iApplicationID);
				throw new GeocodingException("No geocoder found for application id " + iApplicationID);
			}

			return revGeoResult;
		}

		/// <summary>
		/// A facade that sends a geocode request to the geocoder and returns a result.
		/// </summary>
		public GeocodeResult Geocode(int iApplicationID, string strGeocodeQuery) {
			// Validate session.
			Session sess = GetSession(iApplicationID);

			GeocodeResult geoResult;

			GeocoderFactory geocoderFactory = new GeocoderFactory();
			// No pool is involved here, so there is nothing to release afterwards.
			Geocoder geocoder = geocoderFactory.GetGeocoderByApplicationId(iApplicationID);
			if (geocoder != null) {
				geoResult = geocoder.Geocode(strGeocodeQuery);
			} else {
				m_nlog.Info("No geocoder found for application id " + iApplicationID);
				throw new GeocodingException("No geocoder found for application id " + iApplicationID);
			}
			return geoResult;
		}

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
