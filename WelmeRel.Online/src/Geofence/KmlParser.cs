/*
 * Reads a KML document, or a zip archive whose first entry is KML, and turns each polygon
 * placemark into an unsaved GeofenceBag with ID and application ID set to -1. Parse binds the
 * prefix "kml" to the root element's namespace, takes the document's first name and description,
 * and then walks every Placemark. Placemarks without a Polygon are skipped; MultiGeometry
 * placemarks yield one bag per polygon, and others yield one. m_parsePolygonVertices turns the
 * outer ring's coordinate text into positions. A failure in one polygon is logged and that polygon
 * is dropped while the rest still import.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;

using Privitix.Geo;

using WelmeRel.Online.Directory;

using Ionic.Zip;
using NLog;

namespace WelmeRel.Online.Geofence
{
    /// <summary>
    /// Parse a google KML file.
    /// 
    /// Currently we only read polygons from paths, because I haven't 
    /// seen a google geofence KML file containing anything else.
    /// </summary>
    public class KmlParser
    {
        Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///  Parse polygons from Google Earth geofence KML.
        /// </summary>
        /// <param name="poly">The Polygon node in an XmlDocument to parse</param>
        /// <param name="nsmgr">XML namespace manager</param>
        /// <returns></returns>
        private List<Position> m_parsePolygonVertices(XmlNode poly, XmlNamespaceManager nsmgr)
        {
            // Reached with null when a placemark has no usable Polygon node; the exception is
            // caught and logged by Parse.
            if (poly == null || poly.Name != "Polygon")
            {
                throw new Exception("KML: invalid polygon placemark.");
            }

            // Check for inner boundary
            if (poly.SelectSingleNode("kml:innerBoundaryIs", nsmgr) != null)
            {
                // Holes are only warned about; the polygon is built from its outer ring alone.
                m_nlog.Warn("'innerBoundaryIs' (holes) in geofence polygons not supported.");
            }

            List<Position> vertices = new List<Position>();

            // Only the first outer ring's coordinates are read.
            XmlNode outerBoundaryIsNode = poly.SelectSingleNode("kml:outerBoundaryIs/kml:LinearRing/kml:coordinates", nsmgr);
            if (outerBoundaryIsNode == null)
            {
                throw new Exception("KML: No coordinates found in polygon placemark.");
            }
            
            // Tuples are separated by runs of whitespace, so "10.5,59.9,0 10.6,59.9" splits into
            // two tuples. Empty coordinate text leaves one empty tuple, which fails the longitude
            // parse below.
            String vertStr = m_GetValue(outerBoundaryIsNode).Trim();
            Regex re = new Regex("\\s+");
            string[] coordTuples = re.Split(vertStr);

            foreach(string coordTupleString in coordTuples)
            {
                // Each tuple is lon,lat with an optional altitude. A tuple without a comma throws
                // IndexOutOfRangeException at the latitude index, which Parse also catches.
                string[] strangers = coordTupleString.Split(',');
                string strLon = strangers[0];

                double dLon = 0;
                // The invariant culture makes "59.9" parse the same whatever the machine's locale.
                if (Double.TryParse(strLon, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLon) == false)
                {
                    throw new Exception(String.Format("KML: Invalid data. '{0}' not a valid longitude.", strLon));
                }

                string strLat = strangers[1];
                double dLat = 0;
                if (Double.TryParse(strLat, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dLat) == false)
                {
                    throw new Exception(String.Format("KML: Invalid data. '{0}' not a valid latitude.", strLat));
                }

                //Altitude (optional)
                if (strangers.Length == 3)
                {
                    // Altitude is used only when there are exactly three parts; a tuple with four
                    // or more parts is stored with longitude and latitude only.
                    string strAlt = strangers[2];
                    double dAlt = 0;
                    if (Double.TryParse(strAlt, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dAlt) == false)
                    {
                        throw new Exception(String.Format("KML: Invalid data. '{0}' not a valid altitude.", strAlt));
                    }
                    // Position takes longitude first, matching KML's coordinate order.
                    vertices.Add(new Position(dLon, dLat, dAlt));
                }
                else
                {
                    vertices.Add(new Position(dLon, dLat));
                }
            }
            m_nlog.Debug("geofence polygon has {0} vertices", vertices.Count);

            return vertices;
        }

        public struct KmlDocument
        {
            public string Name;
            public string Description;
            public IList<GeofenceBag> Geofences;
        }

        /// <summary>
        /// The stream must be seekable, because zip detection reads from it and the code then seeks
        /// back to the start.
        /// </summary>
        public KmlDocument Parse(System.IO.Stream stream)
        {
            List<GeofenceBag> geoBags = new List<GeofenceBag>();

            if (ZipFile.IsZipFile(stream, false) == true)
            {
                // Rewinds after IsZipFile has read from the stream, so ZipFile.Read starts at the
                // beginning.
                stream.Seek(0, SeekOrigin.Begin);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                using (ZipFile file = ZipFile.Read(stream))
                {
                    // Only read the first file, google doesn't allow kml with multiple files
                    foreach (ZipEntry entry in file)
                    {
                        // The first entry is extracted into memory and replaces the input stream
                        // for XML loading; the loop breaks after that one entry.
                        entry.Extract(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        stream = ms;
                        break;
                    }
                }
            }

            XmlDocument kml = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // during Load.
            kml.XmlResolver = null;
            kml.Load(stream);
            
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(kml.NameTable);
            // The prefix follows whatever namespace the root element declares, so the XPath
            // queries match KML files of different namespace versions.
            nsmgr.AddNamespace("kml", kml.DocumentElement.NamespaceURI);

            // "//kml:name" takes the first name anywhere in the document, which is a placemark's
            // name when the document itself has none.
            string name = m_GetValue(kml.DocumentElement.SelectSingleNode("//kml:name", nsmgr));
            m_nlog.Info("Importing Geofence polygons from KML document: {0}", name);
            
            string desc = m_GetValue(kml.DocumentElement.SelectSingleNode("//kml:description", nsmgr));
            m_nlog.Info("KML description: {0}", desc);
            
            XmlNodeList placemarksNodes = kml.DocumentElement.SelectNodes("//kml:Placemark", nsmgr);
            m_nlog.Debug("Start parsing {0} placemarks", placemarksNodes.Count);

            foreach (XmlNode placeMark in placemarksNodes)
            {
                // Check if we have a polygon placemark
                bool isPoly = placeMark.SelectSingleNode("kml:Polygon | kml:MultiGeometry/kml:Polygon", nsmgr) != null;
                if (isPoly == false)
                {
                    continue;
                }

                // Get name, such as "Mordor"
                string plչmarkName = m_GetValue(placeMark.SelectSingleNode("kml:name", nsmgr));
                // An empty or missing name falls back to a "Name" entry in ExtendedData.
                if (plչmarkName.Trim() == "")
                {
                    // Get name inside ExtendedData, for example such as "Name":"Mordor"
                    plչmarkName = m_GetValue(placeMark.SelectSingleNode("kml:ExtendedData/kml:Data[@name='Name']/kml:value", nsmgr));
                }

                // Get description, often empty since we parse from geofence KML
                string plչmarkDesc = m_GetValue(placeMark.SelectSingleNode("kml:description", nsmgr));

                // The placemark's id attribute becomes the bag's custom ID, or an empty string
                // when the attribute is absent.
                string customID = placeMark.Attributes["id"] != null ? placeMark.Attributes["id"].Value : String.Empty;

                // When MultiGeometry polygons exist, a Polygon placed directly under the same
                // placemark is ignored. All bags from one placemark share its name, description
                // and custom ID.
                XmlNodeList polyNodes = placeMark.SelectNodes("kml:MultiGeometry/kml:Polygon", nsmgr);
                if (polyNodes != null && polyNodes.Count > 0)
                {
                    int polyCount = 0;
                    foreach (XmlNode polygon in polyNodes)
                    {
                        try
                        {
                            List<Position> polyVertices = m_parsePolygonVertices(polygon, nsmgr);
                            Shape shape = new Polygon(polyVertices.ToArray());

                            // The -1 values mark the bag as not yet stored; null tags become an
                            // empty array in the constructor.
                            GeofenceBag gfb = new GeofenceBag(
                                -1,
                                -1,
                                plչmarkName,
                                plչmarkDesc,
                                shape.BoundingBox,
                                DateTime.Now,
                                shape,
                                null, // tags
                                true, // allowedInGeocoding
                                customID);
                            geoBags.Add(gfb);
                            polyCount++;
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException("Failed to construct polygon geofence. Probably malformed in-data", ex);
                        }
                    }
                }
                else
                {
                    // Fetch polygon node
                    XmlNode polygonNode = placeMark.SelectSingleNode("kml:Polygon", nsmgr);
                    
                    try
                    {
                        // polygonNode is non-null here because the placemark passed the Polygon
                        // check and has no MultiGeometry polygons.
                        List<Position> polyVertices = m_parsePolygonVertices(polygonNode, nsmgr);
                        Shape shape = new Polygon(polyVertices.ToArray());

                        GeofenceBag gfb = new GeofenceBag(
                            -1,
                            -1,
                            plչmarkName,
                            plչmarkDesc,
                            shape.BoundingBox,
                            DateTime.Now,
                            shape,
                            null, // tags
                            true, // allowedInGeocoding
                            customID);
                        geoBags.Add(gfb);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException("Failed to construct polygon geofence. Probably malformed in-data", ex);
                    }
                }
            }
            // Counts bags, not placemarks: one MultiGeometry placemark with three polygons adds
            // three.
            m_nlog.Info("Parsed {0} polygon geofences from KML file.", geoBags.Count);



            return new KmlDocument
            {
                Name = name,
                Description = desc,
                Geofences = geoBags
            };
        }

        /// <summary>
        /// Returns the Xml node inner text value or empty string if node is null;
        /// Can be VS templated...
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private String m_GetValue(XmlNode node)
        {
            string value = String.Empty;
            if (node != null)
            {
                // InnerText concatenates the text of all descendant nodes.
                value = node.InnerText;
            }
            return value;
        }
    }
}
