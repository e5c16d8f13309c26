using System;
using System.Globalization;
using System.Xml;
using Privitix.Serialization;

namespace Privitix.Geo
{
    /// <summary>
    /// A WGS-84 position: longitude and latitude in decimal degrees (east and north positive) and
    /// the altitude in metres. Distances and moves use a sphere with the mean earth radius.
    /// </summary>
    [SerializeAttribute(Name = "pos")]
    public class Position
    {
        /// <summary>
        /// Mean earth radius in metres.
        /// </summary>
        private const double EarthRadius = 6371008.8;

        double m_dblLongitude = 0;
        double m_dblLatitude = 0;
        double m_dblAltitude = 0;

        /// <summary>
        /// True for a null position, or one whose coordinates are both exactly 0.
        /// </summary>
        public static bool IsNullOrEmpty(Position pos)
        {
            return pos == null || (pos.Latitude == 0 && pos.Longitude == 0);
        }

        public Position()
        {
        }

        public Position(double dblLongitude, double dblLatitude)
        {
            m_dblLongitude = dblLongitude;
            m_dblLatitude = dblLatitude;
        }

        public Position(double dblLongitude, double dblLatitude, double dblAltitude) : this(dblLongitude, dblLatitude)
        {
            m_dblAltitude = dblAltitude;
        }

        /// <summary>
        /// The altitude is given in the unit of a DistanceUnits factor and kept in metres, e.g.
        /// 328.08399 with DistanceUnits.Foot is 100 m.
        /// </summary>
        public Position(double dblLongitude, double dblLatitude, double dblAltitude, double dblUnit) : this(dblLongitude, dblLatitude, dblAltitude / dblUnit)
        {
        }

        [SerializeAttribute(Name = "lng")]
        public double Longitude
        {
            private set { m_dblLongitude = value; }
            get { return m_dblLongitude; }
        }

        [SerializeAttribute(Name = "lat")]
        public double Latitude
        {
            private set { m_dblLatitude = value; }
            get { return m_dblLatitude; }
        }

        [SerializeAttribute(Name = "alt")]
        public double Altitude
        {
            private set { m_dblAltitude = value; }
            get { return m_dblAltitude; }
        }

        /// <summary>
        /// Great-circle (haversine) distance in metres to another position; altitude is ignored.
        /// </summary>
        public double Distance(Position posOther)
        {
            double dblLat1 = ToRadians(Latitude);
            double dblLat2 = ToRadians(posOther.Latitude);
            double dblDLat = dblLat2 - dblLat1;
            double dblDLon = ToRadians(posOther.Longitude - Longitude);

            double dblA = Math.Sin(dblDLat / 2) * Math.Sin(dblDLat / 2) +
                Math.Cos(dblLat1) * Math.Cos(dblLat2) * Math.Sin(dblDLon / 2) * Math.Sin(dblDLon / 2);
            // Rounding can push the value a hair above 1 for antipodal points.
            dblA = Math.Min(1.0, dblA);
            return 2 * EarthRadius * Math.Asin(Math.Sqrt(dblA));
        }

        /// <summary>
        /// Initial great-circle bearing in degrees [0, 360) from this position towards another,
        /// 0 being north and 90 east.
        /// </summary>
        public double Bearing(Position posOther)
        {
            double dblLat1 = ToRadians(Latitude);
            double dblLat2 = ToRadians(posOther.Latitude);
            double dblDLon = ToRadians(posOther.Longitude - Longitude);

            double dblY = Math.Sin(dblDLon) * Math.Cos(dblLat2);
            double dblX = Math.Cos(dblLat1) * Math.Sin(dblLat2) - Math.Sin(dblLat1) * Math.Cos(dblLat2) * Math.Cos(dblDLon);
            double dblBearing = ToDegrees(Math.Atan2(dblY, dblX));
            return (dblBearing + 360.0) % 360.0;
        }

        /// <summary>
        /// The position reached by going dblDistance metres along the great circle with the
        /// given initial bearing in degrees (0 north, 90 east). The altitude is kept.
        /// </summary>
        public Position Move(double dblDistance, double dblBearing)
        {
            double dblDelta = dblDistance / EarthRadius;
            double dblTheta = ToRadians(dblBearing);
            double dblLat1 = ToRadians(Latitude);
            double dblLon1 = ToRadians(Longitude);

            double dblSinLat2 = Math.Sin(dblLat1) * Math.Cos(dblDelta) + Math.Cos(dblLat1) * Math.Sin(dblDelta) * Math.Cos(dblTheta);
            double dblLat2 = Math.Asin(Math.Max(-1.0, Math.Min(1.0, dblSinLat2)));
            double dblLon2 = dblLon1 + Math.Atan2(Math.Sin(dblTheta) * Math.Sin(dblDelta) * Math.Cos(dblLat1),
                Math.Cos(dblDelta) - Math.Sin(dblLat1) * dblSinLat2);

            // Longitude is brought back into [-180, 180).
            double dblLon = (ToDegrees(dblLon2) + 540.0) % 360.0 - 180.0;
            return new Position(dblLon, ToDegrees(dblLat2), Altitude);
        }

        private static double ToRadians(double dblDegrees)
        {
            return dblDegrees * Math.PI / 180.0;
        }

        private static double ToDegrees(double dblRadians)
        {
            return dblRadians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Equal when longitude, latitude and altitude are exactly equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Position posOther = obj as Position;
            return posOther != null && posOther.Longitude == Longitude && posOther.Latitude == Latitude && posOther.Altitude == Altitude;
        }

        public override int GetHashCode()
        {
            return Longitude.GetHashCode() ^ (Latitude.GetHashCode() * 397) ^ Altitude.GetHashCode();
        }

        /// <summary>
        /// "latitude, longitude, altitude" with a dot as decimal separator.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", Latitude, Longitude, Altitude);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Position");

                writer.WriteStartElement("Longitude");
                    writer.WriteValue(Longitude);
                writer.WriteEndElement();

                writer.WriteStartElement("Latitude");
                    writer.WriteValue(Latitude);
                writer.WriteEndElement();

                writer.WriteStartElement("Altitude");
                    writer.WriteValue(Altitude);
                writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
