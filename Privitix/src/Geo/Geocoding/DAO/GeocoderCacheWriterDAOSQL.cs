/*
 * Stages geocoding results as rows of the geocoder_cache table held in the DataSet. AddLocations
 * clears the table, then turns each Location that has a Position into a row. Each row carries
 * coordinates, length-capped address parts, the position hash the cache readers search by, the
 * provider id and the language key. The inherited Add is blocked, so rows enter only through
 * AddLocations.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.Providers;
using Privitix.DAO;

namespace Privitix.Geo.Geocoding.DAO
{
	public abstract class GeocoderCacheWriterDAOSQL : Privitix.DAO.DAOList
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		public GeocoderCacheWriterDAOSQL()
			: base("geocoder_cache")
		{
			// New rows get negative keys counting down from -1 (-1, -2, -3, …), so rows staged
			// together never share an id.
			this.DataSet.Tables["geocoder_cache"].Columns["geocoder_cache_id"].AutoIncrement = true;
			this.DataSet.Tables["geocoder_cache"].Columns["geocoder_cache_id"].AutoIncrementSeed = -1;
			this.DataSet.Tables["geocoder_cache"].Columns["geocoder_cache_id"].AutoIncrementStep = -1;
		}

		public int AddLocations(List<Location> lstLocations, int iGeocoderProviderId, string strLanguageKey)
		{
			// Stays -1 when the list or language key is null, or when no Location has a Position.
			// It becomes 0 once a row is staged.
			int iResult = -1;

			if (lstLocations != null && strLanguageKey != null)
			{
				// Rows from an earlier call are dropped, so the table holds only this call's
				// batch.
				DataSet.Tables["geocoder_cache"].Rows.Clear();
				foreach (Location l in lstLocations)
				{
					if (l.Position != null)
					{
						DataRow dr = this.BaseTable.NewRow();

						// Uses the same PositionToHash the cache readers compare against
						// lon_lat_hash, so a stored row can be found again.
						long lHash = CacheGeocoderProvider.PositionToHash(l.Position);
						
						this.SetDouble(dr, "lon", l.Position.Longitude);
						this.SetDouble(dr, "lat", l.Position.Latitude);
						// Caps of 128 and 45 characters are applied to these text fields.
						// administrative_area_name and the special properties are stored uncapped.
						this.SetString(dr, "country_name", m_MaxLength(l.CountryName, 128));
						this.SetString(dr, "city_name", m_MaxLength(l.CityName, 128));
						this.SetString(dr, "postal_code_number", m_MaxLength(l.PostalCodeNumber, 45));
						this.SetString(dr, "street_name", m_MaxLength(l.StreetName, 128));
						this.SetString(dr, "street_number", m_MaxLength(l.StreetNumber, 45));
						this.SetString(dr, "street_box", m_MaxLength(l.StreetBox, 45));
						this.SetString(dr, "address", m_MaxLength(l.Address, 128));
						
						this.SetLong(dr, "lon_lat_hash", lHash);
						this.SetInteger(dr, "geocoder_provider_id", iGeocoderProviderId);
						this.SetString(dr, "administrative_area_name", l.AdministrativeAreaName);
						string specialProperties = l._GetSpecialPropertiesPipeSeparatedString();
						this.SetString(dr, "sub_administrative_area_name", specialProperties);
						this.SetString(dr, "language_key", strLanguageKey);
						
						this.DataSet.Tables["geocoder_cache"].Rows.Add(dr);
						iResult = 0;
					}
				}
			}

			return iResult;
		}

		private string m_MaxLength(string strData, int iMaxLength)
		{
			// Null passes through unchanged. A 130-character city name keeps its first 128
			// characters.
			if (strData != null && strData.Length > iMaxLength)
			{
				strData = strData.Substring(0, iMaxLength);
			}
			return strData;
		}

		/// <summary>
		/// Calculates Min/Max coordinate values
		/// </summary>
		/// <param name="locations">List of locations</param>
		/// <returns>double[] where [0] = Min Longitude, [1] = Max Longitude, [2] = Min Latitude, [3] = Max Latitude</returns>
		private double[] GetMinMaxCoordinates(List<Location> locations)
		{
			double[] arrReturn = new double[4];
			double dMinLon = double.MaxValue;
			double dMaxLon = double.MinValue;
			double dMinLat = double.MaxValue;
			double dMaxLat = double.MinValue;
			foreach (Location location in locations)
			{
				if (location.Position.Longitude < dMinLon) { dMinLon = location.Position.Longitude; }
				if (location.Position.Longitude > dMaxLon) { dMaxLon = location.Position.Longitude; }
				if (location.Position.Latitude < dMinLat) { dMinLat = location.Position.Latitude; }
				if (location.Position.Latitude > dMaxLat) { dMaxLat = location.Position.Latitude; }

				// With an empty list the loop never runs, so all four entries stay 0 rather than
				// the sentinel extremes.
				arrReturn[0] = dMinLon;
				arrReturn[1] = dMaxLon;
				arrReturn[2] = dMinLat;
				arrReturn[3] = dMaxLat;
			}
			return arrReturn;
		}

		public override int Add(object value)
		{
			throw new GeocodingException("Cache records must be added using the AddLocation method.");
		}

		protected override Type GetItemType()
		{
			return typeof(Location);
		}
	}
}
