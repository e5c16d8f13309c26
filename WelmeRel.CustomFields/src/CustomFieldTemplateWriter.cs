/*
 * Stores a custom-field template, which records only the ID of the designer it belongs to, through
 * a CustomFieldTemplateWriterDAO. The owning application is found by loading that designer. For
 * template export and import the template travels as a GUID reference to its designer. Every save
 * clears the whole custom-field value cache before writing.
 */
using System;
using System.Data;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;
using Privitix.Templating;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Represents the CustomFieldTemplateWriter BusinessObject.
    /// </summary>
    /// 
    public class CustomFieldTemplateWriter : Privitix.DAO.BOItem, Privitix.Templating.ITemplate
    {
        #region Constructors

        public CustomFieldTemplateWriter()
        {
            // All property access below goes through this DAO, so it is installed first.
            this.SetDaoObject(new CustomFieldTemplateWriterDAO());
        }
        #endregion

        #region CustomFieldTemplateWriter DAO
        /// <summary>
        /// Return the DAO object that process the database operations
        /// for the CustomFieldTemplateWriter BusinessObject.
        /// </summary>
        public CustomFieldTemplateWriterDAO DAO
        {
            get {
                // The cast holds because the constructor installs this DAO type.
                return (CustomFieldTemplateWriterDAO)this.DaoBaseObject;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identity property
        /// </summary>
        public int DesignerID
        {
            get { return this.DAO.Designer_ID; }
            set { this.DAO.Designer_ID = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Return BusinessObject as a Bag
        /// </summary>
        /// <returns></returns>
        public CustomFieldTemplateBag ToBag()
        {
            // The bag carries only the template's own ID and its designer ID.
            CustomFieldTemplateBag aBag = new CustomFieldTemplateBag(this.ID, this.DesignerID);

            return aBag;
        }

        /// <summary>
        /// Loads the designer by DesignerID on every read and returns that designer's
        /// ApplicationID.
        /// </summary>
        protected override int ParentObjectID
        {
            get
            {
                // Get CustomFieldDesignerWriter
                CustomFieldDesignerWriter designer = new CustomFieldDesignerWriter();
                designer.LoadByID(DesignerID);
                return designer.ApplicationID;
            }
        }

        protected override string ParentObjectType
        {
            get
            {
                return "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            }
        }
        #endregion
        #region ITemplate Members

        public void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            // Only the designer reference is exported; the template's own ID is not written.
            Guid guid = context.GetGuid(DesignerID, typeof(CustomFieldDesignerWriter).FullName, true);
            System.Diagnostics.Debug.Assert(guid != Guid.Empty);
            writer.WriteValue("DesignerIDRef", guid);
        }

        public void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            // Resolved without a parent GUID; new Guid throws if DesignerIDRef is null or
            // malformed, and the cast throws if the reference names another type.
            CustomFieldDesignerWriter aCustomFieldDesignerWriter = (CustomFieldDesignerWriter)context.GetRef(new Guid(node.ReadValue<string>("DesignerIDRef")), true);
            DesignerID = aCustomFieldDesignerWriter.ID;
        }
        #endregion

        #region Obsolete methods

        /// <summary>
        /// Kept for older callers and returns the same value as ID.
        /// </summary>
        [Obsolete("Use ID")]
        public int TemplateID
        {
            get
            {
                return ID;
            }
        }

        #endregion

        public override void Update()
        {
            // The whole cache is cleared on every save, before base.Update writes.
            CustomFieldValueCache.GetCache().ClearAll();
            base.Update();
        }
    }
}
