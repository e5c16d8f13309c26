/*
 * Exposes points of interest (locations), their categories and their custom fields as service
 * calls, each answering with a SerializationWrapper named "result". Every public method first
 * resolves a Session from the application ID, using the session ID given to the constructor. Edits
 * then check privileges per category before any reader or writer runs. Custom fields have three
 * layers, all in the "poi" namespace: a designer holds one application's field definitions, a
 * template attached to a category chooses and configures designer items, and values store one
 * location's entry per template item. The location and category save, remove and clear methods end
 * by resetting the shared POI and geocoder singletons.
 */
using System;
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Geo;
using Privitix.Serialization;
using Privitix.DAO;
using Privitix.Web.Services;
using Privitix.Templating;
using WelmeRel.CustomFields;
using WelmeRel.Import;
using WelmeRel.Online.Directory;
using CustomFieldTemplateItemBag = WelmeRel.CustomFields.CustomFieldTemplateItemBag;
namespace WelmeRel.PointsOfInterest.Service
{
    /// <summary>
    /// The session ID is fixed at construction and is the only per-instance state, so one instance
    /// serves calls for one session; every other object is created fresh inside each method.
    /// </summary>
    public class PointsOfInterestFacade : ServiceFacadeBase
    {
        #region Serialization

        /// <summary>
        /// Flattened view of a location sent to the client: id, position, name, description,
        /// category, an editable flag computed for the current session, and the location's custom
        /// field values keyed by label plus designer item ID.
        /// </summary>
        [Serialize]
        public class LocationBag
        {
            /// <summary>
            /// Kept as long to match Location.ID; custom field lookups elsewhere cast it down to
            /// int.
            /// </summary>
            long m_iID;
            Position m_pos;
            string m_strPointOfInterest;
            string m_strDescription;
            int m_iCategoryID;
            bool m_bEditable;
            /// <summary>
            /// Holds the reference passed to the constructor; the query methods build a new
            /// dictionary for each location, so bags do not share one map.
            /// </summary>
            System.Collections.Generic.Dictionary<string, string> m_customFieldsValue;
            /// <summary>
            /// Stays at default(DateTime), which is DateTime.MinValue, unless the constructor that
            /// takes a revision is used.
            /// </summary>
            System.DateTime _dtRevision;

            /// <summary>
            /// Assigns every field except the revision; the second constructor chains here, then
            /// sets the revision.
            /// </summary>
            public LocationBag(long iID, Position pos, string strPointOfInterest,
                string strDescription, int iCategoryID, bool bEditable, System.Collections.Generic.Dictionary<string, string> dctCustomFieldsValue)
            {
                m_iID = iID;
                m_pos = pos;
                m_strPointOfInterest = strPointOfInterest;
                m_strDescription = strDescription;
                m_iCategoryID = iCategoryID;
                m_bEditable = bEditable;
                m_customFieldsValue = dctCustomFieldsValue;
            }

            /// <summary>
            /// Runs the seven-argument constructor first, so the revision is the only field it
            /// adds.
            /// </summary>
            public LocationBag(long iID, Position pos, string strPointOfInterest,
                string strDescription, int iCategoryID, bool bEditable, System.Collections.Generic.Dictionary<string, string> dctCustomFieldsValue,
                DateTime dtRevision)
                : this(iID, pos, strPointOfInterest, strDescription, iCategoryID, bEditable, dctCustomFieldsValue)
            {
                _dtRevision = dtRevision;
            }

            /// <summary>
            /// Uses the attribute without an explicit Name, unlike the other serialized properties;
            /// the private setter leaves the constructor as the only way to assign it from outside.
            /// </summary>
            [Serialize]
            public System.Collections.Generic.Dictionary<string, string> CustomFieldsValue
            {
                get { return m_customFieldsValue; }
                private set
                {
                    m_customFieldsValue = value;
                }
            }

            [Serialize(Name = "id")]
            public long ID
            {
                get { return m_iID; }
            }

            [Serialize(Name = "pos")]
            public Position Position
            {
                get { return m_pos; }
            }
            [Serialize(Name = "pointOfInterest")]
            public string PointOfInterest
            {
                get { return m_strPointOfInterest; }
            }
            [Serialize(Name = "description")]
            public string Description
            {
                get { return m_strDescription; }
            }
            [Serialize(Name = "categoryId")]
            public int CategoryID
            {
                get { return m_iCategoryID; }
            }
            [Serialize(Name = "editable")]
            public bool Editable
            {
                get { return m_bEditable; }
            }

            /// <summary>
            /// Carries no Serialize attribute, unlike the other properties, and has only a getter.
            /// </summary>
            public DateTime Revision { get { return _dtRevision; } }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returned through the GetSessionID override, which lets the base class resolve the
        /// session that GetSession works from.
        /// </summary>
        private readonly int _iSessionID;

        /// <summary>
        /// The session ID is not validated here; an unknown ID only shows up when a method calls
        /// GetSession.
        /// </summary>
        public PointsOfInterestFacade(int iSessionID) : base() 
        { 
            _iSessionID = iSessionID; 
        }

