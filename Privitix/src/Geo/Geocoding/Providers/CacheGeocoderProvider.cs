/*
 * Answers reverse geocoding from cached results: each position is looked up first in the shared
 * in-memory cache, then in the database cache for this provider and the context language. A
 * database hit is copied into memory for later calls. WriteToDatabaseCache fills both caches.
 * PositionToHash packs a coordinate pair into one 64-bit key.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;
using Privitix.Profiling;

namespace Privitix.Geo.Geocoding.Providers
{
    [Loadable]
    public class CacheGeocoderProvider : GeocoderProvider
    {
        public static readonly double SEARCH_TOLERANCE_METERS = 5.0;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Forward queries are not served from the cache; the result carries a null location with
        /// status OK.
        /// </summary>
        public override GeocodeResult Geocode(string strGeocodeQuery)
        {
            return new GeocodeResult(null, Name, strGeocodeQuery,"OK");
        }

        public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
        {
            List<Location> lstLocations;

            // An empty list skips every cache lookup and yields an empty location list.
            if (lstPositions.Count > 0)
                lstLocations = m_SearchDatabaseCacheByProviderID(this.Id, lstPositions, Context.LanguageKey);
            else
                lstLocations = new List<Location>();

            // The input count is passed separately because positions with no cache hit are left
            // out of the location list.
            return new ReverseGeocodeResult(lstLocations, lstPositions.Count, Name, "OK");
        }

        public override string Name
        {
            get
            {
                return "Cache";
            }
        }


        private List<Location> m_SearchDatabaseCacheByProviderID(int iGeocoderProviderID, List<Position> lstPositions, string strLanguageKey)
        {
            List<Location> lstLocations = new List<Location>();

            GeocoderCacheReader gcr = new GeocoderCacheReader();

            MemoryCacheGeocoderProvider mcgp = MemoryCacheGeocoderProvider.Singleton;

            foreach (Position position in lstPositions)
            {
                Location location;
                if (!mcgp.ReverseGeocode(position, out location))
                {
                    // Only the first database match is used. It is put into the memory cache so
                    // the next lookup of this position does not read the database.
                    List<Location> tmpSearch = gcr.GetByProviderIDPositionLanguage(iGeocoderProviderID, position, strLanguageKey);

                    if ((null != tmpSearch) && (tmpSearch.Count > 0))
                    {
                        location = tmpSearch[0];

                        mcgp.Cache(new List<Location>(new Location[] { location}));
                    }
                }
                else
                {
                    ProfilerManager.Profile("ReverseGeocode", "MemCache");
                }

                if (null != location)
                {
                    // The returned copy carries the requested position rather than the position
                    // stored in the cache.
                    Location loc = new LocationBuilder(location) { Position = position}.ToLocation();

                    lstLocations.Add(loc);
                }
            }

            return lstLocations;
        }

        public void WriteToDatabaseCache(List<Location> lstLocations)
        {
            WriteToDatabaseCache(lstLocations, Context.LanguageKey);
        }

        public void WriteToDatabaseCache(List<Location> lstLocations, string strLanguageKey)
        {
            GeocoderCacheWriter gcw = new GeocoderCacheWriter();
            gcw.AddLocations(lstLocations, this.Id, strLanguageKey);
            gcw.Update();

            // Filling the memory cache as well lets later reverse lookups of these locations be
            // answered without reading the database.
            MemoryCacheGeocoderProvider.Singleton.Cache(lstLocations);
        }

        public static long PositionToHash(Position position)
        {
            return PositionToHash(position.Longitude, position.Latitude);
        }

        public static long PositionToHash(double dblLon, double dblLat)
        {

            //* +----------------------------------+----------------------------------+
            //* |11111111111111111111111111111111  |22222222222222222222222222222222  |
            //* +----------------------------------+----------------------------------+
            //* |                longitude (32)    |                  latitude        |
            //* +----------------------------------+----------------------------------+

            int lon = (int)((dblLon + 180) * 1000);
            // Each coordinate is shifted to be non-negative and truncated to three decimals. For
            // example, lon -122.5 gives 57500 and lat 37.25 gives 127250, so the key is 57500 <<
            // 32 | 127250.
            int lat = (int)((dblLat + 90) * 1000);

            long llon = ((long)lon) << 32;
            long llat = (long)lat;

            long llonlat = llon | llat;

            return llonlat;
        }        
    }
}
