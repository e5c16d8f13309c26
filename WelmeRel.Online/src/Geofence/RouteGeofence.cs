/*
 * Defines a geofence shaped as a corridor: a list of vertices plus a radius in metres, both stored
 * through the route DAO. The DAO is set in the constructor, and Vertices and Radius read from it
 * and write to it. Shape builds a Route from the current values. Input arrives either as a
 * dictionary (PopulateProperties) or as template XML (ImportObjectDataXML), and both assign
 * through the validating setters. ExportObjectDataXML writes the same fields back out in the
 * layout that import reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Privitix.DAO;
using Privitix.Geo;
using Privitix.Serialization;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Geofence.DAO;
using System.Data.Common;
using Privitix.Templating;

namespace WelmeRel.Online.Geofence
{
    [Serialize]
    public class RouteGeofence : Geofence
    {
        public RouteGeofence() : base()
        {
            // The DAO has to be in place before any property is used, because Vertices and Radius
            // both go through the DAO property, which casts BaseDAO.
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetRouteGeofenceWriterDAO());
        }
        
        [Serialize]
        public Position[] Vertices
        {
            get
            {
                return this.DAO.Vertices;
            }
            set
            {
                // Two vertices give one segment, the minimum for a corridor.
                if (value.Length < 2)
                    throw new GeofenceException("A valid route must have at least 2 vertices");

                this.DAO.Vertices = value;
            }
        }

        [Serialize]
        public double Radius
        {
            get
            {
                return this.DAO.Radius;
            }
            set
            {
                // Zero is allowed and gives a corridor that is only the line itself.
                if(value < 0)
                    throw new GeofenceException("Radius cannot be smaller than 0.");

                this.DAO.Radius = value;
            }
        }

        #region Geofence Overrides

        public override Shape Shape
        {
            get
            {
                // Each access builds a new Route, which recomputes the radius-expanded bounding
                // box from the vertices and radius held at that moment.
                return new Route(Vertices, Radius);
            }
        }

        protected override void PopulateProperties(IDictionary dictionary)
        {
            foreach (DictionaryEntry xEntry in dictionary)
            {
                List<Position> verticeList;
                // Keys are matched exactly as written after ToString, and any key other than
                // "vertices" or "radius" is ignored.
                switch (xEntry.Key.ToString())
                {
                    case "vertices":
                        verticeList = new List<Position>();
                        double lat = 0d;
                        double lng = 0d;
                        // Same vertex format as polygons. lat and lng carry over from the previous
                        // vertex when one is missing.
                        foreach (IDictionary xVertice in (IList)xEntry.Value)
                        {
                            foreach (DictionaryEntry xEntry2 in xVertice)
                            {
                                switch (xEntry2.Key.ToString())
                                {
                                    case "lat":
                                        lat = Double.Parse(xEntry2.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                                        break;
                                    case "lng":
                                        lng = Double.Parse(xEntry2.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                                        break;
                                }
                            }
                            // Position takes longitude first, then latitude, and no altitude is
                            // given here.
                            verticeList.Add(new Position(lng, lat));
                        }
                        // A list with fewer than 2 vertices throws here, so any dictionary entries
                        // after it are not processed.
                        Vertices = verticeList.ToArray();
                        break;
                    case "radius":
                        // Accepts a comma or a dot as the decimal separator.
                        Radius = Double.Parse(xEntry.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        #endregion

        protected RouteGeofenceDAOSQL DAO
        {
            // The cast throws if the DAO set on the base is not a RouteGeofenceDAOSQL.
            get { return (RouteGeofenceDAOSQL)this.BaseDAO; }
        }

        #region XML Import and Export

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // Radius is written as a plain value on the geofence node, before the Vertices
            // element, and import reads it back from that same node.
            writer.WriteValue("Radius", Radius);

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

            foreach (TemplateXmlNode xVertexNode in node.SelectNodes("ggs:Vertices/ggs:Vertex"))
            {
                double dblLatitude = xVertexNode.ReadValue<double>("Latitude");
                double dblLongitude = xVertexNode.ReadValue<double>("Longitude");
                double dblAltitude = xVertexNode.ReadValue<double>("Altitude");
                // Unlike PopulateProperties, template import keeps the altitude of each vertex.
                xVertexList.Add(new Position(dblLongitude, dblLatitude, dblAltitude));
            }
            Vertices = xVertexList.ToArray();
            // Vertices are assigned before Radius, so a bad vertex list throws first.
            Radius = node.ReadValue<double>("Radius");
        }

        #endregion
    }
}
