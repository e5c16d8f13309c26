/*
 * Maps a geofence Circle to a view carrying its centre as a PositionView and its radius. Both are
 * written into the shared geofence dictionary under "center" and "radius".
 */
using System.Xml.Serialization;
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Serialization;
using Privitix.Web;

using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Directory.ViewBags
{
    public class CircleView : ShapeView
    {
        public CircleView(Circle cir)
            : base()
        {
            Center = new PositionView(cir.Center);
            Radius = cir.Radius;
        }

        public CircleView()
        {
        }

        public PositionView Center { get;set;}
        public double Radius { get;set;}

		/// <summary>
		/// Center must be set before this runs; the parameterless constructor leaves it null.
		/// </summary>
		public override void FillDictionary(Dictionary<string, object> dic)
        {
            dic["radius"] = Radius;
            dic["center"] = Center.ToDictionary();
		}
        
        public override string GetShapeType()
        {
            return "WelmeRel.Online.Geofence.CircularGeofence";
        }
    }
}
