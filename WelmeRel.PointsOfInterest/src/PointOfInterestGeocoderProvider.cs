/*
 * Geocoder provider that answers text queries and reverse lookups from the current application's
 * points of interest. Geocode runs a text search limited to the application's category IDs.
 * ReverseGeocode groups categories by their nonzero geocoding tolerance, tries the groups from the
 * smallest tolerance up with negative tolerances last, and returns only the first location from
 * the first group that yields any. That location's address can be prefixed with a localized
 * distance and compass direction. The grouping is cached per instance and rebuilt when the
 * context's application changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


using Privitix.Directory;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.Providers;
using Privitix.Reflection;
using Privitix.Threading;
using Privitix.Localization;

using NLog;

namespace WelmeRel.PointsOfInterest
{
    [Loadable(Description = "POI geocoder", Installable = true)]

    public class PointOfInterestGeocoderProvider : GeocoderProvider
    {
        /// <summary>
        /// A set of categories sharing one exact geocoding tolerance, searched together with that
        /// tolerance.
        /// </summary>
        class ToleranceCategoryGroup : IComparable
        {
            public ToleranceCategoryGroup( LocationCategoryBag category)
            {
                Categories = new List<LocationCategoryBag>( new LocationCategoryBag[] { category});
                Tolerance = category.GeocodingTolerance;
            }
            public List< LocationCategoryBag> Categories { get; private set; }
            public double Tolerance { get; private set;}
            public LocationCategoryBag GetCategory( int iID)
            {
                return Categories.Find( ( c) => c.ID == iID);
            }
            /// <summary>
            /// A negative tolerance is treated as double.MaxValue, so it sorts after every
            /// nonnegative one: tolerances 50, -1 and 10 sort as 10, 50, -1. Comparing with
            /// anything that is not a group returns -1.
            /// </summary>
            public int CompareTo( object obj)
            {
                int iCompare = -1;
                ToleranceCategoryGroup group = obj as ToleranceCategoryGroup;
                if( group != null)
                {
                    double dblTolerance = Tolerance < 0 ? double.MaxValue : Tolerance;
                    double dblOtherTolerance = group.Tolerance < 0 ? double.MaxValue : group.Tolerance;
                    iCompare = dblTolerance.CompareTo( dblOtherTolerance);
                }
                return iCompare;
            }
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #region Member data
        private int m_iLoadedApplicationID = 0;
        private List<ToleranceCategoryGroup> m_lstGroupedCategories;
        private ReadOnlyCollection<String> m_Supports = null;
        #endregion

        #region GeocoderProvider Members

        public override GeocodeResult Geocode(string strQuery)
        {
            LocationCategoryReader reader = new LocationCategoryReader();
            int[] iCategories = reader.GetCategoryIDsByApplication(Context.ApplicationID);

            LocationReader pr = new LocationReader();

            List<Location> locCollection = new List<Location>(pr.QueryLocations(strQuery, iCategories, 10));

            return (new GeocodeResult(locCollection, Name, strQuery, "OK"));
        }

        public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
        {
            // An empty list gives an empty result with count 0. Otherwise only the first position
            // is looked up, while the reported count covers all positions.
            if (lstPositions.Count == 0)
                return new ReverseGeocodeResult(new List<Location>(), 0, Name, "OK");

            Position posClicked = lstPositions[0];

            LocationReader locationReader = new LocationReader();

            List<Location> locations = new List<Location>();
            
            foreach( ToleranceCategoryGroup group in GetCategoriesGroupedByZoomAndTolerance())
            {
                int[] arrCategories = group.Categories.ConvertAll(c => c.ID).ToArray();
                // Only the first location returned for a group is used; the inner break stops
                // after it.
                foreach( var loc in locationReader.QueryNearest( posClicked, group.Tolerance, arrCategories))
                {
                    // When the category's address options are above zero, the address becomes
                    // "distance direction of-word address", with the direction giving where the
                    // clicked point lies as seen from the POI.
                    if( group.GetCategory( loc.CategoryID).GeocodingAddressOptions > 0)
                    {
                        // Compose the address of the POI using bearing, distance and the POIs name
                        loc.Address = string.Format( "{0} {1} {2}", 
                            m_GetDistanceBearing( loc.Position, posClicked),
                            Session.CurrentSession.Locale.Lang["PointsOfInterest"].Server["of"],
                            loc.Address);
                    }
                    locations.Add( loc);
                    break;
                }
                // Stops at the first group that produced a location, so a group with a smaller
                // tolerance takes precedence over larger ones.
                if( locations.Count > 0)
                    break;

            }
            return (new ReverseGeocodeResult(locations, lstPositions.Count, Name, "OK"));
        }

        /// <summary>
        /// The bearing is shifted by 23 and divided by 45, then truncated to pick a direction key.
        /// A bearing of 30 gives 53/45 → 1 → "NE", and 350 gives 373/45 → 8 → "N". The index stays
        /// inside the nine-entry array only for bearings from just above -23 to below 382.
        /// </summary>
        private string m_GetDistanceBearing( Position posFrom, Position posTo)
        {
            string strDistance = Session.CurrentSession.Locale.LocalizeValue(
                "TRACK_DISTANCE",                // Major
                posFrom.Distance( posTo),       // Value
                typeof( double),                // Type to localize
                new FormatOptions( true));      // FormatOptions

            // Calculate the bearing
            double dblBearing = posFrom.Bearing( posTo);
            // Get the direction
            int iDirection = (int)(((dblBearing + 23) / 45));

            return string.Format( "{0} {1}", strDistance, Session.CurrentSession.Locale.Lang["PointsOfInterest"].Server[m_directions[iDirection]]);
        }

        /// <summary>
        /// The ninth "N" covers bearings that wrap round near 360.
        /// </summary>
        private static readonly string[] m_directions = new string[] { "N", "NE", "E", "SE", "S", "SW", "W", "NW", "N" };

        /// <summary>
        /// Rebuilt when nothing is cached or the context's application differs from the one loaded.
        /// Categories with tolerance 0 are left out, and the rest are grouped by exact tolerance
        /// equality.
        /// </summary>
        private List<ToleranceCategoryGroup> GetCategoriesGroupedByZoomAndTolerance()
        {
            if ( m_lstGroupedCategories == null ||!( m_iLoadedApplicationID == Context.ApplicationID))
            {
                m_iLoadedApplicationID = Context.ApplicationID;
                m_lstGroupedCategories = new List<ToleranceCategoryGroup>();

                LocationCategoryReader categoryReader = new LocationCategoryReader();
                foreach (LocationCategoryBag cat in categoryReader.GetCategoriesByApplication(Context.ApplicationID))
                {
                    if( cat.GeocodingTolerance != 0)
                    {
                        ToleranceCategoryGroup group = m_lstGroupedCategories.Find(( g) => g.Tolerance == cat.GeocodingTolerance);
                        if( group != null)
                        {
                            group.Categories.Add( cat);
                        }
                        else
                        {
                            m_lstGroupedCategories.Add( new ToleranceCategoryGroup(cat));
                        }
                    }
                }
                // Uses the group CompareTo, giving ascending tolerance with negative tolerances at
                // the end.
                m_lstGroupedCategories.Sort();
            }
            return m_lstGroupedCategories;            
        }

        /// <summary>
        /// Built once per instance: the base fields plus "PointOfInterest".
        /// </summary>
        public override ReadOnlyCollection<string> GetSupportedFields()
        {
            if (m_Supports == null)
            {
                List<string> res = new List<string>(base.GetSupportedFields());
                res.Add("PointOfInterest");

                m_Supports = res.AsReadOnly();
            }        
            return (m_Supports);
        }

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return "PointOfInterest";
            }
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public override List<Type> Dependencies
        {
            get
            {
                List<Type> list = new List<Type>();
                list.Add(typeof(CacheGeocoderProvider));
                list.Add(typeof(GoogleGeocoderProvider));
                return (list);
            }
        }
        #endregion

        /// <summary>
        /// Registers two geocoders: "POI", using only this provider, and "POI + Google", which
        /// lists this provider, then the cache provider, then the Google provider.
        /// </summary>
        public override void Install(LoadableType loadableType)
        {
            // Always call this
            base.Install(loadableType);

            GeocoderWriter g = new Privitix.Geo.Geocoding.GeocoderWriter();
            g.Name = "POI";
            g.Providers.Add( this);
            g.Update();
            g = new Privitix.Geo.Geocoding.GeocoderWriter();
            g.Name = "POI + Google";
            g.Providers.Add( this);
            g.Providers.Add( new CacheGeocoderProvider());
            g.Providers.Add( new GoogleGeocoderProvider());
            g.Update();


        }

    }
}