        /// <summary>
        /// Overrides the base hook so GetSession uses the ID held by this instance instead of one
        /// from the base class.
        /// </summary>
        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        /// <summary>
        /// Queries locations matching a search string
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="strQuery">search string</param>
        /// <returns>A list of PointsOfInterestFacade.LocationBag</returns>
        public SerializationWrapper QueryLocations(int iApplicationID, string strQuery)
        {
            // Only categories returned for this session are searched, so the query cannot reach
            // locations in categories the session does not list.
            Session session = GetSession(iApplicationID);
            LocationCategoryReader categoryReader = new LocationCategoryReader();
            List<LocationCategoryBag> result =
                new List<LocationCategoryBag>(categoryReader.GetCategoriesBySession(session));
            // Flattens the category bags to their IDs because the reader filters by an int array;
            // an empty category list gives an empty array.
            List<int> categoryIds = result.ConvertAll<int>(delegate(LocationCategoryBag lcb)
            {
                return lcb.ID;
            });

            List<LocationBag> locations = new List<LocationBag>();
            LocationReader reader = new LocationReader();
            // The 50 and true are passed to the reader unchanged; their handling is inside
            // LocationReader.
            foreach (Location l in reader.QueryLocations(strQuery, categoryIds.ToArray(), 50, true))
            {
				// Editability is decided per location by its category, so one result set can mix
				// editable and read-only entries.
				bool bEditable = session.CheckApplicationPrivilege("_EditLocation", l.CategoryID);
				
                    // The dictionary is new for every location, so the keys are unique only within
                    // one location.
                    Dictionary<string, string> customFieldValue = new Dictionary<string, string>();
                    CustomFieldValueReader customFieldValueReader = new CustomFieldValueReader();
                    List<CustomFieldValueBag> customFieldValueBagList = new List<CustomFieldValueBag>();
                    // Custom field values are looked up by the location ID cast to int, under the
                    // "poi" namespace.
                    customFieldValueBagList.AddRange(customFieldValueReader.GetCustomFieldValueByObjectIDAndNamespace((int)l.ID, "poi"));
                    // Each value costs two extra loads, its template item and then that item's
                    // designer item, so larger results cost more round trips.
                    for (int i = 0; i < customFieldValueBagList.Count; i++)
                    {
                        // The designer item supplies the label; it is reached through the template
                        // item, because a value stores only its template item ID.
                        CustomFieldTemplateItemWriter customFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
                        customFieldTemplateItemWriter.LoadByID(customFieldValueBagList[i].TemplateItemID);
                        CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                        customFieldDesignerItemWriter.LoadByID(customFieldTemplateItemWriter.DesignerItemID);
                        // The key joins label and designer item ID, so a label "Phone" on designer
                        // item 7 becomes "Phone7"; if two values give the same key, the first one
                        // wins. Unlike the bounding-box query, hidden template items are not
                        // filtered out here.
                        if (!customFieldValue.ContainsKey(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID)) {
                            customFieldValue.Add(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID, customFieldValueBagList[i].Value);
                        }
                    }

                    // Null descriptions become empty strings through m_washDescription before
                    // serialization.
                    locations.Add(new LocationBag(l.ID, l.Position,
                            l.PointOfInterest, m_washDescription(l.Description), l.CategoryID,
                            bEditable, customFieldValue));
               
            }
            // Returns the list even when empty; the wrapper name "result" is the same for every
            // method.
            return new SerializationWrapper(locations, "result");
        }

        /// <summary>
        /// Returns an empty string for a missing description
        /// </summary>
        /// <param name="strDescription"></param>
        /// <returns></returns>
        string m_washDescription(string strDescription)
        {
            // Used by QueryLocations and the bounding-box GetLocations; the category-based
            // GetLocations passes the description through unchanged.
            return strDescription == null ? string.Empty : strDescription;
        }


        /// <summary>
        /// Gets a list of locations based on a XY-coordinate bounding box
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="min">Minimum area X and Y coordinates, deg</param>
        /// <param name="max">Maximum area X and Y coordinates, deg</param>
        /// <param name="center">center of gravity of min/max, deg</param>
        /// <param name="iZoom">map zoom level</param>
        /// <param name="arrCategoryIDs">An array containing the IDs of the POI categories that you wish to fetch locations for.</param>
        /// <param name="iOffset">lower limit of returned row range, used for paging</param>
        /// <returns>A list of PointsOfInterestFacade.LocationBag</returns>
        public SerializationWrapper GetLocations(int iApplicationID, Position min, Position max, Position center, int iZoom, int[] arrCategoryIDs, int iOffset)
        {
            // Category filtering here comes only from arrCategoryIDs, not from the session's
            // categories as in QueryLocations.
            Session session = GetSession(iApplicationID);
            List<LocationBag> locations = new List<LocationBag>();
            LocationReader reader = new LocationReader();
            // Box, centre, zoom and offset go straight to the reader; paging and zoom filtering
            // happen there.
            foreach (Location l in reader.GetLocations(min, max, center, iZoom, arrCategoryIDs, iOffset))
            {
                // Same per-category privilege check as QueryLocations, so each bag's editable flag
                // reflects the caller's rights.
                bool bEditable = session.CheckApplicationPrivilege("_EditLocation", l.CategoryID);

                Dictionary<string, string> customFieldValue = new Dictionary<string, string>();
                CustomFieldValueReader customFieldValueReader = new CustomFieldValueReader();
                List<CustomFieldValueBag> customFieldValueBagList = new List<CustomFieldValueBag>();
                customFieldValueBagList.AddRange(customFieldValueReader.GetCustomFieldValueByObjectIDAndNamespace((int)l.ID, "poi"));
                for (int i = 0; i < customFieldValueBagList.Count; i++)
                {
                    CustomFieldTemplateItemWriter customFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
                    customFieldTemplateItemWriter.LoadByID(customFieldValueBagList[i].TemplateItemID);
                    CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                    customFieldDesignerItemWriter.LoadByID(customFieldTemplateItemWriter.DesignerItemID);
                    // Adds one rule beyond the other queries: a value appears only when its
                    // template item is Visible, so hidden fields are left out of map results.
                    if (!customFieldValue.ContainsKey(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID) && customFieldTemplateItemWriter.Visible)
                    {
                        customFieldValue.Add(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID, customFieldValueBagList[i].Value);
                    }
                }

                // Empty-string description as in QueryLocations, keeping the serialized field
                // non-null.
                locations.Add(new LocationBag(l.ID, l.Position,
                        l.PointOfInterest, m_washDescription(l.Description), l.CategoryID,
                        bEditable, customFieldValue));
            }
            return new SerializationWrapper(locations, "result");
        }

