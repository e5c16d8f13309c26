/*
 * Builds MySQL-specific SELECT statements for location searches and streams each result row
 * through ReaderToBag. Both methods are iterators, so the query is written to the shared m_strSQL
 * field and run by Execute only once the caller starts enumerating. Text search matches names and
 * descriptions, and optionally custom field values; position search filters by bounding box,
 * category and zoom, then ranks by distance.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.PointsOfInterest.DAO
{
    public class LocationReaderDAOMySQL : LocationReaderDAO
    {
        public override IEnumerable<Location> QueryLocations(String strQuery, Int32[] arrCategoryIDs, Int32 iLimit, Boolean bQueryCustomFieldValues)
        {
            // The LEFT JOIN keeps locations that have no custom field values, and the OR clause
            // built next widens the text match to those values only when bQueryCustomFieldValues
            // is set.
            String strCFJoin = bQueryCustomFieldValues ?
                "LEFT JOIN custom_field_value cfv ON l.location_id = cfv.object_id AND cfv.namespace = 'poi' " : "";
            String strCFWhere = bQueryCustomFieldValues ?
                " OR cfv.value LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%'" : "";
            // An empty category array becomes IN (0) so the SQL stays syntactically valid. Results
            // come in descending max_zoom, then descending min_zoom, then name order.
            m_strSQL =
                "SELECT l.* FROM location l JOIN location_category c ON c.location_category_id = l.location_category_id " +
                strCFJoin +
                "WHERE (l.point_of_interest LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%' OR l.description LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%'" + strCFWhere + ") " +
                "AND l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? BuildWhereInSQLString<Int32>(arrCategoryIDs) : "(0)") + " " +
                "ORDER BY c.max_zoom DESC, c.min_zoom DESC, l.point_of_interest ASC " +
                "LIMIT " + iLimit;
            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }

        public override IEnumerable<Location> GetLocationsByPosition(Int32[] arrCategoryIDs, Double dblDistance, Double dblFactor, Double dblLon, Double dblLat, Double dblLon1, Double dblLon2, Double dblLat1, Double dblLat2, Int32 iZoom, Int32 iLimit, Int32 iOffset)
        {
            // The zoom filter applies only when iZoom is zero or more. The ranking angle comes
            // from the spherical law of cosines in degrees, multiplied by dblFactor: a location
            // one degree due north on the same meridian gives 1 × dblFactor. LIMIT offset,count
            // skips iOffset rows and then returns up to iLimit.
            m_strSQL =
                "SELECT l.* FROM location l JOIN location_category c ON c.location_category_id = l.location_category_id " +
                "WHERE l.lon BETWEEN " + DoubleToString(dblLon1) + " AND " + DoubleToString(dblLon2) + " " +
                "AND l.lat BETWEEN " + DoubleToString(dblLat1) + " AND " + DoubleToString(dblLat2) + " " +
                "AND l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? BuildWhereInSQLString<Int32>(arrCategoryIDs) : "(0)") + " " +
                (iZoom > -1 ? "AND " + iZoom + " BETWEEN c.min_zoom AND c.max_zoom " : "") + 
                "ORDER BY c.max_zoom DESC, c.min_zoom DESC, ((ACOS(SIN(" + DoubleToString(dblLat) + " * PI() / 180) * SIN(l.lat * PI() / 180) + COS(" + DoubleToString(dblLat) + " * PI() / 180) * COS(l.lat * PI() / 180) * COS((" + DoubleToString(dblLon) + " - l.lon) * PI() / 180)) * 180 / PI()) * " + DoubleToString(dblFactor) + ") ASC " +
                "LIMIT " + iOffset + "," + iLimit;
            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }
        
    }
}
