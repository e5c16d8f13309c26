using System;
using Privitix.Serialization;

namespace Privitix.Geo
{
    /// <summary>
    /// An axis-aligned box over longitude (X), latitude (Y) and altitude (Z) with a UTC time
    /// range. Instances do not change: Expand returns a new box. The constructors sort each
    /// min/max pair, so corners may be given in any order (e.g. east before west).
    /// </summary>
    public class BoundingBox
    {
        private readonly double m_dblMinX;
        private readonly double m_dblMaxX;
        private readonly double m_dblMinY;
        private readonly double m_dblMaxY;
        private readonly double m_dblMinZ;
        private readonly double m_dblMaxZ;
        private readonly DateTime m_dtMinTime;
        private readonly DateTime m_dtMaxTime;

        /// <summary>
        /// A box without altitude and with an open time range (DateTime.MinValue to MaxValue).
        /// </summary>
        public BoundingBox(double dblMinX, double dblMaxX, double dblMinY, double dblMaxY)
            : this(dblMinX, dblMaxX, dblMinY, dblMaxY, 0, 0, 0, 0, DateTime.MinValue, DateTime.MaxValue)
        {
        }

        /// <summary>
        /// The seventh and eighth arguments (a measure range that callers always pass as 0) are
        /// not kept.
        /// </summary>
        public BoundingBox(double dblMinX, double dblMaxX, double dblMinY, double dblMaxY, double dblMinZ, double dblMaxZ,
            double dblMinM, double dblMaxM, DateTime dtMinTime, DateTime dtMaxTime)
        {
            m_dblMinX = Math.Min(dblMinX, dblMaxX);
            m_dblMaxX = Math.Max(dblMinX, dblMaxX);
            m_dblMinY = Math.Min(dblMinY, dblMaxY);
            m_dblMaxY = Math.Max(dblMinY, dblMaxY);
            m_dblMinZ = Math.Min(dblMinZ, dblMaxZ);
            m_dblMaxZ = Math.Max(dblMinZ, dblMaxZ);
            m_dtMinTime = dtMinTime <= dtMaxTime ? dtMinTime : dtMaxTime;
            m_dtMaxTime = dtMinTime <= dtMaxTime ? dtMaxTime : dtMinTime;
        }

        /// <summary>
        /// A point box at the position (with its altitude) and the time.
        /// </summary>
        public BoundingBox(Position position, DateTime dtTime)
            : this(position.Longitude, position.Longitude, position.Latitude, position.Latitude,
                position.Altitude, position.Altitude, 0, 0, dtTime, dtTime)
        {
        }

        /// <summary>
        /// A point box at the track point. The position of an invalid point (or a missing one) is
        /// not taken: the box then has zero coordinates, so IsEmpty is true, and only the time.
        /// </summary>
        public BoundingBox(TrackPoint tp)
            : this(tp.Valid && tp.Position != null ? tp.Position : new Position(), tp.UTC)
        {
        }

        [Serialize]
        public double MinX
        {
            get { return m_dblMinX; }
        }

        [Serialize]
        public double MaxX
        {
            get { return m_dblMaxX; }
        }

        [Serialize]
        public double MinY
        {
            get { return m_dblMinY; }
        }

        [Serialize]
        public double MaxY
        {
            get { return m_dblMaxY; }
        }

        [Serialize]
        public double MinZ
        {
            get { return m_dblMinZ; }
        }

        [Serialize]
        public double MaxZ
        {
            get { return m_dblMaxZ; }
        }

        [Serialize]
        public DateTime MinTime
        {
            get { return m_dtMinTime; }
        }

        [Serialize]
        public DateTime MaxTime
        {
            get { return m_dtMaxTime; }
        }

        /// <summary>
        /// The middle of the box, altitude included.
        /// </summary>
        public Position Center
        {
            get { return new Position((m_dblMinX + m_dblMaxX) / 2, (m_dblMinY + m_dblMaxY) / 2, (m_dblMinZ + m_dblMaxZ) / 2); }
        }

        /// <summary>
        /// True while no position has been taken in: all longitude and latitude bounds are 0. The
        /// time range is not looked at.
        /// </summary>
        public bool IsEmpty()
        {
            return m_dblMinX == 0 && m_dblMaxX == 0 && m_dblMinY == 0 && m_dblMaxY == 0;
        }

        /// <summary>
        /// True when the box holds a position (not IsEmpty) and lies within -180..180 longitude
        /// and -90..90 latitude.
        /// </summary>
        public bool ValidBox
        {
            get { return !IsEmpty() && m_dblMinX >= -180.0 && m_dblMaxX <= 180.0 && m_dblMinY >= -90.0 && m_dblMaxY <= 90.0; }
        }

        /// <summary>
        /// Inclusive test of a longitude (x) and latitude (y) against the box.
        /// </summary>
        public bool IsInside(double dblX, double dblY)
        {
            return dblX >= m_dblMinX && dblX <= m_dblMaxX && dblY >= m_dblMinY && dblY <= m_dblMaxY;
        }

        /// <summary>
        /// The box grown to take in the longitude and latitude; altitude and time are kept.
        /// </summary>
        public BoundingBox Expand(double dblX, double dblY)
        {
            return new BoundingBox(Math.Min(m_dblMinX, dblX), Math.Max(m_dblMaxX, dblX),
                Math.Min(m_dblMinY, dblY), Math.Max(m_dblMaxY, dblY),
                m_dblMinZ, m_dblMaxZ, 0, 0, m_dtMinTime, m_dtMaxTime);
        }

        /// <summary>
        /// The box grown to take in the position (altitude included) and the time.
        /// </summary>
        public BoundingBox Expand(Position position, DateTime dtTime)
        {
            return new BoundingBox(Math.Min(m_dblMinX, position.Longitude), Math.Max(m_dblMaxX, position.Longitude),
                Math.Min(m_dblMinY, position.Latitude), Math.Max(m_dblMaxY, position.Latitude),
                Math.Min(m_dblMinZ, position.Altitude), Math.Max(m_dblMaxZ, position.Altitude), 0, 0,
                dtTime < m_dtMinTime ? dtTime : m_dtMinTime, dtTime > m_dtMaxTime ? dtTime : m_dtMaxTime);
        }

        /// <summary>
        /// The box grown to take in the track point. Only the time of an invalid point (or one
        /// without position) is taken.
        /// </summary>
        public BoundingBox Expand(TrackPoint tp)
        {
            if (tp.Valid && tp.Position != null)
            {
                return Expand(tp.Position, tp.UTC);
            }
            return new BoundingBox(m_dblMinX, m_dblMaxX, m_dblMinY, m_dblMaxY, m_dblMinZ, m_dblMaxZ, 0, 0,
                tp.UTC < m_dtMinTime ? tp.UTC : m_dtMinTime, tp.UTC > m_dtMaxTime ? tp.UTC : m_dtMaxTime);
        }
    }
}
