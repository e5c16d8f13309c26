/*
 * Base for database readers that search spatial data through a Hilbert key index. Each instance
 * holds its own default HilbertIndex2D. The Build methods return SQL fragments produced by
 * QueryHelper. QueryNearest turns a position into a key, runs a nearest-key query and asks the
 * index for key ranges between the search key and the key found. Subclasses store their query in
 * m_strSQL, and GetSqlCommand supplies that text when Execute runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.DAO;
using Privitix.Geo.Index;
using System.Data;

namespace Privitix.Geo.DAO
{
    public abstract class SpatialReaderDAO : DAOReaderBase
    {
        protected string m_strSQL;
        private HilbertIndex2D index;

        public SpatialReaderDAO()
        {
            this.index = HilbertIndex2D.Default();  
        }
        
        public virtual string BuildBoundingBoxWhere(List<BoundingBox> boxes, string strLatColumn, string strLonColumn)
        {
            StringBuilder sbReturnValue = new StringBuilder("(");
            foreach (BoundingBox box in boxes)
            {
                sbReturnValue.Append(QueryHelper.BuildBoundingBoxWhere(box, strLatColumn, strLonColumn));
                sbReturnValue.Append(" OR ");
            }
            // The list must hold at least one box, since this cuts off the four-character " OR "
            // after the last one; two boxes give "(A OR B)".
            sbReturnValue.Length = sbReturnValue.Length - 4;

            sbReturnValue.Append(")");
            return (sbReturnValue.ToString());
        }
        public virtual string BuildRangeWhere(ulong[][] ranges, string strKeyColumn)
        {
            return (QueryHelper.BuildRangeWhere(ranges, strKeyColumn));
        }
        public virtual string BuildDistanceSelectField(string strAlias, Position posFrom, string strLatColumn, string strLonColumn)
        {
            return (QueryHelper.BuildDistanceColumn(strAlias, posFrom, strLatColumn, strLonColumn));
        }
        public virtual string BuildNearest1DQuery(ulong searchKey, string strTable, string strKeyColumn)
        {
            return (QueryHelper.BuildNearest1DQuery(searchKey, strTable, strKeyColumn, null));
        }
        public QueryResult QueryNearest(Position position, string strTable, string strKeyColumn, string strCustomNearestSQL)
        {
            ulong key = index.PositionToKey(position);
            // A non-empty custom query replaces the generated one. Either query must return a
            // column named hid.
            m_strSQL = (string.IsNullOrEmpty(strCustomNearestSQL) == true ? this.BuildNearest1DQuery(key, strTable, strKeyColumn) : strCustomNearestSQL);
            ulong uiNearestKey = 0;
            bool bFound = false;
            foreach (IDataReader row in this.Execute())
            {
                bFound = true;
                // Only the first row is read; the break stops enumeration.
                uiNearestKey = Convert.ToUInt64(row["hid"]);
                break;
            }
            // With no row, null is returned instead of ranges, so callers must check for it.
            if (bFound == true)
            {
                return (index.GetRanges(key, uiNearestKey, 128));
            }
            else
            {
                return (null);
            }
        }
        /// <summary>
        /// Works from the index alone and does not query the database.
        /// </summary>
        public QueryResult QueryBox(BoundingBox box)
        {
            return (index.GetRanges(box, 128));
        }

        protected override string GetSqlCommand()
        {
            return (m_strSQL);
        }


        protected HilbertIndex2D Index
        {
            get { return (this.index); }
        }
    }
}
