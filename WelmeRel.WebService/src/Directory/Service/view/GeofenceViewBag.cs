/*
 * Turns a geofence view into a flat string-keyed dictionary. GeofenceViewBag writes the shape's
 * type string, the name and the tags, then lets its shape add its own keys. CircleView adds a
 * radius and a nested center dictionary. RouteView adds an ordered list of vertex dictionaries and
 * a radius.
 */
namespace WelmeRel.Directory.Service.view
{
    using System.Collections.Generic;
    using Privitix.Web;

    public class GeofenceViewBag : ViewBag
    {
        int _id;
        string _name;
        ShapeView _shape;
        int[] _tags;

        public int ID
        {
            get
            { return _id; }
            set
            { _id = value; }
        }

        public string Name
        {
            get
            { return _name; }
            set
            { _name = value; }
        }

        public ShapeView Shape
        {
            get
            { return _shape; }
            set
            { _shape = value; }
        }

        public int[] Tags
        {
            get
            { return _tags; }
            set
            { _tags = value; }
        }

        /// <summary>
        /// ID is not written. Shape must be set, because both its type string and its keys are
        /// read. FillDictionary runs last, so a shape key named "type", "name" or "tags" would
        /// overwrite the value set here.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["type"] = Shape.GetShapeType();
            dic["name"] = Name;
            dic["tags"] = Tags;
            Shape.FillDictionary(dic);
            return dic;
        }
    }

    public class CircleView : ShapeView
    {
        PositionView _center;
        double _radius;

        public PositionView Center
        {
            get
            { return _center; }
            set
            { _center = value; }
        }

        public double Radius
        {
            get
            { return _radius; }
            set
            { _radius = value; }
        }

        public override void FillDictionary(Dictionary<string, object> dic)
        {
            dic["radius"] = Radius;
            // Center must be set. It is stored as its own nested dictionary rather than as the
            // PositionView object.
            dic["center"] = Center.ToDictionary();
        }

        public override string GetShapeType()
        {
            return "WelmeRel.Online.Geofence.CircularGeofence";
        }
    }

    public class RouteView : ShapeView
    {
        List<PositionView> _vertices;
        double _radius;

        public List<PositionView> Vertices
        {
            get
            { return _vertices; }
            set
            { _vertices = value; }
        }

        public double Radius
        {
            get
            { return _radius; }
            set
            { _radius = value; }
        }

        public override void FillDictionary(Dictionary<string, object> dic)
        {
            List<Dictionary<string, object>> diclist = new List<Dictionary<string, object>>();

            // Vertices must be set. The list keeps the vertex order, and an empty list yields an
            // empty "vertices" entry.
            foreach (PositionView pos in Vertices)
            {
                diclist.Add(pos.ToDictionary());
            }

            dic["vertices"] = diclist;
            dic["radius"] = Radius;
        }

        public override string GetShapeType()
        {
            // ToDictionary stores this string under "type" to tell route shapes apart from
            // circles.
            return "WelmeRel.Online.Geofence.RouteGeofence";
        }
    }
}
