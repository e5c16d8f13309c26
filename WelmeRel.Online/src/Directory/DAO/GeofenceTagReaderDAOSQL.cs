/*
 * Loads the geofence tags of one application from the tag table, left-joined to tag_geofences, and
 * folds the joined rows into one GeofenceTag per tag with its geofence ids. Each public query
 * writes its SQL into m_strSQL and returns ExecuteTagReader, and GetSqlCommand hands that SQL to
 * the base Execute. ExecuteTagReader is an iterator, so nothing is read until the caller
 * enumerates the result. A second query on the same instance before then replaces m_strSQL.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Generic reader for Geofence tags.
	/// </summary>
	public class GeofenceTagReaderDAOSQL : DAOReaderBase
	{
		private string m_strSQL;

		public GeofenceTagReaderDAOSQL()
			: base()
		{
		}

		public IEnumerable<GeofenceTag> GetByApplication(int iApplicationID)
		{
			return GetByApplication(iApplicationID, false);
		}

		public IEnumerable<GeofenceTag> GetByApplication(int iApplicationID, bool bFilterSystemTags)
		{
			// Matches bo_type values that start with the full type name of GeofenceTag. With
			// bFilterSystemTags set, tags whose name starts with an underscore are left out.
			m_strSQL = "SELECT * FROM tag t LEFT JOIN tag_geofences tr ON t.tag_id = tr.tag_id" +
					   " WHERE t.application_id = " + iApplicationID + " AND t.bo_type LIKE '" + typeof(GeofenceTag).FullName + "%' "
					   + (bFilterSystemTags ? " AND LEFT(tag_name, 1) != '_'" : string.Empty) +
					   "ORDER BY t.tag_name";

			return ExecuteTagReader();
		}

		public IEnumerable<GeofenceTag> GetByApplicationAndName(int iApplicationID, string strName)
		{
			string strTagName = EscapeString(strName);
			m_strSQL = "SELECT * FROM tag t LEFT JOIN tag_geofences tr ON t.tag_id = tr.tag_id" +
					   " WHERE t.application_id = " + iApplicationID + " AND t.tag_name = '" + strTagName + "'" +
					   " AND t.bo_type LIKE '" + typeof(GeofenceTag).FullName + "%'" +
					   " ORDER BY t.tag_name";

			return ExecuteTagReader();

		}

		#region Reader implementation helper methods

		protected IEnumerable<GeofenceTag> ExecuteTagReader()
		{
			// These initial values never reach a GeofenceTag: the first row overwrites them, and
			// with no rows nothing is yielded.
			int iLastSeenTagId = 0;
			string strLastSeenTagName = string.Empty;
			string strLastSeenTagDescription = string.Empty;
			int iLastSeenTagApplicationId = 0;
			bool bLastSeenTagAlwaysVisible = false;
			string strLastSeenTagColor = null;
			bool bLastSeenUseInGeocode = true;
			List<int> localGeofencesBagContainer = new List<int>();

			foreach (IDataReader dr in Execute())
			{
				// If the last seen tag is different then this tag then return the element
				if (iLastSeenTagId == 0)
				{
					// A tag_id of 0 marks that no row has been seen yet, so the first row only
					// loads the tag fields and yields nothing.
					iLastSeenTagId = GetInteger(dr, "tag_id");
					strLastSeenTagName = GetString(dr, "tag_name");
					strLastSeenTagDescription = GetString(dr, "tag_description");
					iLastSeenTagApplicationId = GetInteger(dr, "application_id");
					bLastSeenTagAlwaysVisible = GetBool(dr, "always_visible");
					bLastSeenUseInGeocode = GetBool(dr, "use_in_geocoding");
					strLastSeenTagColor = GetString(dr, "color");
				}
				else if (iLastSeenTagId != GetInteger(dr, "tag_id"))
				{
					// A new tag_id closes the previous group. Example: rows (tag 5, geofence 10),
					// (5, 11), (7, 0) yield tag 5 with [10, 11] when the tag 7 row appears, and
					// tag 7 with no geofences after the loop.
					yield return new GeofenceTag(
						iLastSeenTagId,
						strLastSeenTagName,
						strLastSeenTagDescription,
						iLastSeenTagApplicationId,
						localGeofencesBagContainer,
						bLastSeenTagAlwaysVisible,
						bLastSeenUseInGeocode,
						strLastSeenTagColor
					);

					localGeofencesBagContainer.Clear();

					// Set the values to the current
					iLastSeenTagId = GetInteger(dr, "tag_id");
					strLastSeenTagName = GetString(dr, "tag_name");
					strLastSeenTagDescription = GetString(dr, "tag_description");
					iLastSeenTagApplicationId = GetInteger(dr, "application_id");
					bLastSeenTagAlwaysVisible = GetBool(dr, "always_visible");
					bLastSeenUseInGeocode = GetBool(dr, "use_in_geocoding");
					strLastSeenTagColor = GetString(dr, "color");
				}

				int geofenceId = GetInteger(dr, "geofence_id");
				// An id of 0 is skipped, and a geofence repeated within one tag is added once.
				if (geofenceId != 0 && !localGeofencesBagContainer.Contains(geofenceId))
				{
					localGeofencesBagContainer.Add(geofenceId);
				}
			}
			// Yields the last group, which no later row closes.
			if (iLastSeenTagId != 0)
			{
				yield return new GeofenceTag(
					iLastSeenTagId,
					strLastSeenTagName,
					strLastSeenTagDescription,
					iLastSeenTagApplicationId,
					localGeofencesBagContainer,
					bLastSeenTagAlwaysVisible,
					bLastSeenUseInGeocode,
					strLastSeenTagColor
				);
			}
		}

		#endregion

		#region Methods that deliver DataReaderBases to the other classes

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		#endregion
	}
}
