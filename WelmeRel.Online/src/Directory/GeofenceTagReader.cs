/*
 * Reads geofence tags for an application, optionally by name, through a DAO supplied by the
 * factory. It also serves them through the generic representation-reader interface, which names
 * GeofenceTagWriter as the business-object type behind them.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.DAO;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Directory;

namespace WelmeRel.Online.Directory
{
    public class GeofenceTagReader : BOReaderBase, Privitix.IBORepresentationReader, Privitix.IBORepresentationReaderTypeProvider
    {
        public GeofenceTagReader()
        {
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetGeofenceTagReaderDAO();
        }

        public IEnumerable<GeofenceTag> GetByApplication(int iApplicationID)
        {
            // Defaults to not filtering system tags.
            return GetByApplication(iApplicationID, false);
        }

        public IEnumerable<GeofenceTag> GetByApplication(int iApplicationID, bool bFilterSystemTags)
        {
            return DAO.GetByApplication(iApplicationID, bFilterSystemTags);
        }

        public IEnumerable<GeofenceTag> GetByApplicationAndName(int iApplication, string strName)
        {
            return DAO.GetByApplicationAndName(iApplication, strName);
        }
        #region IBORepresentationReader Members

        protected virtual WelmeRel.Online.Directory.DAO.GeofenceTagReaderDAOSQL DAO
        {
            get
            {
                // The cast runs on every use; if the factory returned another type, this throws
                // InvalidCastException.
                return (WelmeRel.Online.Directory.DAO.GeofenceTagReaderDAOSQL)this.DaoBaseObject;
            }
        }

        /// <summary>
        /// Calls the DAO's one-argument overload rather than the public two-argument path, and
        /// re-yields each tag lazily as an IBORepresentation, so the query runs only when the
        /// result is enumerated.
        /// </summary>
        IEnumerable<Privitix.IBORepresentation> Privitix.IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (var v in DAO.GetByApplication(iApplicationID))
                yield return v;
        }

        #endregion
        #region IBORepresentationReaderTypeProvider Members

        public Type RepresentingBOType
        {
            get { return typeof(GeofenceTagWriter); }
        }

        #endregion


    }
}
