using System;
using Privitix.Serialization;
using Privitix.Geo;

namespace WelmeRel.Online.Geofence
{
    [Serialize]
    public class Route:Shape
    {
        Position[] m_Vertices;
        BoundingBox m_box;
        double m_radius;

        /// <summary>
        /// The bounding box covers every vertex, then grows by the radius in metres at each corner.
        /// This lets a point that is near, but outside, the vertices still pass a box test.
        /// </summary>
        public Route(Position[] vertices, double dblRadius)
        {
            m_Vertices = vertices;
            m_radius = dblRadius;
            foreach (Position xPos in m_Vertices)
            {
                // An empty vertex array leaves m_box null, and the corner expansion below then
                // fails.
                if (m_box == null)
                    m_box = new BoundingBox(xPos.Longitude, xPos.Longitude, xPos.Latitude, xPos.Latitude);
                else
                    m_box = m_box.Expand(xPos.Longitude, xPos.Latitude);
            }

            // Moving east then north from the NE corner pushes the box out by the radius in both
            // directions. Moves take metres and a bearing in degrees.
            Position posMaxMax = new Position(m_box.MaxX, m_box.MaxY).Move(dblRadius, 90).Move(dblRadius, 0);
            Position posMinMax = new Position(m_box.MinX, m_box.MaxY).Move(dblRadius, 270).Move(dblRadius, 0);
            Position posMinMin = new Position(m_box.MinX, m_box.MinY).Move(dblRadius, 270).Move(dblRadius, 180);
            Position posMaxMin = new Position(m_box.MaxX, m_box.MinY).Move(dblRadius, 90).Move(dblRadius, 180);

            m_box = m_box.Expand(posMaxMax.Longitude, posMaxMax.Latitude);
            m_box = m_box.Expand(posMinMax.Longitude, posMinMax.Latitude);
            m_box = m_box.Expand(posMinMin.Longitude, posMinMin.Latitude);
            m_box = m_box.Expand(posMaxMin.Longitude, posMaxMin.Latitude);
        }

