/*
 * Turns free-text address queries and coordinate lists into Location results by calling a remote
 * JSON geocoding service over HTTP. Geocode and ReverseGeocode each build a request address from
 * Url, the API key and a parameter string, then fetch it through m_HttpGetToJsonObject. They map
 * the returned features onto LocationBuilder objects and pass those through m_FormatAddress, which
 * adds an address text rendered from a template. Service settings are loaded lazily from site
 * settings under the CloudMade namespace and cached in fields. The fetch helper retries each
 * request and counts consecutive failed calls in shared instance state; when the count reaches
 * MAX_FAILURES the provider disables itself and both lookups return empty results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;

using NLog;

using Jayrock.Json;

using Privitix.Directory;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Web;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.Providers;

namespace WelmeRel.CloudMade.Geocoding
{	
	[Loadable(Installable = true,
		      Description = "CloudMade geocoder")]
	public class CloudMadeGeocoderProvider : GeocoderProvider
	{
		#region Members
		
		/// <summary>
		/// One logger is shared by every instance; request addresses logged by
		/// m_HttpGetToJsonObject pass through m_HideApiKey first.
		/// </summary>
		private static Logger   m_nlog = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// Set to true by m_HttpGetToJsonObject after MAX_FAILURES consecutive failed fetches;
		/// nothing in this class sets it back, so from then on Geocode and ReverseGeocode return
		/// empty results without contacting the service.
		/// </summary>
		private bool   m_bDisabled = false;
        /// <summary>
        /// Cache for the CloudMadeAPIKey property; an empty string here makes the getter read site
        /// settings again.
        /// </summary>
        private string m_strCloudMadeAPIKey = null;
		
		/// <summary>
		/// Both hold text as read from site settings and are placed into the query string
		/// unchanged, so the value is not checked to be numeric.
		/// </summary>
		private string m_strGeocodingDistance   = null;
		private string m_strNumGeocodingResults = null;

		/// <summary>
		/// Template handed to Location.FormatResult for every result; cached by
		/// AddressFormatTemplate.
		/// </summary>
		private string m_strAddressFormatTemplate = null;
        // fail count
        private int m_iFailCount = 0;
        /// <summary>
        /// Consecutive failed calls of m_HttpGetToJsonObject after which the provider disables
        /// itself; a single successful call resets the count.
        /// </summary>
        private int MAX_FAILURES = 10;
        /// <summary>
        /// Delay in milliseconds before the first retry; the delay grows by 100 ms after each
        /// failed attempt other than the first.
        /// </summary>
        private int RETRY_INTERVAL = 2000;
        /// <summary>
        /// Per-attempt timeout in milliseconds given to HttpWebRequest.Timeout; with three attempts
        /// one fetch can block for about 45 s of timeouts plus the retry delays.
        /// </summary>
        private int HTTP_REQUEST_TIMEOUT = 15000;

        #endregion

		/// <summary>
		/// Nothing is read here; every setting is fetched on first use by its property.
		/// </summary>
		public CloudMadeGeocoderProvider()
		{
			
		}

		/// <summary>
		/// Returns a default GeocodeResult while disabled. Otherwise it sends one request, with
		/// defaults base + key +
		/// '/geocoding/v2/find.js?return_location=true&amp;result=10&amp;query=...', and turns
		/// every returned feature into a Location with its centroid as Position. A missing response
		/// still yields a result carrying the name and query, but with an empty list; the status is
		/// always an empty string.
		/// </summary>
		public override GeocodeResult Geocode(string strGeocodeQuery)
		{
			GeocodeResult geocodeResult = new GeocodeResult();
			
			if (!m_bDisabled)
			{
				string      strStatus          = "";
				List<Location> lstLocationResults = new List<Location>();

				string strGeocodingParameters = m_GetGeocodingParameterString(strGeocodeQuery);

				m_nlog.Debug("{0} begins request for geocode query '{1}'.", Name, strGeocodeQuery);
				
				var strGeocodingQuery = this.Url + this.CloudMadeAPIKey + "/";

				strGeocodingQuery += strGeocodingParameters;

                // Null here means all three attempts failed; the failure has already been counted
                // toward disabling the provider.
                JsonObject jsonResponse = m_HttpGetToJsonObject(strGeocodingQuery);
				if (jsonResponse == null)
				{
					m_nlog.Error("{0} did not receive a JSON response object for geocode query '{1}'.", Name, strGeocodeQuery);
				}
				else
				{
					// Parse response and store locations in results list.
                    List<LocationBuilder> lstLocationBuilders = m_GeocodeResponseToLocationBuilders(jsonResponse, true);
					// Parsing exceptions from the builder methods are not caught here, so a
					// malformed response reaches the caller as GeocoderJsonSerializationException.
					lstLocationResults = m_FormatAddress(lstLocationBuilders);
				}

				geocodeResult = new GeocodeResult(lstLocationResults, Name, strGeocodeQuery, strStatus);
			}

			return geocodeResult;
		}

		/// <summary>
		/// Issues one request per input position in order, keeping only the first feature of each
		/// response. Positions whose request fails or whose response has no features add nothing,
		/// so the location list can be shorter than the input; lstPositions.Count is passed
		/// separately so callers see how many were asked for. The disabled flag is checked only
		/// once, before the loop.
		/// </summary>
		public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
		{
			ReverseGeocodeResult reverseGeocodeResult = new ReverseGeocodeResult();
			
			if (!m_bDisabled)
			{
				string       strStatus        = "";
				List<LocationBuilder> lstLocationBuilders = new List<LocationBuilder>();
				
				// ReverseGeocode for every position.
				foreach (Position position in lstPositions)
				{
  					m_nlog.Debug("{0} begins request for Position {1}", Name, position);

					// Longitude is passed first here; the parameter builder writes latitude first
					// into the around value.
					string strReverseGeocodingParameters = m_GetReverseGeocodingParameterString(position.Longitude, position.Latitude);
					var strReverseGeocodingQuery = this.Url + this.CloudMadeAPIKey + "/";
					strReverseGeocodingQuery    += strReverseGeocodingParameters;
	
			        JsonObject jsonResponse = m_HttpGetToJsonObject(strReverseGeocodingQuery);
					if (jsonResponse == null)
					{
						m_nlog.Error(Name + " did not receive a JSON response object for Position " + position + ". Continuing with next position.");
					}
					else
					{
						m_nlog.Debug("{0} got response for Position {1}", Name, position);

                        if (jsonResponse.Contains("features"))
                        {
                            JsonArray features = (JsonArray)jsonResponse["features"];
                            if (features != null && features.Count > 0)
                            {
                                // Position is taken from the input rather than the response, which
                                // is why centroid parsing is switched off with false.
                                LocationBuilder location = m_ReverseGeocodeResponseToLocationBuilder((JsonObject)features[0], false);
                                location.Position = position;
                                lstLocationBuilders.Add(location);
                            }
                        }
                  }
				}

				var lstLocationResults = m_FormatAddress(lstLocationBuilders);
				reverseGeocodeResult = new ReverseGeocodeResult(lstLocationResults, lstPositions.Count, Name, strStatus);
			}

			return reverseGeocodeResult;
		}
		#region Properties
		/// <summary>
		/// Used in every log line and as the provider name in results; Install registers the
		/// geocoder under the same text.
		/// </summary>
		public override string Name
		{
			get	{ return "CloudMade"; }
		}
		
		public string CloudMadeAPIKey
		{
			get
			{
				// A missing setting is stored as an empty string, which still passes this test, so
				// without a configured key site settings are loaded again on every access.
				if (string.IsNullOrEmpty(m_strCloudMadeAPIKey))
				{
					var siteSettings = new SiteSettings();
					siteSettings.LoadByNamespace("CloudMade");
					m_strCloudMadeAPIKey = siteSettings.GetValue("CloudMade_ApiKey") as string;
					if (m_strCloudMadeAPIKey == null)
					{
						m_strCloudMadeAPIKey = "";
					}
				}
				return m_strCloudMadeAPIKey;
			}
			set
			{
				m_strCloudMadeAPIKey = value;
			}
		}
		private string GeocodingDistance
		{
			get
			{
				// The getter never returns null: an absent setting becomes 100, so
				// m_GetReverseGeocodingParameterString always adds the distance parameter.
				if (string.IsNullOrEmpty(m_strGeocodingDistance))
				{
					var siteSettings = new SiteSettings();
					siteSettings.LoadByNamespace("CloudMade");
					m_strGeocodingDistance = siteSettings.GetValue("CloudMade_Distance", typeof(string)) as string;
					if (m_strGeocodingDistance == null)
					{
						m_strGeocodingDistance = "100";
					}
				}
				return m_strGeocodingDistance;
			}
			set
			{
				m_strGeocodingDistance = value;
			}
		}
		private string NumGeocodingResults
		{
			get
			{
				// Same pattern as GeocodingDistance with a fallback of 10, so the result parameter
				// is always sent.
				if (string.IsNullOrEmpty(m_strNumGeocodingResults))
				{
					var siteSettings = new SiteSettings();
					siteSettings.LoadByNamespace("CloudMade");
					m_strNumGeocodingResults = siteSettings.GetValue("CloudMade_Results", typeof(string)) as string;
					if (m_strNumGeocodingResults == null)
					{
						m_strNumGeocodingResults = "10";
					}
				}
				return m_strNumGeocodingResults;
			}
			set
			{
				m_strNumGeocodingResults = value;
			}
		}
		private string AddressFormatTemplate
		{
			get
			{
				// When the setting is absent a built-in template covering street number, street
				// name, city, postal code and administrative area is used.
				if (string.IsNullOrEmpty(m_strAddressFormatTemplate))
				{
					var siteSettings = new SiteSettings();
					siteSettings.LoadByNamespace("CloudMade");
					m_strAddressFormatTemplate = siteSettings.GetValue("CloudMade_AddressFormatTemplate") as string;
					if (m_strAddressFormatTemplate == null)
					{
						m_strAddressFormatTemplate = "[$if([StreetNumber])][StreetNumber][$end][$if([StreetName])] [StreetName][$end]," +
													"[$if([CityName])] [CityName][$end][$if([PostalCodeNumber])] [PostalCodeNumber]," +
												    "[$end][$if([AdministrativeAreaName])] [AdministrativeAreaName][$end]";
					}
				}
				return m_strAddressFormatTemplate;
			}
			set
			{
				m_strAddressFormatTemplate = value;
			}
		}

		public override string Url
		{
			get 
			{ 
				// Normalizes the stored base so callers can append the key directly: an empty base
				// becomes the default service address and a base ending in 'api' becomes 'api/'.
				// The corrected value is written back to base.Url.
				if (string.IsNullOrEmpty(base.Url))
				{
		            base.Url = "http://geocoding.cloudmade.com/";
				}
				else
				{
					if (!base.Url.EndsWith("/"))
					{
						base.Url = base.Url + "/";
					}
				}
				return base.Url; 
			}
			set { base.Url = value; }			
		}
		#endregion Properties

        /// <summary>
        /// Builds the path and query placed after base + key + '/', asking only for address objects
        /// near a point. With defaults, latitude 50.85 and longitude 4.35 it ends in
        /// '&amp;object_type=address&amp;distance=100&amp;around=50.85,4.35'; invariant formatting
        /// keeps a dot as the decimal separator whatever the server culture, so it cannot clash
        /// with the comma between the two numbers.
        /// </summary>
        private string m_GetReverseGeocodingParameterString(double dblLongitude, double dblLatitude)
        {
			string strParameterString = "geocoding/v2/find.js?return_location=true&object_type=address";

			if (this.GeocodingDistance != null)
			{
				strParameterString += "&distance=" + this.GeocodingDistance;
			}

			strParameterString += "&around=" + dblLatitude.ToString(NumberFormatInfo.InvariantInfo) + "," + dblLongitude.ToString(NumberFormatInfo.InvariantInfo);

			return strParameterString;
        }

        private string m_GetGeocodingParameterString(string strQueryString)
        {
			// A null query is sent as an empty query value.
			if (strQueryString == null)
			{
				strQueryString = "";
			}

			string strParameterString = "geocoding/v2/find.js?return_location=true";

			if (this.NumGeocodingResults != null)
			{
				strParameterString += "&result=" + this.NumGeocodingResults;
			}

			// Encoding keeps characters such as '&' in user text from being read as parameter
			// separators.
			strParameterString += "&query=" + Privitix.Web.Url.UrlEncode(strQueryString);

			return strParameterString;
        }

        /// <summary>
        /// Replaces every occurrence of the cached key with three asterisks before a request
        /// address is logged. It reads the field rather than the property, so it never triggers a
        /// settings load; with no key cached the address is returned unchanged.
        /// </summary>
        private string m_HideApiKey(string strUri)
        {
            var strKey = m_strCloudMadeAPIKey;
            if (string.IsNullOrEmpty(strKey) || strUri == null)
            {
                return strUri;
            }
            return strUri.Replace(strKey, "***");
        }

        /// <summary>
        /// Fetches strUri and parses the body into a JsonObject, making at most three attempts.
        /// Only WebException leads to a retry: the waits are 2000 ms before the second attempt and
        /// 2100 ms before the third. Any other exception, such as a JSON parse error, leaves the
        /// method without touching the failure count.
        /// </summary>
        private JsonObject m_HttpGetToJsonObject(string strUri)
        {
            JsonObject jsonObj = null;
            var maxRetries = 3;

            var iCurrentRetries = 0;
            var iRetryInterval = RETRY_INTERVAL;
            var iRetryIntervalIncrement = 100;

            while (iCurrentRetries < maxRetries)
            {
                if (iCurrentRetries > 0)
                {
                    m_nlog.Debug("Retrying request with a delay of " + iRetryInterval + " ms.");
                    System.Threading.Thread.Sleep(iRetryInterval);
                }

                iCurrentRetries++;

                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(strUri);
                    request.Timeout = HTTP_REQUEST_TIMEOUT;
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response != null)
                        {
                            using (var stream = new StreamReader(response.GetResponseStream()))
                            {
                                var jsonTextReader = new JsonTextReader(stream);
                                jsonObj = new JsonObject();
                                jsonObj.Import(jsonTextReader);
                            }
                        }
                    }
                    // Success ends the loop; any exception thrown above skips this break and lands
                    // in the catch.
                    break;
                }
                catch(WebException wex)
                {
                    // The error response, when present, is disposed by the using block; a
                    // WebException without a response, such as a timeout, takes the last branch.
                    using (var response = wex.Response as HttpWebResponse)
                    if (response != null)
                    {
                        // A 403 differs from other HTTP errors only in logging a single line with
                        // the attempt count; both paths go on to the next attempt.
                        if (response.StatusCode.Equals(HttpStatusCode.Forbidden))
                        {
                            if (iCurrentRetries > 1)
                            {
                                iRetryInterval += iRetryIntervalIncrement;
                            }
                            jsonObj = null; // Request will be retried
                            m_nlog.Error("HttpGetToJsonObject: CloudMade HTTP response StatusCode was 403 (Forbidden) for request Uri \"" + m_HideApiKey(strUri) + "\". Tried " + iCurrentRetries + " times.");
                            continue;
                        }
                        else
                        {
                            if (iCurrentRetries > 1)
                            {
                                iRetryInterval += iRetryIntervalIncrement;
                            }
                            jsonObj = null; // Request will be retried
                            m_nlog.ErrorException(wex.GetType().ToString(), wex);
                            m_nlog.Error("HttpGetToJsonObject: Error on request/response to CloudMade geocoder provider.");
                            m_nlog.Error("HttpGetToJsonObject: Request Uri: " + m_HideApiKey(strUri));
                        }
                    }
                    else
                    {
                        if (iCurrentRetries > 1)
                        {
                            iRetryInterval += iRetryIntervalIncrement;
                        }
                        jsonObj = null; // Request will be retried
                        m_nlog.ErrorException(wex.GetType().ToString(), wex);
                        m_nlog.Error("HttpGetToJsonObject: Error on request/response to CloudMade geocoder provider.");
                        m_nlog.Error("HttpGetToJsonObject: Request Uri: " + m_HideApiKey(strUri));
                    }
                }
            }

            // Counts consecutive calls that ended without a JSON object; nine failed calls
            // followed by a success reset the count to 0, while a tenth failure in a row disables
            // the provider.
            m_iFailCount = (jsonObj != null) ? 0 : m_iFailCount + 1;
            if (m_iFailCount == MAX_FAILURES)
            {
                m_nlog.Warn("To many geocoding errors in sequence. Giving up...");
                m_bDisabled = true;
            }

            return jsonObj;
        }

		/// <summary>
		/// Maps one reverse-geocoding feature: 'addr:' tags under properties are applied first, and
		/// the location object only fills street, city, country and county where those are still
		/// null. A null feature yields an empty builder. Any failure while reading, such as a value
		/// of the wrong JSON type in a cast, is rethrown as GeocoderJsonSerializationException.
		/// </summary>
		private LocationBuilder m_ReverseGeocodeResponseToLocationBuilder(JsonObject feature, bool bFillPosition)
		{
				LocationBuilder locationBuilder = new LocationBuilder();

                if (feature != null)
                {
                    try
                    {
                        if (feature.Contains("properties"))
                        {
                            var properties = (JsonObject)feature["properties"];
                            if (properties["addr:housenumber"] != null)
                            {
                                locationBuilder.StreetNumber = (properties["addr:housenumber"] as string);
                            }
                            if (properties["addr:postcode"] != null)
                            {
                                locationBuilder.PostalCodeNumber = (properties["addr:postcode"] as string);
                            }
                            if (properties["addr:country"] != null)
                            {
                                locationBuilder.CountryName = (properties["addr:country"] as string);
                            }
                            if (properties["addr:city"] != null)
                            {
                                locationBuilder.CityName = (properties["addr:city"] as string);
                            }
                            if (properties["addr:street"] != null)
                            {
                                locationBuilder.StreetName = (properties["addr:street"] as string);
                            }
                        }
                        if (feature.Contains("location"))
                        {
                            var locationObject = (JsonObject)feature["location"];
                            if (locationObject["county"] != null)
                            {
                                if (locationBuilder.AdministrativeAreaName == null)
                                {
                                    locationBuilder.AdministrativeAreaName = (locationObject["county"] as string);
                                }
                            }
                            if (locationObject["country"] != null)
                            {
                                if (locationBuilder.CountryName == null)
                                {
                                    locationBuilder.CountryName = (locationObject["country"] as string);
                                }
                            }
                            if (locationObject["road"] != null)
                            {
                                if (locationBuilder.StreetName == null)
                                {
                                    locationBuilder.StreetName = (locationObject["road"] as string);
                                }
                            }
                            if (locationObject["city"] != null)
                            {
                                if (locationBuilder.CityName == null)
                                {
                                    locationBuilder.CityName = (locationObject["city"] as string);
                                }
                            }
                        }
                        if (bFillPosition)
                        {
                            if (feature.Contains("centroid"))
                            {
                                var center = (JsonObject)feature["centroid"];
                                if (center != null && center.Contains("coordinates"))
                                {
                                    var coordinates = (JsonArray)center["coordinates"];
                                    // Coordinates are read longitude first, then latitude, and
                                    // passed to Position in that order.
                                    var fLongitude = ((JsonNumber)coordinates[0]).ToDouble();
                                    var fLatitude = ((JsonNumber)coordinates[1]).ToDouble();
                                    locationBuilder.Position = new Position(fLongitude, fLatitude);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new GeocoderJsonSerializationException("Error while parsing Json response object", e.InnerException);	
                    }
                }
				
				return locationBuilder;
		}

		/// <summary>
		/// Maps one forward-geocoding feature. The display name comes from the language-specific
		/// 'name:' tag when Context is set and has one, otherwise from 'name', otherwise it stays
		/// empty. The feature's tags decide where the name goes: a highway tag makes it the street,
		/// a place of city, town, suburb or village makes it the city, and a place of country makes
		/// it the country.
		/// </summary>
		private LocationBuilder m_GeocodeResponseToLocationBuilder(JsonObject feature, bool bFillPosition)
		{
				LocationBuilder locationBuilder = new LocationBuilder();

				if (feature != null)
				{
					try
					{
						if (feature.Contains("properties"))
						{
							var properties = (JsonObject) feature["properties"];

							var featureName = "";
							if (Context != null && (properties["name:" + Context.LanguageKey]) != null)
							{
								featureName = (properties["name:" + Context.LanguageKey]) as string;
							}
							else if (properties["name"] != null)
							{
								featureName = properties["name"] as string;
							}

							// Without any name tag the street becomes an empty string, not null,
							// so the road value from location will not replace it below.
							if (properties["highway"] != null)
							{
								locationBuilder.StreetName = featureName;
							}
							if (properties["place"] != null)
							{
								var placeHolder = properties["place"] as string;
								if (placeHolder == "city" || placeHolder == "town" || placeHolder == "suburb" || placeHolder == "village")
								{
									locationBuilder.CityName = featureName;
								}
								else if (placeHolder == "country")
								{
									locationBuilder.CountryName = featureName;
								}
							}
							if (properties["is_in:municipality"] != null)
							{
								locationBuilder.SubAdministrativeAreaName = properties["is_in:municipality"] as string;
							}
							if (properties["is_in:county"] != null)
							{
								locationBuilder.AdministrativeAreaName = properties["is_in:county"] as string;
							}
							// Applied after the place check, so an is_in:country tag overrides a
							// country name taken from the feature itself.
							if (properties["is_in:country"] != null)
							{
								locationBuilder.CountryName = properties["is_in:country"] as string;
							}
						}

						// Location values only fill gaps left by the properties; a feature tagged
						// place=town keeps its own name as city even if location.city differs.
						if (feature.Contains("location"))
						{
							var locationObject = (JsonObject) feature["location"];
							if (locationObject["city"] != null)
							{
								if (locationBuilder.CityName == null)
								{
									locationBuilder.CityName = locationObject["city"] as string;
								}
							}
							if (locationObject["county"] != null)
							{
								if (locationBuilder.AdministrativeAreaName == null)
								{
									locationBuilder.AdministrativeAreaName = locationObject["county"] as string;
								}
							}
							if (locationObject["country"] != null)
							{
								if (locationBuilder.CountryName == null)
								{
									locationBuilder.CountryName = locationObject["country"] as string;
								}
							}
							if (locationObject["road"] != null)
							{
								if (locationBuilder.StreetName == null)
								{
									locationBuilder.StreetName = locationObject["road"] as string;
								}
							}
						}

						if (bFillPosition)
						{
							if (feature.Contains("centroid"))
							{
								var center = (JsonObject) feature["centroid"];
								if (center != null && center.Contains("coordinates"))
								{
									var coordinates = (JsonArray) center["coordinates"];
									var fLongitude  = ((JsonNumber) coordinates[0]).ToDouble();
									var fLatitude   = ((JsonNumber) coordinates[1]).ToDouble();
									locationBuilder.Position = new Position(fLongitude, fLatitude);
								}
							}
						}
					}
					catch (Exception e)
					{
						throw new GeocoderJsonSerializationException("Error while parsing Json response object", e.InnerException);	
					}
				}
				
				return locationBuilder;
		}

        /// <summary>
        /// Maps every element of the features array in order; an element that is not a JSON object
        /// fails the foreach cast and, like errors from the per-feature method, is rethrown as
        /// GeocoderJsonSerializationException. A null object or one without features gives an empty
        /// list.
        /// </summary>
        private List<LocationBuilder> m_GeocodeResponseToLocationBuilders(JsonObject jsonObj, bool bFillPosition)
        {
            var lstLocationBuilders	= new List<LocationBuilder>();

            if (jsonObj != null)
            {
                try
                {
                    if (jsonObj.Contains("features"))
                    {
                        var features = (JsonArray) jsonObj["features"];
                        foreach (JsonObject feature in features)
                        {
                            var locationBuilder = m_GeocodeResponseToLocationBuilder(feature, bFillPosition);
                            lstLocationBuilders.Add(locationBuilder);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new GeocoderJsonSerializationException("Error while parsing Json response object", e.InnerException);	
                }
            }

            return lstLocationBuilders;
        }

		/// <summary>
		/// Converts each builder to a Location, renders AddressFormatTemplate for it with space and
		/// comma passed alongside, and rebuilds the Location with every field copied and the
		/// rendered text given as the argument after StreetBox. Output order and count match the
		/// input.
		/// </summary>
		private List<Location> m_FormatAddress(List<LocationBuilder> lstLocationBuilders)
		{
			var lstLocations = new List<Location>();

			foreach (var builder in lstLocationBuilders)
			{
				var formattedLocation         = builder.ToLocation();
				var formattedAddress          = formattedLocation.FormatResult(this.AddressFormatTemplate, new[] {' ', ','});
				Location changedFormatAddress = new Location(formattedLocation.ID, formattedLocation.Position, formattedLocation.CountryName, formattedLocation.CityName, formattedLocation.PostalCodeNumber,
				                                             formattedLocation.StreetName, formattedLocation.StreetNumber, formattedLocation.StreetBox, formattedAddress, 
				                                             formattedLocation.AdministrativeAreaName, formattedLocation.SubAdministrativeAreaName, formattedLocation.PointOfInterest, formattedLocation.Description,
                                                             formattedLocation.CategoryID);
				lstLocations.Add(changedFormatAddress);
			}

			return lstLocations;
		}
		
		/// <summary>
		/// Registers a geocoder named CloudMade whose provider list holds a CacheGeocoderProvider
		/// followed by this provider, then saves it with Update; the order of the Add calls sets
		/// that list order.
		/// </summary>
		public override void Install(LoadableType loadableType)
		{
			base.Install(loadableType);

			var geocoderWriter = new GeocoderWriter();

			geocoderWriter.Name        = "CloudMade";
			geocoderWriter.Description = "CloudMade geocoder";
			
			var geocoderCacheProviderWriter = new CacheGeocoderProvider();
			
			geocoderWriter.Providers.Add(geocoderCacheProviderWriter);
			geocoderWriter.Providers.Add(this);
			
			geocoderWriter.Update();
		}
	}
}
