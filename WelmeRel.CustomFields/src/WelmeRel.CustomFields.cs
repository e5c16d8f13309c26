using System;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.Text;
using Privitix.Directory;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.CustomFields
{
    public class CustomUserFieldVariableResolver:IDynamicTemplateResolver
    {
        #region IDynamicTemplateResolver Members

        public Type Requires
        {
            get { return typeof(User);}
        }

        /// <summary>
        /// strVariable is used as the field label in the "user" namespace. The result is null when
        /// the instance is not a User or the user has no stored value for that label.
        /// </summary>
        public TemplateVariable Resolve(TemplateParser p, string strVariable, object oItemInstance, int iApplicationID)
        {
            TemplateVariable variable=null;
            User user = oItemInstance as User;

            if (user != null)
            {
                CustomFieldValueReader reader = new CustomFieldValueReader();
                CustomFieldValueBag bag = reader.GetCustomFieldValue(strVariable, "user", user.ID, iApplicationID);
                if (bag != null)
                    variable = new TemplateVariable(strVariable, bag.Value, typeof(string));
            }
            return variable;
        }

        #endregion


        /// <summary>
        /// Lists one variable per "user" designer item label, each with an empty value. Duplicate
        /// labels give duplicate variables.
        /// </summary>
        public List<TemplateVariable> GetSupportedVariables(int iApplicationID)
        {
            return
                new List<TemplateVariable>(
                    new CustomFieldDesignerItemReader().GetCustomFieldDesignerItems(iApplicationID, "user").
                        ConvertAll(item => new TemplateVariable(item.Label, string.Empty, typeof (string))));
        }
    }

	/// <summary>
	/// Contains the information for one Custom Field Template.
	/// </summary>
	/// <remarks>
	/// This is used to transport the information between the server and the client.
	/// </remarks>
	[Privitix.Serialization.SerializeAttribute("customFieldTemplateBag")]
	public class CustomFieldTemplateBag : Privitix.Web.ViewBag
	{
		#region Constructors
		/// <summary>
		/// Creates an empty instance
		/// </summary>
		public CustomFieldTemplateBag()
		{
			CustomFieldTemplateItems = new List<CustomFieldTemplateItemBag>();
		}

		/// <summary>
		/// Creates an instance
		/// </summary>
		/// <param name="iTemplateID">The template ID</param>
		/// <param name="iDesignerID">The designer ID</param>
		public CustomFieldTemplateBag(int iTemplateID, int iDesignerID):this()
		{
			ID = iTemplateID;
			DesignerID = iDesignerID;
		}

		/// <summary>
		/// Creates an instance to be used for export/import purposes
		/// </summary>
		/// <param name="bEditable">if the custom field template is editable</param>
		/// <param name="iTemplateID">The template ID</param>
		/// <param name="iDesignerID">The designer ID</param>
		/// <param name="templateItems">The template items</param>
		public CustomFieldTemplateBag(bool bEditable, int iTemplateID, int iDesignerID, List<CustomFieldTemplateItemBag> templateItems)
		{
			Editable = bEditable;
			ID = iTemplateID;
			DesignerID = iDesignerID;
			// This constructor does not chain to the parameterless one, so the list is stored as
			// given. A null argument leaves CustomFieldTemplateItems null.
			CustomFieldTemplateItems = templateItems;
		}
		#endregion

		#region Members
		/// <summary>
		/// True if the custom field template is editable, inherited from when it was marked as editable in the web interface
		/// </summary>
		[Privitix.Serialization.Serialize("editable")]
		public bool Editable { get; set; }
		
		/// <summary>
		/// The ID of the custom field template
		/// </summary>
		[Privitix.Serialization.Serialize("templateID")]
		public int ID { get; set; }


		/// <summary>
		/// The ID of the custom field template
		/// </summary>
		/// <remarks>
		/// <b>SHOULD BE SET</b>
		/// </remarks>
		public int TemplateID
		{
			// TemplateID is an unserialized alias. Only ID is sent, under the name "templateID".
			get
			{
				return ID;
			}
			set
			{
				ID = value;
			}
		}

		/// <summary>
		/// The ID to the custom field designer to use for the template, this determines which items can be
		/// included within the field template.
		/// </summary>
		[Privitix.Serialization.Serialize("designerID")]
		[Privitix.Validation.Client.Required]
		public int DesignerID { get; set; }

		/// <summary>
		/// All Custom Field Template items for this template, see the CustomFieldTemplateItemHandler for more information
		/// about the actual items.
		/// </summary>
		[Privitix.Serialization.Serialize("customFieldTemplateItems")]
		public List<CustomFieldTemplateItemBag> CustomFieldTemplateItems { get; set; }
		#endregion

	}

	/// <summary>
	/// Contains the information for one Custom Field Template Items
	/// </summary>
	/// <remarks>
	/// This is used to transport the information between the server and the client.
	/// </remarks>
	[Privitix.Serialization.Serialize]
	public class CustomFieldTemplateItemBag : Privitix.Web.ViewBag
	{
		/// <summary>
		/// Creates an equivalent of default constructor.
		/// </summary>
		public CustomFieldTemplateItemBag()
		{

		}
		/// <summary>
		/// Creates an instance without type and label
		/// </summary>
		/// <param name="iTemplateItemID">Item identifier</param>
		/// <param name="iDesignerItemID">Identifier for the designer item from the designer</param>
		/// <param name="iTemplateID">Template identifier</param>
		/// <param name="bVisible">The visibility state</param>
		/// <param name="bRequired">True if required</param>
		/// <param name="strDefaultValue">The default value to use</param>
		public CustomFieldTemplateItemBag(int iTemplateItemID, int iDesignerItemID, int iTemplateID, bool bVisible, bool bRequired, string strDefaultValue)
			:this(iTemplateItemID, iDesignerItemID, iTemplateID, string.Empty, string.Empty, strDefaultValue, bVisible, bRequired)
		{

		}

		/// <summary>
		///  Creates an instance
		/// </summary>
		/// <param name="iTemplateItemID">The identifier for the template item</param>
		/// <param name="iDesignerItemID">The identifier for the designer to use</param>
		/// <param name="iTemplateID">The template identifier for the item</param>
		/// <param name="strType">The field type</param>
		/// <param name="strLabel">The label for the field</param>
		/// <param name="strDefaultValue">The default value</param>
		/// <param name="bVisible">The visibility state</param>
		/// <param name="bRequired">True if required</param>
		public CustomFieldTemplateItemBag(int iTemplateItemID, int iDesignerItemID, int iTemplateID, string strType, string strLabel, string strDefaultValue, bool bVisible, bool bRequired)
		{
			ID = iTemplateItemID;
			TemplateID = iTemplateID;
			DesignerItemID = iDesignerItemID;
			Type = strType;
			Label = strLabel;
			DefaultValue = strDefaultValue;
			Visible = bVisible;
			Required = bRequired;
		}

		/// <summary>
		/// The unique ID of the Custom Field Template Item
		/// </summary>
		[Privitix.Serialization.Serialize("templateItemID")]
		[Privitix.Validation.Client.Required]
		public int ID { get; set; }

		/// <summary>
		/// The ID to the custom field designer item to use for the template item, a Designer item can be configured to point
		/// to different Template items, but a Template item can only point to one designer item.
		/// </summary>
		[Privitix.Serialization.Serialize("designerItemID")]
		public int DesignerItemID { get; set; }
 
		/// <summary>
		/// The ID to the custom field designer to use for the template, this determines which items can be
		/// included within the field template.
		/// </summary>
		[Privitix.Serialization.Serialize("templateID")]
		[Privitix.Validation.Client.Required]
		public int TemplateID { get; set; }

		/// <summary>
		/// The type of the field
		/// </summary>
		[Privitix.Serialization.Serialize]
		public string Type { get; set; }
  
		/// <summary>
		/// The label of the field
		/// </summary>
		[Privitix.Serialization.Serialize]
		public string Label { get; set; }

		/// <summary>
		/// The default value to use
		/// </summary>
		[Privitix.Serialization.Serialize]
		public string DefaultValue { get; set; }
  
		/// <summary>
		/// True to make it visible
		/// </summary>
		[Privitix.Serialization.Serialize("visible")]
		public bool Visible { get; set; }
 
		/// <summary>
		///  True if the field is required
		/// </summary>
		[Privitix.Serialization.Serialize("required")]
		public bool Required { get; set; }

		/// <summary>
		/// The unique identifier for the item
		/// </summary>
		/// <remarks>
		/// <b>Should be set.</b>
		/// </remarks>
		public int TemplateItemID
		{
			// TemplateItemID is an unserialized alias. Only ID is sent, under the name
			// "templateItemID".
			get
			{
				return ID;
			}
			set
			{
				ID = value;
			}
		}
	}

	/// <summary>
	/// Contains the information for one Custom Field Template Items as well as the value
	/// </summary>
	/// <remarks>
	/// This is used to transport the information between the server and the client.
	/// </remarks>
	[Privitix.Serialization.Serialize]
	public class CustomFieldTemplateValueItemBag : CustomFieldTemplateItemBag
	{
		/// <summary>
		/// Creates an equivalent of default constructor.
		/// </summary>
		public CustomFieldTemplateValueItemBag()
		{

		}
		/// <summary>
		/// Creates an instance
		/// </summary>
		/// <param name="iTemplateItemID">Item identifier</param>
		/// <param name="iDesignerItemID">Identifier for the designer item from the designer</param>
		/// <param name="iTemplateID">Template identifier</param>
		/// <param name="strType">The field type</param>
		/// <param name="strLabel">The label for the field</param>
		/// <param name="strDefaultValue">The default value to use</param>
		/// <param name="bVisible">The visibility state</param>
		/// <param name="bRequired">True if required</param>
		/// <param name="bValue">True if there's a value</param>
		public CustomFieldTemplateValueItemBag(int iTemplateItemID, int iDesignerItemID, int iTemplateID, string strType, string strLabel, string strDefaultValue, bool bVisible, bool bRequired, bool bValue)
			:base(iTemplateItemID, iDesignerItemID, iTemplateID, strType, strLabel, strDefaultValue, bVisible, bRequired)
		{
			HasValue = bValue;
		}
	
		/// <summary>
		///  Creates an instance
		/// </summary>
		/// <param name="bag">The Template Item information</param>
		/// <param name="bValue">True if there's a value</param>
		public CustomFieldTemplateValueItemBag(CustomFieldTemplateItemBag bag, bool bValue):
			base(bag.ID, bag.DesignerItemID, bag.TemplateID, bag.Type, bag.Label, bag.DefaultValue, bag.Visible, bag.Required)
		{
			// Copies the fields of bag, so bag must not be null. Later changes to bag do not reach
			// this instance.
			HasValue = bValue;
		}

		/// <summary>
		/// Creates an instance without a value
		/// </summary>
		/// <param name="bag">The Template Item information</param>
		public CustomFieldTemplateValueItemBag(CustomFieldTemplateItemBag bag):this(bag,false)
		{
		}

		/// <summary>
		/// True if the item has a value
		/// </summary>
		[Privitix.Serialization.Serialize]
		public bool HasValue { get; set; }

	}

	/// <summary>
	/// Contains the information for one Custom Field Value
	/// </summary>
	/// <remarks>
	/// This is used to transport the information between the server and the client.
	/// </remarks>
	[Privitix.Serialization.Serialize]
	public class CustomFieldValueBag : Privitix.Web.ViewBag
	{
		#region Constructors
		/// <summary>
		/// Creates an instance without a <see cref="Namespace"/> set
		/// </summary>
		/// <param name="iTemplateItemID">The template item ID</param>
		/// <param name="iObjectID">The object ID</param>
		/// <param name="strValue">The value</param>
		public CustomFieldValueBag(int iTemplateItemID, int iObjectID, string strValue):this(0,iTemplateItemID,iObjectID,string.Empty,strValue,null,0)
		{

		} 

		/// <summary>
		/// Creates an instance without a Template Item Id and an unset <see cref="Namespace"/>
		/// </summary>
		/// <param name="iObjectID">The object ID</param>
		/// <param name="strValue">The value</param>
		/// <param name="strFieldLabel">The field label</param>
		public CustomFieldValueBag(int iObjectID, string strValue, string strFieldLabel) : this(0, 0, iObjectID, string.Empty, strValue, strFieldLabel, 0)
		{
		}

		/// <summary>
		/// Creates an instance with an unset <see cref="Namespace"/>
		/// </summary>
		/// <param name="iCustomFieldValueID">The unique value ID</param>
		/// <param name="iTemplateItemID">The template item ID</param>
		/// <param name="iObjectID">The object ID</param>
		/// <param name="strValue">The value</param>
		public CustomFieldValueBag(int iCustomFieldValueID, int iTemplateItemID, int iObjectID, string strValue):this(iCustomFieldValueID,iTemplateItemID,iObjectID,string.Empty,strValue,null,0)
		{
		}

		/// <summary>
		/// Creates an instance without a field label
		/// </summary>
		/// <param name="iCustomFieldValueID">The unique value ID</param>
		/// <param name="iTemplateItemID">The template item ID</param>
		/// <param name="iObjectID">The object ID</param>
		/// <param name="strNameSpace">The namespace ID</param>
		/// <param name="strValue">The value</param>
		public CustomFieldValueBag(int iCustomFieldValueID, int iTemplateItemID, int iObjectID, string strNameSpace, string strValue) : this(iCustomFieldValueID, iTemplateItemID, iObjectID, strNameSpace, strValue, null, 0)
		{
		}
		
        /// <summary>
        /// Creates an instance without a database application Id.
        /// </summary>
        /// <param name="iCustomFieldValueID">The unique value ID</param>
        /// <param name="iTemplateItemID">The template item ID</param>
        /// <param name="iObjectID">The object ID</param>
        /// <param name="strNameSpace">The namespace ID</param>
        /// <param name="strValue">The value</param>
        /// <param name="strFieldLabel">The Field Label</param>
        public CustomFieldValueBag(int iCustomFieldValueID, int iTemplateItemID, int iObjectID, string strNameSpace, string strValue, string strFieldLabel):this(iCustomFieldValueID,iTemplateItemID,iObjectID,strNameSpace,strValue,strFieldLabel,0)
		{
		}

		/// <summary>
		/// Creates an instance
		/// </summary>
		/// <param name="iCustomFieldValueID">The unique value ID</param>
		/// <param name="iTemplateItemID">The template item ID</param>
		/// <param name="iObjectID">The object ID</param>
		/// <param name="strNameSpace">The namespace ID</param>
		/// <param name="strValue">The value</param>
		/// <param name="strFieldLabel">The Field Label</param>
        /// <param name="iApplicationID">The ApplicationID</param>
        public CustomFieldValueBag(int iCustomFieldValueID, int iTemplateItemID, int iObjectID, string strNameSpace, string strValue, string strFieldLabel, int iApplicationID)
		{
			// The shorter constructors pass 0 for ID and ApplicationID, an empty Namespace, and,
			// except for the label overload, a null FieldLabel.
			ID = iCustomFieldValueID;
			TemplateItemID = iTemplateItemID;
			ObjectID = iObjectID;
			Namespace = strNameSpace;
			Value = strValue;
			// FieldLabel and ApplicationID carry no Serialize attribute, so they stay on the
			// server and arrive unset from the client.
			FieldLabel = strFieldLabel;
		    ApplicationID = iApplicationID;
		}
         public CustomFieldValueBag()
        {
        }
        #endregion
        #region Members
        /// <summary>
        /// The Custom Field Value ID (UNIQUE)
        /// </summary>
        [Privitix.Serialization.Serialize("customFieldValueID")]
		public int ID { get; set; }
		
        /// <summary>
        /// The Custom Field Template Item ID
        /// </summary>
        [Privitix.Serialization.Serialize("templateItemID")]
		public int TemplateItemID { get; set; }

		/// <summary>
		/// The Custom Field Object ID
		/// </summary>
		[Privitix.Serialization.Serialize("objectID")]
		public int ObjectID { get; set; }
		
        /// <summary>
        /// The Custom Field Namespace ID
        /// </summary>
        [Privitix.Serialization.Serialize]
		public string Namespace { get; set; }

		/// <summary>
		/// The Custom Field Value
		/// </summary>
        [Privitix.Serialization.Serialize]
     	[Privitix.Validation.Client.Required]
        public string Value { get; set; }

        /// <summary>
        /// The Custom Field Value Label
        /// </summary>
		public string FieldLabel { get; set; }

        /// <summary>
        /// The Database applicationID
        /// </summary>
        internal int ApplicationID { get; set; }

		/// <summary>
		/// The Custom Field Value ID (UNIQUE)
		/// </summary>
		[Obsolete("Use ID")]
		public int CustomFieldValueID
		{
			get
			{
				return ID;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		///  Overrides the ToString method
		/// </summary>
		/// <returns>The string representation of the value</returns>
		public override string ToString()
		{
            // Application 3, object 42, namespace "user" and value "Blue" give "3.42.user.Blue".
            return string.Format("{0}.{1}.{2}.{3}", ApplicationID, ObjectID, Namespace, Value);
		}
		#endregion
	}

	/// <summary>
	/// Handles persisting with Custom Field Designer Items
	/// </summary>
	public class CustomFieldDesignerItemWriter : Privitix.ObjectEvent.EventPublishingBOItem, Privitix.Templating.ITemplate
	{
        private Guid m_guid = Guid.Empty;

		/// <summary>
		/// Creates an instance
		/// </summary>
		public CustomFieldDesignerItemWriter():base()
		{
			this.SetDaoObject(new DAO.CustomFieldDesignerItemWriterDAO());
		}

		#region Members

		/// <summary>
		/// Returns the underlying object used to manipulate the database.
		/// </summary>
		public WelmeRel.CustomFields.DAO.CustomFieldDesignerItemWriterDAO DAO
		{
			get
			{
				// The constructor always sets a CustomFieldDesignerItemWriterDAO, so this cast
				// holds for instances created here.
				return (WelmeRel.CustomFields.DAO.CustomFieldDesignerItemWriterDAO)DaoBaseObject;
			}
		}

		/// <summary>
		/// The designer where this item is placed.
		/// </summary>
		/// <remarks>
		/// <b>REQUIRED</b>
		/// </remarks>
		public int DesignerID
		{
			get
			{
				return DAO.Designer_ID;
			}
			set
			{
				DAO.Designer_ID = value;
			}
		}
		
		
		/// <summary>
		///  The label of this designer item
		/// </summary>
		/// <remarks>
		/// <b>REQUIRED</b>
		/// </remarks>
		public string Label
		{
			get
			{
				return DAO.Label;
			}
			set
			{
				DAO.Label = value;
			}
		}

		/// <summary>
		/// The default value to be used for this designer item.
		/// </summary>
		public string DefaultValue
		{
			get
			{
				return DAO.DefaultValue;
			}
			set
			{
				DAO.DefaultValue = value;
			}
		}

		/// <summary>
		/// Queries for the type of this designer item.
		/// </summary>
		/// <remarks>
		/// <b>REQUIRED</b>
		/// </remarks>
		public string Type
		{
			get
			{
				return DAO.Type;
			}
			set
			{
				DAO.Type = value;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Converts the CustomFieldDesignerItemWriter class to a CustomFieldDesignerItemBag class.
		/// </summary>
		/// <returns>CustomFieldDesignerItemBag corresponding to this class.</returns>
		public CustomFieldDesignerItemBag ToBag()
		{
			// A detached snapshot. Later changes to the writer do not reach the bag.
			CustomFieldDesignerItemBag bag = new CustomFieldDesignerItemBag();

			bag.ID = this.ID;
			bag.DesignerID = this.DesignerID;
			bag.Label = this.Label;
			bag.Type = this.Type;
			bag.DefaultValue = this.DefaultValue;

			return bag;
		}
		
		/// <summary>
		/// Updates this object in the database.
		/// </summary>
		public override void Update()
		{
            bool bIsNew;

            // Validation is skipped for items marked for removal, so a malformed number default
            // never blocks a delete.
            if (IsMarkedForRemoval == false)
                m_validate();

			// IsNew is read before base.Update so the event reports whether this save created the
			// item.
			bIsNew = IsNew;
			
			base.Update();

			// No event is signalled while importing. The cache below is still cleared.
			if (Importing == false)
			{
                Privitix.ObjectEvent.ObjectEventManager oem = new Privitix.ObjectEvent.ObjectEventManager();
                // m_guid is only non-empty after Remove, so an update that follows a removal sends
                // the same guid as its "Removing" signal. Ordinary saves send Guid.Empty.
                oem.Signal(this, "Update", new object[] { m_guid, bIsNew });
			}
            // Reset so a later save is not tied to an earlier removal.
            m_guid = Guid.Empty;
            // Every save drops all cached custom field values, whichever designer the item belongs
            // to.
            CustomFieldValueCache.GetCache().ClearAll();
		}

		/// <summary>
		/// Calls when removing a designer item
		/// </summary>
		public override void Remove()
		{
			// A fresh guid per removal lets listeners pair the "Removing" signal with the update
			// that follows it.
			m_guid = Guid.NewGuid();
			Privitix.ObjectEvent.ObjectEventManager oem = new Privitix.ObjectEvent.ObjectEventManager();
			// Signalled before base.Remove, while the item still exists, so listeners can still
			// read it.
			oem.Signal(this, "Removing", m_guid);

			base.Remove();
		}
		
		/// <summary>
		/// Deletes all items in the designer except items with ID in items collection.
		/// </summary>
		/// <param name="iDesignerID">Identifier of the designer.</param>
		/// <param name="items">List containing all itemid that shall be preserved.</param>
		public void DeleteAllItemsExcept(int iDesignerID, List<int> items)
		{
			// Items whose IDs are in items are kept and every other item of iDesignerID is
			// deleted. This bypasses Update and Remove, so no events are signalled and the value
			// cache is not cleared.
			DAO.DeleteAllItemsExcept(iDesignerID, items);
		}

		/// <summary>
		/// Deletes all items in designer.
		/// </summary>
		/// <param name="iDesignerID">Identifier of the designer.</param>
		public void DeleteAllItemsFromDesigner(int iDesignerID)
		{
			// Runs directly through the DAO, so no "Removing" events are signalled for the deleted
			// items.
			DAO.DeleteAllItemsFromDesigner(iDesignerID);
		}

		#region EventPublishingBOItem Overrides

		/// <summary>
		/// Returns the parent designer
		/// </summary>
		protected override int ParentObjectID
		{
			// Each read loads the designer from storage. The parent is the designer's application,
			// not the designer itself.
			get
			{
				CustomFieldDesignerWriter cfdw = new CustomFieldDesignerWriter();
				cfdw.LoadByID(DesignerID);
				return cfdw.ApplicationID;
			}
		}

        /// <summary>
        /// Returns the ObjectType to use as parent
        /// </summary>
        protected override string ParentObjectType
        {
            // The parent type is fixed to the vehicle tracker application, matching the
            // application ID returned by ParentObjectID.
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }
        #endregion
		
		#region ITemplate Members

    public void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
    {
      // The designer is exported as a guid reference rather than its database ID, because IDs
      // differ between installations.
      Guid id=context.GetGuid(this.DesignerID,typeof(CustomFieldDesignerWriter).FullName, true);
      writer.WriteValue("DesignerIDRef",id);
      
      writer.WriteValue("Type",this.Type);
      writer.WriteValue("Label",this.Label);
      writer.WriteValue("DefaultValue",this.DefaultValue);
    }

    public void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
    {
      // DesignerIDRef must hold a guid string. Otherwise the Guid constructor throws before any
      // field is set.
      Guid id=new Guid(node.ReadValue<string>("DesignerIDRef"));
			// The reference is resolved to the designer created in the target, so DesignerID gets
			// the new local ID.
			CustomFieldDesignerWriter o = (CustomFieldDesignerWriter)context.GetRef(id,true,context.ParentGuid);
      this.DesignerID= o.ID;
      this.Type=node.ReadValue<string>("Type");
      this.Label=node.ReadValue<string>("Label");
      this.DefaultValue=node.ReadValue<string>("DefaultValue");
    }

		#endregion

        private void m_validate()
        {
            // Only "Number" items are checked, and an empty default is let through unchanged. Any
            // other type keeps its default exactly as entered.
            if (Type == "Number" && !DefaultValue.Equals(string.Empty))
            {
                try
                {
                    // A comma is read as the decimal point, and the value is stored back in
                    // invariant form, so "3,5" becomes "3.5" and "1e3" becomes "1000". Because
                    // every comma is replaced, "1,000" is stored as "1".
                    DefaultValue = double.Parse(DefaultValue.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any parse failure, including a value outside the double range, is reported
                    // as this ArgumentException. The message uses the default as the caller gave
                    // it.
                    throw new ArgumentException(string.Format("Cannot parse {0} to a Number", DefaultValue));
                }
            }
        }

        /// <summary>
        /// Loads a custom field designer item from a label and a designerID
        /// </summary>
        /// <param name="strLabel">The Custom field Designer item Label.</param>
        /// <param name="iDesignerID">The Designer ID.</param>
        /// <remarks>
        /// Be careful using this. <see cref="Label"/> for designer item is not guaranteed to be unique.
        /// </remarks>
        [Obsolete("Be careful using this. Label for designer item is not guaranteed to be unique.")]
        public void LoadByLabelAndDesignerID(string strLabel, int iDesignerID)
        {
            DAO.LoadByLabelAndDesignerID(strLabel, iDesignerID);
        }

        /// <summary>
        /// The ID of the designer item connected to objects.
        /// </summary>
        [Obsolete("Use ID")]
        public int DesignerItemID
        {
            get { return ID; }
        }
    }
}
