/*
 * Base for the cache readers. Subclasses build a query into m_strSQL, GetSqlCommand returns it,
 * and ExecuteReader walks the rows from Execute, building one Location per row with
 * LocationBuilder. Optional text columns are copied only when they are not NULL. The
 * sub_administrative_area_name column carries the pipe-separated special properties that the cache
 * writer stores there.
 */
using System.Data;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Geo.Geocoding;

namespace Privitix.Geo.Geocoding.DAO
{
	public abstract class GeocoderCacheReaderDAOSQL : Privitix.DAO.DAOReaderBase
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		public abstract List<Location> GetByProviderIDPositionLanguage(int iGeocoderProviderID, Position position, string strLanguageKey);

		protected string m_strSQL = null;

		protected IEnumerable<Location> ExecuteReader()
		{
			foreach (IDataReader dr in Execute())
			{
				LocationBuilder builder = new LocationBuilder();

				// lon and lat are read without a NULL check, so every cached row must have both.
				// Position takes longitude first.
				double dLon = dr.GetDouble(dr.GetOrdinal("lon"));
				double dLat = dr.GetDouble(dr.GetOrdinal("lat"));
				Position position = new Position(dLon, dLat);
				builder.Position = position;
				if (!dr.IsDBNull(dr.GetOrdinal("country_name")))
					builder.CountryName = dr.GetString(dr.GetOrdinal("country_name"));

				if (!dr.IsDBNull(dr.GetOrdinal("city_name")))
					builder.CityName = dr.GetString(dr.GetOrdinal("city_name"));

				if (!dr.IsDBNull(dr.GetOrdinal("postal_code_number")))
					builder.PostalCodeNumber = dr.GetString(dr.GetOrdinal("postal_code_number"));

				if (!dr.IsDBNull(dr.GetOrdinal("street_name")))
					builder.StreetName = dr.GetString(dr.GetOrdinal("street_name"));

				if (!dr.IsDBNull(dr.GetOrdinal("street_number")))
					builder.StreetNumber = dr.GetString(dr.GetOrdinal("street_number"));

				if (!dr.IsDBNull(dr.GetOrdinal("street_box")))
					builder.StreetBox = dr.GetString(dr.GetOrdinal("street_box"));

				if (!dr.IsDBNull(dr.GetOrdinal("address")))
					builder.Address = dr.GetString(dr.GetOrdinal("address"));

				if (!dr.IsDBNull(dr.GetOrdinal("administrative_area_name")))
					builder.AdministrativeAreaName = dr.GetString(dr.GetOrdinal("administrative_area_name"));

				if (!dr.IsDBNull(dr.GetOrdinal("sub_administrative_area_name")))
				{
					string specialProperties = dr.GetString(dr.GetOrdinal("sub_administrative_area_name"));
					builder._SetSpecialPropertiesPipeSeparatedString(specialProperties);
				}

				// This is an iterator, so rows are mapped lazily, one per step of the caller's
				// foreach.
				yield return builder.ToLocation();
			}
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}
}
