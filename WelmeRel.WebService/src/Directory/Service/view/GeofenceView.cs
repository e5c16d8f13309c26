/*
 * Defines view objects for geofence shapes that turn themselves into plain dictionaries for
 * serialization. A ShapeView subclass writes its geometry into a dictionary the caller supplies
 * and names the server-side shape type. PolygonView does this by converting each PositionView
 * vertex into a lat/lng dictionary.
 */
using System.Collections.Generic;

namespace WelmeRel.Directory.Service.view
{
    public class PositionView
    {
        public PositionView()
        {
        }

        double m_dLongitude;
        public double Longitude
        {
            get
            {
                return this.m_dLongitude;
            }
            set
            {
                this.m_dLongitude = value;
            }
        }

        double m_dLatitude;
        public double Latitude
        {
            get
            {
                return this.m_dLatitude;
            }
            set
            {
                this.m_dLatitude = value;
            }
        }

        /// <summary>
        /// For example, Latitude 59.3 and Longitude 18.1 give {"lat": 59.3, "lng": 18.1}; the keys
        /// are short names, not the property names.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["lat"] = this.Latitude;
            dic["lng"] = this.Longitude;
            return dic;
        }        
    }

    /// <summary>
    /// Base class for geofence shapes
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(PolygonView))]
    [System.Xml.Serialization.XmlInclude(typeof(CircleView))]
    [System.Xml.Serialization.XmlInclude(typeof(RouteView))]
    public abstract class ShapeView : Privitix.Web.ViewBag
    {

        /// <summary>
        /// Implementations add their geometry to the given dictionary rather than returning a new
        /// one, so the caller can keep other entries in it.
        /// </summary>
        public abstract void FillDictionary(Dictionary<string, object> dic);
        public abstract string GetShapeType();
    }

    public class PolygonView : ShapeView
    {
        public PolygonView()
        {
        }

        List<PositionView> m_vertices;

        public List<PositionView> Vertices
        {
            get
            {
                return this.m_vertices;
            }
            set
            {
                this.m_vertices = value;
            }
        }

        public override void FillDictionary(Dictionary<string, object> dic)
        {
            List<Dictionary<string, object>> vs = new List<Dictionary<string,object>>();
            // Vertices must be set before this call, because a null list throws in the foreach.
            // Vertex order is kept: three positions give a list of three lat/lng dictionaries in
            // the same order.
            foreach (PositionView v in this.Vertices)
            {
                vs.Add(v.ToDictionary());
            }
            dic["vertices"] = vs;
        }

        public override string GetShapeType()
        {
            // Returns a fully qualified type name string rather than a short tag.
            return "WelmeRel.Online.Geofence.PolygonGeofence";
        }
    }
}
