/*
 * Abstract business object for a named tag writer belonging to an application. Its name,
 * description and application ID live on a TagWriterDAOSQL that each subclass installs through
 * SetDAO. It exports and imports its name and description as template XML and reports its
 * application as the parent object. After a save, or before a removal, it signals
 * ObjectEventManager subscribers with a GUID and any extra arguments a subclass adds.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory.DAO;
using Privitix.Templating;
using Privitix.DAO;
using Privitix.ObjectEvent;

namespace Privitix.Directory
{
    public abstract class TagWriter : BOItem, ITemplate, IPublisher, Privitix.DAO.IApplicationAwareBOItem
    {
        protected abstract void SetDAO();

        /// <summary>
        /// Set to a new GUID by Remove and reset to empty after each signalled Update, so a plain
        /// Update normally sends Guid.Empty.
        /// </summary>
        private Guid m_guid = Guid.Empty;

        public TagWriter()
            : base()
        {
            // Virtual call from the constructor: the subclass override runs before the subclass
            // constructor body, so it cannot rely on fields that body sets.
            SetDAO();
        }
        protected virtual List<object> GetUpdateArguments()
        {
            return new List<object>();
        }

        public string Name
        {
            get { return BaseDAO.Name; }
            set { BaseDAO.Name = value; }
        }

        public string Description
        {
            get { return BaseDAO.Description; }
            set { BaseDAO.Description = value; }
        }

        public int ApplicationID
        {
            get { return BaseDAO.ApplicationID; }
            set { BaseDAO.ApplicationID = value; }
        }
        protected virtual TagWriterDAOSQL BaseDAO
        {
            get
            {
                return (TagWriterDAOSQL)DaoBaseObject;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} Type:{1}", Name, this.GetType().FullName);
        }

        protected override int ParentObjectID
        {
            get { return ApplicationID; }
        }

        protected override string ParentObjectType
        {
            get { return BaseDAO.GetApplicationType(); }
        }

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("Description", Description);
        }

        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // The application ID comes from the import context's parent object rather than from
            // the XML, which carries only name and description.
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<string>("Name");
            Description = node.ReadValue<string>("Description");
        }

        public override void Update()
        {
            // Read before base.Update runs, so subscribers learn whether the object was inserted
            // or updated.
            bool bWasNew = IsNew;
            
            base.Update();

            if (!Importing)
            {
                //propagate signal to notify subscribers that this object has changed.

                object[] argsarr = new object[] { m_guid, bWasNew };
                // Arguments are ordered GUID, was-new flag, then subclass extras; a new writer
                // with no extras, for example, sends [Guid.Empty, true].
                List<object> argslist = new List<object>(argsarr);
                argslist.AddRange(GetUpdateArguments());
                argsarr = argslist.ToArray();

                ObjectEventManager oem = new ObjectEventManager();
                oem.Signal(this, OBJECT_EVENT_OPERATION_UPDATE, argsarr);

                //Resets GUID.
                m_guid = Guid.Empty;
            }
        }

        public override void Remove()
        {
            // Subscribers are signalled with a fresh GUID before being unsubscribed and before the
            // base removal runs.
            m_guid = Guid.NewGuid();

            ObjectEventManager oem = new ObjectEventManager();
            oem.Signal(this, OBJECT_EVENT_OPERATION_REMOVING, m_guid);
            oem.UnsubscribeAll(this);

            base.Remove();
        }

        #region IApplicationAwareBOItem Members

        public int GetApplicationID()
        {
            return ApplicationID;
        }

        #endregion
    }
}
