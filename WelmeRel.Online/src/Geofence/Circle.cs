/*
 * Circular shape built from a center and a radius. Containment compares the distance from the
 * center with the radius. The bounding box is computed once in the constructor, from the center
 * moved by the radius toward four compass directions.
 */
using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Online.Geofence
{
    [Serialize]
    public class Circle: Shape
    {
        Position m_center;
        double m_dblRadius;
        BoundingBox m_box;

        public Circle(Position center, double radius)
        {
            m_center = center;
            m_dblRadius = radius;
            m_box = new BoundingBox(m_center.Move(radius, 90).Longitude, //East
                                    m_center.Move(radius, 270).Longitude, //West
                                    m_center.Move(radius, 180).Latitude, //South
                                    m_center.Move(radius, 0).Latitude); //North
        }

        [Serialize]
        public Position Center { get { return m_center; } }

        [Serialize]
        public double Radius { get { return m_dblRadius; } }

        /// <summary>
        /// Check if positon falls inside of shape
        /// </summary>
        public override bool IsInisde(Position pos)
        {
            // The comparison is inclusive, so a position exactly one radius from the center counts
            // as inside.
            return pos.Distance(m_center) <= m_dblRadius;
        }

        public override BoundingBox BoundingBox
        {
            get
            {
                return m_box;
            }
        }
    }
}
