/*
 * Polygon shape over a vertex array. The constructor grows a bounding box from the vertices, and
 * containment is an even-odd ray-crossing test. An empty array leaves the box null and makes
 * containment return false.
 */
using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Online.Geofence
{
    [Serialize]
    public class Polygon:Shape
    {
        Position[] m_Vertices;
        BoundingBox m_box;

        public Polygon(Position[] vertices)
        {
            m_Vertices = vertices;
            foreach (Position xPos in m_Vertices)
            {
                if (m_box == null)
                    m_box = new BoundingBox(xPos.Longitude, xPos.Longitude, xPos.Latitude, xPos.Latitude);
                else
                    m_box = m_box.Expand(xPos.Longitude, xPos.Latitude);
            }
        }

        /// <summary>
        /// Check if positon falls inside of shape
        /// </summary>
        public override bool IsInisde(Position position)
        {
            int i, j;
            bool c = false;
            // j starts at the last vertex and trails i, so the closing edge from the last vertex
            // back to the first is also tested.
            for (i = 0, j = m_Vertices.Length - 1; i < m_Vertices.Length; j = i++)
            {
                // The half-open bounds count a vertex on the position's longitude for one edge
                // only and keep the two longitudes distinct, so the division below never divides
                // by zero.
                if ((((m_Vertices[i].Longitude < position.Longitude) && (m_Vertices[j].Longitude >= position.Longitude)) ||
                    ((m_Vertices[j].Longitude < position.Longitude) && (m_Vertices[i].Longitude >= position.Longitude))))
                {
                    // This is the edge's latitude at the position's longitude; for edge
                    // (0,0)-(2,2) as (lon,lat) and position (1,3) it is 1, which is below 3, so
                    // the parity flips.
                    if (m_Vertices[i].Latitude + (position.Longitude - m_Vertices[i].Longitude) / 
                        (m_Vertices[j].Longitude - m_Vertices[i].Longitude) * 
                        (m_Vertices[j].Latitude - m_Vertices[i].Latitude) < position.Latitude)
                    {
                        c = !c;
                    }
                }
            }
            return c;
        }

        public override BoundingBox BoundingBox
        {
            get
            {
                return m_box;
            }
        }

        [Serialize]
        public Position[] Vertices { get { return m_Vertices; } }
    }
}
