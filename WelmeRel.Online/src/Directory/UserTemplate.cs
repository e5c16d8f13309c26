/*
 * Business object for a user template: a named list of field items, each with visibility, required
 * and default-value settings, scoped to one application. Properties read and write straight
 * through to a UserTemplateDAO. Default values travel as text, with arrays encoded as an "a:"
 * prefix followed by comma-joined elements; the two static conversion helpers translate between
 * that form and objects. The class also builds blank template bags, with custom fields loaded for
 * the application, and exports and imports itself as template XML.
 */
using System; 
using System.Collections.Generic; 
using Privitix.DAO; 
using Privitix.ObjectEvent; 
using Privitix.Directory; 
using Privitix.Templating;  
using WelmeRel.Online.Directory.DAO; 
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Directory
{ 
    public class UserTemplate : EventPublishingBOItem, ITemplate, IApplicationAwareBOItem
    {
        public UserTemplate()
        {
            this.SetDaoObject(new UserTemplateDAO()); 
        } 

        /// <summary>
        /// Hides the base DAO with a typed view. The cast assumes the constructor's SetDaoObject
        /// call installed a UserTemplateDAO.
        /// </summary>
        protected new UserTemplateDAO DAO
        {
            get { return (UserTemplateDAO)this.DaoBaseObject; }
        }
        
        public Int32 ApplicationID { get { return DAO.ApplicationID; } set { DAO.ApplicationID = value; } }
        public String Name { get { return DAO.Name; } set { DAO.Name = value; } }
        public List<UserTemplateItem> Items { get { return DAO.Items; } }

        /// <summary>
        /// Decodes a stored default value. "a:x,y" becomes the array {"x","y"}, and "a:" alone
        /// becomes an empty array. Any other string, or null, is returned unchanged.
        /// </summary>
        public static Object DefaultValueAsObject(String strDefaultValue)
        {
            Object oDefaultValue = strDefaultValue;
            if ((strDefaultValue != null) && (strDefaultValue.StartsWith("a:")))
            {
                strDefaultValue = strDefaultValue.Substring(2);
                oDefaultValue = (strDefaultValue.Length > 0) ? strDefaultValue.Split(',') : new String[0];
            }
            return oDefaultValue;
        }

        /// <summary>
        /// Inverse of DefaultValueAsObject. Null gives null, and a non-array gives its ToString. An
        /// array gives "a:" plus its elements' ToString joined by commas, so {"x","y"} becomes
        /// "a:x,y".
        /// </summary>
        public static String DefaultValueAsString(Object oDefaultValue)
        {
            String strDefaultValue = (oDefaultValue != null) ? oDefaultValue.ToString() : null;
            if ((strDefaultValue != null) && (oDefaultValue.GetType().IsArray))
            {
                Object[] arrObjects = (Object[])oDefaultValue;
                List<String> listStrings = new List<String>();
                foreach (Object oItem in arrObjects)
                {
                    listStrings.Add(oItem.ToString());
                }
                strDefaultValue = "a:" + String.Join(",", listStrings.ToArray());
            }
            return strDefaultValue;
        }

        /// <summary>
        /// Builds an in-memory blank template with ID 0, fixed default items, and the application's
        /// custom fields. Nothing is saved here.
        /// </summary>
        public static UserTemplateBag CreateUserTemplateDefault(Int32 iApplicationID)
        {
            UserTemplateBag template = new UserTemplateBag();
            template.ID = 0; 
            template.Name = "Empty (Advanced)";
            template.Items = UserTemplateBag.DefaultItems;
            template.CustomFieldTemplate = CreateEmptyCustomFieldTemplate(iApplicationID);
            return template;
        }

        /// <summary>
        /// Reads the custom field designer for the application under the "user" namespace. Each
        /// designer item is copied into a template item with its type, label and default value. The
        /// bag records the designer writer's ID.
        /// </summary>
        public static CustomFieldTemplateBag CreateEmptyCustomFieldTemplate(Int32 iApplicationID)
        {
            UserCustomFieldManager customFieldManager = new UserCustomFieldManager(iApplicationID);
            CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();

            customFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "user");

            List<CustomFieldTemplateItemBag> customFieldTemplateItems = new List<CustomFieldTemplateItemBag>();
                foreach (var item in customFieldManager.GetDesignerItems())
                {
                    customFieldTemplateItems.Add(
                        new CustomFieldTemplateItemBag(0, item.ID, 0, item.Type, item.Label, item.DefaultValue, true, false)
                        );
                }

            CustomFieldTemplateBag bag = new CustomFieldTemplateBag(
                true,
                0,
                customFieldDesignerWriter.ID,
                customFieldTemplateItems);
            return bag;
        }

        /// <summary>
        /// The template's parent for event publishing is its application. The type name on the next
        /// property is a fixed string.
        /// </summary>
        protected override Int32 ParentObjectID
        {
            get { return ApplicationID; }
        }

        protected override String ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }

        /// <summary>
        /// Writes Name, then an Items element with one Item per entry. DefaultValue is written in
        /// its encoded text form.
        /// </summary>
        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", this.Name);
            writer.WriteStartElement("Items");
            foreach (UserTemplateItem item in this.Items)
            {
                writer.WriteStartElement("Item");
                writer.WriteValue("FieldID", item.FieldID);
                writer.WriteValue("Visible", item.Visible);
                writer.WriteValue("Required", item.Required);
                writer.WriteValue("DefaultValue", DefaultValueAsString(item.DefaultValue));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// ApplicationID comes from the import context's parent, not from the XML. Existing items
        /// are cleared before reading. DefaultValue is assigned as the string read, so arrays
        /// arrive as their "a:" text.
        /// </summary>
        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            this.ApplicationID = context.ParentObjectID;
            this.Name = node.ReadValue<String>("Name");
            this.Items.Clear();
            foreach (TemplateXmlNode itemNode in node.SelectNodes("ggs:Items/ggs:Item"))
            {
                UserTemplateItem item = new UserTemplateItem();
                item.FieldID = itemNode.ReadValue<String>("FieldID");
                item.Visible = itemNode.ReadValue<Boolean>("Visible");
                item.Required = itemNode.ReadValue<Boolean>("Required");
                item.DefaultValue = itemNode.ReadValue<String>("DefaultValue");
                this.Items.Add(item);
            }
        }

        public int GetApplicationID()
        {
            return ApplicationID;
        }
    }
}
