/*
 * Decides whether a session may perform a geofence operation by checking its application
 * privileges. The constructor arguments choose which edit privilege is required. When no flag is
 * set, Authorize accepts any one of several read or edit geofence privileges.
 */
using Privitix.DAO;
using Privitix.Directory.Security;

#pragma warning disable 1591

namespace WelmeRel.Online.Geofence.Security
{
    public class GeofenceAuthorize : AuthorizeOperation
    {
        /// <summary>
        /// All three requirement flags default to false, so a constructor that leaves one out does
        /// not require that privilege.
        /// </summary>
        private bool m_bRequireGeofenceEdit = false;

        private bool m_bRequireRouteEdit = false;

        private bool m_bRequireTagEdit = false;
        #region Constructors

        public GeofenceAuthorize(bool bRequireGeofenceEdit)
        {
            m_bRequireGeofenceEdit = bRequireGeofenceEdit;
        }

        public GeofenceAuthorize(bool bRequireGeofenceEdit, bool bRequireRouteEdit)
        {
            m_bRequireGeofenceEdit = bRequireGeofenceEdit;
            m_bRequireRouteEdit = bRequireRouteEdit;
        }

        public GeofenceAuthorize(bool bRequireGeofenceEdit, bool bRequireRouteEdit, bool bRequireTagEdit)
        {
            m_bRequireGeofenceEdit = bRequireGeofenceEdit;
            m_bRequireRouteEdit = bRequireRouteEdit;
            m_bRequireTagEdit = bRequireTagEdit;
        }

        #endregion

        /// <summary>
        /// Only the first required flag that is set is checked, in the order route, geofence, tag,
        /// so a route requirement ignores the other two.
        /// </summary>
        public override bool Authorize(Privitix.Directory.Session session)
        {
            bool bAuthorize = false;

            //We got permission to edit routes
            if (m_bRequireRouteEdit)
            {
                // For example, new GeofenceAuthorize(true, true) requires only _EditRouteGeofence,
                // so a session that has _EditGeofence but not that privilege is refused.
                if (session.CheckApplicationPrivilege("_EditRouteGeofence"))
                    bAuthorize = true;
            }
            //We have premission to edit Geofences
            else if (m_bRequireGeofenceEdit)
            {
                if (session.CheckApplicationPrivilege("_EditGeofence"))
                    bAuthorize = true;
            }
            else if(m_bRequireTagEdit)
            {
                if (session.CheckApplicationPrivilege("_EditGeofenceTags"))
                    bAuthorize = true;
            }
            else //Minore rights
            {
                // Any single read or edit privilege is enough here, and the checks stop at the
                // first one that is granted.
                if (session.CheckApplicationPrivilege("_ReadGeofence") ||
                    session.CheckApplicationPrivilege("_ReadGeofencesInTag") ||
                    session.CheckApplicationPrivilege("_EditGeofence") ||
                    session.CheckApplicationPrivilege("_EditGeofenceTags") ||
                    session.CheckApplicationPrivilege("_EditRouteGeofence"))
                    bAuthorize = true;
            }

            // A missing privilege gives false rather than an exception.
            return bAuthorize;
        }
    }
}
