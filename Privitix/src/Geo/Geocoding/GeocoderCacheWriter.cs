using System;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.DAO;
using Privitix.Collections;

namespace Privitix.Geo.Geocoding {
	/// <summary>
	/// Representation av geocoderCacheWriter.
	/// </summary>
	public class GeocoderCacheWriter : BOList {
		/// <summary>
		/// Constructor
		/// </summary>
		public GeocoderCacheWriter() {
			SetDaoObject(Privitix.Geo.Geocoding.DAO.GeocodingDAOFactory.GetDAOFactory().GetGeocoderCacheWriterDAO());
		}

		/// <summary>
		/// Get casted DAO.
		/// </summary>
		/// <remarks>
		/// Needed if there are some special methods that can be used in DAO.
		/// </remarks>
		public DAO.GeocoderCacheWriterDAOSQL DAO {
			get { return (DAO.GeocoderCacheWriterDAOSQL)DaoBaseObject; }
		}

		/// <summary>
		/// Add new rows to the database cache.
		/// </summary>
		/// <returns>The updated position of the address</returns>
		public int AddLocations(List<Location> lstLocations, int iGeocoderProviderId, string strLanguageKey) {
			return DAO.AddLocations(lstLocations, iGeocoderProviderId, strLanguageKey);
		}

		/// <summary>
		/// Adding a single item is not supported.
		/// </summary>
		/// <remarks>
		/// Cache records must be added using AddLocations.
		/// </remarks>
		public override int Add(object value) {
			throw new GeocodingException("Cache records must be added using the AddLocation method.");
		}

		/// <summary>
		/// Return the expected item type in the collection.
		/// </summary>
		/// <returns>The type that references all items expected in specific collection</returns>
		protected override Type GetItemType() {
			return typeof(Location);
		}

		public override void Update() {
			base.Update();
		}
	}
}
