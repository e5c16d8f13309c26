/*
 * Turns a geofence into a dictionary: it writes the type, name and tags, then lets the Shape add
 * its own geometry keys.
 */
using System;
using System.Collections.Generic;

using Privitix.Web;
using Privitix.Serialization;
using Privitix.Geo;



namespace WelmeRel.Online.Directory.ViewBags
{
    public class GeofenceViewBag : ViewBag
    {
        public GeofenceViewBag()
        {
        }

        public int ID { get; set; }
        public String Name { get; set; }
        public ShapeView Shape { get; set; }
        public int[] Tags { get; set; }

        /// <summary>
        /// Shape must be set. ID is not written into the result, and Tags goes in as the same
        /// array.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["type"] = Shape.GetShapeType();
            result["name"] = Name;
            result["tags"] = Tags;

            Shape.FillDictionary(result);
            return result;
        }
    }
}
