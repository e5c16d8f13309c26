/*
 * Base for the geofence shape views: each subtype writes its geometry into a shared dictionary and
 * names its geofence type. New picks the subtype from the runtime type of a Shape, and the
 * XmlInclude attributes let XmlSerializer handle all three subtypes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Privitix.Web;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Directory.ViewBags
{
    [XmlInclude(typeof(PolygonView))]
    [XmlInclude(typeof(CircleView))]
    [XmlInclude(typeof(RouteView))]
    public abstract class ShapeView : ViewBag
    {
        public abstract void FillDictionary(Dictionary<string, object> dic);
        public abstract string GetShapeType();

        /// <summary>
        /// Checks Circle, then Polygon, then Route; any other shape, including null, throws
        /// ArgumentException.
        /// </summary>
        public static ShapeView New(Shape shape) 
        {
            if(shape is Circle)
                return new CircleView(shape as Circle);
            else if(shape is Polygon)
                return new PolygonView(shape as Polygon);
            else if(shape is Route)
                return new RouteView(shape as Route);
            else
                throw new ArgumentException("invalid shape type", "shape");
        }
    }
}
