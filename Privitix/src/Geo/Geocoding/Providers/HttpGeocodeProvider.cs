/*
 * Geocodes queries and reverse geocodes positions by sending GET requests to the provider's Url
 * and reading XML replies. Both operations build their URL from the inherited Url plus an op
 * parameter, then stream the response into an XmlReader that m_ParseLocation walks, filling a
 * LocationBuilder until the closing Location element. Geocode collects every Location element of
 * one reply through m_ParseLocationList, while ReverseGeocode sends one request per position and
 * keeps at most one Location from each. Geocode lets network and parse errors reach its caller;
 * ReverseGeocode catches them, logs them and returns the default result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;

using Privitix.Web;
using Privitix.Geo.Index;
using Privitix.Reflection;

using NLog;

namespace Privitix.Geo.Geocoding.Providers
{
    /// <summary>
    /// Represents a geocode provider used to geocode positions using
    /// the LKE 2.0 HTTP API.
    /// </summary>
    [Loadable(Description = "HTTP Geocoder")]
    public class HttpGeocodeProvider : GeocoderProvider
    {
        /// <summary>
        /// Shared by all instances; used for the request-URL info logs and for errors caught during
        /// reverse geocoding.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Make a geocode request.
        /// </summary>
        public override GeocodeResult Geocode(string strQuery)
        {
            GeocodeResult lResult = default(GeocodeResult);

            List<Location> lLocations = new List<Location>();
            // For the query "Main St 1" the URL becomes the provider Url followed by
            // "?op=Geocode&Query=Main+St+1", because HttpUtility.UrlEncode turns spaces into '+'.
            string lRequestUrl = m_MakeGeocodeRequest(strQuery);
            m_nlog.Info("ReverseGeocode {0}", lRequestUrl);

            HttpWebRequest lHttpRequest = (HttpWebRequest)WebRequest.Create(lRequestUrl);
            lHttpRequest.Method = "GET";
            // The response and stream are disposed after parsing; web errors are not caught, so
            // they reach the caller.
            using (HttpWebResponse lHttpResponse = (HttpWebResponse)lHttpRequest.GetResponse())
            using (Stream lResponseStream = lHttpResponse.GetResponseStream())
            {
                // With XmlResolver set to null, the reader does not fetch external DTDs or
                // entities that the reply refers to.
                XmlReader lResponseReader = new XmlTextReader(lResponseStream) { XmlResolver = null };

                List<Location> lResultEntries = m_ParseLocationList(lResponseReader);
                // The status is fixed to "OK", so a reply with no Location elements still yields
                // an OK result with an empty list.
                lResult = new GeocodeResult(lResultEntries, Name, strQuery, "OK");
            }

            return lResult;
        }

        /// <summary>
        /// Create a geocode request.
        /// </summary>
        private string m_MakeGeocodeRequest(string strQuery)
        {
            StringBuilder lRequestUrl = new StringBuilder();
            lRequestUrl.Append(m_GetUrl());
            // "?op=" is appended directly, so the configured Url must not already carry a query
            // string.
            lRequestUrl.Append("?op=Geocode");
            lRequestUrl.Append("&Query=");
            lRequestUrl.Append(System.Web.HttpUtility.UrlEncode(strQuery));

            return lRequestUrl.ToString();
        }

        /// <summary>
        /// Parse response from lke 2.0 geocoder.
        /// </summary>
        private List<Location> m_ParseLocationList(XmlReader xmlReader)
        {
            List<Location> lResult = new List<Location>();

            // The current node is tested before the first Read, so parsing starts wherever the
            // reader stands; m_ParseLocation advances the reader to the Location end tag, and the
            // following Read moves past it to look for the next Location.
            do
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.LocalName == "LocationList")
                    {
                    }
                    else if (xmlReader.LocalName == "Location")
                    {
                        // Passing null makes the position come from the Longitude, Latitude and
                        // Altitude elements of the reply.
                        Location lLocation = m_ParseLocation(xmlReader, null);
                        if (lLocation != null)
                            lResult.Add(lLocation);
                    }
                }
            } while (xmlReader.Read());

            return lResult;
        }

        /// <summary>
        /// Perfomr a reverse geocode.
        /// </summary>
        public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
        {
            ReverseGeocodeResult lResult = default(ReverseGeocodeResult);

            try
            {
                List<Location> lLocations = new List<Location>();

                // Positions are requested one after another; an exception on any of them abandons
                // the whole batch, including locations already parsed.
                foreach (Position pos in lstPositions)
                {
                    string lRequestUrl = m_MakeReverseGeocodeRequest(pos);
                    m_nlog.Info("ReverseGeocode {0}", lRequestUrl);

                    HttpWebRequest lHttpRequest = (HttpWebRequest)WebRequest.Create(lRequestUrl);
                    lHttpRequest.Method = "GET";
                    using (HttpWebResponse lHttpResponse = (HttpWebResponse)lHttpRequest.GetResponse())
                    using (Stream lResponseStream = lHttpResponse.GetResponseStream())
                    {
                        XmlReader lResponseReader = new XmlTextReader(lResponseStream) { XmlResolver = null };

                        // The requested position is passed in, so the returned Location keeps it,
                        // and coordinates in the reply are parsed but not used.
                        Location lLocation = m_ParseLocation(lResponseReader, pos);
                        if (lLocation != null)
                            lLocations.Add(lLocation);
                    }
                }

                // The count given is the number of requested positions, which exceeds
                // lLocations.Count whenever a reply held no Location element.
                lResult = new ReverseGeocodeResult(lLocations, lstPositions.Count, Name, "OK");
            }
            catch (Exception ex)
            {
                // The exception type is the log message; the method then returns
                // default(ReverseGeocodeResult).
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }

            return lResult;
        }

        /// <summary>
        /// Reads from the current node to the end tag of the first Location, copying the text of
        /// each known element into the builder and passing over any other element. Coordinates are
        /// parsed with the invariant culture, so "12.5" reads the same under any thread culture,
        /// and text that is not a number throws FormatException. Returns null when no Location
        /// start tag was seen, for example in an empty reply.
        /// </summary>
        private Location m_ParseLocation(XmlReader xmlReader, Position pos)
        {
            LocationBuilder lBuilder = new LocationBuilder();
            bool lFound = false;
            double lLongitude = 0;
            double lLatitude = 0;
            double lAltitude = 0;

            do
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.LocalName == "Location")
                    {
                        lFound = true;
                    }
                    else if (xmlReader.LocalName == "Address")
                    {
                        lBuilder.Address = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "AdministrativeAreaName")
                    {
                        lBuilder.AdministrativeAreaName = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "CityName")
                    {
                        lBuilder.CityName = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "CountryName")
                    {
                        lBuilder.CountryName = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "PostalCodeNumber")
                    {
                        lBuilder.PostalCodeNumber = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "StreetBox")
                    {
                        lBuilder.StreetBox = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "StreetName")
                    {
                        lBuilder.StreetName = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "StreetNumber")
                    {
                        lBuilder.StreetNumber = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "SubAdministrativeAreaName")
                    {
                        lBuilder.SubAdministrativeAreaName = xmlReader.ReadString();
                    }
                    else if (xmlReader.LocalName == "Longitude")
                    {
                        lLongitude = double.Parse(xmlReader.ReadString(), System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                    else if (xmlReader.LocalName == "Latitude")
                    {
                        lLatitude = double.Parse(xmlReader.ReadString(), System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                    else if (xmlReader.LocalName == "Altitude")
                    {
                        lAltitude = double.Parse(xmlReader.ReadString(), System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    if (xmlReader.LocalName == "Location")
                        break;
                }
            } while (xmlReader.Read());


            // Position takes longitude first; a coordinate element missing from the reply leaves
            // that value at 0.
            if (pos == null)
                pos = new Position(lLongitude, lLatitude, lAltitude);

            lBuilder.Position = pos;

            return (lFound) ? lBuilder.ToLocation() : null;
        }

        private string m_MakeReverseGeocodeRequest(
            Position pos)
        {
            StringBuilder lRequestUrl = new StringBuilder();
            lRequestUrl.Append(m_GetUrl());
            lRequestUrl.Append("?op=ReverseGeocode");
            lRequestUrl.Append("&longitude=");
            // Longitude is sent before latitude, each formatted by the NMEA sentence builder
            // rather than by ToString.
            lRequestUrl.Append(Nmea.SentenceBuilder.BuildNmeaDouble(pos.Longitude, 0, 5));
            lRequestUrl.Append("&latitude=");
            lRequestUrl.Append(Nmea.SentenceBuilder.BuildNmeaDouble(pos.Latitude, 0, 5));

            return lRequestUrl.ToString();
        }

        #region IGeocodeProvider Members

        /// <summary>
        /// Gets the name of the geocode provider.
        /// </summary>
        public override string Name
        {
            get
            {
                // Matches the description given in the Loadable attribute.
                return "HTTP Geocoder";
            }
        }

        /// <summary>
        /// Returns Url of HTTP provider.
        /// </summary>
        private string m_GetUrl()
        {
            return this.Url;
        }

        #endregion
    }
}
