/*
 * Editable workspace business object whose properties pass straight through to
 * WorkspaceWriterDAOSQL from the factory. For templates it exports name, state and a LastWorkspace
 * flag, and imports workspaces as shared and ownerless; TemplateSkipObject leaves private ones
 * out. Update and Remove signal object events. Remove stores a new guid that the next Update sends
 * with its event and then clears.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using NLog;
using Privitix.Web.UI.Workspace.DAO;
using Privitix.Web.DAO;
using Privitix.Templating;
using Privitix.ObjectEvent;
using Privitix.Directory;
using Privitix.Web.UI.Workspace.Security;

namespace Privitix.Web.UI.Workspace
{
    public class WorkspaceWriter : BOItem, ITemplate, IApplicationAwarePublisher
    {
        public WorkspaceWriter()
        {
            SetDaoObject( WebDAOFactory.GetDAOFactory().GetWorkspaceWriterDAO() );
        }

        /// <summary>
        /// Same as the default constructor, but the factory's DAO arrives with owner and
        /// application already set.
        /// </summary>
        public WorkspaceWriter(int iUserID, int iApplicationID)
        {
            SetDaoObject(WebDAOFactory.GetDAOFactory().GetWorkspaceWriterDAO(iUserID, iApplicationID));
        }

        public String Name
        {
            get { return DAO.Name; }
            set { DAO.Name = value; }
        }

        public String State
        {
            get { return DAO.State; }
            set { DAO.State = value; }
        }

        public bool Shared
        {
            get { return DAO.Shared; }
            set { DAO.Shared = value; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public int OwnerID
        {
            get { return DAO.OwnerID; }
            set { DAO.OwnerID = value; }
        }

        new public Privitix.Web.UI.Workspace.DAO.WorkspaceWriterDAOSQL DAO
        {
            get { return (Privitix.Web.UI.Workspace.DAO.WorkspaceWriterDAOSQL)base.DaoBaseObject; }
        }

        /// <summary>
        /// Templates attach a workspace to its application through this id.
        /// </summary>
        protected override System.Int32 ParentObjectID
        {
            get
            {
                return ApplicationID;
            }
        }

        protected override System.String ParentObjectType
        {
            get
            {
                return "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            }
        }

        /// <summary>
        /// Private workspaces are left out of template export.
        /// </summary>
        public override bool TemplateSkipObject
        {
            get
            {
                return !Shared;
            }
        }

        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("State", State);

            // The setting is consulted only for a positive application id; the flag is written
            // only when this workspace's ID equals LastWorkspace, so a setting of 12 marks
            // workspace 12 and no other.
            if (this.ApplicationID > 0)
            {
                ApplicationSettings appSettings =
                                Privitix.Directory.SettingsManager.GetApplicationSettings(this.ApplicationID);

                // A null setting converts to 0 and so never matches; a non-numeric value makes
                // Convert.ToInt32 throw FormatException.
                int iLastWorkspace = Convert.ToInt32( appSettings.GetValue("LastWorkspace") );

                if( iLastWorkspace > 0 && iLastWorkspace == ID )
                {
                    writer.WriteValue("LastWorkspace", true);
                }
            }
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // Imported workspaces always belong to the parent application, have owner 0 and are
            // shared, whatever the template holds.
            ApplicationID = context.ParentObjectID;
            OwnerID = 0;

            Name = node.ReadValue<string>("Name");
            State = node.ReadValue<string>("State");
            Shared = true;

            bool bLastWorkspaceSaved = node.ReadValue<bool>("LastWorkspace");

            if (bLastWorkspaceSaved)
            {
                Update(); // Need to update in order to have the ID to write to the Settings
                // The setting is written and stored immediately, while other imported workspaces
                // are left for the caller to store.
                ApplicationSettings appSettings = Privitix.Directory.SettingsManager.GetApplicationSettings(context.ParentObjectID);
                appSettings.SetValue("LastWorkspace", ID);
                appSettings.Update();
            }
        }

        /// <summary>
        /// Empty except between Remove and the following Update.
        /// </summary>
        private Guid m_guid = Guid.Empty;

        public override void Update()
        {
            // Captured before base.Update so the event reports whether the object was new when the
            // call started.
            bool bIsNew = IsNew;

            base.Update();
            // No event is signalled while importing.
            if (!Importing)
            {
                ObjectEventManager oevm = new ObjectEventManager();
                oevm.Signal(this, OBJECT_EVENT_OPERATION_UPDATE, new object[] { m_guid, bIsNew });
                // Cleared so later updates do not send a stale removal guid.
                m_guid = Guid.Empty;
            }
        }

        public override void Remove()
        {
            // The signals go out before base.Remove, so ID is still available, and subscriptions
            // are dropped just before the removal itself.
            m_guid = Guid.NewGuid();
            ObjectEventManager oevm = new ObjectEventManager();
            oevm.Signal(this, OBJECT_EVENT_OPERATION_REMOVING, m_guid);
            oevm.Signal(this, OBJECT_EVENT_OPERATION_REMOVE, ID);
            oevm.UnsubscribeAll(this);

            base.Remove();
        }
    }
}
