/*
 * Implements the custom-field operations behind the JSON and SOAP endpoints: reading and saving a
 * namespace's designer items, reading and saving template items, and reading and writing values
 * for one object. Subclasses supply the session id through their GetSessionID override. Each
 * public method starts by resolving a Session with GetSession(iApplicationID). Most then do their
 * work inside an AutoTransaction whose Commit is the last step of the block, so an exception
 * thrown midway leaves Commit uncalled. Results go back in a SerializationWrapper under the key
 * "result". EditCustomFieldValue is the one path that checks a value against its designer item's
 * type, and for the user namespace it also stamps the user record and pushes the change to the
 * user store once the transaction block has ended.
 */
using static Privitix.Localization.Language;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Profiling;
using Privitix.Serialization;

using WelmeRel.Online;

using Privitix.Web;
using Privitix.Web.UI;
using Privitix.Web.Services;

using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Collections;
using Privitix.Functional.Linq;
using System.Globalization;

namespace WelmeRel.CustomFields.Web.Service
{
    /// <summary>
    /// Base class of the CustomFields Web Services Facade
    /// </summary>
    public abstract class CustomFieldsFacade : ServiceFacadeBase
    {
        public SerializationWrapper GetCustomFieldsDesignerByAppIDAndNamespace(int iApplicationID, string strNamespace)
        {
            // Builds a CustomFieldManager for the application and namespace and returns its
            // Designer as a bag; the empty bag created first is always replaced inside the
            // transaction.
            Session s = GetSession(iApplicationID);
            CustomFieldDesignerBag bag = new CustomFieldDesignerBag();
            using (AutoTransaction trans = new AutoTransaction())
            {
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                bag = cfMgr.Designer.ToBag();             
                // commit
                trans.Commit();
            }
            return new SerializationWrapper(bag, "result");
        }

        public SerializationWrapper GetCustomFieldsDesignerItemsByAppIDAndNamespace(int iApplicationID, string strNamespace)
        {
            Session s = GetSession(iApplicationID);
            // Items are copied into a list while the transaction is open, so the wrapper carries
            // items that were already read before Commit.
            List<CustomFieldDesignerItemBag> bags = new List<CustomFieldDesignerItemBag>();
            using (AutoTransaction trans = new AutoTransaction())
            {
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                foreach (CustomFieldDesignerItemBag eachBag in cfMgr.GetDesignerItems())
                {
                    bags.Add(eachBag);
                }
                // commit
                trans.Commit();
            }
            return new SerializationWrapper(bags, "result");
        }
      
        /// <summary>
        /// Makes the stored item set of the namespace's designer match the given array. Labels are
        /// checked for uniqueness first, then each item is saved, and every stored item of the
        /// designer whose id was not returned by a save is deleted. Example: stored items 4, 5 and
        /// 6, and input items with ids 4 and 0 whose saves return 4 and 9; DeleteAllItemsExcept
        /// then keeps 4 and 9 and removes 5 and 6.
        /// </summary>
        public SerializationWrapper SaveCustomFieldDesignerItemsByAppIDAndNamespace(int iApplicationID, string strNamespace, CustomFieldDesignerItemBag[] customFieldDesignerItems)
        {
            Session s = GetSession(iApplicationID);
            using (AutoTransaction trans = new AutoTransaction())
            {
               
                // check for duplicate label
                Dictionary<string, string> dictLabels = new Dictionary<string, string>();
                // The dictionary's default comparer is case-sensitive, so "Color" and "color" both
                // pass. The check runs before anything is saved. A null label makes ContainsKey
                // throw ArgumentNullException.
                for (int i = 0; i < customFieldDesignerItems.Length; i++)
                {
                    if (!dictLabels.ContainsKey(customFieldDesignerItems[i].Label))
                    {
                        dictLabels.Add(customFieldDesignerItems[i].Label, customFieldDesignerItems[i].DefaultValue);
                    }
                    else
                    {
                        // The message is looked up through the session locale's language table
                        // before it is thrown.
                        throw new Privitix.Directory.Security.AuthorizationException(s.Locale.Lang["VehicleTracker"].Server
                            ["Found duplicate of label " + customFieldDesignerItems[i].Label + ". Label must be unique."]);
                    }
                }


                // save new items
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                
                // save designer items. 
                List<int> newIDs = new List<int>();
                foreach (CustomFieldDesignerItemBag eachBag in customFieldDesignerItems)
                {
                    // An id of 0 marks a new item. A nonzero id must belong to this manager's
                    // designer, so items of another designer cannot be rewritten through this
                    // call. Items earlier in the array have already been saved when this throws,
                    // and Commit is never reached.
                    if (eachBag.ID != 0 && cfMgr.GetDesignerItem(eachBag.ID).DesignerID != cfMgr.DesignerId)
                    {
                        throw new Privitix.Directory.Security.AuthorizationException(s.Locale.Lang["VehicleTracker"].Server["Access denied."]);
                    }
                    int iNewID = cfMgr.SaveDesignerItem(eachBag);
                    newIDs.Add(iNewID);
                }

                // newIDs is empty only when the input array is empty, and in that case every item
                // of the designer is removed.
                if (newIDs.Count > 0)
                {
                    // delete missing designer items
                    CustomFieldDesignerItemWriter obj = new CustomFieldDesignerItemWriter();
                    obj.DeleteAllItemsExcept(cfMgr.DesignerId, newIDs);
                }
                else
                {
                    // delete all items
                    CustomFieldDesignerItemWriter cfdiw = new CustomFieldDesignerItemWriter();
                    cfdiw.DeleteAllItemsFromDesigner(cfMgr.DesignerId);
                }

                // commit
                trans.Commit();
            }
            return new SerializationWrapper(true, "result");
        }

