/*
 * Edits and saves one icon category through a writer DAO, publishes object events when a category
 * is saved or removed, and takes part in template export and import. Name, description, ID and
 * application are pass-through properties on the DAO. Remove and Update share m_guid: Remove
 * creates a GUID and signals "Removing" with it, and a later Update passes the same GUID in its
 * "Update" event, then clears it. The template GUID can be fixed with SetTemplateGuid before
 * saving; otherwise the base value is taken once and cached.
 */
using System;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using Privitix.Templating;

namespace WelmeRel.IconLibrary
{
    public class IconCategoryWriter : EventPublishingBOItem, IApplicationAwarePublisher, IPublisher
        , ITemplate, Privitix.Templating.ISharedTemplateType
    {
        #region Constructor
        public IconCategoryWriter() : base()
        {
            // Every property below reads and writes through this DAO, so it must exist before any
            // of them is used.
            this.SetDaoObject(new WelmeRel.IconLibrary.DAO.IconCategoryWriterDAO ());
        }
        #endregion

        #region Properties
        public WelmeRel.IconLibrary.DAO.IconCategoryWriterDAO DAO
        {
            get { return (WelmeRel.IconLibrary.DAO.IconCategoryWriterDAO)this.DaoBaseObject; }
        }

        public Int32 IconCategoryID
        {
            get { return DAO.IconLib_Category_ID; }
            set { DAO.IconLib_Category_ID = value; }
        }

        public String Category_Name
        {
            get { return DAO.Category_Name; }
            set { DAO.Category_Name = value; }
        }

        public String Category_Description
        {
            get { return DAO.Category_Description; }
            set { DAO.Category_Description = value; }
        }

        public Int32 ApplicationID
        {
            get { return DAO.Application_ID; }
            set { DAO.Application_ID = value; }
        }
        #endregion

        #region Methods
        public void LoadByName(String name, Int32 iApplicationID)
        {
            this.DAO.LoadByName(name, iApplicationID);
        }

        /// <summary>
        /// ApplicationID is not copied, so the returned bag reports application 0.
        /// </summary>
        public IconCategoryBag ToBag()
        {
            IconCategoryBag category = new IconCategoryBag ();
            category.ID = IconCategoryID;
            category.Name = this.Category_Name;
            category.Description = this.Category_Description;
            return category;
        }

        public override void Update()
        {
            // Read before base.Update runs, so the event reports whether this call was an insert.
            bool isInserting = this.IsNew;
            base.Update();
            
            // No "Update" event is signalled while importing, and m_guid is then left as it is.
            if (!this.Importing)
            {
                // Publish update event.
                ObjectEventManager evtMgr = new ObjectEventManager();
                evtMgr.Signal(this, "Update", new object[] { m_guid, isInserting });
                // Reset so the GUID from a Remove is used by just one "Update" event.
                m_guid = Guid.Empty;
            }
        }

        public override void Remove()
        {
            // A fresh GUID per removal; it is sent with "Removing" now and, if Update is called
            // next, again with the "Update" event.
            m_guid = Guid.NewGuid();

            ObjectEventManager evtMgr = new ObjectEventManager();
            evtMgr.Signal(this, "Removing", m_guid);

            base.Remove();
        }
        
        public void Clear(int iCategoryID)
        {
            this.DAO.Clear(iCategoryID);
        }

        private Guid m_guid = Guid.Empty;
       
        #endregion

        #region ITemplate Members


        private Guid m_templateGuid = Guid.Empty;
        protected override Guid TemplateGuid
        {
            get
            {
                // Guid.Empty means no override: the base value is fetched on first access and
                // cached, so a later SetTemplateGuid with a non-empty GUID still replaces it.
                if (m_templateGuid == Guid.Empty)
                    m_templateGuid = base.TemplateGuid;
                return m_templateGuid;

            }
        }

        public void SetTemplateGuid(Guid templateGuid)
        {
            m_templateGuid = templateGuid;
        }

        /// <summary>
        /// Only Name and Description are written; ID and ApplicationID are not part of the
        /// template.
        /// </summary>
        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Category_Name);
            writer.WriteValue("Description", Category_Description);
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // A category created by import is forced to application 0; an existing one keeps its
            // application.
            if (this.IsNew)
                this.ApplicationID = 0;
            Category_Name = node.ReadValue<string>("Name");
            Category_Description = node.ReadValue<string>("Description");
        }

        #endregion
    }
}
