/*
 * Holds a ground speed with its unit factor and a heading, and supplies speed-unit factors plus a
 * helper for the shortest angle between two headings. The speed is stored as given, and the factor
 * divides it back to meters per second on every read. GroundSpeed, equality, hashing, ToString and
 * WriteXml therefore all work in m/s, and GroundSpeedWithUnit multiplies that value by a target
 * factor. XML support is output only; reading throws.
 */
using System;
using System.Xml.Serialization;                                                                                  
using System.Xml;
using System.Xml.Schema;
using Privitix.Serialization;
using NLog;

namespace Privitix.Geo
{
    public class SpeedUnits
    {
        public SpeedUnits() { }
        /// <summary>
        /// Each factor converts meters per second into the named unit by multiplication: 10 m/s is
        /// 36 kph, about 22.37 mph and about 19.44 knots.
        /// </summary>
        public static readonly double Knots = 1.943844492; // m/2 / knots = m/s * X	
        public static readonly double Kph = 3.6; // m/2 / kph = m/s * X			
        public static readonly double Mph = 2.236936292; // m/2 / mph = m/s * X			
        public static readonly double MetersPerSecond = 1;
    }

    [SerializeAttribute(Name = "vel")]
    public class Velocity : IXmlSerializable {
        #region Statics

        #region HeadingDiff
        /// <summary>
        /// Calculates the smallest difference between two headings [0.0-360.0 degrees],
        /// but returns a number between zero and 180.
        /// </summary>
        /// <returns>The difference between the two headings.</returns>
        public static double HeadingDiff(double dblHeadingOne, double dblHeadingTwo)
        {
            
            // Takes the absolute difference first, so 350 and 10 give 340. Only differences above
            // 360 are wrapped, so 730 becomes 10, and exactly 360 stays until the fold below turns
            // it into 0. Anything above 180 becomes 360 minus itself, so 340 becomes 20 and the
            // result lies between 0 and 180.
            double dblDiff = dblHeadingOne - dblHeadingTwo;
            if (dblDiff < 0)
                dblDiff = -dblDiff;

            // If they were way off...
            if (dblDiff < 0 || dblDiff > 360)
            {
                int iWrapDivs = (int)(dblDiff / 360.0);
                dblDiff -= iWrapDivs * 360.0;
            }

            // If they differ by more than a half revolution we take the inverse, since
            // we just want the shortest rotational distance
            if (dblDiff > 180)
            {
                dblDiff = 360 - dblDiff;
            }


            return dblDiff;
        }
        #endregion HeadingDiff

        #endregion Statics

        #region Private members
        double m_dblGroundSpeed = 0;
        /// <summary>
        /// Holds the SpeedUnits factor in which m_dblGroundSpeed was given; 1 means m/s.
        /// </summary>
        double m_dblUint = 0;
        double m_dblHeading = 0;
        #endregion Private members

        #region Construction
        public Velocity()
        {
            m_dblUint = 1; // Default to meters per second
        }

        public Velocity(double dblGroundSpeed, double dblHeading)
        {
            m_dblGroundSpeed = dblGroundSpeed;
            m_dblHeading = dblHeading;
            m_dblUint = 1; // Default to meters per second
        }

        public Velocity(double dblGroundSpeed, double dblHeading, double dblUnit):this(dblGroundSpeed, dblHeading)
        {
            m_dblUint = dblUnit;
        }
        #endregion Construction

        #region Attributes

        [SerializeAttribute(Name="speed", numDecimals=2)]
        public double GroundSpeed {
            private set { m_dblGroundSpeed = value; }
            get {
                // Converts the stored speed back to m/s: a velocity built as (36, heading,
                // SpeedUnits.Kph) returns 36 / 3.6 = 10. A factor of 0 gives infinity or NaN
                // rather than an exception.
                return m_dblGroundSpeed / m_dblUint;
            }
        }

        public double GroundSpeedWithUnit(double dblUnit) {
            // Converts through m/s into the target unit, so 10 m/s with SpeedUnits.Knots gives
            // about 19.44.
            return m_dblGroundSpeed / m_dblUint * dblUnit;
        }

        [SerializeAttribute(Name="heading", numDecimals=1)]
        public double Heading {
            private set { m_dblHeading = value; }
            get { return m_dblHeading; }
        }
        #endregion Attributes

        public override bool Equals(object obj)
        {
            bool bRVal = false;

            if (obj == null)
            {
                // nothing.
            }
            else
            {
                // Requires an exact type match, so a subclass instance never equals a Velocity.
                // Speeds are compared after conversion to m/s, so velocities given in different
                // units match only when the converted doubles are identical.
                if (obj.GetType() == typeof(Velocity))
                {
                    Velocity velOther = (Velocity)obj;
                    bRVal = (this.Heading == velOther.Heading && this.GroundSpeed == velOther.GroundSpeed);
                }
                else
                {
                    // nothing.
                }
            }

            return bRVal;
        }

        public override int GetHashCode()
        {
            return Heading.GetHashCode() ^ (GroundSpeed.GetHashCode() * 397);
        }

        public override string ToString()
        {
            // The speed is rounded to two decimals for display; the heading is printed unrounded.
            return Math.Round(GroundSpeed, 2) + ", " + Heading;
        }

  #region IXmlSerializable members
        public void WriteXml(XmlWriter writer) {
            writer.WriteStartElement("Velocity");

                writer.WriteStartElement("Heading");
                    writer.WriteValue(Heading);
                writer.WriteEndElement();

                writer.WriteStartElement("GroundSpeed");
                    // Written in m/s, not in the unit the velocity was built with.
                    writer.WriteValue(GroundSpeed);
                writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader) {
            throw new Exception("ReadXml is not implemented.");
        }

        public XmlSchema GetSchema() {
            return null;
        }
        #endregion IXmlSerializable members
    }
}