        public SerializationWrapper GetCustomFieldsDesignItems(int iApplicationID, int objectID, string strNamespace)
        {            
            // Collects the designer items of the namespace in the same way as
            // GetCustomFieldsDesignerItemsByAppIDAndNamespace.
            Session s = GetSession(iApplicationID);
            List<CustomFieldDesignerItemBag> customFieldDesignerItems = new List<CustomFieldDesignerItemBag>();
            using (AutoTransaction trans = new AutoTransaction())
            {                
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                foreach (CustomFieldDesignerItemBag eachBag in cfMgr.GetDesignerItems())
                {
                    customFieldDesignerItems.Add(eachBag);
                }
                // commit
                trans.Commit();
            }
            return new SerializationWrapper(customFieldDesignerItems, "result");          
        }

        public SerializationWrapper GetCustomFieldsTemplate(int iApplicationID, int iCustomFieldTemplateID, string strNamespace)
        {
            // Returns one template item per designer item. Type and label come from the designer
            // item; id, default, Visible and Required come from the template item that the loaded
            // template holds for that designer item.
            Session s = GetSession(iApplicationID);
            CustomFieldTemplateBag bag = null;
           
            using (AutoTransaction trans = new AutoTransaction())
            {
                List<CustomFieldTemplateItemBag> templateItems = new List<CustomFieldTemplateItemBag>();
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                cfMgr.LoadTemplate(iCustomFieldTemplateID);

                foreach (CustomFieldDesignerItemBag eachBag in cfMgr.GetDesignerItems())
                {
                    CustomFieldTemplateItemWriter templateItem = 
                        cfMgr.GetTemplateItemByDesignerId(eachBag.ID);
                    string strDefaultValue = templateItem.DefaultValue;
                    // Exact, case-sensitive match. For a list, the result joins the designer
                    // default (the options) with the template's chosen value. Example: options
                    // "<Red><Blue>" and template default "Blue" give
                    // "<Red><Blue>SelectedItem<Blue".
                    if (eachBag.Type == "List")
                    {
                        strDefaultValue = eachBag.DefaultValue + "SelectedItem<" + templateItem.DefaultValue;
                    }

                        templateItems.Add(
                        new CustomFieldTemplateItemBag(templateItem.ID, eachBag.ID, iCustomFieldTemplateID, eachBag.Type, eachBag.Label, strDefaultValue, templateItem.Visible, templateItem.Required)
                        );
                }

                // create the template bag to return
                bag = new CustomFieldTemplateBag((iApplicationID == cfMgr.ApplicationId), cfMgr.TemplateId, cfMgr.DesignerId, templateItems);

                // commit
                trans.Commit();
            }          
            return new SerializationWrapper(bag, "result");
        }

