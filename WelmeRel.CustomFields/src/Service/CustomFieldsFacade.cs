/*
 * Serves the custom-field feature over service calls: a designer record, looked up by application
 * ID and namespace, holds the field definitions (type, label, default). Templates set per-field
 * defaults and visible and required flags for a designer, and values are stored per template item
 * and object ID. Each method first calls GetSession with the application ID. It then works through
 * reader and writer objects that load a row, take new field values and persist them with Update.
 * The result is wrapped as "result" in a SerializationWrapper. Several read methods create the
 * designer on first use, so they can write.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using WelmeRel.CustomFields;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Web.Services;
using Privitix.Serialization;
using Privitix.Directory.Security;
using WelmeRel.Online.Directory;

namespace WelmeRel.CustomFields.Service
{
	/// <summary>
	/// Kept abstract; the JSON subclass JsonCustomFieldsFacade only adds a GetSessionID override,
	/// which reads the ID from the request's session cookie.
	/// </summary>
	public abstract class CustomFieldsFacade : ServiceFacadeBase
	{
		
        /// <summary>
        /// Finds the designer for the application and namespace and returns its bag. When the load
        /// leaves DesignerID at 0, an empty designer is created and saved first, so the first call
        /// for a new namespace writes a row.
        /// </summary>
        public SerializationWrapper GetCustomFieldsDesignerByAppIDAndNamespace(int iApplicationID, String strNamespace)
		{
            Session lSession = GetSession(iApplicationID);
			
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			
			theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
			
			// If not found, write new.
			if (theCustomFieldDesignerWriter.DesignerID == 0)
            {
                // ApplicationID and Namespace are the lookup keys, so they must be set before
                // Update for later calls to find this same designer.
                theCustomFieldDesignerWriter.ApplicationID = iApplicationID;
				theCustomFieldDesignerWriter.Namespace = strNamespace;
				theCustomFieldDesignerWriter.Update();				
			}
			
			return new SerializationWrapper(theCustomFieldDesignerWriter.ToBag(), "result");
		}
		
        /// <summary>
        /// Runs the same find-or-create step as GetCustomFieldsDesignerByAppIDAndNamespace, then
        /// returns the item bags stored under the designer's DesignerID.
        /// </summary>
        public SerializationWrapper GetCustomFieldsDesignerItemsByAppIDAndNamespace(int iApplicationID, String strNamespace)
		{
            Session lSession = GetSession(iApplicationID);
			
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			
			theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
			
			// If not found, write new.
			if (theCustomFieldDesignerWriter.DesignerID == 0)
            {
                theCustomFieldDesignerWriter.ApplicationID = iApplicationID;
				theCustomFieldDesignerWriter.Namespace = strNamespace;
				theCustomFieldDesignerWriter.Update();				
			}
            
			// Get it
            CustomFieldDesignerItemReader theCustomFieldDesignerItemReader = new CustomFieldDesignerItemReader();
			
            List<CustomFieldDesignerItemBag> lCustomFieldDesignerItemBags = new List<CustomFieldDesignerItemBag>();
			lCustomFieldDesignerItemBags.AddRange(theCustomFieldDesignerItemReader.GetCustomFieldDesignerItems(theCustomFieldDesignerWriter.DesignerID));
			
			return new SerializationWrapper(lCustomFieldDesignerItemBags, "result");
		}

		/// <summary>
		/// Replaces the designer's whole item set with the posted array. Labels are checked for
		/// duplicates first, then each item is updated or inserted, and any stored item whose ID
		/// was not written in this call is removed. An empty array deletes every item of the
		/// designer.
		/// </summary>
		public SerializationWrapper SaveCustomFieldDesignerItemsByAppIDAndNamespace(int iApplicationID, String strNamespace, CustomFieldDesignerItemBag[] customFieldDesignerItems)
		{
            Session lSession = GetSession(iApplicationID);
			
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			// Maps each label to its default value, but only the keys are used, as a set for the
			// duplicate check below.
			System.Collections.Generic.Dictionary<String, String> lLabelValues = new System.Collections.Generic.Dictionary<string,string>();
			
			theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
			
			// If not found, write new.
			if (theCustomFieldDesignerWriter.DesignerID == 0)
            {
                theCustomFieldDesignerWriter.ApplicationID = iApplicationID;
				theCustomFieldDesignerWriter.Namespace = strNamespace;
				theCustomFieldDesignerWriter.Update();				
			}
			
			List<int> keepDesignerItemIDs = new List<int>();
			// Validation covers the whole array before any item is written, so a duplicate label
			// aborts with the items untouched, though the designer may already have been created
			// above. Labels compare with the dictionary's default string comparer, which is
			// case-sensitive: "Size" and "size" both pass, while a second "Size" throws. A null
			// Label makes ContainsKey throw ArgumentNullException.
			for (int i = 0; i < customFieldDesignerItems.Length; i++)
			{
				if (!lLabelValues.ContainsKey(customFieldDesignerItems[i].Label))
				{
					lLabelValues.Add(customFieldDesignerItems[i].Label, customFieldDesignerItems[i].DefaultValue);
				}
				else
				{
					throw new AuthorizationException(lSession.Locale.Lang["VehicleTracker"].Server["Found duplicate of label " + customFieldDesignerItems[i].Label + ". Label must be unique."]);
				}
			}
			
			for (int i = 0; i < customFieldDesignerItems.Length; i++)
			{
				CustomFieldDesignerItemWriter theCustomFieldDesignerItem = new CustomFieldDesignerItemWriter();
				
				// A nonzero DesignerItemID names an existing row, which must belong to this
				// designer; 0 means a new item, saved by Update below. The ownership check runs
				// item by item, so items earlier in the array are already saved when a later one
				// is refused.
				if (customFieldDesignerItems[i].DesignerItemID != 0)
				{
					theCustomFieldDesignerItem.LoadByID(customFieldDesignerItems[i].DesignerItemID);
					if (theCustomFieldDesignerItem.DesignerID != theCustomFieldDesignerWriter.DesignerID)
					{
						throw new AuthorizationException(lSession.Locale.Lang["VehicleTracker"].Server["Access denied."]);
					}
				}
				
				// DesignerID is set on every item, new or loaded, tying it to the designer found
				// for this application and namespace.
				theCustomFieldDesignerItem.DesignerID = theCustomFieldDesignerWriter.DesignerID;
				theCustomFieldDesignerItem.Type = customFieldDesignerItems[i].Type;
				theCustomFieldDesignerItem.Label = customFieldDesignerItems[i].Label;
				theCustomFieldDesignerItem.DefaultValue = customFieldDesignerItems[i].DefaultValue;
				
				theCustomFieldDesignerItem.Update();
				
				// The ID is read after Update, so a new item contributes the ID it was saved under
				// and survives the removal step.
				keepDesignerItemIDs.Add(theCustomFieldDesignerItem.DesignerItemID);
			}
			
			// When IDs were kept, every designer item not in the list is removed; an empty input
			// array keeps none, so all items of the designer are deleted instead. Example: with
			// stored items 4, 5 and 6 and input items with IDs 4 and 0 (saved as, say, 9), items 4
			// and 9 stay and 5 and 6 are removed.
			if(keepDesignerItemIDs.Count > 0)
			{
				
				CustomFieldDesignerItemWriter theCustomFieldDesignerItem = new CustomFieldDesignerItemWriter();
				theCustomFieldDesignerItem.RemoveAllItemsExcept(theCustomFieldDesignerWriter.DesignerID, keepDesignerItemIDs);
			}
			else
			{
				CustomFieldDesignerItemWriter theCustomFieldDesignerItem = new CustomFieldDesignerItemWriter();
				theCustomFieldDesignerItem.DeleteAllItemsFromDesigner(theCustomFieldDesignerWriter.DesignerID);
			}
			
			return new SerializationWrapper(true, "result");
		}
	
        /// <summary>
        /// Returns the same designer item bags as GetCustomFieldsDesignerItemsByAppIDAndNamespace,
        /// including the create step; objectID is not read.
        /// </summary>
        public SerializationWrapper GetCustomFieldsDesignItems(int iApplicationID, int objectID, String strNamespace)
		{
            Session lSession = GetSession(iApplicationID);
			
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			
			theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
			
			// If not found, write new.
			if (theCustomFieldDesignerWriter.DesignerID == 0)
            {
                theCustomFieldDesignerWriter.ApplicationID = iApplicationID;
				theCustomFieldDesignerWriter.Namespace = strNamespace;
				theCustomFieldDesignerWriter.Update();				
			}
            
			// Get it
            CustomFieldDesignerItemReader theCustomFieldDesignerItemReader = new CustomFieldDesignerItemReader();
			
            List<CustomFieldDesignerItemBag> lCustomFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();
			lCustomFieldDesignerItemBag.AddRange(theCustomFieldDesignerItemReader.GetCustomFieldDesignerItems(theCustomFieldDesignerWriter.DesignerID));
			
			return new SerializationWrapper(lCustomFieldDesignerItemBag, "result");
		}

		/// <summary>
		/// Builds a template view that pairs every designer item with its template item when one
		/// exists. With template ID 0, a new template is saved for the designer found by
		/// application and namespace, and its ID is used from there on. No designer is created on
		/// that path. The bag's first flag is whether the designer's ApplicationID equals the
		/// caller's.
		/// </summary>
		public SerializationWrapper GetCustomFieldsTemplate(int iApplicationID, int iCustomFieldTemplateID, String strNamespace)
		{
            Session lSession = GetSession(iApplicationID);

            //Figure out designerID
			CustomFieldTemplateWriter theCustomFieldTemplateWriter = new CustomFieldTemplateWriter();
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			
			// A nonzero ID loads the template and then its designer through the template's
			// DesignerID, so strNamespace is not read on this branch.
			if(iCustomFieldTemplateID != 0)
			{
				theCustomFieldTemplateWriter.LoadByID(iCustomFieldTemplateID);
				theCustomFieldDesignerWriter.LoadByID(theCustomFieldTemplateWriter.DesignerID);
			}
			else
			{
				theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
				// The template is linked through the designer's ID property before Update, and the
				// saved template's ID then replaces the 0 that was passed in.
				theCustomFieldTemplateWriter.DesignerID = theCustomFieldDesignerWriter.ID;
				theCustomFieldTemplateWriter.Update();
				iCustomFieldTemplateID = theCustomFieldTemplateWriter.ID;
			}
			
			// Get template items for the designer
			
			CustomFieldDesignerItemReader theCustomFieldDesignerItemReader = new CustomFieldDesignerItemReader();
			List<CustomFieldDesignerItemBag> lCustomFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();
			lCustomFieldDesignerItemBag.AddRange(theCustomFieldDesignerItemReader.GetCustomFieldDesignerItems(theCustomFieldDesignerWriter.DesignerID));
			
			// Get the templateItem for each designer item
			
			List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag> customFieldTemplateItemBags = new List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag>();
			
			// Each designer item falls into one of three cases. A saved template item of type
			// "List" gets the designer default, the text "SelectedItem<" and the template item's
			// default joined into one string. A saved item of another type gets the template
			// item's default. An unsaved item gets ID 0, the designer default, and false for
			// visible and required. Example: designer default "A" with template default "B" on a
			// List item yields "ASelectedItem<B".
			for(int i = 0; i < lCustomFieldDesignerItemBag.Count; i++)
			{
				CustomFieldTemplateItemWriter theCustomFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
				theCustomFieldTemplateItemWriter.LoadByDesignerItemIDAndCustomFieldTemplateID(lCustomFieldDesignerItemBag[i].DesignerItemID,iCustomFieldTemplateID);
				// Write the templateItem if it already exist
				if(theCustomFieldTemplateItemWriter.TemplateItemID > 0)
					if(lCustomFieldDesignerItemBag[i].Type == "List")
				{
					customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(theCustomFieldTemplateItemWriter.TemplateItemID,
					                                                               lCustomFieldDesignerItemBag[i].DesignerItemID,
							                                                       iCustomFieldTemplateID,
				   							                                   	   lCustomFieldDesignerItemBag[i].Type,
					   							                                   lCustomFieldDesignerItemBag[i].Label,
					   							                                   lCustomFieldDesignerItemBag[i].DefaultValue+"SelectedItem<"+theCustomFieldTemplateItemWriter.DefaultValue,
															                           theCustomFieldTemplateItemWriter.Visible,
															                           theCustomFieldTemplateItemWriter.Required));
				}
				else
				{
					customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(theCustomFieldTemplateItemWriter.TemplateItemID,
					                                                               lCustomFieldDesignerItemBag[i].DesignerItemID,
							                                                       iCustomFieldTemplateID,
				   							                                   	   lCustomFieldDesignerItemBag[i].Type,
					   							                                   lCustomFieldDesignerItemBag[i].Label,
					   							                                   theCustomFieldTemplateItemWriter.DefaultValue,
															                           theCustomFieldTemplateItemWriter.Visible,
															                           theCustomFieldTemplateItemWriter.Required));	
					
				}
				else
				{
					customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(0 ,
					                                                               lCustomFieldDesignerItemBag[i].DesignerItemID,
							                                                       iCustomFieldTemplateID,
				   							                                   	   lCustomFieldDesignerItemBag[i].Type,
					   							                                   lCustomFieldDesignerItemBag[i].Label,
					   							                                   lCustomFieldDesignerItemBag[i].DefaultValue,
															                           false,
															                           false));
				}
				
			}
			
			// Constructs the custom field template bag.
			WelmeRel.Online.Directory.CustomFieldTemplateBag theCustomFieldTemplateBag = new WelmeRel.Online.Directory.CustomFieldTemplateBag(iApplicationID == theCustomFieldDesignerWriter.ApplicationID, iCustomFieldTemplateID,theCustomFieldDesignerWriter.DesignerID, customFieldTemplateItemBags);
			return new SerializationWrapper(theCustomFieldTemplateBag, "result");
		}
		
		/// <summary>
		/// Updates or inserts one template item per posted bag, keyed by designer item ID and
		/// template ID; template items missing from the array are left as stored. The template's
		/// designer must belong to the calling application, or the call is refused before anything
		/// is written.
		/// </summary>
		public SerializationWrapper SaveCustomFieldTemplateItems(int iApplicationID, int iCustomFieldTemplateID, WelmeRel.Online.Directory.CustomFieldTemplateItemBag[] customFieldDesignerItems)
		{
            Session lSession = GetSession(iApplicationID);
			
			CustomFieldTemplateWriter theCustomFieldTemplateWriter = new CustomFieldTemplateWriter();
			theCustomFieldTemplateWriter.LoadByID(iCustomFieldTemplateID);
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			theCustomFieldDesignerWriter.LoadByID(theCustomFieldTemplateWriter.DesignerID);
			if (theCustomFieldDesignerWriter.ApplicationID != iApplicationID)
			{
				throw new AuthorizationException(lSession.Locale.Lang["VehicleTracker"].Server["Access denied."]);
			}
			
			for (int i = 0; i < customFieldDesignerItems.Length; i++)
			{
				CustomFieldTemplateItemWriter  theCustomFieldTemplate = new CustomFieldTemplateItemWriter();
				// Loading by the pair first lets an existing row be overwritten; when none
				// matches, the writer is filled from the bag and saved by Update.
				theCustomFieldTemplate.LoadByDesignerItemIDAndCustomFieldTemplateID(customFieldDesignerItems[i].DesignerItemID, iCustomFieldTemplateID);
				
				
				theCustomFieldTemplate.TemplateID = iCustomFieldTemplateID;
				theCustomFieldTemplate.DesignerItemID = customFieldDesignerItems[i].DesignerItemID;
				theCustomFieldTemplate.DefaultValue = customFieldDesignerItems[i].DefaultValue;
				theCustomFieldTemplate.Visible = customFieldDesignerItems[i].Visible;
				theCustomFieldTemplate.Required = customFieldDesignerItems[i].Required;

				theCustomFieldTemplate.Update();
			}
			
			return new SerializationWrapper(true, "result");
		}

		/// <summary>
		/// Returns the fields to fill in for one object, chosen by the sign of the template ID. A
		/// positive ID reads the template's items together with the object's stored values. A
		/// negative ID lists the designer items for the application and namespace as untemplated
		/// fields. An ID of 0 returns an empty bag with no item list.
		/// </summary>
		public SerializationWrapper GetCustomFields(int iApplicationID, int iCustomFieldTemplateID, int iObjectID, String strNamespace)
		{
			Session lSession = GetSession(iApplicationID);
			
			WelmeRel.Online.Directory.CustomFieldTemplateBag theCustomFieldTemplateBag;
			
			if(iCustomFieldTemplateID > 0)
			{
				CustomFieldTemplateWriter theCustomFieldTemplateWriter = new CustomFieldTemplateWriter();
				theCustomFieldTemplateWriter.LoadByID(iCustomFieldTemplateID);
				
				CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
				theCustomFieldDesignerWriter.LoadByID(theCustomFieldTemplateWriter.DesignerID);
				
				CustomFieldTemplateItemReader theCustomFieldTemplateItemReader = new CustomFieldTemplateItemReader();
				List<CustomFieldTemplateItemBag> lCustomFieldTemplateItemBags = new List<CustomFieldTemplateItemBag>();
				lCustomFieldTemplateItemBags.AddRange(theCustomFieldTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(iCustomFieldTemplateID));
				
				List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag> customFieldTemplateItemBags = new List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag>();
				for (int i = 0; i < lCustomFieldTemplateItemBags.Count; i++)
				{
					CustomFieldDesignerItemWriter  theCustomFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
					theCustomFieldDesignerItemWriter.LoadByID(lCustomFieldTemplateItemBags[i].DesignerItemID);
					
					CustomFieldValueWriter theCustomFieldValueWriter = new CustomFieldValueWriter();
					// A stored value for this template item and object overrides the template
					// default; a CustomFieldValueID above 0 marks that one was found.
					theCustomFieldValueWriter.LoadCustomFieldValue(lCustomFieldTemplateItemBags[i].TemplateItemID, iObjectID);
					
					string strDefaultValue = lCustomFieldTemplateItemBags[i].DefaultValue; 
					if(theCustomFieldValueWriter.CustomFieldValueID > 0)
					{
						// Load the value if it exist
						strDefaultValue = theCustomFieldValueWriter.Value;
					}
					
					// Type and label come from the designer item. For List fields the designer
					// default and the chosen value are joined with "SelectedItem<", the same shape
					// GetCustomFieldsTemplate returns: designer default "A" and stored value "C"
					// give "ASelectedItem<C".
					if(theCustomFieldDesignerItemWriter.Type == "List")
					{
						customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(lCustomFieldTemplateItemBags[i].TemplateItemID,
						                                                               theCustomFieldDesignerItemWriter.DesignerItemID,
								                                                       iCustomFieldTemplateID,
					   							                                   theCustomFieldDesignerItemWriter.Type,
						   							                                   theCustomFieldDesignerItemWriter.Label,
						   							                                   theCustomFieldDesignerItemWriter.DefaultValue+"SelectedItem<"+strDefaultValue,
						   							                                   lCustomFieldTemplateItemBags[i].Visible,
						   							                                   lCustomFieldTemplateItemBags[i].Required));
					}
					else
					{
						customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(lCustomFieldTemplateItemBags[i].TemplateItemID,
						                                                               theCustomFieldDesignerItemWriter.DesignerItemID,
								                                                       iCustomFieldTemplateID,
					   							                                   theCustomFieldDesignerItemWriter.Type,
						   							                                   theCustomFieldDesignerItemWriter.Label,
						   							                                   strDefaultValue,
						   							                                   lCustomFieldTemplateItemBags[i].Visible,
						   							                                   lCustomFieldTemplateItemBags[i].Required));
					}
				}
				
				// Constructs the custom field template bag.
				theCustomFieldTemplateBag = new WelmeRel.Online.Directory.CustomFieldTemplateBag(true, iCustomFieldTemplateID,theCustomFieldDesignerWriter.DesignerID, customFieldTemplateItemBags);
				
			}
			else if (iCustomFieldTemplateID < 0)
			{
				// For a negative template ID the designer is found or created (tested here as ID
				// below 1). Each designer item is then offered with template item ID and template
				// ID 0, visible true and required false, and its designer default is passed
				// unjoined for every type.
				CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
				theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
				
				if(theCustomFieldDesignerWriter.ID < 1)
				{
					theCustomFieldDesignerWriter.ApplicationID = iApplicationID;
					theCustomFieldDesignerWriter.Namespace = strNamespace;
					theCustomFieldDesignerWriter.Update();
				}
				
				CustomFieldDesignerItemReader theCustomFieldDesignerItemReader = new CustomFieldDesignerItemReader();
				List<CustomFieldDesignerItemBag> lCustomFieldDesignerItemBags = new List<CustomFieldDesignerItemBag>();
				lCustomFieldDesignerItemBags.AddRange(theCustomFieldDesignerItemReader.GetCustomFieldDesignerItems(theCustomFieldDesignerWriter.ID));
				
				
				List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag> customFieldTemplateItemBags = new List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag>();
				for (int i = 0; i < lCustomFieldDesignerItemBags.Count; i++)
				{
					if(lCustomFieldDesignerItemBags[i].Type == "List")
					{
						customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(0,
						                                                               lCustomFieldDesignerItemBags[i].DesignerItemID,
								                                                       0,
					   							                                   lCustomFieldDesignerItemBags[i].Type,
						   							                                   lCustomFieldDesignerItemBags[i].Label,
						   							                                   lCustomFieldDesignerItemBags[i].DefaultValue,
						   							                                   true,
						   							                                   false));
					}
					else
					{
						customFieldTemplateItemBags.Add(new WelmeRel.Online.Directory.CustomFieldTemplateItemBag(0,
						                                                               lCustomFieldDesignerItemBags[i].DesignerItemID,
								                                                       0,
					   							                                   lCustomFieldDesignerItemBags[i].Type,
						   							                                   lCustomFieldDesignerItemBags[i].Label,
						   							                                   lCustomFieldDesignerItemBags[i].DefaultValue,
						   							                                   true,
						   							                                   false));
					}
				}
			
				theCustomFieldTemplateBag = new WelmeRel.Online.Directory.CustomFieldTemplateBag(true, 0, theCustomFieldDesignerWriter.ID, customFieldTemplateItemBags);
				
			}
			else
			{
				// Template ID 0 yields a bag with both IDs 0 and a null item list, so callers must
				// handle null rather than an empty list.
				theCustomFieldTemplateBag = new WelmeRel.Online.Directory.CustomFieldTemplateBag(true, 0, 0, null);	
			}
			
			return new SerializationWrapper(theCustomFieldTemplateBag, "result");
		}
		
		/// <summary>
		/// Writes one value per posted template item for the given object. The row is loaded by
		/// template item ID and object ID, then its fields are set and saved, so an existing row
		/// for that pair is overwritten. The stored value is the bag's DefaultValue, and the
		/// namespace is saved on each row.
		/// </summary>
		public SerializationWrapper SaveCustomFieldValues(int iApplicationID, int iObjectID, WelmeRel.Online.Directory.CustomFieldTemplateItemBag[] customFieldTemplateItems, String strNamespace)
		{
            Session lSession = GetSession(iApplicationID);
			
			for (int i = 0; i < customFieldTemplateItems.Length; i++)
			{
				CustomFieldValueWriter theCustomFieldValueWriter = new CustomFieldValueWriter();
				theCustomFieldValueWriter.LoadCustomFieldValue(customFieldTemplateItems[i].TemplateItemID, iObjectID);
				
				theCustomFieldValueWriter.TemplateItemID = customFieldTemplateItems[i].TemplateItemID;
				theCustomFieldValueWriter.ObjectID = iObjectID;
				theCustomFieldValueWriter.Namespace = strNamespace;
				theCustomFieldValueWriter.Value = customFieldTemplateItems[i].DefaultValue;
 
				theCustomFieldValueWriter.Update();
			}
			
			return new SerializationWrapper(true, "result");
		}
		
		/// <summary>
		/// Works like GetCustomFieldsDesignerItemsByAppIDAndNamespace but without the create step,
		/// so it never writes. A missing designer reaches the reader with whatever DesignerID the
		/// failed load left.
		/// </summary>
		public SerializationWrapper GetDesignerItemsFromApplicationID(int iApplicationID, String strNamespace)
		{
			Session lSession = GetSession(iApplicationID);
			
			CustomFieldDesignerWriter theCustomFieldDesignerWriter = new CustomFieldDesignerWriter();
			
			theCustomFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, strNamespace);
			
			CustomFieldDesignerItemReader theCustomFieldTemplateItemReader = new CustomFieldDesignerItemReader();
			List<CustomFieldDesignerItemBag> lCustomFieldDesignerItemBags = new List<CustomFieldDesignerItemBag>();
			lCustomFieldDesignerItemBags.AddRange(theCustomFieldTemplateItemReader.GetCustomFieldDesignerItems(theCustomFieldDesignerWriter.DesignerID));
			
			return new SerializationWrapper(lCustomFieldDesignerItemBags, "result");
		}	
	}
}