        /// <summary>
        /// Gets a list of locations based on a category
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="arrCategories">Categories that should be searched.</param>
        /// <returns>A list of PointsOfInterestFacade.LocationBag</returns>
        public SerializationWrapper GetLocations(int iApplicationID, int[] arrCategories)
        {
            // No privilege check follows, and every bag is built with editable set to false.
            Session session = GetSession(iApplicationID);
            List<LocationBag> locations = new List<LocationBag>();
            LocationReader reader = new LocationReader();
            // Returns every location in the given categories with no paging or zoom limit.
            foreach (Location l in reader.GetByCategory(arrCategories))
            {
                // Same label-plus-ID keying as QueryLocations, with no Visible filter.
                Dictionary<string, string> customFieldValue = new Dictionary<string, string>();
                CustomFieldValueReader customFieldValueReader = new CustomFieldValueReader();
                List<CustomFieldValueBag> customFieldValueBagList = new List<CustomFieldValueBag>();
                customFieldValueBagList.AddRange(customFieldValueReader.GetCustomFieldValueByObjectIDAndNamespace((int)l.ID, "poi"));
                for (int i = 0; i < customFieldValueBagList.Count; i++)
                {
                    CustomFieldTemplateItemWriter customFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
                    customFieldTemplateItemWriter.LoadByID(customFieldValueBagList[i].TemplateItemID);
                    CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                    customFieldDesignerItemWriter.LoadByID(customFieldTemplateItemWriter.DesignerItemID);
                    if (!customFieldValue.ContainsKey(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID))
                    {
                        customFieldValue.Add(customFieldDesignerItemWriter.Label + customFieldDesignerItemWriter.DesignerItemID, customFieldValueBagList[i].Value);
                    }
                }

                // The description is not washed here, so a null description stays null in the bag.
                locations.Add(new LocationBag(l.ID, l.Position,
                        l.PointOfInterest, l.Description, l.CategoryID, false, customFieldValue));
            }
            return new SerializationWrapper(locations, "result");
        }

        /// <summary>
        /// Saves Category Custom Fields
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iLocationCategoryID"></param>
        /// <param name="customFieldDesignerItems"></param>
        /// <returns></returns>
        public SerializationWrapper SavePoiCategoryCustomFields(int iApplicationID, int iLocationCategoryID, CustomFieldTemplateItemBag[] customFieldDesignerItems)
        {
            Session session = GetSession(iApplicationID);
            // The privilege is checked against the target category before any load, so a denied
            // call changes nothing.
            session.AssertApplicationPrivilege("_EditLocationCategory", iLocationCategoryID);
            LocationCategoryWriter locationCategoryWriter = new LocationCategoryWriter();
            locationCategoryWriter.LoadByID(iLocationCategoryID);
            // Kept in a local because it is replaced below when a template has to be created.
            int iCustomFieldTemplateID = locationCategoryWriter.CustomFieldTemplateID;

            CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
            customFieldTemplateWriter.LoadByID(iCustomFieldTemplateID);

            CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
            // The designer is looked up by the category's owning application, not by
            // iApplicationID, so categories owned by another application use that application's
            // fields.
            customFieldDesignerWriter.LoadByApplicationIDAndNamespace(locationCategoryWriter.ApplicationID, "poi");
            // Without a designer for that application nothing is saved, yet the method still
            // returns true.
            if (customFieldDesignerWriter.ID > 0)
            {
                // An ID below 1 means the category has no loadable template; a new one is created
                // on the designer and linked back to the category.
                if (customFieldTemplateWriter.ID < 1)
                {
                    customFieldTemplateWriter.DesignerID = customFieldDesignerWriter.ID;
                    // The ID is read after Update, so the new template's ID is used both for the
                    // category link and for the item loop below.
                    customFieldTemplateWriter.Update();
                    iCustomFieldTemplateID = customFieldTemplateWriter.ID;
                    locationCategoryWriter.CustomFieldTemplateID = customFieldTemplateWriter.ID;
                    locationCategoryWriter.Update();
                }

                // Each posted item is matched by designer item ID within this template, then
                // created or overwritten.
                for (int i = 0; i < customFieldDesignerItems.Length; i++)
                {
                    CustomFieldTemplateItemWriter customFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
                    // Loading by designer item and template keeps at most one template item per
                    // designer item that this method writes; the fields are set after the load, so
                    // they replace whatever was loaded.
                    customFieldTemplateItemWriter.LoadByDesignerItemIDAndCustomFieldTemplateID(customFieldDesignerItems[i].DesignerItemID, iCustomFieldTemplateID);
                    customFieldTemplateItemWriter.TemplateID = iCustomFieldTemplateID;
                    customFieldTemplateItemWriter.DesignerItemID = customFieldDesignerItems[i].DesignerItemID;
                    customFieldTemplateItemWriter.DefaultValue = customFieldDesignerItems[i].DefaultValue;
                    customFieldTemplateItemWriter.Visible = customFieldDesignerItems[i].Visible;
                    customFieldTemplateItemWriter.Required = customFieldDesignerItems[i].Required;
                    // Items already in the template but absent from the posted array are left
                    // untouched.
                    customFieldTemplateItemWriter.Update();
                }

            }
            return new SerializationWrapper(true, "result");
        }