        public SerializationWrapper SaveCustomFieldTemplateItems(int iApplicationID, int iCustomFieldTemplateID, CustomFieldTemplateItemBag[] customFieldTemplateItems)
        {
            Session s = GetSession(iApplicationID);
            
            using (AutoTransaction trans = new AutoTransaction())
            {
                // The manager is built without an application or namespace. The owning application
                // is taken from the loaded template.
                CustomFieldManager cfMgr = new CustomFieldManager();
                cfMgr.LoadTemplate(iCustomFieldTemplateID);
                // The ownership check applies only when the template loaded (TemplateId > 0). A
                // template of another application is refused before any item is saved.
                if (cfMgr.TemplateId > 0 && cfMgr.ApplicationId != iApplicationID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(s.Locale.Lang["VehicleTracker"].Server["Access denied."]);
                }
                foreach (CustomFieldTemplateItemBag eachBag in customFieldTemplateItems)
                {
                    // Each item is rebuilt with ID 0 and cfMgr.TemplateId. Incoming item ids and
                    // template ids are not used; only DesignerItemID, Visible, Required and
                    // DefaultValue are taken from the caller.
                    cfMgr.SaveTemplateItem(new CustomFieldTemplateItemBag(0, eachBag.DesignerItemID, cfMgr.TemplateId, eachBag.Visible, eachBag.Required, eachBag.DefaultValue));
                }
                
                // commit
                trans.Commit();
            }        
          
            return new SerializationWrapper(true, "result");
        }

        public SerializationWrapper GetCustomFields(int iApplicationID, int iCustomFieldTemplateID, int iObjectID, string strNamespace)
        {
            // The sign of iCustomFieldTemplateID picks the case. A positive id gives that
            // template's items, filled with the object's stored values. A negative id gives a
            // temporary item for every designer item. Zero gives an empty bag whose item list is
            // null, so callers must handle a null list.
            Session s = GetSession(iApplicationID);
            CustomFieldTemplateBag bag = null;
            using (AutoTransaction trans = new AutoTransaction())
            {
                if (iCustomFieldTemplateID > 0)
                {
                    List<CustomFieldTemplateItemBag> templateItems = new List<CustomFieldTemplateItemBag>();
                    CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                    cfMgr.LoadTemplate(iCustomFieldTemplateID);

                    foreach (CustomFieldTemplateItemBag eachBag in cfMgr.GetTemplateItems())
                    {
                        string strDefaultValue = eachBag.DefaultValue;
                        CustomFieldValueWriter value = cfMgr.GetValueByTemplateItemAndObjectId(eachBag.ID, iObjectID);
                        // A stored value replaces the template default only when a value row
                        // exists for this template item and object (ID > 0).
                        if (value.ID > 0)
                        {
                            strDefaultValue = value.Value;
                        }

                        CustomFieldDesignerItemWriter item = cfMgr.GetDesignerItem(eachBag.DesignerItemID);
                        if (item.Type == "List")
                        {
                            // Same list encoding as in GetCustomFieldsTemplate, except that the
                            // chosen part is the object's stored value when there is one.
                            strDefaultValue = item.DefaultValue + "SelectedItem<" + strDefaultValue;
                        }

                        templateItems.Add(new CustomFieldTemplateItemBag(eachBag.ID, eachBag.DesignerItemID, eachBag.TemplateID, item.Type, item.Label, strDefaultValue, eachBag.Visible, eachBag.Required)); 
                    }
                    bag = new CustomFieldTemplateBag(true, iCustomFieldTemplateID, cfMgr.DesignerId, templateItems);
                }
                else if (iCustomFieldTemplateID < 0)
                {
                    // creating a temporary set of template items for all the designer items 
                    CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                    List<CustomFieldTemplateItemBag> templateItems = new List<CustomFieldTemplateItemBag>();
                    foreach (CustomFieldDesignerItemBag eachBag in cfMgr.GetDesignerItems())
                    {
                        // Temporary items have id 0 and template 0, and are visible and not
                        // required, with the designer's own default value.
                        templateItems.Add(new CustomFieldTemplateItemBag(0, eachBag.ID, 0, eachBag.Type, eachBag.Label, eachBag.DefaultValue, true, false));
                    }
                    bag = new CustomFieldTemplateBag(true, 0, cfMgr.DesignerId, templateItems);
                }
                else
                {
                    bag = new CustomFieldTemplateBag(true, 0, 0, null);
                }

                // commit
                trans.Commit();
            }       
            return new SerializationWrapper(bag, "result");
        
        }

