/*
 * Maps a geofence ID and a geofence action onto the geofence_event_argument table, on top of the
 * event argument columns that the base DAO handles.
 */
using System;
using WelmeRel.Online.Event.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Geofence.DAO
{
    /// <summary>
    /// Summary description for GeofenceEventArgumentDAOSQL.
    /// </summary>
    public abstract class GeofenceEventArgumentDAOSQL : EventArgumentWriterDAOSQL
    {
        private static readonly string TABLE_NAME = "geofence_event_argument";

        public GeofenceEventArgumentDAOSQL()
        {
        }
        
        public int GeofenceID
        {
            get { return this.GetInteger(GeofenceEventArgumentDAOSQL.TABLE_NAME, "geofence_id"); }
            set { this.SetInteger(GeofenceEventArgumentDAOSQL.TABLE_NAME, "geofence_id", value); }
        }

        public GeofenceAction Action
        {
            // The action is stored as its integer value; the cast back does not check it, so an
            // unknown stored number yields an undefined GeofenceAction.
            get { return (GeofenceAction)this.GetInteger(GeofenceEventArgumentDAOSQL.TABLE_NAME, "geofence_action"); }
            set { this.SetInteger(GeofenceEventArgumentDAOSQL.TABLE_NAME, "geofence_action", (int)value); }
        }

        /// <summary>
        /// Tells the base class which child table this DAO adds.
        /// </summary>
        protected override string ChildTableName
        {
            get 
            {
                return TABLE_NAME;
            }
        }
    } // End of class
}
