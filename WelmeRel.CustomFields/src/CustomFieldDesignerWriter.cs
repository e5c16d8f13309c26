/*
 * Holds one custom-field designer record, keyed by an application ID and a namespace, whose fields
 * live in a CustomFieldDesignerWriterDAO set up by the constructor. Callers can set or load the
 * record, save it with Update, or copy it into a CustomFieldDesignerBag with ToBag. It also moves
 * through template export and import, where only the namespace is written and the application
 * comes from the import context. Every save clears the whole custom-field value cache first.
 */
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;
using Privitix.Templating;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Represents the CustomFieldDesignerWriter BusinessObject.
    /// </summary>
    /// 
    public class CustomFieldDesignerWriter : Privitix.DAO.BOItem, Privitix.Templating.ITemplate
    {
        #region Constructors

        public CustomFieldDesignerWriter()
        {
            // Every property below reads and writes through this DAO, so it must be installed
            // before any property is touched.
            this.SetDaoObject(new CustomFieldDesignerWriterDAO());
        }
        #endregion

        #region CustomFieldDesignerWriter DAO
        /// <summary>
        /// Return the DAO object that process the database operations
        /// for the CustomFieldDesignerWriter BusinessObject.
        /// </summary>
        public CustomFieldDesignerWriterDAO DAO
        {
            get {
                // The cast holds because the constructor installs this DAO type.
                return (CustomFieldDesignerWriterDAO)this.DaoBaseObject;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identity property
        /// </summary>
        public int ApplicationID
        {
            get { return this.DAO.ApplicationID; }
            set { this.DAO.ApplicationID = value; }
        }
        /// <summary>
        /// Identity property
        /// </summary>
        public string Namespace
        {
            get { return this.DAO.Namespace; }
            set { this.DAO.Namespace = value; }
        }
        #endregion

        #region Methods
        public void LoadByApplicationIDAndNamespace(int iAppID, string strNamespace)
        {
            this.DAO.LoadByApplicationIDAndNamespace(iAppID, strNamespace);
        }
        /// <summary>
        /// Return BusinessObject as a Bag
        /// </summary>
        /// <returns></returns>

        public CustomFieldDesignerBag ToBag()
        {
            CustomFieldDesignerBag aBag = new CustomFieldDesignerBag();

            // ID comes from the base item; the other two values are read through the DAO.
            aBag.ID = this.ID;
            aBag.ApplicationID = this.ApplicationID;
            aBag.Namespace = this.Namespace;

            return aBag;
        }
        #endregion

        /// <summary>
        /// Reports the owning application to the base class as the stored ApplicationID, so it is 0
        /// until one is set or loaded.
        /// </summary>
        protected override int ParentObjectID
        {
            get
            {
                return ApplicationID;
            }
        }

        protected override string ParentObjectType
        {
            get
            {
                return "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            }
        }

        #region ITemplate Members

        public void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            // The application ID is not exported; on import it comes from the import context's
            // parent.
            writer.WriteValue("Namespace", Namespace);
        }

        public void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            // A fresh object (ID 0) first looks up a stored designer with the same parent
            // application and namespace, so re-importing into the same application can pick up
            // that record instead of starting blank.
            if (this.ID == 0)
            {
                LoadByApplicationIDAndNamespace(context.ParentObjectID, node.ReadValue<string>("Namespace")); 
            }
            // These are set after the lookup, so the imported values win even when the load found
            // an existing row.
            ApplicationID = context.ParentObjectID;
            Namespace = node.ReadValue<string>("Namespace");
        }

        #endregion

        public override void Update()
        {
            // The cache is cleared before base.Update, and cleared as a whole rather than by key,
            // since a designer is not tied to a single object's cache key.
            CustomFieldValueCache.GetCache().ClearAll();  // Must refresh cache
            base.Update();
        }
    }
}
