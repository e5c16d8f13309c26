using System;
using System.Collections.Generic;

namespace Privitix.Geo.Index
{
    /// <summary>
    /// Maps positions to keys along a 2D Hilbert curve, so that positions near each other mostly
    /// get keys near each other, and turns areas into a few key ranges for database queries (the
    /// "hid" columns). The grid has 2^resolution cells per axis, laid over the globe by the
    /// projection.
    /// </summary>
    public class HilbertIndex2D
    {
        /// <summary>
        /// Resolution of Default(): 2^22 cells per axis, about 9.5 m of longitude at the equator.
        /// Keys stored in the database depend on it.
        /// </summary>
        private const int DefaultResolution = 22;

        private readonly int m_iResolution;
        private readonly int m_iN;
        private readonly IProjection m_projection;

        /// <summary>
        /// The index used for stored keys: linear projection at the default resolution.
        /// </summary>
        public static HilbertIndex2D Default()
        {
            return Create(DefaultResolution, new LinearProjection());
        }

        /// <param name="iResolution">Bits per axis, 1 to 30.</param>
        /// <param name="projection">Maps positions onto the grid.</param>
        public static HilbertIndex2D Create(int iResolution, IProjection projection)
        {
            return new HilbertIndex2D(iResolution, projection);
        }

        private HilbertIndex2D(int iResolution, IProjection projection)
        {
            if (iResolution < 1 || iResolution > 30)
                throw new ArgumentOutOfRangeException("iResolution", iResolution, "Resolution must be 1 to 30.");
            if (projection == null)
                throw new ArgumentNullException("projection");

            m_iResolution = iResolution;
            m_iN = 1 << iResolution;
            m_projection = projection;
        }

        /// <summary>
        /// The key of the grid cell holding the position.
        /// </summary>
        public ulong PositionToKey(Position position)
        {
            int x, y;
            m_ToCell(position, out x, out y);
            return m_XYToKey(x, y);
        }

        /// <summary>
        /// Key ranges covering the box, at most iMaxRanges of them. Fewer ranges cover a little
        /// more than the box, so rows must still be checked against Bounds.
        /// </summary>
        public QueryResult GetRanges(BoundingBox box, int iMaxRanges)
        {
            int x0, y0, x1, y1;
            m_ToCell(new Position(box.MinX, box.MinY), out x0, out y0);
            m_ToCell(new Position(box.MaxX, box.MaxY), out x1, out y1);

            List<BoundingBox> lstBounds = new List<BoundingBox>();
            lstBounds.Add(box);
            return new QueryResult(lstBounds, m_CoverCells(Math.Min(x0, x1), Math.Min(y0, y1), Math.Max(x0, x1), Math.Max(y0, y1), iMaxRanges));
        }

        /// <summary>
        /// Key ranges of the area where the nearest stored item to the search key must lie, given
        /// the key of a stored item close to it along the curve: the box around the search cell
        /// that reaches that item's cell (one cell wider on each side).
        /// </summary>
        public QueryResult GetRanges(ulong ulSearchKey, ulong ulNearestKey, int iMaxRanges)
        {
            int xs, ys, xn, yn;
            m_KeyToXY(ulSearchKey, out xs, out ys);
            m_KeyToXY(ulNearestKey, out xn, out yn);

            // The item may lie anywhere in its cell, so the reach is the cell distance plus one.
            int iReach = Math.Max(Math.Abs(xs - xn), Math.Abs(ys - yn)) + 1;
            int x0 = Math.Max(0, xs - iReach);
            int y0 = Math.Max(0, ys - iReach);
            int x1 = Math.Min(m_iN - 1, xs + iReach);
            int y1 = Math.Min(m_iN - 1, ys + iReach);

            Position posMin, posMax;
            m_projection.PointToPosition(out posMin, x0, y0, m_iN);
            m_projection.PointToPosition(out posMax, x1 + 1, y1 + 1, m_iN);

            List<BoundingBox> lstBounds = new List<BoundingBox>();
            lstBounds.Add(new BoundingBox(posMin.Longitude, posMax.Longitude, posMin.Latitude, posMax.Latitude));
            return new QueryResult(lstBounds, m_CoverCells(x0, y0, x1, y1, iMaxRanges));
        }

        private void m_ToCell(Position position, out int x, out int y)
        {
            m_projection.PositionToPoint(position, out x, out y, m_iN);
            // The projection gives N for the east and north edges: they go in the last cell.
            x = Math.Max(0, Math.Min(m_iN - 1, x));
            y = Math.Max(0, Math.Min(m_iN - 1, y));
        }

        /// <summary>
        /// Hilbert distance of cell (x, y).
        /// </summary>
        private ulong m_XYToKey(int x, int y)
        {
            ulong ulKey = 0;
            for (int s = m_iN / 2; s > 0; s /= 2)
            {
                int rx = (x & s) > 0 ? 1 : 0;
                int ry = (y & s) > 0 ? 1 : 0;
                ulKey += (ulong)s * (ulong)s * (ulong)((3 * rx) ^ ry);
                m_Rotate(m_iN, ref x, ref y, rx, ry);
            }
            return ulKey;
        }

