using System;
using System.Collections.Generic;

namespace Privitix.Geo.Index
{
    /// <summary>
    /// An area query on a spatial index: the key ranges to read and the boxes the rows must lie
    /// in (the ranges cover a little more than the area).
    /// </summary>
    public class QueryResult
    {
        private readonly List<BoundingBox> m_lstBounds;
        private readonly ulong[][] m_arrRanges;

        public QueryResult(List<BoundingBox> lstBounds, ulong[][] arrRanges)
        {
            m_lstBounds = lstBounds;
            m_arrRanges = arrRanges;
        }

        /// <summary>
        /// Boxes in longitude (X) and latitude (Y).
        /// </summary>
        public List<BoundingBox> Bounds
        {
            get { return m_lstBounds; }
        }

        /// <summary>
        /// Key ranges, each { first, last } inclusive, in ascending order.
        /// </summary>
        public ulong[][] Ranges
        {
            get { return m_arrRanges; }
        }
    }
}
