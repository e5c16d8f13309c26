/*
 * Stores one template item, which ties a designer item to a custom-field template and adds a
 * default value plus the Visible and Required flags, all through a
 * CustomFieldTemplateItemWriterDAO. Update validates the default value against the designer item's
 * type and saves. Outside an import it then signals an "Update" event through ObjectEventManager;
 * during an import it attaches the collected value writers to this item's ID instead. Remove
 * signals "Removing" with a fresh GUID, which the next Update passes on. Export and import turn
 * template and designer item IDs into GUID references, and two optional delegates let outside code
 * write and link a related location category.
 */
using System;
using System.Data;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;
using Privitix.ObjectEvent;
using Privitix.Templating;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Represents the CustomFieldTemplateItemWriter BusinessObject.
    /// </summary>
    /// 
    public class CustomFieldTemplateItemWriter : Privitix.ObjectEvent.EventPublishingBOItem, Privitix.Templating.ITemplate, IExtensible
    {
        #region Constructors
        static CustomFieldTemplateItemWriter()
        {
        }

        public CustomFieldTemplateItemWriter()
        {
            this.SetDaoObject(new CustomFieldTemplateItemWriterDAO());

            // Called after SetDaoObject so any extension applied here sees properties that already
            // reach the DAO.
            Extender.Extend(this);
        }
        #endregion

        /// <summary>
        /// Correlation GUID: set by Remove, sent with the Removing signal and with the next
        /// non-import Update signal, then reset to Guid.Empty.
        /// </summary>
        private Guid m_guid = Guid.Empty;

        public delegate Guid FindRelatedLocationCategoryGuidHandler(int iTemplateID, TemplateExportContext context);
        /// <summary>
        /// Optional export hook; while it is null, no location category reference is written.
        /// </summary>
        public FindRelatedLocationCategoryGuidHandler FindRelatedLocationCategoryGuid = null;

        public delegate void LinkLocationCategoryToCustomFieldTemplateHandler(BOItem locationCategory, int iTemplateID, int iApplicationID);
        /// <summary>
        /// Optional import hook; while it is null, any LocationCategoryRef in the XML is ignored.
        /// </summary>
        public LinkLocationCategoryToCustomFieldTemplateHandler LinkLocationCategoryToCustomFieldTemplate = null;

        #region CustomFieldTemplateItemWriter DAO

        /// <summary>
        /// Return the DAO object that process the database operations
        /// for the CustomFieldTemplateItemWriter BusinessObject.
        /// </summary>
        public CustomFieldTemplateItemWriterDAO DAO
        {
            get {
                return (CustomFieldTemplateItemWriterDAO)this.DaoBaseObject;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identity property
        /// </summary>
        public int DesignerItemID
        {
            get { return this.DAO.DesignerItemID; }
            set { this.DAO.DesignerItemID = value; }
        }
        /// <summary>
        /// Identity property
        /// </summary>
        public int TemplateID
        {
            get { return this.DAO.Template_ID; }
            set { this.DAO.Template_ID = value; }
        }
        /// <summary>
        /// Identity property
        /// </summary>
        public string DefaultValue
        {
            get { return this.DAO.DefaultValue; }
            set { this.DAO.DefaultValue = value; }
        }
        /// <summary>
        /// Identity property
        /// </summary>
        public bool Visible
        {
            get { return this.DAO.Visible; }
            set { this.DAO.Visible = value; }
        }
        /// <summary>
        /// Identity property
        /// </summary>
        public bool Required
        {
            get { return this.DAO.Required; }
            set { this.DAO.Required = value; }
        }
        #endregion

        #region Methods
        public void LoadByDesignerItemIDAndCustomFieldTemplateID(int iDesignerItemID, int iCustomFieldTemplateID)
        {
            this.DAO.LoadByDesignerItemIDAndCustomFieldTemplateID(iDesignerItemID, iCustomFieldTemplateID);
        }

        /// <summary>
        /// Return BusinessObject as a Bag
        /// </summary>
        /// <returns></returns>
        public CustomFieldTemplateItemBag ToBag()
        {
            // The bag is built from the six stored values in constructor order: ID, designer item,
            // template, Visible, Required, default value.
            CustomFieldTemplateItemBag aBag = new CustomFieldTemplateItemBag(this.ID, this.DesignerItemID, this.TemplateID, this.Visible, this.Required, this.DefaultValue);

            return aBag;
        }

        public override void Update()
        {
            // Captured before base.Update saves the item, so the Update signal reports whether the
            // item was new before this save.
            bool isNew = this.IsNew;

            // Items being removed skip validation, so an unparsable default value cannot block
            // their deletion.
            if (!IsMarkedForRemoval)
            {
                _validate();
            }

            base.Update();

            // Events are signalled only outside imports; the GUID is Guid.Empty unless Remove set
            // it, and it is reset so a later update does not reuse it.
            if (!Importing)
            {
                ObjectEventManager mgr = new ObjectEventManager();
                mgr.Signal(this, "Update", new object[] { m_guid, isNew });
                m_guid = Guid.Empty;
            }
            else
            {
                // This CustomFieldTemplateItemWriter itself is imported.
                // _listImportedChildren contains all imported children to this CustomFieldTemplateItemWriter
                // They should now be updated and associated to this CustomFieldTemplateItemWriter
                foreach (CustomFieldValueWriter aCustomFieldValueWriter in _listImportedChildren)
                {
                    // This runs after base.Update, so this.ID already holds the saved item's ID.
                    aCustomFieldValueWriter.TemplateItemID = this.ID;
                    aCustomFieldValueWriter.Update();
                }
            }

            // Runs on every path, after the item and any imported children are saved.
            CustomFieldValueCache.GetCache().ClearAll();  // Must refresh cache
        }

        public override void Remove()
        {
            // A new GUID for each removal lets handlers match the Removing signal with the
            // following Update signal.
            m_guid = Guid.NewGuid();

            ObjectEventManager mgr = new ObjectEventManager();
            mgr.Signal(this, "Removing", m_guid);

            base.Remove();
        }

        /// <summary>
        /// Delete all item for the tamplate specified except the items in the input list.
        /// </summary>
        public void DeleteAllItemsExcept(int iTemplateID, List<int> items)
        {
            DAO.DeleteAllItemsExcept(iTemplateID, items);
        }

        public void DeleteAllItemsFromTemplate(int iTemplateID)
        {
            DAO.DeleteAllItemsFromTemplate(iTemplateID);
        }

        /// <summary>
        /// Delete items in lstTemplateItemID
        /// </summary>
        public void DeleteItems(IEnumerable<int> lstTemplateItemID)
        {
            DAO.DeleteItems(lstTemplateItemID);
        }

        #endregion

        /// <summary>
        /// Walks designer item to designer to application, doing two loads on every read and
        /// following DesignerItemID as it currently stands.
        /// </summary>
        protected override int ParentObjectID
        {
            get
            {
                // Get CustomFieldDesignerWriter
                CustomFieldDesignerItemWriter item = new CustomFieldDesignerItemWriter();
                item.LoadByID(DesignerItemID);
                CustomFieldDesignerWriter designer = new CustomFieldDesignerWriter();
                designer.LoadByID(item.DesignerID);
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

        #region ITemplate Members

        public void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            // The template reference is written only for a positive TemplateID; a missing
            // TemplateIDRef imports as template 0.
            if (TemplateID > 0)
            {
                writer.WriteValue("TemplateIDRef", context.GetGuid(TemplateID, typeof(CustomFieldTemplateWriter).FullName, true));
            }
            // DesignerItemIDRef is always written; the assert only checks this in debug builds.
            Guid guidDesignerItemid = context.GetGuid(DesignerItemID, typeof(CustomFieldDesignerItemWriter).FullName, true);
            System.Diagnostics.Debug.Assert(guidDesignerItemid != Guid.Empty);
            writer.WriteValue("DesignerItemIDRef", guidDesignerItemid);
            writer.WriteValue("Visible", Visible);
            writer.WriteValue("Required", Required);
            writer.WriteValue("DefaultValue", DefaultValue);

            if (FindRelatedLocationCategoryGuid != null)
            {
                // The hook receives the template ID, not this item's ID, so all items of one
                // template can report the same location category.
                Guid guid = FindRelatedLocationCategoryGuid(TemplateID, context);
                if (guid != Guid.Empty)
                {
                    writer.WriteValue("LocationCategoryRef", guid);
                }
            }
        }

        private List<CustomFieldValueWriter> _listImportedChildren = new List<CustomFieldValueWriter>();
        public void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            // Cleared at the start of each import so Update only attaches children gathered for
            // this item.
            _listImportedChildren.Clear();

            string strRef = node.ReadValue<string>("TemplateIDRef");
            int iTemplateID = 0;

            if (!String.IsNullOrEmpty(strRef))
            {
                // The reference is resolved relative to the import's parent GUID, and the cast
                // requires the referenced object to be a CustomFieldTemplateWriter.
                CustomFieldTemplateWriter aCustomFieldTemplateWriter = (CustomFieldTemplateWriter)context.GetRef(new Guid(strRef), true, context.ParentGuid);
                iTemplateID = aCustomFieldTemplateWriter.ID;
            }

            // Unlike TemplateIDRef this value is not checked for empty: new Guid throws on a null
            // or malformed string.
            CustomFieldDesignerItemWriter aCustomFieldDesignerItemWriter = (CustomFieldDesignerItemWriter)context.GetRef(new Guid(node.ReadValue<string>("DesignerItemIDRef")), true, context.ParentGuid);

            System.Diagnostics.Debug.Assert(iTemplateID > 0);

            TemplateID = iTemplateID;
            DesignerItemID = aCustomFieldDesignerItemWriter.ID;
            Visible = node.ReadValue<bool>("Visible");
            Required = node.ReadValue<bool>("Required");
            DefaultValue = node.ReadValue<string>("DefaultValue");

            if (LinkLocationCategoryToCustomFieldTemplate != null)
            {
                // This is read only when the link hook is set.
                string guidRelatedLocationCategory = node.ReadValue<string>("LocationCategoryRef");
                if (!String.IsNullOrEmpty(guidRelatedLocationCategory))
                {
                    // A NotFoundException or TemplateException from the lookups or the hook ends
                    // the linking quietly; the item's own fields are already set above.
                    try
                    {
                        // Resolved without the parent GUID, unlike the two references above.
                        BOItem locationCategory = context.GetRef(new Guid(guidRelatedLocationCategory), true);
                        LinkLocationCategoryToCustomFieldTemplate(locationCategory, iTemplateID, context.ParentObjectID);
                        // Each value node's ObjectRef is resolved through the context; a
                        // NotFoundException for one node is ignored so the remaining nodes are
                        // still tried.
                        foreach (TemplateXmlNode valueNode in node.SelectNodes("ggs:CustomFieldValues/ggs:CustomFieldValue"))
                        {
                            try
                            {
                                context.GetRef(new Guid(valueNode.SelectSingleNode("ggs:ObjectRef").ReadValue<string>()));
                            }
                            catch (NotFoundException)
                            {
                                // Related POI not found. Too bad..
                            }
                        }
                    } catch(NotFoundException)
                    {
                    }
                    catch (TemplateException)
                    {
                    }
                }
            }
        }

        private void _validate()
        {
            // The designer item is loaded to learn its type; only "Number" items with a non-empty
            // default are checked.
            CustomFieldDesignerItemWriter item = new CustomFieldDesignerItemWriter();
            item.LoadByID(DesignerItemID);

            // Check if Number type
            if (item.Type == "Number" && !String.IsNullOrEmpty(DefaultValue))
            {
                // Check the value
                try
                {
                    // Commas become dots and the result is stored back in invariant form: "3,5" is
                    // saved as "3.5" and "1e3" as "1000", while "1,234.5" turns into "1.234.5" and
                    // fails to parse.
                    double value = double.Parse(DefaultValue.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    DefaultValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Thrown before base.Update runs, so an unparsable default is never saved.
                    throw new ArgumentException(String.Format("Cannot parse {0} to a Number", DefaultValue));
                }

            }
        }

        #endregion
    }
}