        public SerializationWrapper SaveCustomFieldValues(int iApplicationID, int iObjectID, CustomFieldTemplateItemBag[] customFieldTemplateItems, string strNamespace)
        {
            Session s = GetSession(iApplicationID);
            // User-level access to the object is asserted before the transaction is opened.
            s.AssertUserLevelAccess(iObjectID);
            CustomFieldManager cfMgr = new UserCustomFieldManager(iApplicationID);
            using (AutoTransaction trans = new AutoTransaction())
            {
                for (int i = 0; i < customFieldTemplateItems.Length; i++)
                {
                    // Each incoming item's ID and DefaultValue, which carries the entered value,
                    // are stored together with the object id.
                    cfMgr.SaveValue(new CustomFieldValueBag(customFieldTemplateItems[i].ID, iObjectID, customFieldTemplateItems[i].DefaultValue));
                }     
                // commit
                trans.Commit();
            }
            return new SerializationWrapper(true, "result");
        }

        public SerializationWrapper GetDesignerItemsFromApplicationID(int iApplicationID, string strNamespace)
        {
            Session s = GetSession(iApplicationID);
            List<CustomFieldDesignerItemBag> itemBags = new List<CustomFieldDesignerItemBag>();
            using (AutoTransaction trans = new AutoTransaction()) 
            {
                CustomFieldManager cfMgr = new CustomFieldManager(iApplicationID, strNamespace);
                // AddRange copies the designer items into the list before Commit.
                itemBags.AddRange(cfMgr.GetDesignerItems());

                // commit
                trans.Commit();
            }
            return new SerializationWrapper(itemBags, "result");
        }

