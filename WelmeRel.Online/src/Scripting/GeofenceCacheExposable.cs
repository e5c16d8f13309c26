using System;
using System.Collections.Generic;

using Jint.Native;

using Privitix.Geo;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Exposed to scripts as the top-level "geofence" object: finds the application's geofences
    /// that contain a position, through the process-wide GeofenceCache.
    /// </summary>
    [TopEditorObject("geofence")]
    [EditorDescription("Geofence methods")]
    public class GeofenceCacheExposable : Exposable
    {
        private IGlobal m_global;
        private int m_iApplicationID;
        private bool m_bThrowOnUnknownTag;

        /// <summary>
        /// bThrowOnUnknownTag: a tag name that does not exist in the application makes find throw
        /// (for scripts run on request, whose caller sees the error) instead of returning an empty
        /// array (for scripts run on every message, where the rule then just does not match).
        /// </summary>
        public GeofenceCacheExposable(IGlobal global, int iApplicationID, bool bThrowOnUnknownTag)
        {
            if (global == null)
                throw new ArgumentNullException("global");

            m_global = global;
            m_iApplicationID = iApplicationID;
            m_bThrowOnUnknownTag = bThrowOnUnknownTag;
        }

        [EditorDescription("Finds the geofences of the application that contain the position given by longitude and latitude.\r\nReturns an array of Geofence objects (empty when none contains the position).",
            "<b>geofence.find(longitude, latitude)</b>\r\n\r\nFinds the geofences of the application that contain the position given by longitude and latitude.\r\nReturns an array of <i>Geofence</i> objects; the array is empty when no geofence contains the position.\r\n",
            typeof(GeofenceExposable))]
        public JsArray find(double longitude, double latitude)
        {
            return m_ToJsArray(GeofenceCache.GetGeofenceCache().FindByApplication(new Position(longitude, latitude), m_iApplicationID));
        }

        [EditorDescription("Finds the geofences with the specified tag that contain the position given by longitude and latitude.\r\nReturns an array of Geofence objects (empty when none contains the position).",
            "<b>geofence.find(longitude, latitude, tag)</b>\r\n\r\nFinds the geofences with the geofence tag named <i>tag</i> that contain the position given by longitude and latitude.\r\nReturns an array of <i>Geofence</i> objects; the array is empty when no such geofence contains the position.\r\n",
            typeof(GeofenceExposable))]
        public JsArray find(double longitude, double latitude, string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return find(longitude, latitude);

            GeofenceCache cache = GeofenceCache.GetGeofenceCache();
            GeofenceTag geofenceTag = cache.TagCache.GetTagByAppAndName(m_iApplicationID, tag);
            if (geofenceTag == null)
            {
                if (m_bThrowOnUnknownTag)
                    throw new ScriptingException("Geofence tag '" + tag + "' does not exist.");

                return m_ToJsArray(new List<GeofenceBag>());
            }

            return m_ToJsArray(cache.FindByTag(new Position(longitude, latitude), geofenceTag.ID));
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return null;
        }

        /// <summary>
        /// Geofences deleted since the cache was built come back as null and are left out.
        /// </summary>
        private JsArray m_ToJsArray(List<GeofenceBag> listGeofences)
        {
            return CreateJsArray(listGeofences.FindAll(x => x != null).ConvertAll(x => new GeofenceExposable(x, m_global)), m_global);
        }
    }
}
