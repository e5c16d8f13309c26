/*
 * Holds an immutable geofence tag: the base tag's ID, name, description and application ID, plus
 * its own copy of geofence IDs, a visibility flag, a colour string and a geocoding flag. All of
 * these are set only through the constructors and exposed through read-only serialized properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory
{
    [SerializeAttribute]
    public class GeofenceTag : Privitix.Directory.Tag, Privitix.IBORepresentation, Privitix.ObjectEvent.IPublisher
    {
        /// <summary>
        /// The tag's own copy of the caller's list, never null after construction; outside code
        /// sees it only through the read-only wrapper.
        /// </summary>
        List<int> m_listGeofenceIDs;
        bool m_alwaysVisible = false;
        string m_color = "#FF0000";
        bool m_bUseInGeocoding = true;

        public GeofenceTag(int iID, string strName, string strDescription, int iApplicationID, List<int> listGeofenceIDs, bool bUseInGeocoding)
            : base(iID, strName, strDescription, iApplicationID)
        {
            // Copying means later changes to the caller's list don't reach the tag; a null list
            // becomes empty.
            m_listGeofenceIDs = (listGeofenceIDs == null) ? new List<int>() : new List<int>(listGeofenceIDs);
            m_bUseInGeocoding = bUseInGeocoding;
        }


        /// <summary>
        /// Chains to the shorter constructor first and then overwrites the defaults, so a null
        /// color passed here replaces the red default.
        /// </summary>
        public GeofenceTag(int iID, string strName, string strDescription, int iApplicationID, List<int> listGeofenceIDs, bool alwaysVisible, bool bUseInGeocoding, string color)
            : this(iID, strName, strDescription, iApplicationID, listGeofenceIDs, bUseInGeocoding)
        {
            this.m_alwaysVisible = alwaysVisible;
            this.m_color = color;
        }

        [SerializeAttribute("geofenceIds")]
        public System.Collections.ObjectModel.ReadOnlyCollection<int> GeoFenceIDs
        {
            get
            {
                return m_listGeofenceIDs.AsReadOnly();
            }
        }

        public override Type RepresentingBOType
        {
            get { return typeof(GeofenceTagWriter); }
        }

        [SerializeAttribute]
        public bool AlwaysVisible
        {
            get { return m_alwaysVisible; }
        }

        [SerializeAttribute]
        public string Color
        {
            get { return m_color; }
        }


        [SerializeAttribute]
        public bool UseInGeocoding
        {
            get { return m_bUseInGeocoding; }
        }
    }
}