        public SerializationWrapper EditCustomFieldValue(int iApplicationID, string strNamespace, int iObjectID, string strLabel, string strValue)
        {
            // Sets one field, found by its label, for one object. The steps are: a privilege
            // check, resolving the object's custom-field template, finding the designer item by
            // label and its template item, the visibility, required and type checks, the save, and
            // then the user stamp and store push. Only the "user" namespace resolves a template;
            // for any other namespace utID stays null and the call ends with
            // CustomFieldTemplateNotFoundException.
            SerializationWrapper serialized = null;

            // Case-insensitive under the current culture; a null namespace throws before any check
            // runs.
            bool bUserNamespace = strNamespace.Equals("user", StringComparison.CurrentCultureIgnoreCase);

            /*
             * Verify security 
             */
            Session s = GetSession(iApplicationID);
            s.AssertApplicationPrivileges(new String[] { "_EditCustomField" });            
            
            using (AutoTransaction trans = new AutoTransaction())
            {

                GateUser loadedUser = null;

                int? utID = null;

                if (bUserNamespace)
                {
                    // Access to the object is asserted before the user is loaded.
                    s.AssertUserLevelAccess(iObjectID);
                    
                    WelmeRel.Online.Directory.GateUserReader userReader = new WelmeRel.Online.Directory.GateUserReader();
                    List<WelmeRel.Online.Directory.GateUserBag> users = 
                        new List<WelmeRel.Online.Directory.GateUserBag>(userReader.GetFullUsersByIDs(new int[]{iObjectID}, 0, -1));

                    if (users.Count == 0) 
                    {
                        // No matching user stops the edit before any template lookup.
                        throw new UserNotFoundException(String.Format("User not found. Object ID: {0}, Application ID: {1}", iObjectID, iApplicationID));
                    }

                    // Kept so that its timestamp can be updated after the value has been saved.
                    loadedUser = new GateUser(users[0]);

                    utID = m_GetUserCustomTemplateID(iApplicationID, iObjectID);
                }

                if (!utID.HasValue) 
                {
                    throw new Exceptions.CustomFieldTemplateNotFoundException(String.Format("Custom field template is not found for this object. Object ID: {0}, Application ID: {1}", iObjectID, iApplicationID));
                }

                CustomFieldManager cfm = new CustomFieldManager(iApplicationID, strNamespace);
                cfm.LoadTemplate(utID.Value);

                // The label match is exact and case-sensitive; FindIf yields null when no designer
                // item carries the label.
                CustomFieldDesignerItemBag foundItem = cfm.GetDesignerItems().FindIf(
                    delegate(CustomFieldDesignerItemBag di)
                    {
                        return di.Label.Equals(strLabel);
                    }
                );

                if (foundItem == null)
                {
                    throw new Exceptions.CustomFieldTemplateNotFoundException(String.Format("Custom field template is not found for this object. Object ID: {0}, Application ID: {1}", iObjectID, iApplicationID));
                }

                CustomFieldTemplateItemWriter tempItem = cfm.GetTemplateItemByDesignerId(foundItem.ID);

                // An id of 0 or less means the loaded template has no item for this designer item.
                if (tempItem.ID <= 0)
                {
                    throw new Exceptions.CustomFieldTemplateNotFoundException(String.Format("Custom field template is not found for this object. Object ID: {0}, Application ID: {1}, Label: {2}", iObjectID, iApplicationID, strLabel));
                }
                
                // Hidden fields cannot be edited through this method.
                if (!tempItem.Visible)
                {
                    throw new Exceptions.CustomFieldDisabledException(String.Format("Custom field is disabled for this object. Object ID: {0}, Application ID: {1}, Label: {2}", iObjectID, iApplicationID, strLabel));
                }

                if (tempItem.Required)
                {
                    // Only null and empty are rejected; a value made of spaces passes.
                    if (strValue == null || strValue.Length == 0)
                    {
                        throw new Exceptions.CustomFieldInvalidValueException(String.Format("Blank value is not allowed for this field. Object ID: {0}, Application ID: {1}, Label: {2}", iObjectID, iApplicationID, strLabel));
                    }
                }

                // Types are compared in lower case. Any type other than checkbox, list and number
                // accepts any value.
                switch (foundItem.Type.ToLower())
                {

                    case "checkbox":
                        // Accepts "yes" or "no" in any case; the value is stored as given.
                        if (!strValue.Equals("yes", StringComparison.CurrentCultureIgnoreCase) &&
                            !strValue.Equals("no", StringComparison.CurrentCultureIgnoreCase))
                        {
                            throw new Exceptions.CustomFieldInvalidValueException(String.Format("Given value is invalid for this field. You can only specify yes/no. Object ID: {0}, Application ID: {1}, Label: {2}", iObjectID, iApplicationID, strLabel));
                        }
                        break;

                    case "list":
                        // The options sit in the designer default as angle-bracketed entries. With
                        // "<Red><Blue>", "Blue" becomes "<Blue>" and is found, while "Bl" becomes
                        // "<Bl>" and is rejected. Contains is case-sensitive.
                        string strSearchKey = "<" + strValue + ">";

                        if (foundItem.DefaultValue.Contains(strSearchKey))
                        {
                            break;
                        }

                        throw new Exceptions.CustomFieldInvalidValueException(String.Format("Given value is invalid for this field. Only these values are allowed: {0}. Object ID: {1}, Application ID: {2}, Label: {3}", foundItem.DefaultValue, iObjectID, iApplicationID, strLabel));

                    case "number":
                        try
                        {
                            // A comma is turned into a decimal point and the text is then parsed
                            // with the invariant culture. So "3,5" parses as 3.5, while "1,000.5"
                            // becomes "1.000.5" and fails. The parsed number is discarded and the
                            // original string is saved. A null value also fails here, because the
                            // exception is caught.
                            double.Parse(strValue.Replace(",", "."), NumberStyles.Float, (IFormatProvider)CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            throw new Exceptions.CustomFieldInvalidValueException(String.Format("Given value is invalid for this field. Only these values are allowed: {0}. Object ID: {1}, Application ID: {2}, Label: {3}", foundItem.DefaultValue, iObjectID, iApplicationID, strLabel));
                        }
                        break;

                    default:
                        break;
                }



                // Saved with value id 0, the template item id, the namespace, the label and the
                // raw string.
                cfm.SaveValue(new CustomFieldValueBag(0, tempItem.ID, iObjectID, strNamespace, strValue, strLabel));

                if (loadedUser != null)
                {
                    // The user record is stamped with the current UTC time and updated inside the
                    // same transaction as the value.
                    loadedUser.ServerUtcTimeStamp = System.DateTime.UtcNow;
                    loadedUser.Update();
                }

                serialized = new SerializationWrapper(true, "result");

                // commit
                trans.Commit();
            }

            if (bUserNamespace)
            {
                // Runs after the transaction block, so the store is refreshed from the user record
                // that was just committed; an exception earlier skips it.
                m_updateUserStore(iObjectID);
            }

            return serialized;
        }

        /// <summary>
        /// Resolves the custom-field template of a user in four steps. It finds the user's
        /// UserTemplateID among the application's user templates. It reads that template's
        /// "customFieldTemplateID" item, whose default value is a Guid string. It looks the Guid up
        /// in the templating store. It returns the ObjectID only when the object type is
        /// CustomFieldTemplateWriter. Any missing link returns null.
        /// </summary>
        private int? m_GetUserCustomTemplateID(int iApplicationID, int iUserID)
        {
            int? retID = null;

            GateUser gu = new GateUser();
            gu.LoadByID(iUserID);

            WelmeRel.Online.Directory.UserTemplateReader userTemplateReader = new WelmeRel.Online.Directory.UserTemplateReader();
            List<WelmeRel.Online.Directory.UserTemplateBag> templates = new List<WelmeRel.Online.Directory.UserTemplateBag>(userTemplateReader.GetUserTemplates(iApplicationID));

            WelmeRel.Online.Directory.UserTemplateBag foundTemplate = templates.Find(
                delegate(WelmeRel.Online.Directory.UserTemplateBag utb)
                {
                    return utb.ID == gu.UserTemplateID;
                }
            );

            if (foundTemplate != null)
            {
                if (foundTemplate.Items.ContainsKey("customFieldTemplateID"))
                {
                    string tempGuid = foundTemplate.Items["customFieldTemplateID"].DefaultValue.ToString();
                    Privitix.Templating.TemplateManager tempMgr = new Privitix.Templating.TemplateManager();
                    // A value that is not a valid Guid string makes the Guid constructor throw
                    // FormatException.
                    Privitix.Templating.TemplateBag tempBag = tempMgr.GetTemplateByGuid(new Guid(tempGuid));

                    if (tempBag != null && tempBag.ObjectType.Equals(typeof(CustomFieldTemplateWriter).FullName))
                    {
                        retID = tempBag.ObjectID;
                    }
                }
            }

            return retID;            
        }

        
        public IEnumerable<CustomFieldValueBag> GetCustomFieldValues(int iApplicationID, string strNamespace, int iObjectID)
        {
            // The access check applies only to the "user" namespace, compared case-insensitively.
            // No transaction is opened, and the reader's sequence is returned as it is.
            Session s = GetSession(iApplicationID);
            
            if (String.Compare("user", strNamespace, true) == 0)
            {
                s.AssertUserLevelAccess(iObjectID);
            }

            CustomFieldValueReader cfVReader = new CustomFieldValueReader();

            return cfVReader.GetCustomFieldValuesByApplicationObjectAndNamespace(iApplicationID, iObjectID, strNamespace);
        }   

        private static void m_updateUserStore(int iUserID)
        {

            // Inside the service process, the user is reloaded and its static data is written to
            // the in-process UserDataStore instance. Anywhere else, a push command carrying the
            // user id is sent through WelmeRelClientTrust.
            if (GateApplication.IsService) {

                WelmeRel.Online.Directory.GateUserReader reader = new WelmeRel.Online.Directory.GateUserReader();
                IEnumerable<WelmeRel.Online.Directory.GateUserBag> users = reader.GetFullUsersByIDs(new int[] { iUserID }, 0, 1);

                WelmeRel.Online.Directory.GateUserBag user = users.First();

                // Update user in userstore (on top of Protocol Server)
                WelmeRel.Online.Directory.Net.UserDataStore userStore = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance();
                userStore.UpdateStaticData(user.ToStaticBag());

            } else {
                WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(new WelmeRel.Online.Command.PushUpdatedUserCmdBuilder(iUserID));
            }

        }
    }
}
