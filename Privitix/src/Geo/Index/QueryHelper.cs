using System;
using System.Globalization;
using System.Text;

namespace Privitix.Geo.Index
{
    /// <summary>
    /// SQL fragments for spatial queries; numbers are written with a dot as decimal separator,
    /// and the SQL works on both MSSQL and MySQL.
    /// </summary>
    public static class QueryHelper
    {
        /// <summary>
        /// "(lat &gt;= minY AND lat &lt;= maxY AND lon &gt;= minX AND lon &lt;= maxX)", the bounds
        /// included.
        /// </summary>
        public static string BuildBoundingBoxWhere(BoundingBox box, string strLatColumn, string strLonColumn)
        {
            return "(" + strLatColumn + " >= " + m_ToSql(box.MinY) + " AND " + strLatColumn + " <= " + m_ToSql(box.MaxY) +
                " AND " + strLonColumn + " >= " + m_ToSql(box.MinX) + " AND " + strLonColumn + " <= " + m_ToSql(box.MaxX) + ")";
        }

        /// <summary>
        /// "(key BETWEEN a AND b OR key = c ...)" over the inclusive { first, last } ranges; no
        /// ranges gives a condition that is never true.
        /// </summary>
        public static string BuildRangeWhere(ulong[][] ranges, string strKeyColumn)
        {
            if (ranges == null || ranges.Length == 0)
            {
                return "(1 = 0)";
            }

            StringBuilder sb = new StringBuilder("(");
            for (int i = 0; i < ranges.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(" OR ");
                }
                if (ranges[i][0] == ranges[i][1])
                {
                    sb.Append(strKeyColumn).Append(" = ").Append(ranges[i][0].ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(strKeyColumn).Append(" BETWEEN ").Append(ranges[i][0].ToString(CultureInfo.InvariantCulture))
                        .Append(" AND ").Append(ranges[i][1].ToString(CultureInfo.InvariantCulture));
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// An expression that grows with the distance from the position (the squared
        /// equirectangular distance in degrees, longitude scaled by the cosine of the latitude),
        /// good for ordering by nearness. With an alias it reads "expression AS alias".
        /// </summary>
        public static string BuildDistanceColumn(string strAlias, Position posFrom, string strLatColumn, string strLonColumn)
        {
            string strCos = m_ToSql(Math.Cos(posFrom.Latitude * Math.PI / 180.0));
            string strDLat = "(" + strLatColumn + " - " + m_ToSql(posFrom.Latitude) + ")";
            string strDLon = "((" + strLonColumn + " - " + m_ToSql(posFrom.Longitude) + ") * " + strCos + ")";
            string strExpr = "(" + strDLat + " * " + strDLat + " + " + strDLon + " * " + strDLon + ")";
            return string.IsNullOrEmpty(strAlias) ? strExpr : strExpr + " AS " + strAlias;
        }

        /// <summary>
        /// A query for the stored keys nearest to the search key along the curve: the greatest
        /// key at or below it and the least key at or above it, each as column "hid" with its key
        /// difference "diff", nearest first. strWhere, when given, is added to both sides
        /// (e.g. "category_id = 3").
        /// </summary>
        public static string BuildNearest1DQuery(ulong searchKey, string strTable, string strKeyColumn, string strWhere)
        {
            string strKey = searchKey.ToString(CultureInfo.InvariantCulture);
            string strAnd = string.IsNullOrEmpty(strWhere) ? "" : " AND (" + strWhere + ")";
            return "SELECT * FROM " +
                "(SELECT " + strKey + " - MAX(" + strKeyColumn + ") AS diff, MAX(" + strKeyColumn + ") AS hid " +
                "FROM " + strTable + " WHERE " + strKeyColumn + " <= " + strKey + strAnd +
                " UNION SELECT MIN(" + strKeyColumn + ") - " + strKey + " AS diff, MIN(" + strKeyColumn + ") AS hid " +
                "FROM " + strTable + " WHERE " + strKeyColumn + " >= " + strKey + strAnd +
                ") AS Q1 WHERE hid IS NOT NULL ORDER BY diff";
        }

        private static string m_ToSql(double dblValue)
        {
            return dblValue.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
