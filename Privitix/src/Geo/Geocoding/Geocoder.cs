using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NLog;
using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Serialization;
using Privitix.Directory;
using Privitix.Configuration;
using Privitix.Profiling;

namespace Privitix.Geo.Geocoding {
	/// <summary>
	/// Geocoder
	/// </summary>
	public class Geocoder : IPublisher {

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		char[] m_charAddressFormatTrimStartEnd = new char[] { ',', ' ' };
		private readonly SortedList<int, GeocoderProvider> m_lstProviders;
		private int m_iID;
		private string m_strName;
		private string m_strDescription;
		private GeocodeContext m_context = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public Geocoder(SortedList<int, GeocoderProvider> lstProviders) :
			this(lstProviders, 0, null, null) {
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public Geocoder(SortedList<int, GeocoderProvider> lstProviders, int iID, string strName, string strDescription) {
			m_lstProviders = lstProviders;
			m_iID = iID;
			m_strName = strName;
			m_strDescription = strDescription;
		}

		internal void SetContext(GeocodeContext context) {
			m_context = context;
			if (m_lstProviders != null) {
				foreach (GeocoderProvider provider in m_lstProviders.Values) {
					provider.SetContext(context);
				}
			}
		}

		/// <summary>
		/// Context
		/// </summary>
		public GeocodeContext Context {
			get { return m_context; }
		}


		#region Reverse Geocoding functions
		/// <summary>
		/// Returns a ReverseGeocodeReturnValue from a list of positions
		/// </summary>
		public ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions) {
			return ReverseGeocode(lstPositions, null);
		}

		/// <summary>
		/// Reverse Geocode using a maximum of two geocoding providers, one caching provider which checks if the position is can be displayed with a specified precision and one provider
		/// </summary>
		public ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions, string field) {
			/*List that will contain the location for each position*/
			List<Location> lstLocations = new List<Location>();
			List<Location> databaseCacheList = new List<Location>();

			// Counts locations per provider source name; it becomes the summary string such as
			// "Google(2), Cache(1)".
			Dictionary<string, int> dictGeocoderSources = new Dictionary<string, int>();
			// One entry per input position, holding indexes into the flat location list, so map[k]
			// lists the results for position k.
			List<List<int>> map = new List<List<int>>();

			for (int keyCnt = 0; keyCnt < lstPositions.Count; ++keyCnt) {
				map.Add(new List<int>());

				Position position = lstPositions[keyCnt];
				/*The database cache should not be updated with websessionlocations because of their inherited poor accuracy.*/
				bool isWebSessionPosition = false;
                    /*Get the appropriate location for the position.*/
                ReverseGeocodeResult result = m_DoReverseGeocode(position, field, out isWebSessionPosition);

				// A position with no results still gets an empty map entry, so the map length
				// always equals the number of positions.
				if (result.Locations != null) {
					if (!dictGeocoderSources.ContainsKey(result.GeocoderProviderSource)) {
						dictGeocoderSources[result.GeocoderProviderSource] = 0;
					}

					foreach (Location location in result.Locations) {
						map[keyCnt].Add(lstLocations.Count);
						lstLocations.Add(location);
						dictGeocoderSources[result.GeocoderProviderSource]++;
						// This flag is set once the cache provider has been passed, so only
						// results from providers after it are written back to the database cache.
						if (isWebSessionPosition) {
							databaseCacheList.Add(location);
						}
					}
				}
			}


			// The cache is written once per batch rather than once per position.
			if (databaseCacheList.Count > 0) {
				m_AddToDatabaseCache(databaseCacheList, Context.LanguageKey);
			}

			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, int> pair in dictGeocoderSources) {
				builder.AppendFormat("{0}({1}), ", pair.Key, pair.Value);
			}

			// Drops the trailing ", " left by the last entry; an empty builder is left as it is.
			if (builder.Length > 0) {
				builder.Length -= 2;
			}

