/*
 * Geocodes address strings and reverse geocodes positions, either through Google's JSON geocoding
 * API or through a retail service that answers in XML. GoogleUriParser picks between the two from
 * the configured keys, and the keys are read lazily from site settings. Google requests go through
 * m_HttpGetToJsonObject, which retries each request and counts calls that fail every try; after
 * ten such calls in a row the instance disables itself, and Geocode and ReverseGeocode then return
 * empty results. JSON results become locations through m_ToLocationBuilders, m_ToLocationBuilder
 * and m_FillLocationBuilder, while retail XML is parsed inline. A retail response may carry a
 * callback command, which RetailGeocodeUtils carries out by reporting the active user count back
 * to the service. Install and Upgrade register a default geocoder that pairs the cache provider
 * with this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Profiling;
using Jayrock.Json;
 

namespace Privitix.Geo.Geocoding.Providers
{
	/// <summary>
	/// Geocode and reverse geocode using Google geocoder.
	/// </summary>
	[Loadable(Description = "Google geocoder", Installable = true)]
	public class GoogleGeocoderProvider : GeocoderProvider 
	{
		/// <summary>
		/// Each key field caches the value its property getter reads from site settings. An empty
		/// string counts as unset, so a blank setting is looked up again on every access.
		/// </summary>
		private string m_strGMapKey = null;
		private string m_strGMapGeocodingKey = null;
		private string m_strGMapPremierKey = null;
		private string m_strGMapRetailKey = null;

        /// <summary>
        /// Shared by every Google JSON request this instance makes, geocode and reverse geocode
        /// alike.
        /// </summary>
        private int m_iFailCount = 0;
		/// <summary>
		/// When the run of wholly failed requests reaches this count, m_HttpGetToJsonObject
		/// disables the provider and throws.
		/// </summary>
		private int MAX_SEQUENCED_FAILURS = 10;
		/// <summary>
		/// Pause in milliseconds before the second try of a Google request. It is exposed as
		/// RetryDelay, and each call starts again from this value rather than from a delay grown by
		/// an earlier call.
		/// </summary>
		private int RETRY_INTERVAL = 2000;
		/// <summary>
		/// Timeout in milliseconds for Google and retail geocode requests. RetailGeocodeUtils sets
		/// its own 15 seconds separately.
		/// </summary>
		private int HTTP_REQUEST_TIMEOUT = 15000;
		/// <summary>
		/// Once true, Geocode and ReverseGeocode return empty results without a network call. It is
		/// set by the failure limit or through Disabled.
		/// </summary>
		private bool m_bDisabled = false;
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	   
		#region Properties

		/// <summary>
		/// Gets or sets Google API key.
		/// </summary>
		public string GoogleAPIKey
		{
			get 
			{
                // Worked case: the setting is missing, so GetValue gives null, which is stored as
                // "". On the next get IsNullOrEmpty is true again, so the lookup repeats until a
                // non-empty value is found or assigned.
                if(string.IsNullOrEmpty(m_strGMapKey))
                {
                    m_strGMapKey = SettingsManager.GetSiteSettings().GetValue("gmapkey", typeof(string)) as string;
                    if (m_strGMapKey == null)
                        m_strGMapKey = "";
                }
                return m_strGMapKey;
			}
			set { m_strGMapKey = value; }
		}

		/// <summary>
		/// Gets or sets the Google geocoding key.
		/// </summary>
		public string GoogleGeocodingAPIKey
		{
			get 
			{
                // Same lazy lookup as GoogleAPIKey, under the gmapgeocodingkey setting.
                if (string.IsNullOrEmpty(m_strGMapGeocodingKey))
                {
                    m_strGMapGeocodingKey = SettingsManager.GetSiteSettings().GetValue("gmapgeocodingkey", typeof(string)) as string;
                    if (m_strGMapGeocodingKey == null)
                        m_strGMapGeocodingKey = "";
                }
                return m_strGMapGeocodingKey;
			}
            set 
            {
                m_strGMapGeocodingKey = value; 
            }
		}

		/// <summary>
		/// Gets or sets the Google Maps API for Business key.
		/// </summary>
		public string GoogleAPIPremierKey
		{
			get 
			{
                // Same lazy lookup as GoogleAPIKey, under the gmappremierkey setting.
                if (string.IsNullOrEmpty(m_strGMapPremierKey))
                {
                    m_strGMapPremierKey = SettingsManager.GetSiteSettings().GetValue("gmappremierkey", typeof(string)) as string;
                    if (m_strGMapPremierKey == null)
                        m_strGMapPremierKey = "";
                }
                return m_strGMapPremierKey;
			}
			set { m_strGMapPremierKey = value; }
		}

        /// <summary>
        /// Gets or sets the WelmeRel Retail key
        /// </summary>
        public string WelmeRelRetailKey
        {
            get
            {
                // Same lazy lookup, under gmapretail. A non-empty value here also makes Url return
                // the retail service address instead of the Google endpoint.
                if (string.IsNullOrEmpty(m_strGMapRetailKey))
                {
                    m_strGMapRetailKey = SettingsManager.GetSiteSettings().GetValue("gmapretail", typeof(string)) as string;
                    if (m_strGMapRetailKey == null)
                        m_strGMapRetailKey = "";
                }
                return m_strGMapRetailKey;
            }
            set { m_strGMapRetailKey = value; }
        }

        /// <summary>
        /// Read-only snapshot of the retail usage counters returned by GetUsage. Its values are
        /// fixed by the constructor.
        /// </summary>
        public class RetailUsage
        {
            private Int64 m_iRequestCountTotal;
            private Int32 m_iRequestCountInterval;
            private Int32 m_iRequestLimitInterval;
            private DateTime m_dtIntervalTimeStamp;

            public RetailUsage(Int64 iRequestCountTotal, Int32 iRequestCountInterval, Int32 iRequestLimitInterval, DateTime dtIntervalTimeStamp)
            {
                m_iRequestCountInterval = iRequestCountInterval;
                m_iRequestCountTotal = iRequestCountTotal;
                m_iRequestLimitInterval = iRequestLimitInterval;
                m_dtIntervalTimeStamp = dtIntervalTimeStamp;
            }

            public Int64 RequestCountTotal
            {
                get
                {
                    return m_iRequestCountTotal;
                }
            }

            public Int32 RequestCountInterval
            {
                get
                {
                    return m_iRequestCountInterval;
                }
            }

            public Int32 RequestLimitInterval
            {
                get
                {
                    return m_iRequestLimitInterval;
                }
            }

            public DateTime IntervalTimeStamp
            {
                get
                {
                    return m_dtIntervalTimeStamp;
                }
            }
        }

        /// <summary>
        /// Talks to the retail geocoding service outside of lookups: it reports the number of
        /// active users when a geocode response asks for it, and it fetches usage counters. The
        /// base URL passed in is the retail service address and the key is the retail key.
        /// </summary>
        public class RetailGeocodeUtils : Privitix.DAO.DAOBase
        {
            string m_strBaseURL;
            string m_strKey;
            /// <summary>
            /// Compared with == against the text of a CallbackCmd element in a retail geocode
            /// response.
            /// </summary>
            public static readonly string CALLBACK_USERCOUNT = "usercount";
            public static readonly string CALLBACK_SETKEY = "setkey";

            public RetailGeocodeUtils(string strBaseUrl, string strKey) : base(null)
            {
                m_strBaseURL = strBaseUrl;
                m_strKey = strKey;
            }

            /// <summary>
            /// Counts distinct owners that have at least one device with a non-null longitude.
            /// </summary>
            private Int32 GetActiveUsers()
            {
                string strSQL = "SELECT COUNT(DISTINCT owner_id) FROM device WHERE longitude IS NOT NULL";
                return System.Convert.ToInt32(ExecuteScalar(strSQL));
            }

            /// <summary>
            /// Never throws. Any failure, in the database query or the HTTP call, is logged and
            /// swallowed, so a geocode that asked for a callback still returns its result. A
            /// command other than the two constants does nothing.
            /// </summary>
            public void Callback(string strCallbackCmd)
            {
                try
                {
                    if (strCallbackCmd == CALLBACK_USERCOUNT)
                    {
                        Int32 iUserCount = GetActiveUsers();
                        // The key is URL-encoded, while the command and the integer count are
                        // appended as they are.
                        string strCallBackUrl = m_strBaseURL + "/Services/GeocodingRetail.ashx?op=report&key=" + Privitix.Web.Url.UrlEncode(m_strKey) +
                                                "&callbackcmd=" + strCallbackCmd + "&report=" + iUserCount.ToString();


                        HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(strCallBackUrl);
                        httpWebRequest.Timeout = 15 * 1000;

                        // Only whether the request succeeds matters; the response body is not
                        // read.
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                        {
                            httpWebResponse.Close();
                        }
                    }
                    else if (strCallbackCmd == CALLBACK_SETKEY)
                    {
                        // not yet in use
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Failed to report to geocode.welmerel.com");
                }
            }

            /// <summary>
            /// Returns zeros and DateTime.MinValue for any counter absent from the response or when
            /// the request fails. Only an Error element with a Message reaches the caller, as a
            /// GeocodingException.
            /// </summary>
            public RetailUsage GetUsage()
            {
                Int64 iRequestCountTotal = 0;
                Int32 iRequestCountInterval = 0;
                Int32 iRequestLimitInterval = 0;
                DateTime dtIntervalTimeStamp = DateTime.MinValue;

                try
                {
                    string strUrl = m_strBaseURL + "/Services/GeocodingRetail.ashx?op=getusage&key=" + Privitix.Web.Url.UrlEncode(m_strKey);

                    HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(strUrl);
                    httpWebRequest.Timeout = 15 * 1000;

                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        XmlTextReader reader = new XmlTextReader(httpWebResponse.GetResponseStream());
                        // With no resolver, the reader fetches no external resource referenced by
                        // the document.
                        reader.XmlResolver = null;

                        using (reader)
                        {
                            // read the response
                            do
                            {
                                // The first pass sees the reader before its first Read, when
                                // NodeType is None, so nothing matches until the while condition
                                // advances it.
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    if (reader.Name == "RequestCountInterval")
                                        iRequestCountInterval = Int32.Parse(reader.ReadString());
                                    else if (reader.Name == "RequestCountTotal")
                                        iRequestCountTotal = Int64.Parse(reader.ReadString());
                                    else if (reader.Name == "RequestLimitInterval")
                                        iRequestLimitInterval = Int32.Parse(reader.ReadString());
                                    else if (reader.Name == "IntervalTimeStamp")
                                        dtIntervalTimeStamp = reader.ReadElementContentAsDateTime();
                                    else if (reader.Name == "Error")
                                    {
                                        // After an Error element, the rest of the document is
                                        // scanned for the first Message element. If there is none,
                                        // the loop reaches the end and the default counters are
                                        // returned.
                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (reader.Name == "Message")
                                                    throw new GeocodingException(reader.ReadString());
                                            }
                                        }
                                    }
                                }
                            } while (reader.Read());
                        }
                    }
                }
                catch (GeocodingException ex)
                {
                    // Errors reported by the service go to the caller; every other failure falls
                    // to the handler below, which only logs.
                    throw ex;
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Failed to report to geocode.welmerel.com");
                }

                return new RetailUsage(iRequestCountTotal, iRequestCountInterval, iRequestLimitInterval, dtIntervalTimeStamp);
            }
        }
		#endregion

        /// <summary>
        /// Geocode query using Google geocode request
        /// </summary>
		/// <param name="strGeocodeQuery">The request to send to Google. This could be an address string or latitude, longitude coordinate string.</param>
		/// <returns>A GeocodeResult instance with resulting values.</returns>
		public override GeocodeResult Geocode(string strGeocodeQuery)
		{
			// Stays empty when the provider is disabled.
			GeocodeResult result = new GeocodeResult();

			if (!m_bDisabled)
			{
				// A new parser is built from all four keys on each call, and its Account decides
				// which service to use. Reading the key properties here also fills their cached
				// fields, including the retail key used later for callbacks.
				GoogleUriParser uriParser = new GoogleUriParser(Context, GoogleAPIKey, GoogleGeocodingAPIKey, GoogleAPIPremierKey, WelmeRelRetailKey);
				// Url already points at the retail service whenever a retail key is set.
				string strUri = uriParser.CreateGeocodeRequestUri(Url, strGeocodeQuery);
				
                if (uriParser.Account == GoogleUriParser.AccountType.Retail)
                {
                    // The retail path makes a single request without retry and does not touch the
                    // failure count; a WebException from it reaches the caller.
                    result = m_WelmeRelRetailGeocodeRequest(strUri, strGeocodeQuery);
                }
                else
                {
                    result = m_GoogleGeocodeRequest(strUri, strGeocodeQuery);
                }
			}

			return result;
		}

		/// <summary>
		/// Fetches JSON through the retrying helper and converts every result, taking positions
		/// from geometry. Any status other than "OK" gives an empty list with that status kept; for
		/// example "ZERO_RESULTS" yields zero locations and status "ZERO_RESULTS".
		/// </summary>
		private GeocodeResult m_GoogleGeocodeRequest(string strUri, string strQuery)
		{
			List<Location> results = new List<Location>();
			string strStatus = "";

            // http GET to json
            JsonObject jsonResult =  m_HttpGetToJsonObject(strUri);

			if (jsonResult != null)
			{
                // get status and result
				strStatus = m_GetStatus(jsonResult);
				if (strStatus == "OK")
				{
					foreach (LocationBuilder locBuilder in m_ToLocationBuilders(jsonResult, true))
					{
						results.Add(locBuilder.ToLocation());	
					}
				}
			}
			else
			{
				// A null object means every try failed or the response was null; the result then
				// has an empty status.
				m_nlog.Error("{0} did not receive a JSON response object for geocode query '{1}'.", Name, strQuery);
			}

			return new GeocodeResult(results, Name, strQuery, strStatus); 
		}

        // based on m_GoogleGeocodeRequest and m_WelmeRelRetailReverseGeocodeRequest
		private GeocodeResult m_WelmeRelRetailGeocodeRequest(string strUri, string strQuery)
    	{
    		// Makes one HTTP request and reads the XML. Each Location element becomes a Location,
    		// and Status and CallbackCmd are kept. An Error element is logged and ends reading,
    		// but locations read before it are still returned.
    		List<Location> results = new List<Location>();
    		string strStatus = string.Empty;
            string strCallBackCmd = string.Empty;

            // http request
            HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(strUri);
            httpWebRequest.Timeout = HTTP_REQUEST_TIMEOUT;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                if (httpWebResponse != null)
                {
                    XmlTextReader xmlGeocodeResponse = new XmlTextReader(httpWebResponse.GetResponseStream());
                    xmlGeocodeResponse.XmlResolver = null;

                    using (xmlGeocodeResponse)
                    {
                        // read the response
                        do
                        {
                            if (xmlGeocodeResponse.NodeType == XmlNodeType.Element)
                            {
                                if (xmlGeocodeResponse.Name == "CallbackCmd")
                                {
                                    strCallBackCmd = xmlGeocodeResponse.ReadString();
                                }
                                else if (xmlGeocodeResponse.Name == "Status")
                                {
                                    strStatus = xmlGeocodeResponse.ReadString();
                                }
                                else if (xmlGeocodeResponse.Name == "Location")
                                {
                                    LocationBuilder locBuilder = new LocationBuilder();
                                    // ReadSubtree hands LocationBuilder a reader limited to this
                                    // element's content.
                                    locBuilder.ReadXml(xmlGeocodeResponse.ReadSubtree());
                                    results.Add(locBuilder.ToLocation());
                                }
                                else if (xmlGeocodeResponse.Name == "Error")
                                {
                                	m_nlog.Error("Error response from geocode.welmerel.com Request: {0}", strUri);
                                	m_nlog.Error(xmlGeocodeResponse.ReadInnerXml());

                                    // Leaves the do/while, so no node after the Error element is
                                    // read.
                                    break;
                                }
                            }
                        } while (xmlGeocodeResponse.Read());
                    }
                }
            }

            // successful geocode, handle callback if needed
            if (!string.IsNullOrEmpty(strCallBackCmd))
            {
                // Runs after the response is disposed. It uses the cached retail key field, filled
                // when Geocode read WelmeRelRetailKey, and Url, which here is the retail service
                // address.
                GoogleGeocoderProvider.RetailGeocodeUtils retailGeocodeUtils = new GoogleGeocoderProvider.RetailGeocodeUtils(Url, m_strGMapRetailKey);
                retailGeocodeUtils.Callback(strCallBackCmd);
            }

            return new GeocodeResult(results, Name, strQuery, strStatus);
    	}

        #region ReverseGeocode

        /// <summary>
        /// Both reverse request methods share this signature, so ReverseGeocode can choose one per
        /// call and apply it to every position.
        /// </summary>
        private delegate Location ReverseGeocodeReqStrategy(string strURL, Position position, out string strStatus);

        /// <summary>
        /// Reassigned at the start of every ReverseGeocode call, according to the account type.
        /// </summary>
        private ReverseGeocodeReqStrategy ReverseGeocodeRequestStrategy = null;

		/// <summary>
		/// Each position gets its own request. A position that yields no location is dropped, while
		/// the total number of positions is still reported.
		/// </summary>
		public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
		{
			ReverseGeocodeResult result = new ReverseGeocodeResult();

			if (m_bDisabled)
				return result;

            string strStatus = "";
			List<Location> locations = new List<Location>();
			GoogleUriParser uriparser = new GoogleUriParser(Context, GoogleAPIKey, GoogleGeocodingAPIKey, GoogleAPIPremierKey, WelmeRelRetailKey);


            if (uriparser.Account == GoogleUriParser.AccountType.Retail)
            {
                ReverseGeocodeRequestStrategy = new ReverseGeocodeReqStrategy(m_WelmeRelRetailReverseGeocodeRequest);
            }
            else
            {
                ReverseGeocodeRequestStrategy = new ReverseGeocodeReqStrategy(m_GoogleReverseGeocodeRequest);
            }

			foreach (Position pos in lstPositions)
			{
                string strUri = uriparser.CreateReverseGeocodeRequestUri(Url, pos);

                // strStatus is overwritten on every pass, so the result carries only the last
                // position's status.
                Location location = ReverseGeocodeRequestStrategy(strUri, pos, out strStatus);
                if (location != null)
                    locations.Add(location); 
			}

			// Example: with three positions where the second finds nothing, the result holds 2
			// locations, a count of 3, and the third request's status.
			result = new ReverseGeocodeResult(locations, lstPositions.Count, Name, strStatus);

			return result;
		}

        /// <summary>
        /// Takes address fields from the first result only. bFillPosition is false, so the position
        /// is the one that was asked for, not Google's geometry.
        /// </summary>
        private Location m_GoogleReverseGeocodeRequest(string strURL, Position position, out string strStatus)
        {
            Location location = null;
            JsonObject result = m_HttpGetToJsonObject(strURL);
            strStatus = string.Empty;

            if (result != null)
            {
                // get status and result
                strStatus = m_GetStatus(result);
                if (result != null && strStatus == "OK" && result.Contains("results"))
                {
                    JsonArray jsonResults = (JsonArray)result["results"];
                    if (jsonResults != null && jsonResults.Count > 0)
                    {
                        LocationBuilder locBuilder = m_ToLocationBuilder((JsonObject)jsonResults[0], false);
                        locBuilder.Position = position;

                        // get neighborhood 
                        if (locBuilder.Neighborhood == null)
                        {
                            // Example: results[0] is a street address without a neighborhood and
                            // results[2] has one. That neighborhood is copied into the first
                            // result's builder, and the scan stops at the first match.
                            for (int iCounter = 1; iCounter < jsonResults.Length; iCounter++)
                            {
                                LocationBuilder tmpBuilder = m_ToLocationBuilder((JsonObject)jsonResults[iCounter], false);
                                if (tmpBuilder.Neighborhood != null)
                                {
                                    locBuilder.Neighborhood = tmpBuilder.Neighborhood;
                                    break;
                                }
                            }
                        }

                        location = locBuilder.ToLocation();
                    }
                }
            }

            return location;
		}

        /// <summary>
        ///  similar to m_GoogleReverseGeocodeRequest
        /// </summary>
        private Location m_WelmeRelRetailReverseGeocodeRequest(string strURL, Position position, out string strStatus)
        {
            // Like the retail geocode path: one request, no retry, no change to the failure count,
            // and a WebException from GetResponse reaches the caller.
            Location location = null;
            strStatus = string.Empty;
            string strCallBackCmd = string.Empty;

            // http request
            HttpWebRequest httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(strURL);
            httpWebRequest.Timeout = HTTP_REQUEST_TIMEOUT;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                if (httpWebResponse != null)
                {
                    bool bLocationFound = false;
                    LocationBuilder locBuilder = new LocationBuilder();

                    XmlTextReader xmlGeocodeResponse = new XmlTextReader(httpWebResponse.GetResponseStream());
                    xmlGeocodeResponse.XmlResolver = null;
                    using (xmlGeocodeResponse)
                    {
                        // read the response
                        do
                        {
                            if (xmlGeocodeResponse.NodeType == XmlNodeType.Element)
                            {
                                if (xmlGeocodeResponse.Name == "CallbackCmd")
                                {
                                    strCallBackCmd = xmlGeocodeResponse.ReadString();
                                }
                                else if (xmlGeocodeResponse.Name == "Status")
                                {
                                    strStatus = xmlGeocodeResponse.ReadString();
                                }
                                else if (xmlGeocodeResponse.Name == "Location")
                                {
                                    // assuming reverse geocode only returns one location, which is a composite of all address components
                                    locBuilder.ReadXml(xmlGeocodeResponse.ReadSubtree());
                                    bLocationFound = true;
                                }
                                else if (xmlGeocodeResponse.Name == "Error")
                                {
                                	string strMessage = xmlGeocodeResponse.ReadInnerXml();
                                    // The error text goes both to the profiler and to the log. The
                                    // break stops reading, so a Location read before the error is
                                    // still returned.
                                    ProfilerManager.ProfileError("WelmeRel-Google:" + strMessage); 
                                	m_nlog.Error("Error response from geocode.welmerel.com Request: {0}", strURL);
                                	m_nlog.Error(strMessage);
                                    break;
                                }
                            }
                        } while (xmlGeocodeResponse.Read());
                    }

                    // Without a Location element the method returns null, and ReverseGeocode
                    // leaves the position out.
                    if (bLocationFound)
                    {
                        locBuilder.Position = position;
                        location = locBuilder.ToLocation();
                    }
                }
            }

            // successful geocode, handle callback if needed
            if (!string.IsNullOrEmpty(strCallBackCmd))
            {
                // Same callback handling as in m_WelmeRelRetailGeocodeRequest.
                GoogleGeocoderProvider.RetailGeocodeUtils retailGeocodeUtils = new GoogleGeocoderProvider.RetailGeocodeUtils(Url, m_strGMapRetailKey);
                retailGeocodeUtils.Callback(strCallBackCmd);
            }

            return location;
        }

        #endregion

        /// <summary>
        /// Converts a Google geocoding result into a location builder object
        /// </summary>
        /// <param name="result">Google geocoder result</param>
        /// <param name="bFillPosition">Whether to fill the position from the geometry object</param>
        /// <returns>Location builder for the new object</returns>
		private LocationBuilder m_ToLocationBuilder(JsonObject result, bool bFillPosition)
		{
			// Returns an empty builder for null input. The formatted address is read before the
			// components, so a "street_address" or "post_box" component can overwrite the Address
			// or StreetBox just set.
			LocationBuilder locationBuilder = new LocationBuilder();

			if (result != null)
			{
				try
				{
					// get address
					if (result.Contains("types"))
					{
						JsonArray jsonTypes = (JsonArray) result["types"];
						for (int iCounter = 0; iCounter < jsonTypes.Count; iCounter++)
						{
							string strType = (string)jsonTypes[iCounter];
						}
					}
                    if (result.Contains("formatted_address"))
                    {
                        locationBuilder.Address = (string)result["formatted_address"];

                        if (locationBuilder.Address != null)
                        {
                            // The first match of GeocodingRegexPatterns.STREET_BOX_PATTERN in the
                            // formatted address becomes StreetBox. With no match, StreetBox is
                            // left unset.
                            System.Text.RegularExpressions.Regex rg  = new System.Text.RegularExpressions.Regex(GeocodingRegexPatterns.STREET_BOX_PATTERN);
                            System.Text.RegularExpressions.Match m = rg.Match(locationBuilder.Address);
                            if (m.Value != "")
                            {
                                locationBuilder.StreetBox = m.Value;
                            }
                        }
                    }

					// get location components
					if (result.Contains("address_components"))
					{
						JsonArray jsonAddressComponents = (JsonArray) result["address_components"];
                        m_FillLocationBuilder(jsonAddressComponents, locationBuilder);
					}

					// Get position from geometry object
					if (bFillPosition)
					{
						if (result.Contains("geometry"))
						{
							JsonObject jsonGeometry = (JsonObject) result["geometry"];
							
							if (jsonGeometry != null && jsonGeometry.Contains("location"))
							{
								JsonObject jsonPosition = (JsonObject) jsonGeometry["location"];
								if (jsonPosition != null && jsonPosition.Contains("lat") && jsonPosition.Contains("lng"))
								{
									// Get coordinates
									double dLat = ((JsonNumber) jsonPosition["lat"]).ToDouble();
									double dLng = ((JsonNumber) jsonPosition["lng"]).ToDouble();
									// Position takes longitude first: lat 48.85 and lng 2.35
									// become new Position(2.35, 48.85).
									Position position = new Position(dLng, dLat);
									locationBuilder.Position = position;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure while parsing, such as a cast to an unexpected JSON type, is
					// rethrown as GeocoderJsonSerializationException.
					throw new GeocoderJsonSerializationException("Error while parsing Json response object", ex.InnerException);
				}
			}

			return locationBuilder;
		}

        /// <summary>
        /// Every type label of every component is matched. A component with several labels sets
        /// each matching field, and a later component with the same label overwrites an earlier
        /// one. Example: {long_name:"Paris", types:["locality","political"]} sets CityName to
        /// "Paris".
        /// </summary>
        private void m_FillLocationBuilder(JsonArray addressComponents, LocationBuilder locationBuilder)
        {
            for (int iCounter = 0; iCounter < addressComponents.Count; iCounter++)
            {
                JsonObject jsonAddressComponent = (JsonObject)addressComponents[iCounter];
                if (jsonAddressComponent != null)
                {
                    // get label
                    JsonArray jsonTypes = (jsonAddressComponent["types"] == null) ? null : (JsonArray)jsonAddressComponent["types"];
                    if (jsonTypes != null)
                    {
                        for (int iCounter2 = 0; iCounter2 < jsonTypes.Count; iCounter2++)
                        {
                            // A label with no case here, such as "political", is ignored.
                            switch ((jsonTypes[iCounter2] == null) ? null : (string)jsonTypes[iCounter2])
                            {
                                case "street_address":
                                    locationBuilder.Address = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "route":
                                    locationBuilder.StreetName = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "country":
                                    locationBuilder.CountryName = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "administrative_area_level_1":
                                    locationBuilder.AdministrativeAreaName = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "administrative_area_level_2":
                                    locationBuilder.SubAdministrativeAreaName = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "locality":
                                    locationBuilder.CityName = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "postal_code":
                                    locationBuilder.PostalCodeNumber = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "street_number":
                                    locationBuilder.StreetNumber = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "post_box":
                                    locationBuilder.StreetBox = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                                case "neighborhood":
                                    locationBuilder.Neighborhood = (jsonAddressComponent["long_name"] == null) ? null : (string)jsonAddressComponent["long_name"];
                                    break;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Converts Google geocoding data to a list of location builders
        /// </summary>
        /// <param name="jsonObj">JSON object with geocoding data</param>
        /// <returns>List of location builders</returns>
		private List<LocationBuilder> m_ToLocationBuilders(JsonObject jsonObj, bool bFillPosition)
		{
			// Converts each entry of "results" in order. A missing or null "results" gives an
			// empty list.
			List<LocationBuilder> locations = new List<LocationBuilder>();

			if (jsonObj != null)
			{
				try
				{
					if (jsonObj.Contains("results"))
					{
						JsonArray jsonResults = (JsonArray) jsonObj["results"];
						
						if (jsonResults != null)
						{
							foreach (JsonObject jsonResult in jsonResults)
							{
								LocationBuilder locBuilder = m_ToLocationBuilder(jsonResult, bFillPosition);
								locations.Add(locBuilder);
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw new GeocoderJsonSerializationException("Error while parsing Json response object", ex.InnerException);
				}
			}

			return locations;
		}

		/// <summary>
		/// Gets the Google geocoding status code for a Google geocoding response.
		/// The status code is different from local status codes, so it needs to be deserialized separately.
		/// </summary>
		/// <param name="jsonObj">Raw de-serialized geocoding response.</param>
		/// <returns>The status code.</returns>
		private string m_GetStatus(JsonObject jsonObj)
		{
			// A missing status becomes "". m_HttpGetToJsonObject treats that as success, while
			// callers treat it as not "OK".
			return (jsonObj["status"] == null) ? "" : (string)jsonObj["status"];
		}

		/// <summary>
		/// HTTP Get Request to Google geocoding service and returns the results as a Json Object.
		/// </summary>
		/// <param name="strRequestUri">The HTTP GET request</param>
		/// <returns>A Google Json Object, or null if the request failed.</returns>
		private JsonObject m_HttpGetToJsonObject(string strRequestUri)
		{
			// Returns null when every try failed. The helper makes up to three tries and sleeps
			// before the second and third; the delay grows by 100 ms only after a failure on the
			// second try or later. Trace: try 1 fails, sleep 2000; try 2 fails, delay becomes
			// 2100, sleep 2100; try 3.
			JsonObject jsonObj = null;

			int iRetry = 3;
			int iTried = 0;
			int iDelayIncr = 100;
			int iDelay = RETRY_INTERVAL;

			while (iTried < iRetry)
			{
				if (iTried > 0)
					Thread.Sleep(iDelay); // wait a bit before retrying

				iTried++;

				try
				{
					// http request
					HttpWebRequest httpWebRequest = (HttpWebRequest) System.Net.WebRequest.Create(strRequestUri);
                    httpWebRequest.Timeout = HTTP_REQUEST_TIMEOUT;

					using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
					{
						// Leaves the loop with a null object.
						if (httpWebResponse == null)
							break;

						TextReader textReader = new StreamReader(httpWebResponse.GetResponseStream());
						using (textReader)
						{
							// read json response
							string strJson = textReader.ReadToEnd();

							try
							{
								// desirialize json
								using (StringReader sr = new StringReader(strJson))
								{
									JsonTextReader textreader = new JsonTextReader(sr);
									jsonObj = new JsonObject();
									jsonObj.Import(textreader);
								}

								// check status code
								string strStatus = m_GetStatus(jsonObj);
								
								// REQUEST_DENIED and OVER_QUERY_LIMIT are retried like transport
								// errors, but only REQUEST_DENIED is profiled and logged. The
								// continue still disposes the reader and the response.
								if (strStatus.Equals("REQUEST_DENIED"))
								{
                                    if (iTried > 1)
										iDelay += iDelayIncr;

									ProfilerManager.ProfileError(this.Name + ".REQUEST_DENIED"); 
									m_nlog.Error("HttpGetToJsonObject: Google response geocoding status code was REQUEST_DENIED for request Uri \"" + strRequestUri + "\". Tried " + iTried + " times.");

									jsonObj = null;

									continue;
								}		
				
                                if (strStatus.Equals("OVER_QUERY_LIMIT"))
                                {
													
                                    if (iTried > 1)
                                        iDelay += iDelayIncr;

                                    jsonObj = null;

                                    continue;
                                }	

								// success
								break;
							}
							catch (Exception ex)
							{
								// Logs the raw body with the HTTP status and rethrows. The outer
								// handler catches only WebException, so this exception leaves the
								// method without more tries and without a change to the failure
								// count.
								m_nlog.Error("Unexpected Result. Status: {0} Request: {1} Response: {2}", httpWebResponse.StatusCode, strRequestUri, strJson);
								throw ex;
							}
						}
					}
				}
				catch (WebException ex)
				{
					ProfilerManager.ProfileError(this.Name + "." + ex.Message); 
					// A WebException that carries a response exposes its HTTP status, and 403 gets
					// its own log message. Other statuses, and errors with no response such as
					// timeouts, are logged with the exception; all of them go on to the next try.
					using (HttpWebResponse errorResponse = ex.Response as HttpWebResponse)
					if (errorResponse != null)
					{
						if (errorResponse.StatusCode.Equals(HttpStatusCode.Forbidden))
						{
							if (iTried > 1)
								iDelay += iDelayIncr;

							jsonObj = null;
							m_nlog.Error("HttpGetToJsonObject: Google HTTP response StatusCode was 403 (Forbidden) for request Uri \"" + strRequestUri + "\". Tried " + iTried + " times.");
							continue;
						}
						else
						{
							if (iTried > 1)
								iDelay += iDelayIncr;

							jsonObj = null;
							m_nlog.ErrorException("HttpGetToJsonObject: Error on request/response to Google geocoder provider. Request Uri: " + strRequestUri, ex);
						}
					}
					else
					{
						if (iTried > 1)
							iDelay += iDelayIncr;

						jsonObj = null;

						m_nlog.ErrorException("HttpGetToJsonObject: Error on request/response to Google geocoder provider. Request Uri: " + strRequestUri, ex);
					}
				}
			}

			// Reached with iTried equal to 3 after every try failed. A successful third try also
			// leaves iTried at 3, so the response object is checked as well.
			if (iTried >= iRetry && jsonObj == null)
			{
				ProfilerManager.ProfileError(this.Name + ".EMPTY_ADDRESS");
				m_nlog.Error("Failed geocode request {0} times. Returns empty address.", iTried);
			}

            // A call that gets any usable response resets the run of failures; only a call that
            // fails all three tries adds one, so ten such calls in a row trip the shutdown below.
            m_iFailCount = (iTried < iRetry || jsonObj != null) ? 0 : m_iFailCount + 1;

			// Google might be down, temporary turn off and fatal
			if (m_iFailCount == MAX_SEQUENCED_FAILURS)
			{
				// Fires only when the count equals the limit. Once m_bDisabled is set, Geocode and
				// ReverseGeocode no longer reach this method.
				ProfilerManager.ProfileError(this.Name + ".MAX_SEQUENCED_FAILURS");
				m_nlog.Fatal("{0} Google geocoding errors in sequence. Google geocoder is disabled.", MAX_SEQUENCED_FAILURS);
				m_bDisabled = true;

				throw new Privitix.Exceptions.FatalReverseGeocodeException(MAX_SEQUENCED_FAILURS + " Google geocoding errors in sequence. Google geocoder is disabled.");
			}

			return jsonObj;
		}

        public override string Name
        {
            get
            {
                // Used as the provider name in results and as the prefix of profiler keys, for
                // example "Google.REQUEST_DENIED".
                return "Google";
            }
        }

        public override string Url
        {
            get
            {
                // With a retail key, the address comes from the WelmeRelRetailGeocodeURL setting.
                // Otherwise base.Url is overwritten with the Google JSON endpoint on every read,
                // so a value given through the setter is replaced on the next get.
                string strUrl = base.Url;
                if (!string.IsNullOrEmpty(WelmeRelRetailKey))
                {
                    strUrl = SettingsManager.GetSiteSettings().GetValue("WelmeRelRetailGeocodeURL") as string;
                }
                else
                {
                    base.Url = "https://maps.googleapis.com/maps/api/geocode/json"; 
                    strUrl = base.Url;
                }
    
                return strUrl;
            }

            set
            {
                base.Url = value;
            }
        }

        public virtual bool Disabled
        {
            get
            {
                return m_bDisabled;
            }
            set
            {
                m_bDisabled = value;
            }
        }

        /// <summary>
        /// Changes the first retry pause for later requests of this instance.
        /// </summary>
        public int RetryDelay
        {
            get
            {
                return RETRY_INTERVAL;
            }

            set
            {
                RETRY_INTERVAL = value;
            }
        }

        /// <summary>
        /// Declares the cache provider as a dependency, the same provider m_InstallDefaultGeocoder
        /// adds ahead of this one.
        /// </summary>
        public override List<Type> Dependencies
        {
            get
            {
                List<Type> list = new List<Type>();
                list.Add(typeof(CacheGeocoderProvider));

                return list;
            }
        }

        #region Install

        public override ReadOnlyCollection<string> GetSupportedFields()
        {
        	// Built once and cached in m_Supports. The names match the LocationBuilder properties
        	// the parsing code fills.
        	if (m_Supports == null)
        	{
				m_Supports = new ReadOnlyCollection<string>(new List<string> {
					"Position",
					"CountryName", 
					"CityName", 
					"PostalCodeNumber", 
					"StreetBox",
					"StreetName",
					"StreetNumber",
                    "Address",
					"AdministrativeAreaName", 
					"SubAdministrativeAreaName",
                    "Neighborhood",
        		});
			}
        	return m_Supports;
        }

        public override void Install(LoadableType loadableType)
        {
            base.Install(loadableType);

            // Runs after the base installation, so the provider is registered before it is added
            // to a geocoder.
            m_InstallDefaultGeocoder();
        }

        public override void Upgrade(LoadableType loadableType)
        {
            base.Upgrade(loadableType);

            Version oldVersion = new Version(loadableType.OldVersion);

            // The two version checks are independent: an upgrade from at or below the lower
            // version runs both steps, installing first and renaming second.
            if (oldVersion <= new Version(3, 0, 0, 2570))
            {
                m_InstallDefaultGeocoder();
            }

            if (oldVersion <= new Version(3, 0, 0, 2660))
            {
                m_ChangeNames();
            }

        }

        /// <summary>
        /// A Name still null after LoadByName is taken to mean no geocoder has the old default
        /// name, and then nothing changes.
        /// </summary>
        private void m_ChangeNames()
        {
            GeocoderWriter oldDefaultGeocoder = new GeocoderWriter();
            oldDefaultGeocoder.LoadByName("Default VehicleTracker Geocoder");
            if (oldDefaultGeocoder.Name != null)
            {
                oldDefaultGeocoder.Name = "Google";
                oldDefaultGeocoder.Description = "Google geocoder";
                oldDefaultGeocoder.Update();
            }
        }

        private void m_InstallDefaultGeocoder()
        {
            // Install default geocoder
            SiteSettings siteSettings = new SiteSettings();
            siteSettings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            // The trailing 0 is the default, so a missing setting reads as 0 and triggers
            // installation.
            Int32 iDefaultGeocoder = (Int32)siteSettings.GetValue(SettingsKeys.DEFAULT_GEOCODER, null, typeof(Int32), 0);

            if (iDefaultGeocoder == 0) // no default geocoder set yet, so set it to the cache geocoder
            {
                GeocoderWriter geocoder = new GeocoderWriter();
                // A geocoder already stored under the old default name is reused as it is;
                // m_ChangeNames renames it separately.
                geocoder.LoadByName("Default VehicleTracker Geocoder");
                if (geocoder.Name == null) // no geocoder with that name, so create it
                {
                    geocoder.Name = "Google";
                    geocoder.Description = "Google geocoder";

                    CacheGeocoderProvider cacheGeocoderProvider = new CacheGeocoderProvider();
                    geocoder.Providers.Add(cacheGeocoderProvider);
                    // The cache provider is added before this provider, and the list is saved by
                    // Update.
                    geocoder.Providers.Add(this); // add myself
                    geocoder.Update();
                }

                // write settings
                siteSettings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
                // The new or reused geocoder's ID becomes the default, and the same ID is then
                // written for every server through the DAO.
                siteSettings.SetValue(SettingsKeys.DEFAULT_GEOCODER, geocoder.ID);
                siteSettings.Update();

                // update all servers with the same default geocoder
                Privitix.Geo.Geocoding.DAO.GeocoderWriterDAOSQL dao = Privitix.Geo.Geocoding.DAO.GeocodingDAOFactory.GetDAOFactory().GetGeocoderWriterDAO();
                dao.InstallDefaultGeocoder(geocoder.ID);
            }
            else
            {
                ; // do not override the default geocoder
            }
        }

        #endregion
	}
}
