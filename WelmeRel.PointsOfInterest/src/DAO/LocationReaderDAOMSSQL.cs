/*
 * SQL Server versions of the text search and the map-area search for locations. Each method builds
 * its query into m_strSQL before calling Execute, then turns each returned row into a Location
 * through ReaderToBag. Results are streamed lazily, so no query runs until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.PointsOfInterest.DAO
{
    public class LocationReaderDAOMSSQL : LocationReaderDAO
    {
        public override IEnumerable<Location> QueryLocations(String strQuery, Int32[] arrCategoryIDs, Int32 iLimit, Boolean bQueryCustomFieldValues)
        {
            // Same search as the MySQL reader, but TOP replaces LIMIT. A place with several
            // matching custom values can show up more than once and use up the TOP count.
            String strCFJoin = bQueryCustomFieldValues ?
                "LEFT JOIN custom_field_value cfv ON l.location_id = cfv.object_id AND cfv.namespace = 'poi' " : "";
            // The search text is escaped and wrapped in % wildcards, so it matches anywhere in the
            // value. An empty category array becomes IN (0), which keeps the SQL valid but only
            // returns rows from a category whose ID is 0.
            String strCFWhere = bQueryCustomFieldValues ?
                " OR cfv.value LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%'" : "";
            // Categories with the highest max_zoom come first, then the highest min_zoom, then
            // place names alphabetically.
            m_strSQL =
                "SELECT TOP(" + iLimit + ") l.* FROM location l JOIN location_category c ON c.location_category_id = l.location_category_id " +
                strCFJoin +
                "WHERE (l.point_of_interest LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%' OR l.description LIKE '%" + DAOReaderBase.EscapeString(strQuery) + "%'" + strCFWhere + ") " +
                "AND l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? BuildWhereInSQLString<Int32>(arrCategoryIDs) : "(0)") + " " +
                "ORDER BY c.max_zoom DESC, c.min_zoom DESC, l.point_of_interest ASC";
            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }

        /// <summary>
        /// dblDistance is not read here.
        /// </summary>
        public override IEnumerable<Location> GetLocationsByPosition(Int32[] arrCategoryIDs, Double dblDistance, Double dblFactor, Double dblLon, Double dblLat, Double dblLon1, Double dblLon2, Double dblLat1, Double dblLat2, Int32 iZoom, Int32 iLimit, Int32 iOffset)
        {
            // In MSSQL, we cannot add LIMIT at the end of the SQL command, so instead we
            // wrap the query in one with ROW_NUMBER() OVER () 
            String strCos = "(SIN(" + DoubleToString(dblLat) + " * PI() / 180) * SIN(l.lat * PI() / 180) + COS(" + DoubleToString(dblLat) + " * PI() / 180) * COS(l.lat * PI() / 180) * COS((" + DoubleToString(dblLon) + " - l.lon) * PI() / 180))";
            // strCos is the cosine of the angle between the given point and each row. It is
            // clamped to [-1, 1] because ACOS is only defined there. For a row at the same point,
            // the value is 1, the angle is 0 and the distance is 0. The angle in degrees times
            // dblFactor gives the sort distance. With iOffset 20 and iLimit 10, rows 21 to 30 are
            // returned. An iZoom of -1 drops the zoom filter.
            m_strSQL =
                "SELECT * FROM (" +
                "   SELECT" +
                "     ROW_NUMBER() OVER (" +
                "       ORDER BY c.max_zoom DESC, c.min_zoom DESC, ((ACOS(CASE WHEN " + strCos + " > 1 THEN 1 WHEN " + strCos + " < -1 THEN -1 ELSE " + strCos + " END) * 180 / PI()) * " + DoubleToString(dblFactor) + ") ASC" +
                "     ) AS rownum," +
                "     l.*," +
                "     c.max_zoom,c.min_zoom" +
                "   FROM location l" +
                "   JOIN location_category c ON c.location_category_id = l.location_category_id" +
                "   WHERE l.lon BETWEEN " + DoubleToString(dblLon1) + " AND " + DoubleToString(dblLon2) +
                "   AND l.lat BETWEEN " + DoubleToString(dblLat1) + " AND " + DoubleToString(dblLat2) +
                "   AND l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? BuildWhereInSQLString<Int32>(arrCategoryIDs) : "(0)") + " " +
                (iZoom > -1 ? "AND " + iZoom + " BETWEEN c.min_zoom AND c.max_zoom " : "") +
                ") " +
                "AS foo WHERE rownum > " + iOffset + " AND rownum <= " + (iOffset + iLimit);
            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag(reader);
            }
        }

    }
}
