/*
 * Polygon geofence business object whose vertices are stored through a PolygonGeofenceDAOSQL set
 * in the constructor. Dictionary input, XML import and direct assignment all pass through the
 * Vertices setter. That setter rejects fewer than four vertices, self-intersecting outlines and
 * more than the configured maximum before writing to the DAO. A static routine removes an
 * application's polygon geofences that have no geofence_polygon row.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Geo;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Geofence.Security;
using WelmeRel.Online.Geofence.DAO;
using System.Data.Common;
using Privitix.Templating;


namespace WelmeRel.Online.Geofence
{
    [Serialize]
    public class PolygonGeofence : Geofence
    {
        private static readonly int S_DEFAULT_MAX_VERTICES = 3500;
        /// <summary>
        /// Zero means the limit is not yet loaded, and the cached value is shared by the whole
        /// type; a stored setting of 0 leaves it at zero, so the setting is read again on every
        /// access.
        /// </summary>
        private static int S_MAX_VERTICES = 0;
        /// <summary>
        /// Minimal 2D vector with x as longitude and y as latitude; every operation returns a new
        /// instance and leaves its inputs unchanged.
        /// </summary>
        private class Vec2
        {
            public double x;
            public double y;
            public Vec2(double x, double y)
            {
                this.x = x;
                this.y = y;
            }
            public static Vec2 sub(Vec2 a, Vec2 b)
            {
                Vec2 v = new Vec2(a.x, a.y);
                v.x -= b.x;
                v.y -= b.y;
                return v;
            }
            public static Vec2 ortho(Vec2 a)
            {
                // Rotates by 90 degrees clockwise, e.g. (1,0) becomes (0,-1); dotting the result
                // with another vector gives their 2D cross product up to sign, which is zero for
                // parallel vectors.
                return new Vec2(a.y, -a.x);
            }

            public static double dot(Vec2 u, Vec2 v)
            {
                return u.x * v.x + u.y * v.y;
            }

            public static Vec2 add(Vec2 a, Vec2 b)
            {
                Vec2 v = new Vec2(a.x, a.y);
                v.x += b.x;
                v.y += b.y;
                return v;
            }
            public static Vec2 scale(double s, Vec2 v)
            {
                return new Vec2(s * v.x, s * v.y);
            }
        }

        private struct Segment
        {
            public Vec2 u;
            public Vec2 v;
            public Segment(Vec2 u, Vec2 v)
            {
                this.u = u;
                this.v = v;
            }
        }

        public PolygonGeofence() : base()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetPolygonGeofenceWriterDAO());
        }

        protected int MaxVerticesAllowed
        {
            get
            {
                if (S_MAX_VERTICES == 0)
                {
                    object o = SettingsManager.GetSiteSettings().GetValue("GeofenceMaxVertices");
                    // The unboxing cast needs the setting to be a boxed int; any other stored type
                    // throws InvalidCastException.
                    S_MAX_VERTICES = (o != null) ? (int)o : S_DEFAULT_MAX_VERTICES;
                }
                return S_MAX_VERTICES;
            }
        }

        [Serialize]
        public Position[] Vertices
        {
            get
            {
                return DAO.Vertices;
            }
            set
            {
                // The count is checked first, so the self-intersection scan only sees four or more
                // points. That quadratic scan runs before the maximum-count check, so an oversized
                // array is scanned in full before it is rejected.
                if (value.Length <= 3)
                    throw new GeofenceException("A valid polygon must have at least 4 vertices");
                if (IsPolygonSelfIntersecting(value))
                    throw new ArgumentException("Complex (self-intersecting) polygons are not supported", GeofenceException.PredefinedLangKeys.EX_GEOFENCEEXCEPTION_POLYGON_SELFINTERSECTING);

                if (value.Length > MaxVerticesAllowed)
                    throw new ArgumentException(String.Format("Number of vertices ({0}) exceeds maximum value of {1}", value.Length, MaxVerticesAllowed));

                // Reached only when all checks pass, so a rejected array leaves the stored
                // vertices unchanged.
                DAO.Vertices = value;
            }
        }

        #region Geofence Overrides

        public override Shape Shape
        {
            get
            {
                return new Polygon(Vertices);
            }
        }

        protected override void PopulateProperties(IDictionary dictionary)
        {
            foreach (DictionaryEntry xEntry in dictionary)
            {
                switch (xEntry.Key.ToString())
                {
                    case "vertices":
                        List<Position> verticeList = new List<Position>();
                        // lat and lng are declared outside the vertex loop, so a vertex missing
                        // one key reuses the previous vertex's value, or 0 for the first vertex.
                        double lat = 0d;
                        double lng = 0d;
                        foreach (IDictionary xVertice in (IList)xEntry.Value)
                        {
                            foreach (DictionaryEntry xEntry2 in xVertice)
                            {
                                switch (xEntry2.Key.ToString())
                                {
                                    case "lat":
                                        // Replacing commas lets a decimal comma parse, e.g.
                                        // "59,33" becomes 59.33 under the invariant culture.
                                        lat = Double.Parse(xEntry2.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                                        break;
                                    case "lng":
                                        lng = Double.Parse(xEntry2.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                                        break;
                                }
                            }
                            verticeList.Add(new Position(lng, lat));
                        }
                        // Assigning through the setter applies its validation, so an invalid list
                        // throws out of this method.
                        Vertices = verticeList.ToArray();
                        break;
                }
            }
        }

        #endregion

        protected PolygonGeofenceDAOSQL DAO
        {
            get { return (PolygonGeofenceDAOSQL)this.BaseDAO; }
        }

        private bool IsPolygonSelfIntersecting(Position[] points)
        {
            int i = 0;
            int n = points.Length;
            // Each edge i→i+1 is compared with every later non-adjacent edge j→j+1, and the modulo
            // makes j = n-1 the closing edge back to vertex 0. For n = 4 the pairs are 0-1/2-3,
            // 0-1/3-0 and 1-2/3-0, which gives (n-1)(n-2)/2 tests.
            while (i < n - 1)
            {
                Segment s1 = new Segment(new Vec2(points[i].Longitude, points[i].Latitude), 
                    new Vec2(points[i + 1].Longitude, points[i + 1].Latitude));

                int j = i + 2;
                while (j < n)
                {
                    Segment s2 = new Segment(new Vec2(points[j].Longitude, points[j].Latitude), 
                        new Vec2(points[(j + 1) % n].Longitude, points[(j + 1) % n].Latitude));

                    if (LineSegmentIntersection(s1, s2) != null)
                        return true; // hit
                    j++;
                }
                i++;
            }

            return false;
        }

        /// <returns>null if no intersection occurs</returns>
        private Vec2 LineSegmentIntersection(Segment segmentA, Segment segmentB)
        {
            Vec2 a = segmentA.u;
            Vec2 b = segmentA.v;
            Vec2 uv = Vec2.sub(b, a);
            Vec2 c = segmentB.u;
            Vec2 d = segmentB.v;
            Vec2 st = Vec2.sub(d, c);
            Vec2 stOrtho = Vec2.ortho(uv);
            double px = 0;
            double px_denom = Vec2.dot(stOrtho, st);
            // Parallel or collinear segments give a zero denominator, so px stays 0, fails the
            // strict range check, and the segments are reported as not intersecting.
            if (px_denom != 0)
            {
                px = Vec2.dot(stOrtho, Vec2.sub(a, c)) / px_denom;
            }
            if (!(0 < px && px < 1))
                return null;

            Vec2 uvOrtho = Vec2.ortho(st);
            double py = 0;
            double py_denom = Vec2.dot(uvOrtho, uv);
            if (py_denom != 0)
            {
                py = Vec2.dot(uvOrtho, Vec2.sub(c, a)) / py_denom;
            }

            if (!(0 < py && py < 1))
                return null;
            // Example: A from (0,0) to (2,2) and B from (0,2) to (2,0) give px = 4/8 = 0.5 and py
            // = -4/-8 = 0.5, so the point is (0,0) + 0.5·(2,2) = (1,1).
            return Vec2.add(a, Vec2.scale(py, uv));
        }

        #region XML Import and Export

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            writer.WriteStartElement("Vertices");
            foreach (Position xVertex in Vertices)
            {
                writer.WriteStartElement("Vertex");
                writer.WriteValue("Latitude", xVertex.Latitude);
                writer.WriteValue("Longitude", xVertex.Longitude);
                writer.WriteValue("Altitude", xVertex.Altitude);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            List<Position> xVertexList = new List<Position>();

            // Nodes are matched with the ggs prefix, and the list is assigned through the setter,
            // so an import with fewer than four vertices or a self-intersecting outline throws.
            foreach (TemplateXmlNode xVertexNode in node.SelectNodes("ggs:Vertices/ggs:Vertex"))
            {
                double dblLatitude = xVertexNode.ReadValue<double>("Latitude");
                double dblLongitude = xVertexNode.ReadValue<double>("Longitude");
                double dblAltitude = xVertexNode.ReadValue<double>("Altitude");
                xVertexList.Add(new Position(dblLongitude, dblLatitude, dblAltitude));
            }
            Vertices = xVertexList.ToArray();
        }

        #endregion

        #region Static methods

        public static void RemoveCorruptedGeofences(int iApplicationID)
        {
            // All removals share one transaction, and Commit is reached only if every geofence is
            // checked and removed without an exception.
            using (AutoTransaction xTransaction = new AutoTransaction())
            {
                GeofenceCollection geofences = new GeofenceCollection();
                foreach (Geofence geofence in geofences.GetByApplication(iApplicationID))
                {
                    if (geofence is PolygonGeofence)
                    {
                        PolygonGeofence polyGeofence = geofence as PolygonGeofence;
                        int iPolygons = Convert.ToInt32(new PolygonGeofenceDAOSQL().ExecuteScalar("SELECT COUNT(*) FROM geofence_polygon WHERE geofence_id = " + polyGeofence.ID));
                        if (iPolygons == 0)
                        {//Call on wrong geofence... all polygons have been deleted
                            polyGeofence.Remove();
                            polyGeofence.Update();
                        }
                    }
                }
                xTransaction.Commit();
            }
        }
        #endregion
    }
}
