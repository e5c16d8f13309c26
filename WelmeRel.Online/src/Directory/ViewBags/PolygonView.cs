/*
 * Maps a geofence Polygon to a list of PositionView vertices, tagged with the polygon geofence
 * type name. It writes them into the geofence dictionary as a "vertices" list of lat/lng
 * dictionaries.
 */
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Serialization;
using Privitix.Web;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Directory.ViewBags
{
    public class PolygonView : ShapeView
    {
        public PolygonView()
        {
        }

        /// <summary>
        /// When the polygon has no vertex collection, Vertices stays null instead of becoming an
        /// empty list.
        /// </summary>
        public PolygonView(Polygon polygon)
        {
            if (polygon.Vertices != null)
            {
                Vertices = new List<PositionView>();
                foreach (Position pos in polygon.Vertices)
                {
                    Vertices.Add(new PositionView(pos));
                }
            }
        }

        public List<PositionView> Vertices { get; set; }
		
		/// <summary>
		/// Vertices must be non-null here; the vertex order is kept in the output list.
		/// </summary>
		public override void FillDictionary(Dictionary<string, object> dic)
        {
            List<Dictionary<string, object>> vertices = new List<Dictionary<string, object>>();
            foreach(PositionView pos in Vertices)
            {
                vertices.Add(pos.ToDictionary());
            }

            dic["vertices"] = vertices;
        }
        
        public override string GetShapeType()
        {
            return "WelmeRel.Online.Geofence.PolygonGeofence";
        }
    }
}