        /// <summary>
        /// Check if positon falls inside of shape
        /// </summary>
        public override bool IsInisde(Position position)
        {
            // A point counts as inside when it is within Radius metres of any segment, so the
            // corridor has rounded ends.
            double dbl = GetDistanceToPolyMtrs(position);
            if (dbl > this.Radius)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the minimum distance in meters to some point p in 
        ///  this polygon. Will return 0 if the point is inside
        /// </summary>
        public double GetDistanceToPolyMtrs(Position point)
        {
            return GetDistanceToPolyMtrs(point, false);
        }

        /// <summary>
        /// Returns the minimum distance in meters to some point p in 
        ///  this polygon. Will return 0 if the point is inside.

        /// </summary>
        /// <param name="bExhaustiveSearch">Will try to find the shortest distance even if the a distance below the shape radius already was found.</param>
        public double GetDistanceToPolyMtrs(Position point, bool bExhaustiveSearch)
        {
            // Roughly metres per degree of latitude, used only for the cheap pre-filter. For
            // example, a Radius of 1105.7 m gives 0.01°.
            double degreeLengthMts = 110570;
            double minDistToUsePoly = Radius / degreeLengthMts;
            // Longitude degrees shrink with latitude, so the widest latitude in the box gives the
            // most generous longitude threshold.
            double highestLat = Math.Abs(m_box.MaxY) > Math.Abs(m_box.MinY) ? Math.Abs(m_box.MaxY) : Math.Abs(m_box.MinY);
            double minDistToUseLon = Math.Abs(Radius / (Math.Cos(highestLat * (Math.PI / 180)) * degreeLengthMts));

            // Iterate over all segments to find closest segment and distance
            double dblMinDistance = double.MaxValue;
            GeoPosition posGeo = new GeoPosition(point);
            // A single-vertex route has no segments and returns double.MaxValue, which always
            // counts as outside.
            for (int n = 0; n < m_Vertices.Length - 1; ++n)
            {
                Position posA = m_Vertices[n];
                Position posB = m_Vertices[n + 1];

                //Create boundingbox for line segment.
                BoundingBox boxLineSegment = new BoundingBox(posA.Longitude, posB.Longitude, posA.Latitude, posB.Latitude);

                //Check if Geostamp falls outside of linesegment's boundingbox + radius
                bool bFallsOutside = !boxLineSegment.IsInside(point.Longitude, point.Latitude);
                // The point lies outside the segment's own box; the segment is skipped only when
                // the point is far from both ends in latitude or in longitude.
                if (bFallsOutside) //Possible snitch, can skip this segment.
                {
                    double latToA = Math.Abs(posA.Latitude - point.Latitude);
                    double latToB = Math.Abs(posB.Latitude - point.Latitude);
                    double lonToA = Math.Abs(posA.Longitude - point.Longitude);
                    double lonToB = Math.Abs(posB.Longitude - point.Longitude);

                    // The threshold is the larger of the radius in degrees and the segment's own
                    // span, so long segments are not pruned too eagerly.
                    double maxLatToUse = Math.Max(minDistToUsePoly, Math.Abs(posA.Latitude - posB.Latitude));
                    double maxLonToUse = Math.Max(minDistToUseLon, Math.Abs(posA.Longitude - posB.Longitude));

                    bool bFallsOutsideLine = (latToA > maxLatToUse && latToB > maxLatToUse) || (lonToA > maxLonToUse && lonToB > maxLonToUse);

                    if(bFallsOutsideLine) //Snitch, go to next point.
                        continue; //go to next segment, this segment wont be the shortest route.
                }

                //Convert points into [geoPos]
                GeoPosition posGeoA = new GeoPosition(posA);
                GeoPosition posGeoB = new GeoPosition(posB);

                //Check shortest distance between Geostamp and the linesegment
                double dblDistToSegment = posGeo.distanceToLineSegMtrs(posGeoA, posGeoB);

                if (dblDistToSegment < dblMinDistance)
                {
                    dblMinDistance = dblDistToSegment;
                    // Without an exhaustive search, the first segment within the radius ends the
                    // scan. The result is then good enough for IsInisde, but may not be the true
                    // minimum.
                    if(!bExhaustiveSearch && dblMinDistance <= this.Radius)
                        return dblMinDistance; //found a shortest distance
                }
            }
            return dblMinDistance;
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

        [Serialize]
        public double Radius { get { return m_radius; } }

        /// <summary>
        /// Class used to calculate the shortest possible distance
        /// between a geoposition and a linesegment.
        /// </summary>
        private class GeoPosition
        {
            private double m_x;
            private double m_y;
            private double m_z;

            public GeoPosition()
            { 
            
            }

            public GeoPosition(Position position)
            {
                double longitude = position.Longitude * Math.PI / 180;
                // Geodetic latitude is converted to geocentric before being placed on the unit
                // sphere.
                double latitude = m_geocentricLatitude(position.Latitude * Math.PI / 180);
                double cos_latitude = Math.Cos(latitude);
                m_x = cos_latitude * Math.Cos(longitude);
                m_y = cos_latitude * Math.Sin(longitude);
                m_z = Math.Sin(latitude);
            }

            // ellipsoidal Earth projected to a spherical Earth
            private double m_geocentricLatitude(double geographicLatitude)
            {
                // According to WGS-84
                double dblFlattening = 1 / 298.257223563;
                double minorToMajorRatio = (1 - dblFlattening) * (1 - dblFlattening);
                return Math.Atan(Math.Tan(geographicLatitude) * minorToMajorRatio);
            }

            private GeoPosition m_getIntersection(GeoPosition geo1, GeoPosition geo2, GeoPosition geo3, GeoPosition geo4)
            {
                GeoPosition pole_1_2 = geo1.crossNormalize(geo2);//SegA 
                GeoPosition pole_3_4 = geo3.crossNormalize(geo4);
                GeoPosition intersection = pole_1_2.crossNormalize(pole_3_4);
                return intersection;
            }

            private double m_RadiansToMeters(double rad)
            {
                // Multiplies an angle by the WGS-84 equatorial radius in metres.
                return rad * 6378137;
            }

            #region vector operations
            //dot product == cos(angle)
            private double dot(GeoPosition b)
            {
                return m_x * b.m_x + m_y * b.m_y + m_z * b.m_z;
            }

            //length == sin(angle)
            private double crossLength(GeoPosition b)
            {
                double wx = m_y * b.m_z - m_z * b.m_y; // W = THIS x B
                double wy = m_z * b.m_x - m_x * b.m_z;
                double wz = m_x * b.m_y - m_y * b.m_x;
                return Math.Sqrt(wx * wx + wy * wy + wz * wz);
            }

            private GeoPosition scale(double s)
            {
                GeoPosition pos = new GeoPosition();
                pos.m_x = this.m_x * s;
                pos.m_y = this.m_y * s;
                pos.m_z = this.m_z * s;
                return pos;
            }

            // cross product. Vectorial (perpendicular) product of two vectors
            private GeoPosition crossNormalize(GeoPosition b)
            {
                double wx = m_y * b.m_z - m_z * b.m_y; // W = THIS x B
                double wy = m_z * b.m_x - m_x * b.m_z;
                double wz = m_x * b.m_y - m_y * b.m_x;
                // Parallel or identical inputs give a zero norm and NaN components.
                double normal = Math.Sqrt(wx * wx + wy * wy + wz * wz);   // Normalize
                GeoPosition pos = new GeoPosition();
                pos.m_x = wx / normal;
                pos.m_y = wy / normal;
                pos.m_z = wz / normal;
                return pos;
            }

            private GeoPosition antipode()
            {
                return scale(-1);
            }

            // return angle in radians
            private double distance(GeoPosition v2)
            {
                // Using atan2 of sine and cosine stays accurate for both tiny and near-180°
                // angles, where acos alone loses precision.
                return Math.Atan2(v2.crossLength(this), v2.dot(this));
            }
            #endregion

            public double distanceToLineSegMtrs(GeoPosition geo1, GeoPosition geo2)
            {//seg - segment distance to closest Geostamp
                // point_12 is the pole of the segment's great circle. The great circle through
                // this point and that pole crosses the segment's circle at the nearest foot.
                GeoPosition point_12 = geo1.crossNormalize(geo2);
                GeoPosition closestP = m_getIntersection(geo1, geo2, this, point_12);

                double distance1 = geo1.distance(geo2);  //segment distance
                double distance2 = geo1.distance(closestP);
                double distance3 = geo2.distance(closestP);

                // The foot lies on the segment only if neither endpoint is farther from it than
                // the segment length. Otherwise the antipodal foot is tried, and then the nearer
                // endpoint.
                if (distance1 >= distance2 && distance1 >= distance3)
                    return m_RadiansToMeters(distance(closestP)); //distance to line in radians 
                else
                {
                    closestP = closestP.antipode();
                    distance2 = geo1.distance(closestP);
                    distance3 = geo2.distance(closestP);
                    if (distance1 >= distance2 && distance1 >= distance3)
                        return m_RadiansToMeters(distance(closestP));//distance to line in radians 
                    else
                        return m_RadiansToMeters(Math.Min(geo1.distance(this), geo2.distance(this)));
                }
            }
        }
    }
}
