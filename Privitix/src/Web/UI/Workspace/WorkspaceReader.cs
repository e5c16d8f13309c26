/*
 * Business reader for workspaces. The constructor takes its DAO from WebDAOFactory, and the DAO
 * property casts it to WorkspaceReaderDAOSQL, so the factory must return a subclass of that type
 * or first use throws InvalidCastException. It offers the user-and-application list and, through
 * IBORepresentationReader, the shared workspaces of one application.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Web.UI.Workspace.DAO;
using Privitix.Web.DAO;

namespace Privitix.Web.UI.Workspace
{
    public class WorkspaceReader : BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
    {
        public WorkspaceReader()
        {
            base.DaoBaseObject = WebDAOFactory.GetDAOFactory().GetWorkspaceReaderDAO();
        }

        public List<Workspace> GetByUserAndApplication(int iUserID, int iApplicationID)
        {
            return this.DAO.GetByUserAndApplication(iUserID, iApplicationID);
        }

        new public Privitix.Web.UI.Workspace.DAO.WorkspaceReaderDAOSQL DAO
        {
            get { return (Privitix.Web.UI.Workspace.DAO.WorkspaceReaderDAOSQL)base.DaoBaseObject; }
        }

        #region IBORepresentationReader Members

        /// <summary>
        /// Explicit interface implementation, reachable only through IBORepresentationReader; it
        /// returns only shared workspaces, and the query runs when the caller enumerates.
        /// </summary>
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (Workspace workspace in DAO.GetSharedWorkspaceByApplication( iApplicationID ))
            {
                yield return workspace;
            }
        }

        #endregion

        #region IBORepresentationReaderTypeProvider Members

        /// <summary>
        /// Matches Workspace.RepresentingBOType, both naming WorkspaceWriter.
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof( WorkspaceWriter ); }
        }

        #endregion
    }
}
