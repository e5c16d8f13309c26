/*
 * Defines a click script that runs on Add, Edit and Delete operations of circular, polygon and
 * route geofences.
 */
using Privitix.ObjectEvent;
using Privitix.Reflection;
using Privitix.Scripting;
using WelmeRel.Online.Geofence;
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Scripting
{
    [Loadable(
        Description = "Geofence click script")]
    public class GeofenceClickScript : ClickScript
    {
        public override string Kind
        {
            get
            {
                return "Geofence";
            }
        }

        public override Type[] PublisherTypes
        {
            get
            {
                return new Type[] { typeof(CircularGeofence), typeof(PolygonGeofence), typeof(RouteGeofence) };
            }
        }

        public override string[] Operations
        {
            get
            {
                return new string[]
				{
					"Add",
					"Edit",
                    "Delete"
				};
            }
        }

        /// <summary>
        /// Finds the test geofence by exact name among the application's geofences; Find returns
        /// the first match when names repeat. When no name matches, the exception text tells the
        /// user to pick a geofence. The result is a generic business-object item built from the
        /// geofence table and ID, not the geofence bag itself.
        /// </summary>
        public override object GetTestPublisher(string strPublisherName)
        {
            GeofenceBag matchingGeofence = null;
            GeofenceCollection geofenceCollection = new GeofenceCollection();
            List<GeofenceBag> geofences = new List<GeofenceBag>(
                geofenceCollection.GetForUIByApplication(this.ApplicationID));

            matchingGeofence = geofences.Find(g => g.Name == strPublisherName);
            if (matchingGeofence == null)
            {
                throw new Exception("Select a geofence to execute for in the Geofence panel.");
            }

            return Privitix.DAO.BOItem.CreateBoItem("geofence", "geofence_id", matchingGeofence.ID);
        }
    }
}