        /// <summary>
        /// Cell (x, y) of a Hilbert distance.
        /// </summary>
        private void m_KeyToXY(ulong ulKey, out int x, out int y)
        {
            x = 0;
            y = 0;
            ulong t = ulKey;
            for (int s = 1; s < m_iN; s *= 2)
            {
                int rx = (int)(1 & (t / 2));
                int ry = (int)(1 & (t ^ (ulong)rx));
                m_Rotate(s, ref x, ref y, rx, ry);
                x += s * rx;
                y += s * ry;
                t /= 4;
            }
        }

        private static void m_Rotate(int n, ref int x, ref int y, int rx, int ry)
        {
            if (ry == 0)
            {
                if (rx == 1)
                {
                    x = n - 1 - x;
                    y = n - 1 - y;
                }
                int t = x;
                x = y;
                y = t;
            }
        }

        /// <summary>
        /// Key ranges (inclusive) covering the cells x0..x1, y0..y1. Aligned squares of the grid
        /// are whole key ranges along the curve, so the grid is split level by level; when the
        /// split would give too many pieces, squares that only partly overlap are taken whole.
        /// Ranges are then joined, closing the smallest gaps first, down to iMaxRanges.
        /// </summary>
        private ulong[][] m_CoverCells(int x0, int y0, int x1, int y1, int iMaxRanges)
        {
            iMaxRanges = Math.Max(1, iMaxRanges);
            int iBudget = iMaxRanges * 8;

            List<ulong[]> lstRanges = new List<ulong[]>();
            // Partly covered squares: x, y, size.
            List<int[]> lstPartial = new List<int[]>();
            lstPartial.Add(new int[] { 0, 0, m_iN });

            while (lstPartial.Count > 0)
            {
                List<int[]> lstNext = new List<int[]>();
                int iSize = lstPartial[0][2] / 2;
                foreach (int[] square in lstPartial)
                {
                    for (int iQuad = 0; iQuad < 4; iQuad++)
                    {
                        int sx = square[0] + ((iQuad & 1) != 0 ? iSize : 0);
                        int sy = square[1] + ((iQuad & 2) != 0 ? iSize : 0);
                        int ex = sx + iSize - 1;
                        int ey = sy + iSize - 1;
                        if (ex < x0 || sx > x1 || ey < y0 || sy > y1)
                            continue;
                        if (sx >= x0 && ex <= x1 && sy >= y0 && ey <= y1)
                            lstRanges.Add(m_SquareRange(sx, sy, iSize));
                        else
                            lstNext.Add(new int[] { sx, sy, iSize });
                    }
                }

                if (lstRanges.Count + lstNext.Count > iBudget)
                {
                    foreach (int[] square in lstNext)
                        lstRanges.Add(m_SquareRange(square[0], square[1], square[2]));
                    lstNext.Clear();
                }
                lstPartial = lstNext;
            }

            lstRanges.Sort(delegate(ulong[] a, ulong[] b) { return a[0].CompareTo(b[0]); });

            // Join touching ranges.
            List<ulong[]> lstJoined = new List<ulong[]>();
            foreach (ulong[] range in lstRanges)
            {
                if (lstJoined.Count > 0 && lstJoined[lstJoined.Count - 1][1] + 1 >= range[0])
                    lstJoined[lstJoined.Count - 1][1] = Math.Max(lstJoined[lstJoined.Count - 1][1], range[1]);
                else
                    lstJoined.Add(new ulong[] { range[0], range[1] });
            }

            if (lstJoined.Count > iMaxRanges)
            {
                // Close the smallest gaps: the gap after range i is closed by joining i and i+1.
                int[] arrGapIndex = new int[lstJoined.Count - 1];
                ulong[] arrGap = new ulong[lstJoined.Count - 1];
                for (int i = 0; i < arrGap.Length; i++)
                {
                    arrGapIndex[i] = i;
                    arrGap[i] = lstJoined[i + 1][0] - lstJoined[i][1];
                }
                Array.Sort(arrGap, arrGapIndex);
                bool[] arrClose = new bool[arrGap.Length];
                for (int i = 0; i < lstJoined.Count - iMaxRanges; i++)
                    arrClose[arrGapIndex[i]] = true;

                List<ulong[]> lstReduced = new List<ulong[]>();
                lstReduced.Add(lstJoined[0]);
                for (int i = 1; i < lstJoined.Count; i++)
                {
                    if (arrClose[i - 1])
                        lstReduced[lstReduced.Count - 1][1] = lstJoined[i][1];
                    else
                        lstReduced.Add(lstJoined[i]);
                }
                lstJoined = lstReduced;
            }

            return lstJoined.ToArray();
        }

        /// <summary>
        /// The key range of the aligned square of iSize cells at (x, y).
        /// </summary>
        private ulong[] m_SquareRange(int x, int y, int iSize)
        {
            ulong ulCells = (ulong)iSize * (ulong)iSize;
            ulong ulStart = m_XYToKey(x, y) / ulCells * ulCells;
            return new ulong[] { ulStart, ulStart + ulCells - 1 };
        }
    }
}
