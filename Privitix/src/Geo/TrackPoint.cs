/*
 * Represents one timestamped fix made of a Position, an optional Velocity, a UTC time, a validity
 * flag and an ID. The non-default constructors route through SetTrackPoint, which forces the point
 * invalid when the position is missing or sits at the origin, so Valid combines the caller's flag
 * with that check. Equality covers position, velocity, time and validity. Ordering uses time and
 * then ID, so points sort chronologically with ties broken by ID. XML support is output only:
 * WriteXml emits the element and ReadXml throws.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;                                                                                  
using System.Xml;
using System.Xml.Schema;
using Privitix.Serialization;

namespace Privitix.Geo
{
    [SerializeAttribute("trackPoint")]
    public class TrackPoint : IXmlSerializable, IComparable {
        System.DateTime m_utc;
        Position m_position = null;
        Velocity m_velocity = null;
        bool m_bValid = true;
        long m_longID = 0;

        /// <summary>
        /// The ID is assigned after SetTrackPoint; the other constructors leave it at 0.
        /// </summary>
        public TrackPoint(Position position, Velocity velocity, System.DateTime utc, bool bValid, long longID)
        {
            SetTrackPoint(position, velocity, utc, bValid);
            m_longID = longID;
        }

        public TrackPoint(Position position, Velocity velocity, System.DateTime utc, bool bValid) {
            SetTrackPoint(position, velocity, utc, bValid);
        }

        public TrackPoint(Position position, Velocity velocity, System.DateTime utc) : this(position, velocity, utc, true) 
        {
        }

        /// <summary>
        /// Skips SetTrackPoint, so the point has a null Position while Valid stays true from the
        /// field initializer.
        /// </summary>
        public TrackPoint()
        {

        }

        protected void SetTrackPoint(Position position, Velocity velocity, System.DateTime utc, bool bValid) {
            m_position = position;
            m_velocity = velocity;
            m_utc = utc;

            m_bValid = bValid;

            // Applies a tolerance of 0.000001 degrees on each axis. A position at (0.0000005, 0)
            // is marked invalid, while (0.00001, 0) keeps the caller's flag.
            if (m_position == null || (Math.Abs(m_position.Latitude) <= 0.000001 && Math.Abs(m_position.Longitude) <= 0.000001))
                m_bValid = false;
        }

        protected void SetTrackPoint(Position position, Velocity velocity, System.DateTime utc) {
            SetTrackPoint(position, velocity, utc, true);
        }

        /// <summary>
        /// Checks if the supplied TrackPoint is neither empty nor null
        /// </summary>
        /// <returns>Returns true if the TrackPoint is neither empty nor null otherwise false</returns>
        public static bool IsNullOrEmpty(TrackPoint tp)
        {
            // Short-circuits, so tp.Position is read only when tp and its Position both exist. The
            // origin test is exact, unlike SetTrackPoint's tolerance: a point at (0.0000005, 0) is
            // invalid but not empty here.
            return !(tp != null && tp.Position != null) || (tp.Position.Latitude == 0 && tp.Position.Longitude == 0);
        }

        [SerializeAttribute(Name="pos")]
        public Position Position {
            private set { m_position = value; }
            get { return m_position; }
        }


        [SerializeAttribute(Name="vel")]
        public Velocity Velocity {
            private set { m_velocity = value; }
            get { return m_velocity; }
        }

        [SerializeAttribute("utc")]
        public System.DateTime UTC {
            private set { m_utc = value; }
            get { return m_utc; }
        }

        [SerializeAttribute]
        public bool Valid {
            private set { m_bValid = value; }
            get { return m_bValid; }
        }

        public long ID { get { return m_longID; } }

        public override string ToString() {
            return (Valid ? "" : "Invalid ") + "(" + (m_position != null ? m_position.ToString() : "null") + ") (" + (m_velocity != null ? m_velocity.ToString() : "null") + ") (" + m_utc.ToString() + ")";
        }

        // Equals
        public override bool Equals(object obj)
        {
            bool bRVal = false;

            TrackPoint tpOther = obj as TrackPoint;
            if (tpOther != null)
            {
                // Two null positions match; otherwise the other point's Position must be non-null
                // and equal to this one. The ID takes no part in equality.
                bRVal = (tpOther.Position == null && Position == null) || (tpOther.Position != null && tpOther.Position.Equals(Position));
                bRVal = bRVal && ((tpOther.Velocity == null && Velocity == null) || (tpOther.Velocity != null && tpOther.Velocity.Equals(Velocity)));
                bRVal = bRVal && (tpOther.UTC.Equals(UTC) && Valid == tpOther.Valid);
            }

            return bRVal;
        }

        public override int GetHashCode()
        {
            // Uses only UTC and Valid, both of which Equals also compares, so equal points hash
            // alike.
            return m_utc.GetHashCode() ^ m_bValid.GetHashCode();
        }

        #region IXmlSerializable members
        /// <summary>
        /// A null Position or Velocity is left out of the element.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            writer.WriteStartElement("TrackPoint");
                if (Position != null)
                    Position.WriteXml(writer);
                if (Velocity != null)
                    Velocity.WriteXml(writer);

                writer.WriteStartElement("TimeStamp");
                    // The "u" pattern formats the stored value with invariant culture in the
                    // sortable universal layout ending in Z, without converting its time zone.
                    writer.WriteValue(UTC.ToString("u", DateTimeFormatInfo.InvariantInfo));
                writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader) {
            throw new Exception("ReadXml is not implemented.");
        }

        public XmlSchema GetSchema() {
            return null;
        }
        #endregion

        public int CompareTo(object obj)
        {
            // Anything that is not a TrackPoint, null included, makes this return -1. Equal times
            // fall back to ID, so at the same UTC a point with ID 3 orders before one with ID 7.
            int iRVal = -1;
            if (obj is TrackPoint) {
                TrackPoint tpOther = (TrackPoint)obj;
                iRVal = UTC.CompareTo(tpOther.UTC);
                if (iRVal == 0) {
                    iRVal = ID.CompareTo(tpOther.ID);
                }
            }
            return iRVal;
        }
    }
}
