/*
 * Makes stored geofences usable as a geocoding provider. Forward geocoding asks the database for
 * the context application's geofences that match the query and returns each one's bounding-box
 * center, labelled with its name. Reverse geocoding looks up each position in the shared
 * GeofenceCache and returns that position once for every containing geofence. Both operations skip
 * geofences not allowed in geocoding. Installing the provider registers two geocoders, one using
 * only this provider and one that chains it with the cache and Google providers.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.Providers;
using Privitix.Reflection;
using Privitix.Geo;

using NLog;

namespace WelmeRel.Online.Geofence
{
    [Loadable(Description = "Geofence geocoder", Installable = true)]
    public class GeofenceGeocodeProvider : GeocoderProvider
    {
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Context supplies the application whose geofences are searched, so it must be set before
        /// either method is called.
        /// </summary>
        public override GeocodeResult Geocode(string strQuery)
        {
            if (Context == null)
            {
                throw new ArgumentException("GeofenceGeocodeProvider.Geocode() cannot execute with Context set to null");
            }

            List<Location> locations = new List<Location>();

            //Get all the geofences
            GeofenceCollection colGeofences = new GeofenceCollection();
            // Matching the query text against geofences is done entirely by the DAO.
            foreach (var geofenceBag in colGeofences.GetByApplicationAndQuery(Context.ApplicationID, strQuery))
            {
                //Add to results if it is included in geocoding
                if (geofenceBag.AllowedInGeocoding)
                {
                    LocationBuilder builder = new LocationBuilder();
                    // The bounding-box center, not a point of the shape; for an L-shaped polygon
                    // this point can lie outside the geofence itself.
                    builder.Position = geofenceBag.BoundingBox.Center;
                    builder.Address = geofenceBag.Name;
                    builder.PointOfInterest = geofenceBag.Name;

                    locations.Add(builder.ToLocation());
                }
            }

            return new GeocodeResult(locations, this.Name, strQuery, "OK");
        }

        public override ReverseGeocodeResult ReverseGeocode(List<Position> lstPositions)
        {
            if (Context == null)
            {
                throw new ArgumentException("GeofenceGeocodeProvider.ReverseGeocode() cannot execute with Context set to null");
            }

            List<Location> locations = new List<Location>();
            foreach (Position position in lstPositions)
            {
                // After the first call this returns the already-built singleton, so calling it
                // inside the loop costs one field read per position.
                GeofenceCache cache = GeofenceCache.GetGeofenceCache();
                // A position inside two geofences adds two locations, and a position inside none
                // adds nothing, so the result count can differ from the number of positions.
                foreach (var geofenceBag in cache.FindByApplication(position, Context.ApplicationID))
                {
                    //Add to results if it is included in geocoding
                    if (geofenceBag.AllowedInGeocoding)
                    {
                        LocationBuilder builder = new LocationBuilder();
                            builder.Position = position;
                            builder.Address = geofenceBag.Name;
                            builder.PointOfInterest = geofenceBag.Name;

                            locations.Add(builder.ToLocation());
                    }
                }
            }

            return new ReverseGeocodeResult(locations, lstPositions.Count, this.Name, "OK");
        }

        public override string Name
        {
            get { return "Geofence"; }
        }

        /// <summary>
        /// The providers that Install chains after this one.
        /// </summary>
        public override List<Type> Dependencies
        {
            get
            {
                List<Type> lDependencies= new List<Type>();
                lDependencies.Add(typeof(CacheGeocoderProvider));
                lDependencies.Add(typeof(GoogleGeocoderProvider));
                
                return lDependencies;
            }
        }

        /// <summary>
        /// Providers are added in list order, with this provider first in both geocoders; each
        /// GeocoderWriter is persisted by its Update call.
        /// </summary>
        public override void Install(LoadableType loadableType)
        {
            base.Install(loadableType);
            var geocoder = new GeocoderWriter();
            geocoder.Name = "Geofence";
            geocoder.Providers.Add(this);
            geocoder.Update();

            geocoder = new GeocoderWriter();
            geocoder.Name = "Geofence + Google";
            geocoder.Providers.Add(this);
            geocoder.Providers.Add(new CacheGeocoderProvider());
            geocoder.Providers.Add(new GoogleGeocoderProvider());
            geocoder.Update();

        }
    }
}
