/*
 * Loads geocoders with their providers from the geocoder, geocoder_provider and loadable_type
 * tables. Each public method writes a join into m_strSQL, ordered by geocoder id and then
 * priority. ExecuteReader folds the consecutive rows of one geocoder into a single Geocoder whose
 * providers are loaded through TypeManager and keyed by priority. A geocoder with any deleted
 * provider type is left out entirely.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;

namespace Privitix.Geo.Geocoding.DAO
{
	/// <summary>
	/// Summary description for GeocoderReaderDAOSQL.
	/// </summary>
	public class GeocoderReaderDAOSQL : Privitix.DAO.DAOReaderBase
	{
		/// <summary>
		/// Get a single Geocoder by Id.
		/// </summary>
		/// <param name="iGeocoderId">The Geocoder Id.</param>
		/// <returns>Specified Geocoder.</returns>
		public Geocoder GetById(int iGeocoderId)
		{
			Geocoder result = null;
			
			// Each provider row is read once, however many applications are linked to the geocoder.
			m_strSQL = "SELECT gc.geocoder_id, gc.name, gc.description, gc.bo_type, " +
				"gcp.geocoder_provider_id, gcp.priority, gcp.type_id, gcp.provider_url, " +
				"lt.assembly_name, lt.type_name, lt.deleted " +
				" FROM geocoder gc JOIN " +
				"geocoder_provider gcp ON gc.geocoder_id=gcp.geocoder_id JOIN " +
				"loadable_type lt ON gcp.type_id=lt.type_id " +
				"WHERE gc.geocoder_id=" + iGeocoderId +
				" ORDER BY gc.geocoder_id ASC, gcp.priority ASC";
			
			// Only the first Geocoder is taken. An unknown id yields no rows, and null is
			// returned.
			foreach (Geocoder g in ExecuteReader())
			{
				result = g; //used instead of return here to close the reader, otherwise it is not out of scope
				break;
			}
			
			return result;
		}

		/// <summary>
		/// Get all Geocoders by ApplicationId
		/// </summary>
		/// <param name="iApplicationId"></param>
		/// <returns></returns>
		public List<Geocoder> GetByApplicationId(int iApplicationId)
		{
			List<Geocoder> lstGeocoders = new List<Geocoder>();

			// Only geocoders linked to iApplicationId through geocoder_application are returned,
			// still grouped by geocoder id.
			m_strSQL = "SELECT gc.geocoder_id, gc.name, gc.description, gc.bo_type, " +
				"gcp.geocoder_provider_id, gcp.priority, "+
				" gcp.type_id, gcp.provider_url, lt.assembly_name, lt.type_name, " +
				"lt.deleted, gca.application_id " +
				" FROM geocoder_application gca JOIN geocoder gc ON gca.geocoder_id = gc.geocoder_id JOIN " +
				"geocoder_provider gcp ON gc.geocoder_id=gcp.geocoder_id JOIN " +
				"loadable_type lt ON gcp.type_id=lt.type_id " +
				"WHERE gca.application_id=" + iApplicationId +
				" ORDER BY gc.geocoder_id ASC, gcp.priority ASC";

			foreach (Geocoder g in ExecuteReader())
			{
				lstGeocoders.Add(g);
			}

			return lstGeocoders;
		}

		public Geocoder GetByName(string strName)
		{
			Geocoder result = null;
			
			// A null name skips the query and returns null. The name is escaped before being
			// quoted into the SQL.
			if (strName != null)
			{
				m_strSQL = "SELECT gc.geocoder_id, gc.name, gc.description, gc.bo_type, " +
					"gcp.geocoder_provider_id, " +
					" gcp.priority, gcp.type_id, gcp.provider_url, lt.assembly_name, lt.deleted, lt.type_name " +
					" FROM geocoder gc " +
					" JOIN geocoder_provider gcp on gc.geocoder_id=gcp.geocoder_id " +
					"JOIN loadable_type lt on gcp.type_id=lt.type_id " +
					"WHERE gc.name='" + Privitix.DAO.DAOBase.EscapeString(strName) + "' " +
					"ORDER BY gc.geocoder_id ASC, gcp.priority ASC";
				
				foreach (Geocoder g in ExecuteReader())
				{
					result = g; //used instead of return here to close the reader, otherwise it is not out of scope
					break;
				}
			}
			
			return result;
		}

		protected IEnumerable<Geocoder> ExecuteReader()
		{
			// Providers of the geocoder being assembled, kept in ascending priority because
			// SortedList sorts by key.
			SortedList<int, GeocoderProvider> slProviders = new SortedList<int, GeocoderProvider>();
			int iCurrentGeocoderId = -1;
			int iNextGeocoderId = 0;
			string strCurrentGeocoderName = null;
			string strCurrentGeocoderDescription = null;
			string strProviderURL = null;
			bool blGeocoderIsDeleted=false;
			foreach (IDataReader dr in this.Execute())
			{
				// Grouping relies on the ORDER BY geocoder_id, so rows of one geocoder must be
				// contiguous. For rows (1,p1), (1,p2), (2,p1), geocoder 1 is yielded with both
				// providers when the first row of geocoder 2 arrives. The -1 start value keeps the
				// first row from triggering a yield.
				iNextGeocoderId = this.GetInteger("geocoder_id");

				string strGeocoderName = this.GetString("name");
				string strGeocoderDescription = this.GetString("description");
				strProviderURL = this.GetString("provider_url");

				int iGeocoderProviderId = this.GetInteger("geocoder_provider_id");
				int iTypeId = this.GetInteger("type_id");
				int iPriority = this.GetInteger("priority");
				
				string strAssemblyName = this.GetString("assembly_name");
				string strTypeName = this.GetString("type_name");

				bool blProviderIsDeleted = false;

				//if we have a new Geocoder, return the previous one and clear for the new one
				if (iCurrentGeocoderId != iNextGeocoderId && iCurrentGeocoderId != -1)
				{
					// A geocoder flagged as deleted is not yielded. The flag is then reset for the
					// next geocoder.
					if (!blGeocoderIsDeleted)
					{
						yield return new Privitix.Geo.Geocoding.Geocoder(slProviders, iCurrentGeocoderId, strCurrentGeocoderName, strCurrentGeocoderDescription);
					}
					blGeocoderIsDeleted = false;
					// A new list is created rather than clearing the old one, which has just been
					// handed to the previous Geocoder's constructor.
					slProviders = new SortedList<int, GeocoderProvider>();
				}

				// A NULL deleted column counts as not deleted. A single deleted provider type
				// flags the whole geocoder, and that provider itself is not loaded.
				if (this.IsDBNull("deleted") == false)
				{
					blProviderIsDeleted = this.GetBool("deleted");
					if (blProviderIsDeleted == true)
					{
						blGeocoderIsDeleted = true;
					}
				}

				if (!blProviderIsDeleted)
				{
					var properties = new Dictionary<string, object>();
					properties.Add("type_id", iTypeId);
					properties.Add("assembly_name", strAssemblyName);
					properties.Add("type_name", strTypeName);
					properties.Add("geocoder_provider_id", iGeocoderProviderId);
					if (strProviderURL != null)
					{
						properties.Add("provider_url", strProviderURL);
					}
					// provider_url is added only when present. The loaded object is cast to
					// GeocoderProvider, so a type that loads as anything else throws
					// InvalidCastException.
					var type = new LoadableType(properties, iGeocoderProviderId);
					GeocoderProvider gcp = (GeocoderProvider) TypeManager.Load(type);
					// Two providers of one geocoder with the same priority raise
					// GeocoderProviderPriorityException before SortedList.Add can throw its own
					// duplicate-key exception.
					if (slProviders.ContainsKey(iPriority))
					{
						throw new GeocoderProviderPriorityException(string.Format("The priority of provider with type_id {0} has already been added for another provider.", gcp.TypeId));
					}
					else
					{
						slProviders.Add(iPriority, gcp);
					}
				}

				iCurrentGeocoderId = iNextGeocoderId;
				strCurrentGeocoderName = strGeocoderName;
				strCurrentGeocoderDescription = strGeocoderDescription;
			}

			// The last geocoder has no following row to trigger its yield, so it is emitted here.
			// With no rows at all, the list is empty and nothing is returned.
			if (slProviders.Count != 0 && !blGeocoderIsDeleted)
			{
				yield return new Privitix.Geo.Geocoding.Geocoder(slProviders, iCurrentGeocoderId, strCurrentGeocoderName, strCurrentGeocoderDescription);
			}
		}

		/// <summary>
		/// Gets all geocoders.
		/// </summary>
		public IEnumerable<Geocoder> GetAll()
		{
			m_strSQL = "SELECT gc.geocoder_id, gc.name, gc.description, gc.bo_type, " +
				"gcp.geocoder_provider_id, gcp.priority, " +
				" gcp.type_id, gcp.provider_url, lt.assembly_name, lt.type_name, lt.deleted " +
				" FROM geocoder gc JOIN geocoder_provider gcp ON gc.geocoder_id=gcp.geocoder_id " +
				"JOIN loadable_type lt ON gcp.type_id=lt.type_id " +
				"ORDER BY gc.geocoder_id ASC, gcp.priority ASC";

			// Nothing runs until the caller enumerates the result. m_strSQL is shared by every Get
			// method of this instance.
			return ExecuteReader();
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		private string m_strSQL = null;
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
