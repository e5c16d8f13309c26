using System;
using System.Collections.Generic;
using System.Linq;

using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Handles custom fields
    /// </summary>
    public class CustomFieldManager
    {
        /// <summary>
        /// Zero means no application is set; the protected constructor leaves it at zero until a
        /// designer is loaded by id, which copies the application id from the stored designer.
        /// </summary>
        private int m_iApplicationId = 0;
        private string m_strNamespace = null;
        private CustomFieldDesignerWriter m_cfDesignerWriter = null;
        private CustomFieldTemplateWriter m_cfTemplateWriter = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CustomFieldManager()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="strNamespace">A unique string related to the application, e.g. business unit, user or asset.</param>
        protected CustomFieldManager(string strNamespace) 
        {
            if (string.IsNullOrEmpty(strNamespace)) { throw new ArgumentException("Namespace cannot be null or empty."); }
            m_strNamespace = strNamespace;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CustomFieldManager(int iApplicationId, string strNamespace)
        {
            if (iApplicationId <= 0) { throw new ArgumentException("Application Id must be greater than zero."); }
            if (string.IsNullOrEmpty(strNamespace)) { throw new ArgumentException("Namespace cannot be null or empty."); }

            m_iApplicationId = iApplicationId;
            m_strNamespace = strNamespace; 
            LoadDesigner();
        }

        /// <summary>
        /// The application id is a unique identifier for the application. Can't be zero.
        /// </summary>
        public Int32 ApplicationId { get { return m_iApplicationId; } }

        /// <summary>
        /// A unique string related to the application, e.g. business unit, user or asset.
        /// </summary>
        public String Namespace { get { return m_strNamespace; } }

        /// <summary>
        /// Zero means no designer is loaded yet, so the loading methods treat zero as the signal to
        /// load or create one.
        /// </summary>
        public Int32 DesignerId { get { return m_cfDesignerWriter == null ? 0 : m_cfDesignerWriter.ID; } }
        public CustomFieldDesignerWriter Designer { get { return m_cfDesignerWriter; } }

        /// <summary>
        /// Zero means no template is loaded; GetTemplateItemByDesignerId then returns an empty
        /// writer instead of querying.
        /// </summary>
        public Int32 TemplateId { get { return m_cfTemplateWriter == null ? 0 : m_cfTemplateWriter.ID; } }
        public CustomFieldTemplateWriter Template { get { return m_cfTemplateWriter; } }

        #region Design methods

        /// <summary>
        /// Load/creates the designer if DesignerId is zero
        /// </summary>
        protected void LoadDesigner()
        {
            // The check makes repeated calls cheap: once a designer is loaded, later calls leave
            // it unchanged.
            if (DesignerId == 0)
            {
                if (ApplicationId <= 0) { throw new InvalidOperationException("Application Id must be greater than zero."); }
                if (string.IsNullOrEmpty(Namespace)) { throw new InvalidOperationException("Namespace cannot be null or empty."); }

                m_cfDesignerWriter = new CustomFieldDesignerWriter();
                m_cfDesignerWriter.LoadByApplicationIDAndNamespace(this.ApplicationId, this.Namespace);
                // An ID of zero after the load means no row matched, so a designer is created for
                // this application and namespace and saved at once.
                if (m_cfDesignerWriter.ID == 0)
                {
                    m_cfDesignerWriter.ApplicationID = ApplicationId;
                    m_cfDesignerWriter.Namespace = Namespace;
                    m_cfDesignerWriter.Update();
                }
            }
        }

        /// <summary>
        /// Loads the designer by id, unless a different designer is already loaded. The application id and namespace are taken from the designer.
        /// </summary>
        /// <param name="iDesignerId">Designer Id.</param>
        protected void LoadDesigner(int iDesignerId)
        {
            // A manager stays bound to one designer; switching would leave the application id and
            // namespace out of step with items already read.
            if (DesignerId > 0 && iDesignerId != DesignerId) { throw new InvalidOperationException("Not allowed: Trying to change the designer instance. Load the designer on a different manager instance."); }

            if (DesignerId != iDesignerId)
            {
                m_cfDesignerWriter = new CustomFieldDesignerWriter();
                m_cfDesignerWriter.LoadByID(iDesignerId);

                // When the id is not found, the application id and namespace keep their previous
                // values, while DesignerId reads zero from the empty writer.
                if (m_cfDesignerWriter.ID > 0)
                {
                    m_iApplicationId = m_cfDesignerWriter.ApplicationID;
                    m_strNamespace = m_cfDesignerWriter.Namespace;
                }
            }
        }

        #region Design items

        /// <summary>
        /// Gets the item in the designer by Id
        /// </summary>
        public CustomFieldDesignerItemWriter GetDesignerItem(int iDesignerItemId)
        {
            CustomFieldDesignerItemWriter cfdiw = new CustomFieldDesignerItemWriter();
            cfdiw.LoadByID(iDesignerItemId);

            return cfdiw;
        }

        /// <summary>
        /// Gets the designer item by label
        /// </summary>
        /// <param name="strLabel">The field's label (not field_label!).</param>
        protected CustomFieldDesignerItemWriter GetDesignerItemByLabel(string strLabel)
        {
            // Labels are unique only within a designer, so the lookup needs a loaded designer.
            if (DesignerId <= 0) { throw new InvalidOperationException("Designer is not loaded."); }

            CustomFieldDesignerItemWriter cfdiw = new CustomFieldDesignerItemWriter();
            cfdiw.LoadByLabelAndDesignerID(strLabel, DesignerId);

            return cfdiw;
        }

        /// <summary>
        /// Saves a bag by updating if existing (by id) or creating.
        /// </summary>
        /// <param name="designerItemBag">Item in the designer</param>
        public int SaveDesignerItem(CustomFieldDesignerItemBag designerItemBag)
        {
            LoadDesigner();

            CustomFieldDesignerItemWriter cfdiw = new CustomFieldDesignerItemWriter();
            // An ID of zero saves a new item; any other ID loads that row first so Update
            // overwrites it.
            if (designerItemBag.ID != 0)
            {
                cfdiw.LoadByID(designerItemBag.ID);
            }

            // The item is always moved to this manager's designer, even when the loaded row
            // belonged to another one.
            cfdiw.DesignerID = this.DesignerId;
            cfdiw.Type = designerItemBag.Type;
            cfdiw.Label = designerItemBag.Label;
            cfdiw.DefaultValue = designerItemBag.DefaultValue;
            cfdiw.Update();
            return cfdiw.ID;
        }

        /// <summary>
        /// Gets all the designer items which belong to the current designer.
        /// </summary>
        public IEnumerable<CustomFieldDesignerItemBag> GetDesignerItems()
        {
            // If no designer is loaded, DesignerId is zero and the query uses zero as the designer
            // id.
            CustomFieldDesignerItemReader cfTemplateReader = new CustomFieldDesignerItemReader();
            IEnumerable<CustomFieldDesignerItemBag> itemBags = cfTemplateReader.GetCustomFieldDesignerItems(this.DesignerId);

            return itemBags;
        }

        #endregion

        #endregion

        #region Template methods
        /// <summary>
        /// Creates and saves a new template if no template is loaded yet
        /// </summary>
        public void CreateTemplate()
        {
            if (TemplateId == 0)
            {
                LoadDesigner();

                m_cfTemplateWriter = new CustomFieldTemplateWriter();
                m_cfTemplateWriter.DesignerID = DesignerId;
                m_cfTemplateWriter.Update();
            }
        }

        /// <summary>
        /// Loads the particular template. If the requested template does not exist, automatically create a new one (in the form of a writer) and save it.
        /// The field TemplateId will then return the new template id.
        /// </summary>
        /// <returns>True if a new template created and has been saved. False otherwise.</returns>
        public bool LoadTemplate(int iTemplateId)
        {
            // A zero or negative id, or the id already loaded, leaves the current template
            // untouched and returns false.
            if (iTemplateId > 0 && TemplateId != iTemplateId)
            {
                m_cfTemplateWriter = new CustomFieldTemplateWriter();
                m_cfTemplateWriter.LoadByID(iTemplateId);

                // If the template requested doesn't exist, create it
                if (m_cfTemplateWriter.ID == 0)
                {
                    // A missing template is recreated under this manager's designer, which the
                    // constructor without arguments cannot supply, since LoadDesigner then throws
                    // for a zero application id.
                    LoadDesigner();
                    m_cfTemplateWriter.DesignerID = this.DesignerId;
                    m_cfTemplateWriter.Update();
                    return true;
                }

                // An existing template brings its own designer; this throws if a different
                // designer is already loaded.
                LoadDesigner(m_cfTemplateWriter.DesignerID);
            }

            return false;
        }

        /// <summary>
        /// Gets the item of the current template that belongs to the given designer item
        /// </summary>
        public CustomFieldTemplateItemWriter GetTemplateItemByDesignerId(int iDesignerItemID)
        {
            if (TemplateId <= 0)
            {
                return new CustomFieldTemplateItemWriter();
            }

            CustomFieldTemplateItemWriter cftig = new CustomFieldTemplateItemWriter();
            cftig.LoadByDesignerItemIDAndCustomFieldTemplateID(iDesignerItemID, TemplateId);

            return cftig;
        }

        /// <summary>
        /// Gets the template item by label
        /// </summary>
        public CustomFieldTemplateItemWriter GetTemplateItemByLabel(string strLabel)
        {
            CustomFieldDesignerItemWriter cfdiw = this.GetDesignerItemByLabel(strLabel);
            if (cfdiw.ID > 0)
            {
                return GetTemplateItemByDesignerId(cfdiw.ID);
            }

            return new CustomFieldTemplateItemWriter();
        }

        /// <summary>
        /// Get the template item by Id.
        /// </summary>
        public CustomFieldTemplateItemWriter GetTemplateItem(int iTemplateItemId)
        {
            CustomFieldTemplateItemWriter cftig = new CustomFieldTemplateItemWriter();
            cftig.LoadByID(iTemplateItemId);

            return cftig;
        }

        /// <summary>
        /// Saves into the db a template item using the provided bag which already contains the ID for update, or not.
        /// </summary>
        public int SaveTemplateItem(CustomFieldTemplateItemBag templateItemBag)
        {
            CustomFieldTemplateItemWriter templateItemWriter = new CustomFieldTemplateItemWriter();

            // Without an id, the row for the same designer item and template is looked up, so
            // saving twice updates rather than duplicates.
            if (templateItemBag.ID > 0)
            {
                templateItemWriter.LoadByID(templateItemBag.ID);
            }
            else
            {
                templateItemWriter.LoadByDesignerItemIDAndCustomFieldTemplateID(templateItemBag.DesignerItemID, templateItemBag.TemplateID);
            }

            // Set values to save
            templateItemWriter.DesignerItemID = templateItemBag.DesignerItemID;
            templateItemWriter.TemplateID = templateItemBag.TemplateID;
            templateItemWriter.DefaultValue = templateItemBag.DefaultValue;
            templateItemWriter.Visible = templateItemBag.Visible;
            templateItemWriter.Required = templateItemBag.Required;

            // Update db
            templateItemWriter.Update();

            return templateItemWriter.ID;
        }

        /// <summary>
        /// Gets all the template items which belong to the current template.
        /// </summary>
        public IEnumerable<CustomFieldTemplateItemBag> GetTemplateItems()
        {
            CustomFieldTemplateItemReader cfTemplateReader = new CustomFieldTemplateItemReader();
            IEnumerable<CustomFieldTemplateItemBag> itemBags = cfTemplateReader.GetCustomFieldTemplateItemsByTemplateID(TemplateId);

            return itemBags;
        }

        #endregion

        #region Value methods
        /// <summary>
        /// Gets a value given its id.
        /// </summary>
        public CustomFieldValueWriter GetValue(int iValueId)
        {
            CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();
            valueWriter.LoadByID(iValueId);

            return valueWriter;
        }
        /// <summary>
        /// Gets a value given its template item id and object id.
        /// </summary>
        public CustomFieldValueWriter GetValueByTemplateItemAndObjectId(int iTemplateItemId, int iObjectId)
        {
            CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();
            valueWriter.LoadCustomFieldValue(iTemplateItemId, iObjectId);

            return valueWriter;
        }

        /// <summary>
        /// Saves into the db a value using the provided bag which already contains the ID for update, or not.
        /// </summary>
        public void SaveValue(CustomFieldValueBag valueBag)
        {
            CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();

            if (valueBag.ID > 0)
            {
                valueWriter.LoadByID(valueBag.ID);
            }
            // The value is looked up by template item and object when the id is missing or does
            // not match a row.
            if(valueWriter.ID <= 0)
            {
                // A label can stand in for the template item id; it resolves through the designer
                // item to the current template's item.
                if (valueBag.TemplateItemID <= 0 && !string.IsNullOrEmpty(valueBag.FieldLabel))
                {
                    LoadDesigner();
                    CustomFieldDesignerItemWriter cfdiw = GetDesignerItemByLabel(valueBag.FieldLabel);
                    if (cfdiw.ID > 0)
                    {
                        CustomFieldTemplateItemWriter cftiw = this.GetTemplateItemByDesignerId(cfdiw.ID);
                        // With no template loaded this sets zero, and the value is then not saved.
                        valueBag.TemplateItemID = cftiw.ID;
                    }
                }

                valueWriter.LoadCustomFieldValue(valueBag.TemplateItemID, valueBag.ObjectID);
            }

            // Set values to save
            if (valueBag.TemplateItemID > 0)
            {
                valueWriter.TemplateItemID = valueBag.TemplateItemID;
                valueWriter.ObjectID = valueBag.ObjectID;
                valueWriter.Namespace = Namespace;
                valueWriter.Value = valueBag.Value;
                // Update db
                valueWriter.Update();
            }
        }

        /// <summary>
        /// Sets a new value on an existing custom field value (by id) and saves it
        /// </summary>
        public void UpdateValue(int iCustomFieldValueId, string strValue)
        {
            CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();
            valueWriter.LoadByID(iCustomFieldValueId);
            valueWriter.Value = strValue;

            // Update db
            valueWriter.Update();
        }

        /// <summary>
        /// Deletes the db value (if any) that is linked to both the objectid and template item id
        /// </summary>
        public void DeleteValue(int iTemplateItemId, int iObjectId)
        {
            CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();
            valueWriter.LoadCustomFieldValue(iTemplateItemId, iObjectId);
            // Only an existing row is removed; when nothing matches, no database call is made.
            if (!valueWriter.IsNew)
            {
                valueWriter.Remove();
                valueWriter.Update();
            }
        }

        /// <summary>
        /// Deletes the db value with the given id
        /// </summary>
        public void DeleteValue(int iValueId)
        {
            CustomFieldValueWriter valueWriter = GetValue(iValueId);
            valueWriter.Remove();
            valueWriter.Update();
        }

        /// <summary>
        /// Gets all the values associated with an object id.
        /// </summary>
        public IEnumerable<CustomFieldValueBag> GetValuesByObjectId(int iObjectId)
        {
            // Not filtered by application: the same object id may be used in several applications, all custom fields will be collected.
            return GetValuesByObjectId(iObjectId, false);
        }

        /// <summary>
        /// Gets all the values associated with an object id.
        /// </summary>
        public IEnumerable<CustomFieldValueBag> GetValuesByObjectId(int iObjectId, bool bFilterByApplicationId)
        {
            if (bFilterByApplicationId)
            {
                // Filtering needs a real application id, which the constructor without arguments
                // does not set.
                if (ApplicationId <= 0) { throw new InvalidOperationException("Application Id must be greater than zero."); }

                CustomFieldValueReader valueReader = new CustomFieldValueReader();
                return valueReader.GetCustomFieldValuesByApplicationObjectAndNamespace(this.ApplicationId, iObjectId, Namespace);
            }

            // Values are still filtered by namespace, so records of different kinds sharing an
            // object id stay apart.
            return new CustomFieldValueReader().GetCustomFieldValueByObjectIDAndNamespace(iObjectId, Namespace);
        }
        #endregion

    }

    /// <summary>
    /// Fixes the namespace to "user", so user values are kept apart from other record kinds with
    /// the same object id.
    /// </summary>
    public class UserCustomFieldManager : CustomFieldManager
    {
        public UserCustomFieldManager(int iApplicationId)
            : base(iApplicationId, "user")
        {
        }
    }
}