        /// <summary>
        /// Saves Location Custom Fields Template and values
        /// Creates a new CustomFieldTemplate and corresponding new CustomFieldTemplateItems if none exist.
        /// Creates a new CustomFieldValue if an item didn't already have one set. Existing ones are updated.
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iLocationID"></param>
        /// <param name="customFieldTemplateItems"></param>
        /// <returns></returns>
        public SerializationWrapper SaveLocationCustomFields(int iApplicationID, int iLocationID, CustomFieldTemplateItemBag[] customFieldTemplateItems)
        {
            // The location is loaded before the privilege check because the check needs its
            // category.
            Session session = GetSession(iApplicationID);
            LocationWriter locationWriter = new LocationWriter();
            locationWriter.LoadByID(iLocationID);
            // Privilege is checked on the location's current category, not on any category in the
            // posted items.
            session.AssertApplicationPrivilege("_EditLocation", locationWriter.LocationCategoryID);

            LocationCategoryWriter locationCategoryWriter = new LocationCategoryWriter();
            locationCategoryWriter.LoadByID(locationWriter.LocationCategoryID);

            CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
            // As in SavePoiCategoryCustomFields, the designer comes from the category's
            // application and the "poi" namespace.
            customFieldDesignerWriter.LoadByApplicationIDAndNamespace(locationCategoryWriter.ApplicationID, "poi");

            CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
            customFieldTemplateWriter.LoadByID(locationCategoryWriter.CustomFieldTemplateID);



            // Without a designer no values are written, yet the method still returns true.
            if (customFieldDesignerWriter.ID > 0)
            {
                // Creates and links a template when the category has none; unlike
                // SavePoiCategoryCustomFields it reads the new ID directly from the template
                // writer later.
                if (customFieldTemplateWriter.ID < 1)
                {
                    customFieldTemplateWriter.DesignerID = customFieldDesignerWriter.ID;
                    customFieldTemplateWriter.Update();
                    locationCategoryWriter.CustomFieldTemplateID = customFieldTemplateWriter.ID;
                    locationCategoryWriter.Update();
                }

                // The posted DefaultValue of each item is used as the location's value, not as a
                // template default, except when a template item has to be created.
                for (int i = 0; i < customFieldTemplateItems.Length; i++)
                {
                    CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                    customFieldDesignerItemWriter.LoadByID(customFieldTemplateItems[i].DesignerItemID);

                    CustomFieldTemplateItemWriter customFieldTemplateItemWriter = new CustomFieldTemplateItemWriter();
                    // Items are matched by TemplateItemID; a zero or unknown ID leads to a new
                    // template item.
                    customFieldTemplateItemWriter.LoadByID(customFieldTemplateItems[i].TemplateItemID);
                    // A missing template item is created visible and not required, with the posted
                    // value as its default, so a field first set on a location also becomes part
                    // of the category template.
                    if (customFieldTemplateItemWriter.ID < 1)
                    {
                        customFieldTemplateItemWriter.DefaultValue = customFieldTemplateItems[i].DefaultValue;
                        customFieldTemplateItemWriter.DesignerItemID = customFieldDesignerItemWriter.ID;
                        customFieldTemplateItemWriter.TemplateID = customFieldTemplateWriter.ID;
                        customFieldTemplateItemWriter.Visible = true;
                        customFieldTemplateItemWriter.Required = false;
                        customFieldTemplateItemWriter.Update();
                    }

                    CustomFieldValueWriter customFieldValueWriter = new CustomFieldValueWriter();
                    // Loads this location's existing value for the template item, if any, so
                    // repeated saves update rather than duplicate.
                    customFieldValueWriter.LoadCustomFieldValue(customFieldTemplateItemWriter.ID, iLocationID);
                    customFieldValueWriter.Namespace = "poi";
                    customFieldValueWriter.ObjectID = iLocationID;
                    customFieldValueWriter.TemplateItemID = customFieldTemplateItemWriter.ID;
                    // Overwrites the stored value with the posted text; namespace, object and
                    // template item are reassigned each time, so a new value gets them too.
                    customFieldValueWriter.Value = customFieldTemplateItems[i].DefaultValue;
                    customFieldValueWriter.Update();
                }
            }
            return new SerializationWrapper(true, "result");
        }

