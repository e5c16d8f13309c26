/*
 * Builds and runs a SQL query for locations whose export state under an archiving rule is missing
 * or older than their revision, and turns each row into a Location. GetLocations stores the query
 * text in a field, and the base class's Execute gets it back through GetSqlCommand. Because
 * GetLocations is an iterator, the field is only assigned once enumeration begins, and two
 * enumerations on one instance share it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Geo.DAO;
using Privitix.Functional.Linq;

namespace WelmeRel.PointsOfInterest.Archiving.DAO
{
    public class ArchivingLocationReaderDAOSQL : LocationReaderDAOSQL
    {
        private string m_strSQL = "";
        public IEnumerable<Location> GetLocations(int[] arrCategoryIDs, int iArchivingRuleID)
        {
            string strFields = "location_id,lon,lat,country_name,city_name,postal_code_number,street_name,"
                + "street_number,street_box,address,administrative_area_name,sub_administrative_area_name,"
                + "point_of_interest,description,location_category_id,hid,revision";
            // Prefixes every field with the table alias. The leading {0} covers the first name,
            // and each comma becomes ",{0}", so "location_id,lon" turns into
            // "l.location_id,l.lon".
            strFields = string.Format("{0}" + strFields.Replace(",", ",{0}"), "l.");


            // The left join keeps locations that have no state row for this rule and the
            // POIArchive type. Joined rows marked failed are removed by WHERE. HAVING keeps a
            // location with no remaining state row, or one whose newest timestamp is older than
            // its revision, with a null revision read as 0. An empty category array becomes "(0)",
            // so the IN clause stays valid SQL.
            m_strSQL =
                "SELECT " + strFields + " FROM location l LEFT JOIN archiving_rule_export_state axs ON axs.item_id=l.location_id AND axs.item_type = '" + typeof(POIArchive).FullName + "' AND axs.archiving_rule_id = " + iArchivingRuleID +
                " WHERE l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? DAOBase.BuildWhereInSQLString<int>(arrCategoryIDs) : "(0)") +
                " AND (axs.failed IS NULL OR axs.failed = 0) GROUP BY " + strFields + " HAVING MAX(axs.item_id) IS NULL OR MAX(axs.timestamp) < MAX(COALESCE(l.revision,0))";

            foreach (IDataReader reader in Execute())
            {
                string strSubAdministrativeAreaName = base.GetString("sub_administrative_area_name");
                // Only the text after the first '|' counts as the sub place name, trimmed. "North
                // | Riverside" gives "Riverside", and a value without '|' gives null.
                string[] parts = (strSubAdministrativeAreaName ?? "").Split(new char[] { '|' });
                string strSubPlaceName = parts.Length > 1 ? parts[1].Trim() : null;
                yield return new Location(GetLong(reader, "location_id"), new Position(GetDouble(reader, "lon"), GetDouble(reader, "lat")), GetString(reader, "country_name"), GetString(reader, "city_name"), GetString(reader, "postal_code_number"), GetString(reader, "street_name"), GetString(reader, "street_number"), GetString(reader, "street_box"), GetString(reader, "address"), GetString(reader, "administrative_area_name"), GetString(reader, "sub_administrative_area_name"), GetString(reader, "point_of_interest"), GetString(reader, "description"), GetInteger(reader, "location_category_id"), null, strSubPlaceName, GetUTCDateTime(reader, "revision"));
            }
        }

        /// <summary>
        /// Returns the query last built by GetLocations, or an empty string if none was built yet.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
