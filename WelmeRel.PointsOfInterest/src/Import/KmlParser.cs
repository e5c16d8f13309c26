/*
 * Reads KML placemarks into point-of-interest records. Each Placemark with point coordinates
 * becomes one record carrying its name, description, id attribute and ExtendedData values.
 * Placemarks without usable coordinates are logged and skipped. m_GetValue turns a missing node
 * into an empty string, so absent elements reach the checks as empty values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using NLog;

namespace WelmeRel.PointsOfInterest.Import
{
	public class KmlParser : IPointOfInterestParser
	{
		private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger(); 
		public List<PointOfInterestBag> Parse(Stream stream)
		{
			List<PointOfInterestBag> lstResult = new List<PointOfInterestBag>();

			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources that the document references are not fetched
			// while loading.
			doc.XmlResolver = null;
			doc.Load(stream);

			XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
			// Binding the prefix to the root element's own namespace lets the XPath queries match
			// whatever namespace the file declares.
			mgr.AddNamespace("kml", doc.DocumentElement.NamespaceURI);

			int i = 0;

			foreach(XmlNode node in doc.DocumentElement.SelectNodes("//kml:Placemark", mgr))
			{
				// The counter also counts skipped placemarks, so error messages number placemarks
				// in document order starting at 1.
				i++;

				string strCoords = m_GetValue(node.SelectSingleNode("kml:Point/kml:coordinates", mgr));
				// KML writes longitude first, so "10.75,59.91,0" gives longitude 10.75 and
				// latitude 59.91. A missing element splits into one empty part, and the placemark
				// is skipped.
				string[] strCoordsArr = strCoords.Split(new char[] { ',' });

                if (strCoordsArr.Length >= 2)
                {
                    double dblLat = 0;
                    double dblLon = 0;

                    if (!double.TryParse(strCoordsArr[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblLat))
                    {
                        throw new Exception(string.Format("KML: Invalid data. Placemark #{0}. \"{1}\" is not a valid latitude.", i, strCoordsArr[1]));
                    }

                    if (!double.TryParse(strCoordsArr[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblLon))
                    {
                        throw new Exception(string.Format("KML: Invalid data. Placemark #{0}. \"{1}\" is not a valid longitude.", i, strCoordsArr[0]));
                    }

                    string strName = m_GetValue(node.SelectSingleNode("kml:name", mgr));

                    XmlNodeList lstCustomFields = node.SelectNodes("kml:ExtendedData/kml:Data", mgr);
                    Dictionary<string, string> customFields = new Dictionary<string, string>();
                    foreach (XmlNode cfNode in lstCustomFields)
                    {
                        // The label defaults to a single space and ends up as the value of the
                        // element's last attribute. InnerText joins all descendant text, including
                        // a displayName and a value. A repeated label makes Add throw.
                        string label = " ";
                        string value = cfNode.InnerText;

                        XmlAttributeCollection cfAttributes = cfNode.Attributes;
                        foreach (XmlAttribute cfAttribute in cfAttributes)
                        {
                            label = cfAttribute.Value;
                        }

                        customFields.Add(label, value);
                    }



                    if (string.IsNullOrEmpty(strName))
                    {
                        throw new Exception(string.Format("KML: Invalid name. Placemark #{0}.", i));
                    }

                    string strDescription = m_GetValue(node.SelectSingleNode("kml:description", mgr));
                    // Without an id attribute the custom ID is empty, so the record gets a fresh
                    // GUID and always imports as a new location.
                    string strCustomID = node.Attributes["id"] != null ? node.Attributes["id"].Value : string.Empty;

                    lstResult.Add(new PointOfInterestBag(dblLat, dblLon, strName, strDescription, strCustomID, null, customFields));
                }
                else
                {
                    m_nlog.Info("Skipping placemark, no point or coordinates set. This is either an invalid placemark or an unsupported type (polygon etc).");
                }
			}

			// Only a document with no Placemark elements fails here. If every placemark was
			// skipped, an empty list is returned.
			if(i == 0)
			{
				throw new Exception(string.Format("KML: Invalid format."));
			}

			return lstResult;
		}

		private string m_GetValue(XmlNode node)
		{
			string strResult = string.Empty;

			if(node != null)
			{
				strResult = node.InnerText;
			}

			return strResult;
		}
	}
}