        /// <summary>
        /// Gets Location Custom Fields (Template and Values) or Category Custom Fields (Template)
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iLocationID"></param>
        /// <param name="iLocationCategoryID"></param>
        /// <returns></returns>
        public SerializationWrapper GetLocationCustomFields(int iApplicationID, int iLocationID, int iLocationCategoryID)
        {
            // Three cases by argument: a location ID gives template plus the location's values, a
            // category ID alone gives template defaults, and neither gives the raw designer items
            // of the calling application.
            Session session = GetSession(iApplicationID);

            // In this branch iLocationCategoryID must be the location's category; the location
            // itself is never loaded here.
            if (iLocationID > 0)
            {
                LocationCategoryWriter locationCategoryWriter = new LocationCategoryWriter();
                locationCategoryWriter.LoadByID(iLocationCategoryID);
                // A missing category or one without a template yields an empty, editable template
                // bag with IDs 0 and no items.
                if (locationCategoryWriter.ID == 0 || locationCategoryWriter.CustomFieldTemplateID == 0)
                {
                    return new SerializationWrapper(new CustomFieldTemplateBag(true, 0, 0, null), "result");
                }

                CustomFieldTemplateItemReader customFieldTemplateItemReader = new CustomFieldTemplateItemReader();
                List<CustomFieldTemplateItemBag> customFieldTemplateItemBag = new List<CustomFieldTemplateItemBag>();
                customFieldTemplateItemBag.AddRange(customFieldTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(locationCategoryWriter.CustomFieldTemplateID));
                                                
                CustomFieldValueReader customFieldValueReader = new CustomFieldValueReader();
                List<CustomFieldValueBag> customFieldValueBag = new List<CustomFieldValueBag>();
                customFieldValueBag.AddRange(customFieldValueReader.GetCustomFieldValueByObjectIDAndNamespace(iLocationID, "poi"));

                // Indexes the location's values by template item ID; if two values share one, the
                // later one replaces the earlier.
                Dictionary<int, CustomFieldValueBag> customFieldValueMapping = new Dictionary<int,CustomFieldValueBag>();
                foreach(CustomFieldValueBag _customFieldValueBag in customFieldValueBag) {
                    customFieldValueMapping[_customFieldValueBag.TemplateItemID] = _customFieldValueBag;
                }

                List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> customFieldTemplateItemBagWithValue = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
                foreach(CustomFieldTemplateItemBag _customFieldTemplateItemBag in customFieldTemplateItemBag) {
                    CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                    customFieldDesignerItemWriter.LoadByID(_customFieldTemplateItemBag.DesignerItemID);
                    // Built per template item; hidden items are included, with their Visible flag
                    // passed on to the client.
                    string value = "";
                    // For "List" fields the value carries the option list and the selection
                    // together: a designer default D and a stored value V become D +
                    // "SelectedItem<" + V.
                    if (customFieldDesignerItemWriter.Type == "List")
                        value = customFieldDesignerItemWriter.DefaultValue + "SelectedItem<";
                    // The location's own value wins; the template default is used only when the
                    // location has none.
                    if (customFieldValueMapping.ContainsKey(_customFieldTemplateItemBag.TemplateItemID)) {
                        value += customFieldValueMapping[_customFieldTemplateItemBag.TemplateItemID].Value;
                    } else {
                        value += _customFieldTemplateItemBag.DefaultValue;
                    }
                    // Type and label come from the designer item, IDs and flags from the template
                    // item.
                    customFieldTemplateItemBagWithValue.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(_customFieldTemplateItemBag.TemplateItemID, _customFieldTemplateItemBag.DesignerItemID,
                        _customFieldTemplateItemBag.TemplateID, customFieldDesignerItemWriter.Type, customFieldDesignerItemWriter.Label,
                        value, _customFieldTemplateItemBag.Visible, _customFieldTemplateItemBag.Required));
                }

                // Editable is always true here, and the template ID echoes the category's
                // template.
                return new SerializationWrapper(new CustomFieldTemplateBag(true, locationCategoryWriter.CustomFieldTemplateID, 0, customFieldTemplateItemBagWithValue), "result");
            }
            else
            {
                // Category-only case: shows template defaults as a new location in that category
                // would get them.
                if (iLocationCategoryID > 0)
                {
                    LocationCategoryWriter locationCategoryWriter = new LocationCategoryWriter();
                    locationCategoryWriter.LoadByID(iLocationCategoryID);
                    int customFieldTemplateID = locationCategoryWriter.CustomFieldTemplateID;
                    // Two separate guards: the category has no template ID, or the ID does not
                    // load; both return the same empty bag.
                    if (customFieldTemplateID < 1) { return new SerializationWrapper(new CustomFieldTemplateBag(true, 0, 0, null), "result"); }

                    CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
                    customFieldTemplateWriter.LoadByID(customFieldTemplateID);

                    if (customFieldTemplateWriter.ID < 1) { return new SerializationWrapper(new CustomFieldTemplateBag(true, 0, 0, null), "result"); }

                    CustomFieldTemplateItemReader customFieldTemplateItemReader = new CustomFieldTemplateItemReader();
                    List<CustomFieldTemplateItemBag> customFieldTemplateItemBag = new List<CustomFieldTemplateItemBag>();
                    customFieldTemplateItemBag.AddRange(customFieldTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(customFieldTemplateWriter.ID));

                    List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> customFieldTemplateItemBagWithValue = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
                    for (int i = 0; i < customFieldTemplateItemBag.Count; i++)
                    {
                        CustomFieldDesignerItemWriter customFieldDesignerItemWriter = new CustomFieldDesignerItemWriter();
                        customFieldDesignerItemWriter.LoadByID(customFieldTemplateItemBag[i].DesignerItemID);
                        // Same List prefixing as the location branch, but always followed by the
                        // template item's default value.
                        string value = "";
                        if (customFieldDesignerItemWriter.Type == "List")
                            value = customFieldDesignerItemWriter.DefaultValue + "SelectedItem<";
                        value += customFieldTemplateItemBag[i].DefaultValue;
                        // The designer item ID here comes from the loaded designer writer rather
                        // than from the template item bag.
                        customFieldTemplateItemBagWithValue.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(customFieldTemplateItemBag[i].TemplateItemID,
                            customFieldDesignerItemWriter.ID, customFieldTemplateItemBag[i].TemplateID, customFieldDesignerItemWriter.Type,
                            customFieldDesignerItemWriter.Label, value,
                            customFieldTemplateItemBag[i].Visible, customFieldTemplateItemBag[i].Required));
                    }
                    return new SerializationWrapper(new CustomFieldTemplateBag(true, customFieldTemplateWriter.ID, 0, customFieldTemplateItemBagWithValue), "result");
                }
                else
                {
                    // Neither ID given: the designer is looked up for the calling application
                    // itself.
                    CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
                    customFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "poi");

                    CustomFieldDesignerItemReader customFieldDesignerItemReader = new CustomFieldDesignerItemReader();
                    List<CustomFieldDesignerItemBag> customFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();
                    customFieldDesignerItemBag.AddRange(customFieldDesignerItemReader.GetCustomFieldDesignerItems(customFieldDesignerWriter.ID));
                    List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> customFieldTemplateItemBagWithValue = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
                    for (int i = 0; i < customFieldDesignerItemBag.Count; i++)
                    {
                        // Every designer item becomes a template-shaped item with IDs 0, visible
                        // and not required, and the designer default as the value, without List
                        // prefixing.
                        customFieldTemplateItemBagWithValue.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(
                            0, customFieldDesignerItemBag[i].DesignerItemID, 0, customFieldDesignerItemBag[i].Type,
                            customFieldDesignerItemBag[i].Label, customFieldDesignerItemBag[i].DefaultValue,
                            true, false
                            ));
                    }