			return new ReverseGeocodeResult(m_FormatResults(lstLocations, m_charAddressFormatTrimStartEnd), lstPositions.Count, builder.ToString(), "OK", map);
		}

		/// <summary>
		/// For each reverse geocoding request locate the hit from each provider.
		/// </summary>
		ReverseGeocodeResult m_DoReverseGeocode(Position position, string field, out bool bCacheResult)
		{
			// Providers need the application's language and template, which only arrive through
			// SetContext.
			if (m_context == null) {
				throw new InvalidOperationException("GeocodeContext not set. Use GeocoderFactory to get a geocoder");
			}

			// A null position is treated as (0,0) and so gets the placeholder result below.
			if (position == null) {
				position = new Position(0, 0);
			}

			bCacheResult = false;

			ReverseGeocodeResult result = new ReverseGeocodeResult(new List<Location>(), 1, "Invalid", "OK");

			// (0,0) is taken to mean no fix; it returns a blank location without calling any
			// provider.
			if (position.Longitude == 0 && position.Latitude == 0) {
				result.Locations.Add(new Location(position, string.Empty, string.Empty, "0", string.Empty, "0", "0", string.Empty));
				return result;
			}

			// In cluster mode, after the cache provider one later provider is chosen at random and
			// every other one is skipped.
			int startProvider = 0;
			bool resumeReverseGeocode = false;

			for (int i = 0; i < Providers.Count; ++i) {
				// Once a random start is chosen, only that one index runs. If it returns nothing
				// the loop ends, and the last result (possibly empty) is returned.
				if (resumeReverseGeocode && startProvider != i) {
					continue;
				}

				GeocoderProvider provider = Providers[i];

				try {
					// A provider is used only when no field is requested or when it supports the
					// field.
					if (string.IsNullOrEmpty(field) || provider.GetSupportedFields().Contains(field)) {
						ProfilerManager.Profile("ReverseGeocode", provider.Name);
						result = provider.ReverseGeocode(new List<Position>(new Position[] { position }));
						if (result.Locations != null && result.Locations.Count > 0) {
							break;
						}
					}
				} catch (Privitix.Exceptions.FatalReverseGeocodeException e) {
					ObjectEventManager oEventManager = new ObjectEventManager();
					oEventManager.Signal(this, "Notification", provider.Name + " provider failed. " + e.Message);
				} catch (Exception e) {
					m_nlog.ErrorException(string.Format("Error using ReverseGeocode for {0}", provider), e);
				}

				//Setup for a resume geocode run when a cache hit is received.
				if (provider is Privitix.Geo.Geocoding.Providers.CacheGeocoderProvider) {
					bCacheResult = true;
					string url = provider.Url;

					// The random index is drawn from i+1 up to Count-1 inclusive, e.g. i=0 with 4
					// providers gives 1, 2 or 3. The last-index check keeps that range non-empty.
					if (!string.IsNullOrEmpty(url) && String.Compare(url.Trim(), "cluster", true) == 0 && i != Providers.Count - 1) {
						resumeReverseGeocode = true;
						Random random = new Random();
						startProvider = random.Next(i + 1, Providers.Count);
					}
				}
			}

			ProfilerManager.EndProfile("ReverseGeocode");

			return result;
		}
		#endregion // ReverseGeocode(List<Position> lstPositions)



		#region Geocoding functions

		/// <summary>
		/// Gets a list of geocoded items matching the search query.
		/// </summary>
		/// <param name="strGeocodeQuery">
		///	This search query works the same as a normal Google search. It accepts addresses, city names, country names and other geographical objects
		///	like points of interests and celebrity sites.
		///	<br/>
		///	
		///	Example: Norrköping; Sweden; Eiffeltornet; Eiffel Tower.
		///</param>
		public GeocodeResult Geocode(string strGeocodeQuery) {
			if (m_context == null) {
				throw new InvalidOperationException("GeocodeContext not set. Use GeocoderFactory to get a geocoder");
			}

			string strGeocoderSource = "";
			List<Location> lstLocations = new List<Location>();
			List<Location> lstDatabaseCacheAdd = new List<Location>();

			bool isCacheResult = false;

			//Cycle through providers
			for (int i = 0; i < Providers.Count; ++i) {

				GeocoderProvider provider = Providers[i];

				// Geocode never queries the cache provider. It only marks that providers after it
				// should feed the cache.
				if (provider is Privitix.Geo.Geocoding.Providers.CacheGeocoderProvider) {
					isCacheResult = true;
				} else {
					GeocodeResult result = new GeocodeResult();
					try {
						ProfilerManager.Profile("Geocode", provider.Name);
						result = provider.Geocode(strGeocodeQuery);
					} catch (Exception e) {
                        m_nlog.Error("Geocode failed for {0}", provider);
                        m_nlog.ErrorException(e.GetType().ToString(), e);
					}

					if (result.Locations != null && result.Locations.Count > 0) {
						if (isCacheResult) {
							lstDatabaseCacheAdd.AddRange(result.Locations);
						}
						//geocodersource | geocodersource(returned rows)
						strGeocoderSource += result.GeocoderProviderSource + "(" + result.Locations.Count + ")";
						lstLocations.AddRange(result.Locations);
						// The first provider that returns results wins; later providers are not
						// queried.
						break;
					}
				}
			}

			ProfilerManager.EndProfile("Geocode");
			//Return result.
			m_AddToDatabaseCache(lstDatabaseCacheAdd, Context.LanguageKey);
			List<Location> lstFormattedLocations = m_FormatResults(lstLocations, m_charAddressFormatTrimStartEnd);
			return new GeocodeResult(lstFormattedLocations, strGeocoderSource, strGeocodeQuery, "OK");
		}

		/// <summary>
		/// Add new rows to the database cache.
		/// </summary>
		void m_AddToDatabaseCache(List<Location> lstLocations, string strLanguageKey) {
			// An empty list is skipped, so no database call is made.
			if (lstLocations.Count > 0) {
				for (int i = 0; i < Providers.Count; ++i) {
					Privitix.Geo.Geocoding.Providers.CacheGeocoderProvider cacheProvider = Providers[i] as Privitix.Geo.Geocoding.Providers.CacheGeocoderProvider;

					if (cacheProvider != null) {
						cacheProvider.WriteToDatabaseCache(lstLocations, strLanguageKey);
					}
				}
			}
		}
		#endregion // Geocode(string strGeocodeQuery)

		List<Location> m_FormatResults(List<Location> lstLocations, char[] charsTrimStartEnd) {
			// Falls back to "[ADDRESS]" when there is no context or the template is empty. The
			// trim characters are passed in but not used here.
			string format = (m_context != null && !string.IsNullOrEmpty(m_context.AddressFormatTemplate)) ? m_context.AddressFormatTemplate : "[ADDRESS]";
			List<Location> lstFormattedLocations = new List<Location>();

			foreach (Location location in lstLocations) {
				lstFormattedLocations.Add(location.ToFormattedResultLocation(format));
			}

			return lstFormattedLocations;
		}


		public override string ToString() {
			return string.Format("{0} Type:{1}", Name, GetType().FullName);
		}


		/// <summary>
		/// Get value of collection of items.
		/// </summary>
		public SortedList<int, GeocoderProvider> Providers {
			get { return m_lstProviders; }
		}

		/// <summary>
		/// Id (Primary Key)
		/// </summary>
		public int ID {
			get { return m_iID; }
			set { m_iID = value; }
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name {
			get { return m_strName; }
			set { m_strName = value; }
		}

		/// <summary>
		/// Description
		/// </summary>
		public string Description {
			get { return m_strDescription; }
			set { m_strDescription = value; }
		}
	}
}
