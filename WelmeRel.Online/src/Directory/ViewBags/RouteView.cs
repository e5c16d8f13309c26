/*
 * Maps a geofence Route to its vertex list and radius, under the route geofence type name. It
 * writes both into the geofence dictionary, with the vertices as lat/lng dictionaries in order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Serialization;
using Privitix.Web;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Directory.ViewBags
{
    public class RouteView : ShapeView
    {
        public RouteView()
        {
        }

        /// <summary>
        /// A route without a vertex collection leaves Vertices null, while Radius is still copied.
        /// </summary>
        public RouteView(Route route)
        {
            if (route.Vertices != null)
            {
                Vertices = new List<PositionView>();
                foreach (Position pos in route.Vertices)
                {
                    Vertices.Add(new PositionView(pos));
                }
            }
            Radius = route.Radius;
        }

        public List<PositionView> Vertices { get; set; }
        public double Radius { get; set; }

        /// <summary>
        /// Vertices must be non-null when this runs; the route's radius goes in next to the
        /// vertices.
        /// </summary>
        public override void FillDictionary(Dictionary<string, object> dic)
        {
            List<Dictionary<string, object>> vertices = new List<Dictionary<string, object>>();
            foreach (PositionView pos in Vertices)
            {
                vertices.Add(pos.ToDictionary());
            }

            dic["vertices"] = vertices;
            dic["radius"] = Radius;
        }

        public override string GetShapeType()
        {
            return "WelmeRel.Online.Geofence.RouteGeofence";
        }
    }
}