                    // Template ID 0 marks that no template exists yet for what is returned.
                    return new SerializationWrapper(new CustomFieldTemplateBag(true, 0, 0, customFieldTemplateItemBagWithValue), "result");
                }

            }
        }

        /// <summary>
        /// Saves a new or existing location
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="location">Location instance</param>
        /// <param name="strCategoryName">new category name</param>
        /// <returns>The saved location.</returns>
        public SerializationWrapper SaveLocation(int iApplicationID, Location location, string strCategoryName)
        {
            // iCategoryID stays 0 unless a new category is created; it is passed to
            // LocationWriter.Save in both cases.
            Session session = GetSession(iApplicationID);
            int iCategoryID = 0;
            // A non-empty category name means a category is created first and the location is
            // saved into it.
            if (!string.IsNullOrEmpty(strCategoryName))
            {
                // Creating a category checks both privileges at application level, since there is
                // no category ID yet to check against.
                session.AssertApplicationPrivileges(new string[] { "_EditLocation", "_EditLocationCategory" });
                LocationCategoryWriter locationCategoryW = new LocationCategoryWriter();
                locationCategoryW.Name = strCategoryName;
                locationCategoryW.ApplicationID = iApplicationID;
                // New categories start with no geocoding address options, a tolerance of 100 and
                // no custom field template.
                locationCategoryW.GeocodingAddressOptions = LocationCategoryWriter.AddressOptions.None;
                locationCategoryW.GeocodingTolerance = 100;
                locationCategoryW.CustomFieldTemplateID = 0;
                locationCategoryW.Update();
                // The ID is read after Update, so it is the newly stored category's ID.
                iCategoryID = locationCategoryW.ID;
                // Clears authentication data held for the current user after the category exists.
                AuthenticationManager.Clear(session.UserID);
            }
            else
            {
                // An existing category is checked against the category set on the posted location.
                session.AssertApplicationPrivilege("_EditLocation", location.CategoryID);
            }

            LocationWriter lw = new LocationWriter();
            // The location is stored before the template lookup below, so a missing template
            // throws after the save has happened.
            Location savedLocation = lw.Save(location, iCategoryID);

            string strTemplateGUID = "";
            // With an application ID of 0 or less, no template lookup is made and the GUID stays
            // empty.
            if (iApplicationID > 0)
            {
                Application application = new Application();
                application.LoadByID(iApplicationID);
                // The template is found by the application's business object type.
                TemplateBag tb = new TemplateManager().GetTemplateByObject(iApplicationID, application.BOType);
                if (tb != null)
                {
                    strTemplateGUID = tb.TemplateGuid.ToString();
                }
                else
                {
                    // No import reference is written and the cache is not reset when this throws.
                    throw new Exception("Template of current application not found.");
                }
            }

            ImportRefWriter iw = new ImportRefWriter(strTemplateGUID);
            // Looks for an existing import reference for this location by its ID and the Location
            // type name.
            ImportRefBag ib = new ImportRefReader().GetByIDAndRefBOType(savedLocation.ID, typeof(Location).FullName);
            // RefID 0 is taken to mean none exists; only then is a reference created, so re-saving
            // a location keeps its first one.
            if (ib.RefID == 0)
            {
                // Each new reference gets a fresh random GUID string.
                iw.Save(savedLocation.ID, typeof(Location).FullName, System.Guid.NewGuid().ToString());
            }
            // Runs after every successful save, whether a category was created or not.
            ResetPOICache();
            return new SerializationWrapper(savedLocation, "result");
        }

        /// <summary>
        /// Removes a location from database
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iLocationID">iLocationID</param>
        public void RemoveLocation(int iApplicationID, long iLocationID)
        {
            Session session = GetSession(iApplicationID);
            
            LocationReader locationReader = new LocationReader();
            // The long ID is cast to int for the reader, while the removals below use the long
            // value.
            Location location = locationReader.GetByID((int)iLocationID);
            // An unknown ID raises NotFoundException before any privilege check or write.
            if (location == null)
            {
                throw new NotFoundException("Invalid location.");
            }
            // The check uses the stored location's category, not a value from the caller.
            session.AssertApplicationPrivilege("_EditLocation", location.CategoryID);

            // Location and import reference are removed inside one AutoTransaction; Commit is the
            // last step in the block.
            using (AutoTransaction at = new AutoTransaction())
            {
                LocationWriter d = new LocationWriter();
                d.Remove(iLocationID);

                ImportRefWriter iw = new ImportRefWriter();
                iw.Remove(iLocationID, typeof(Location).FullName);
                // Cache reset below happens only after the commit returns.
                at.Commit();
            }
            ResetPOICache();
        }

        /// <summary>
        /// Gets the POI categories
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <returns>A list of LocationCategoryBag</returns>
        public SerializationWrapper GetCategories(int iApplicationID)
        {
            // Returns whatever categories the session yields, with no further filtering here.
            Session session = GetSession(iApplicationID);
            LocationCategoryReader categoryReader = new LocationCategoryReader();
            List<LocationCategoryBag> categories =
                new List<LocationCategoryBag>(categoryReader.GetCategoriesBySession(session));
            return new SerializationWrapper(categories, "result");
        }

        public SerializationWrapper GetDesignerItemsFromApplicationID(int iApplicationID, string strNamespace)
        {
            Session session = GetSession(iApplicationID);
            LocationCategoryReader locationCategoryReader = new LocationCategoryReader();
            // Designer items are gathered only for categories this session can see.
            List<LocationCategoryBag> LocationCategoryBagList = new List<LocationCategoryBag>(locationCategoryReader.GetCategoriesBySession(session));

            CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
            CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
            CustomFieldTemplateItemReader customFieldTemplateItemReader = new CustomFieldTemplateItemReader();
            List<CustomFieldTemplateItemBag> customFieldTemplateItemBag = new List<CustomFieldTemplateItemBag>();
            CustomFieldDesignerItemReader customFieldDesignerItemReader = new CustomFieldDesignerItemReader();
            List<CustomFieldDesignerItemBag> customFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();

            // Used as a set of distinct designer IDs; key and value are the same number.
            Dictionary<int, int> customFieldDesignerDictionary = new Dictionary<int, int>();

            for (int i = 0; i < LocationCategoryBagList.Count; i++)
            {
                // One template writer is reused, loaded again for each category's template ID in
                // turn.
                customFieldTemplateWriter.LoadByID(LocationCategoryBagList[i].CustomFieldTemplateID);
                if (!customFieldDesignerDictionary.ContainsKey(customFieldTemplateWriter.DesignerID))
                {
                    customFieldDesignerDictionary.Add(customFieldTemplateWriter.DesignerID, customFieldTemplateWriter.DesignerID);
                }
            }


            // Items of every distinct designer are appended in the dictionary's enumeration order.
            foreach (KeyValuePair<int, int> designer in customFieldDesignerDictionary)
            {
                customFieldDesignerItemBag.AddRange(customFieldDesignerItemReader.GetCustomFieldDesignerItems(designer.Key));
            }

            // Duplicate items cannot come from one designer twice, because each designer ID is
            // visited once.
            return new SerializationWrapper(customFieldDesignerItemBag, "result");
        }

        public SerializationWrapper GetCategoryCustomFields(int iApplicationID, int iLocationCategoryID)
        {
            // Builds a full designer-item list for the category, merged with the category's
            // template settings where they exist.
            Session session = GetSession(iApplicationID);
            LocationCategoryWriter locationCategoryWriter = new LocationCategoryWriter();
            locationCategoryWriter.LoadByID(iLocationCategoryID);

            // A category that does not load, or has no template, takes the no-template branch
            // below.
            int iCustomFieldTemplateID = locationCategoryWriter.CustomFieldTemplateID;

            CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
            customFieldTemplateWriter.LoadByID(iCustomFieldTemplateID);

            // No loadable template: return designer items as a new template would start.
            if (customFieldTemplateWriter.ID < 1)
            {
                CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
                customFieldDesignerWriter.LoadByApplicationIDAndNamespace(locationCategoryWriter.ApplicationID, "poi");
                // Falls back to the calling application's "poi" designer when the category's
                // application has none.
                if (customFieldDesignerWriter.ID < 1)
                {
                    customFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "poi");
                }

                CustomFieldDesignerItemReader customFieldDesignerItemReader = new CustomFieldDesignerItemReader();
                List<CustomFieldDesignerItemBag> customFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();
                customFieldDesignerItemBag.AddRange(customFieldDesignerItemReader.GetCustomFieldDesignerItems(customFieldDesignerWriter.ID));
                List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> customFieldTemplateItemBagWithValue = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
                for (int i = 0; i < customFieldDesignerItemBag.Count; i++)
                {
                    // Items here are hidden and not required, unlike the visible defaults given by
                    // GetLocationCustomFields when neither ID is set.
                    customFieldTemplateItemBagWithValue.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(
                        0, customFieldDesignerItemBag[i].DesignerItemID, 0, customFieldDesignerItemBag[i].Type,
                        customFieldDesignerItemBag[i].Label, customFieldDesignerItemBag[i].DefaultValue,
                        false, false
                        ));
                }
                return new SerializationWrapper(new CustomFieldTemplateBag(true, 0, 0, customFieldTemplateItemBagWithValue), "result");
            }
            else
            {
                // Template exists: designer items are listed in full and template settings are
                // laid over them.
                CustomFieldTemplateItemReader customFieldTemplateItemReader = new CustomFieldTemplateItemReader();
                List<CustomFieldTemplateItemBag> customFieldTemplateItemBag = new List<CustomFieldTemplateItemBag>();
                customFieldTemplateItemBag.AddRange(customFieldTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(customFieldTemplateWriter.ID));

                List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> customFieldTemplateItemBagWithValue = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();

                CustomFieldDesignerWriter customFieldDesignerWriter = new CustomFieldDesignerWriter();
                // Same designer lookup with fallback as in the no-template branch.
                customFieldDesignerWriter.LoadByApplicationIDAndNamespace(locationCategoryWriter.ApplicationID, "poi");
                if (customFieldDesignerWriter.ID < 1)
                {
                    customFieldDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "poi");
                }

                CustomFieldDesignerItemReader customFieldDesignerItemReader = new CustomFieldDesignerItemReader();
                List<CustomFieldDesignerItemBag> customFieldDesignerItemBag = new List<CustomFieldDesignerItemBag>();
                customFieldDesignerItemBag.AddRange(customFieldDesignerItemReader.GetCustomFieldDesignerItems(customFieldDesignerWriter.ID));

                // Indexed by designer item ID so each designer item can find its template
                // settings; a later duplicate replaces an earlier one.
                Dictionary<int, CustomFieldTemplateItemBag> customFieldTemplateItemMapping = new Dictionary<int, CustomFieldTemplateItemBag>();
                for (int i = 0; i < customFieldTemplateItemBag.Count; i++) {
                    customFieldTemplateItemMapping[customFieldTemplateItemBag[i].DesignerItemID] = customFieldTemplateItemBag[i];
                }

                for (int i = 0; i < customFieldDesignerItemBag.Count; i++)
                {
                    string value = "";
                    bool visible = false;
                    bool required = false;
                    int iTemplateItemID = 0;
                    int iTemplateID = 0;

                    // Designer items in the template take its default, flags and IDs; for a List,
                    // designer default D and template default T give D + "SelectedItem<" + T.
                    if (customFieldTemplateItemMapping.ContainsKey(customFieldDesignerItemBag[i].DesignerItemID)) {
                        if (customFieldDesignerItemBag[i].Type == "List")
                            value = customFieldDesignerItemBag[i].DefaultValue + "SelectedItem<" + customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].DefaultValue;
                        else
                            value = customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].DefaultValue;
                        visible = customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].Visible;
                        required = customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].Required;
                        iTemplateItemID = customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].TemplateItemID;
                        iTemplateID = customFieldTemplateItemMapping[customFieldDesignerItemBag[i].DesignerItemID].TemplateID;
                    }
                    else {
                        // Designer items not yet in the template keep the designer's default and
                        // stay hidden and not required, with IDs 0.
                        value = customFieldDesignerItemBag[i].DefaultValue;
                        iTemplateItemID = 0;
                        iTemplateID = 0;
                    }


                    // Output follows designer item order; template items whose designer item is
                    // not in the designer list do not appear.
                    customFieldTemplateItemBagWithValue.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(
                        iTemplateItemID,
                        customFieldDesignerItemBag[i].DesignerItemID,
                        iTemplateID,
                        customFieldDesignerItemBag[i].Type,
                        customFieldDesignerItemBag[i].Label, value,
                        visible,
                        required));
                }

                // Only the category's owning application may edit; a category ID below 1 is
                // editable by anyone reaching this point.
                bool bEditable = false;
                if (locationCategoryWriter.ID < 1) {
                    bEditable = true;
                } else {
                    bEditable = locationCategoryWriter.ApplicationID == iApplicationID;
                }

                return new SerializationWrapper(new CustomFieldTemplateBag(bEditable,
                    customFieldTemplateWriter.ID, 0, customFieldTemplateItemBagWithValue), "result");
            }
        }

        /// <summary>
        /// Saves a new or changed category
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="category"></param>
        /// <returns>the new category just saved</returns>
        public SerializationWrapper SaveCategory(int iApplicationID, LocationCategoryBag category)
        {
            Session session = GetSession(iApplicationID);
            // New categories (ID 0 or less) need the privilege application-wide; existing ones
            // need it for that category.
            if (category.ID > 0)
            {
                // editing existing category requires the edit location category privilege for that category
                session.AssertApplicationPrivilege("_EditLocationCategory", category.ID);
            }
            else
            {
                // inserting brand new category requires the edit location category privilege
                session.AssertApplicationPrivileges(new string[] { "_EditLocationCategory" });
            }

            LocationCategoryWriter categoryWriter = new LocationCategoryWriter();
            // Loads the stored category; for a new one ID 0 is loaded and the fields below fill
            // the record.
            categoryWriter.LoadByID(category.ID);

            CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
            customFieldTemplateWriter.LoadByID(categoryWriter.CustomFieldTemplateID);


            categoryWriter.Name = category.Name;
            categoryWriter.MinZoom = category.MinZoom;
            categoryWriter.MaxZoom = category.MaxZoom;
            categoryWriter.IconSrc = category.IconSrc;
            categoryWriter.GeocodingTolerance = category.GeocodingTolerance;
            categoryWriter.GeocodingAddressOptions = (LocationCategoryWriter.AddressOptions)category.GeocodingAddressOptions;
            categoryWriter.IconSrcActive = category.IconSrcActive;
            // The template link comes from the stored category's loaded template, so a template ID
            // sent in the posted bag is not applied.
            categoryWriter.CustomFieldTemplateID = customFieldTemplateWriter.ID;

            // Ownership moves to the calling application only when the category belongs to the
            // site admin application or to none; new categories therefore get the caller's
            // application ID.
            if (categoryWriter.ApplicationID == m_GetSiteAdminID() || categoryWriter.ApplicationID == 0)
            {
                categoryWriter.ApplicationID = iApplicationID;
            }

            // Insert or update is left to the writer; the bag below is read back from it, so a new
            // category returns its assigned ID.
            categoryWriter.Update();

            // Values come from the writer after Update, not from the posted bag.
            LocationCategoryBag locationCategoryBag = new LocationCategoryBag(
                            categoryWriter.ID, categoryWriter.Name, categoryWriter.MinZoom, categoryWriter.MaxZoom, categoryWriter.IconSrc, categoryWriter.IconSrcActive, categoryWriter.ApplicationID, categoryWriter.GeocodingTolerance,
                            (int)categoryWriter.GeocodingAddressOptions, categoryWriter.CustomFieldTemplateID);
            ResetPOICache();
            return new SerializationWrapper(locationCategoryBag, "result");
        }

        private int m_GetSiteAdminID()
        {
            // Stays 0 if no application matches, and the category ownership check then matches
            // only categories with application 0.
            int iSiteAdminID = 0;
            ApplicationReader appr = new ApplicationReader();
            IEnumerable<ApplicationBag> apps = appr.GetAll(0, -1);
            // Scans all applications on every call and stops at the first match.
            foreach (ApplicationBag app in apps)
            {
                // Matched by exact business object type name.
                if (app.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication")
                {
                    iSiteAdminID = app.ID;
                    break;
                }
            }
            return iSiteAdminID;
        }
        /// <summary>
        /// Removes a category. Also removes all contained locations.
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iCategoryID"></param>
        public void RemoveCategory(int iApplicationID, int iCategoryID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivilege("_EditLocationCategory", iCategoryID);

            // The import references, the template and the category are removed together and
            // committed once.
            using (AutoTransaction at = new AutoTransaction())
            {
                LocationReader lr = new LocationReader();
                // Location IDs are gathered before the category is removed, because afterwards the
                // category can no longer be used to find them.
                List<long> ids =
                    new List<Location>(lr.GetByCategory(new int[] { iCategoryID })).
                        ConvertAll<long>(delegate(Location x) { return x.ID; });

                // Skips the import reference call when the category holds no locations.
                if (ids.Count > 0)
                {
                    ImportRefWriter importRefW = new ImportRefWriter();
                    importRefW.Remove(ids.ToArray(), typeof(Location).FullName);
                }

                LocationCategoryWriter categoryWriter = new LocationCategoryWriter();
                categoryWriter.LoadByID(iCategoryID);

                // The template is removed only when the category links to one; Remove is followed
                // by Update, the same pair used for the category.
                if (categoryWriter.CustomFieldTemplateID > 0)
                {
                    CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
                    customFieldTemplateWriter.LoadByID(categoryWriter.CustomFieldTemplateID);
                    customFieldTemplateWriter.Remove();
                    customFieldTemplateWriter.Update();
                }

                // Removed after its template and import references.
                categoryWriter.Remove();
                categoryWriter.Update();

                // Cache reset happens outside the transaction, after the commit.
                at.Commit();
            }
            ResetPOICache();
        }

        /// <summary>
        /// Remove all POIs from a category
        /// </summary>
        /// <param name="iApplicationID">application that this method is executed for. Used to check user priviliges.</param>
        /// <param name="iCategoryID"></param>
        public void ClearCategory(int iApplicationID, int iCategoryID)
        {
            // Needs the same privilege as removing the category, but the category itself is kept.
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivilege("_EditLocationCategory", iCategoryID);

            LocationCategoryWriter categoryWriter = new LocationCategoryWriter();
            // The clearing is done by LocationCategoryWriter.Clear; this method itself removes no
            // import references and opens no transaction.
            categoryWriter.Clear(iCategoryID);
            ResetPOICache();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Clears the POI cache
        /// </summary>
        private void ResetPOICache()
        {
            // Both the POI cache and the geocoder pool singletons are cleared, so later requests
            // rebuild them from the database.
            POICache.ClearSingleton();
            Privitix.Geo.Geocoding.GeocoderPool.ClearSingleton();
        }

        #endregion

    }
}
