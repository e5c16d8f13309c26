using System;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Geofence.DAO;

namespace WelmeRel.Online.Geofence
{
    /// <summary>
    /// Read-side queries for geofences, delegated to the SQL collection DAO.
    /// </summary>
    public class GeofenceCollection : BOReaderBase
    {
        public GeofenceCollection()
            : base()
        {
            this.DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetGeofenceCollectionDAO();
        }

        #region GetGeofenceCount
        /// <summary>
        /// Gets the number of geofences using a specific Tag
        /// </summary>
        /// <param name="iTag">The Tag ID</param>
        /// <returns>The count of the geofences assigned to the tag</returns>
        public int GetGeofenceCount(int iTag)
        { return DAO.GetGeofenceCount(iTag);}
        #endregion GetGeofenceCount

        #region GetByApplicationAndQuery
        /// <summary>
        /// Returns bags for one application whose data matches the query string. The matching rules
        /// sit in the DAO.
        /// </summary>
        public IEnumerable<GeofenceBag> GetByApplicationAndQuery(int iAppID, String strQuery)
        {
            return DAO.GetByApplicationAndQuery(iAppID, strQuery);
        }
        #endregion GetByApplicationAndQuery

        #region GetByTag
        /// <summary>
        /// Gets the Geofences by tag.
        /// </summary>
        /// <param name="iTagID">The Geofence Tag ID.</param>
        /// <returns>The collection of Geofence objects</returns>
        public IEnumerable<Geofence> GetByTag(int iTagID)
        { return DAO.GetByTag(iTagID);}
        #endregion GetByTag

        #region GetByApplication
        /// <summary>
        /// Gets the Geofences by parent Appliation .
        /// </summary>
        /// <param name="iAppID">The Application ID.</param>
        /// <returns>The collection of Geofence objects</returns>
        public IEnumerable<Geofence> GetByApplication(int iAppID)
        { return DAO.GetByApplication(iAppID); }
        #endregion GetByApplication

        #region GetForUIByTag
        /// <summary>
        /// Gets the geofence bags by tag.
        /// </summary>
        /// <param name="iTagID">The Tag ID.</param>
        /// <returns>A collection of GeofenceBag objects.</returns>
        public IEnumerable<GeofenceBag> GetForUIByTag(int iTagID)
        { return DAO.GetForUIByTag(iTagID); }
        #endregion GetForUIByTag

        #region GetForUIByApplication
        /// <summary>
        /// Gets the geofence bags by application.
        /// </summary>
        /// <param name="iAppID">The application ID.</param>
        /// <returns>A collection of GeofenceBag objects.</returns>
        public IEnumerable<GeofenceBag> GetForUIByApplication(int iAppID)
        { return DAO.GetForUIByApplication(iAppID); }
        #endregion GetForUIByApplication

        #region GetAllGeofenceCacheBags
        /// <summary>
        /// Get all the Geofence Cache Bags in the database
        /// </summary>
        internal IEnumerable<GeofenceCacheBag> GetAllGeofenceCacheBags()
        { return DAO.GetAllGeofenceCacheBags();}
        #endregion GetAllGeofenceCacheBags

        /// <summary>
        /// Hides the base DAO with the concrete type. The cast fails if the factory returns another
        /// DAO type.
        /// </summary>
        protected new GeofenceCollectionDAOSQL DAO
        {
            get
            {
                return (GeofenceCollectionDAOSQL)DaoBaseObject;
            }
        }
    }
}
