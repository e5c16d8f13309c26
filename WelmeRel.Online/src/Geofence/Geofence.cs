/*
 * Defines the abstract geofence business object whose name, description, application and tags are
 * read and written through a SQL DAO, together with an immutable snapshot type and a process-wide
 * spatial cache of those snapshots. Update copies the shape's bounding box into the DAO and
 * signals Add or Edit events before the base save and an Update event after it. Remove signals
 * Delete, Removing and Remove, then unsubscribes the object and deletes it. GeofenceCache builds a
 * quad tree of lightweight entries from all stored geofences, and each entry loads its full
 * GeofenceBag from the database on first use. Clearing the cache also sends a "clear" operation to
 * mirrored instances.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence.DAO;

using Privitix;
using Privitix.Collections;
using Privitix.Serialization;
using Privitix.Geo.Geocoding.Providers;
using Privitix.Geo.Geocoding;
using Privitix.Geo.QuadTree;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using Privitix.Geo;
using Privitix.Threading;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Templating;

using Ionic.Zip;
using NLog;

namespace WelmeRel.Online.Geofence
{
    /// <summary>
    /// Subclasses supply Shape and PopulateProperties; every other stored value goes through
    /// BaseDAO, so a subclass must be backed by a GeofenceDAOSQL.
    /// </summary>
    [Serialize]
    public abstract class Geofence : BOItem, IApplicationAwarePublisher, ITemplate, IApplicationAwareBOItem, ISignalError
    {
        #region Properties
        /// <summary>
        /// Overridden only to attach the "id" serialization key; the value is the base ID
        /// unchanged.
        /// </summary>
        [Serialize("id")]
        public override int ID
        {
            get
            {
                return base.ID;
            }
        }

        [Serialize("name")]
        public string Name
        {
            get { return BaseDAO.Name; }
            set { BaseDAO.Name = value; }
        }

        [Serialize("description")]
        public string Description
        {
            get { return BaseDAO.Description; }
            set { BaseDAO.Description = value; }
        }

        public int ApplicationID 
        {
            get { return BaseDAO.ApplicationID; } 
            set { BaseDAO.ApplicationID = value; }
        }

        [Serialize("tags")]
        public List<GeofenceTag> Tags
        {
            get 
            {
                return BaseDAO.Tags;
            }
        }

        /// <summary>
        /// True when there are no tags at all, otherwise true as soon as one tag has UseInGeocoding
        /// set. Tags [A(false), B(true)] give true, and [A(false)] gives false.
        /// </summary>
        [Serialize("allowedInGeocoding")]
        public bool AllowedInGeocoding 
        {
            get
            {
                if (Tags == null || Tags.Count == 0) return true; // we only have the global tag, so it will be included in geocoding

                foreach (var t in Tags)
                {
                    if (t.UseInGeocoding)
                        return true;
                }
                return false;
            }
        }
        #endregion

        #region Abstract methods
        public abstract Shape Shape { get; }

        protected abstract void PopulateProperties(System.Collections.IDictionary dictionary);
        #endregion
        #region ○ Public overrides

        [Serialize("type")]
        public override string BOType
        {
            get
            {
                return base.BOType;
            }
        }

        /// <summary>
        /// Recomputed from Shape on every read; Update is where this value gets written into the
        /// DAO.
        /// </summary>
        public virtual BoundingBox BoundingBox
        {
            get
            {
                return Shape.BoundingBox;
            }
        }

        public virtual bool IsInside(Position position)
        {
            return Shape.IsInisde(position);
        }

        #endregion
        #region ○ Public methods

        /// <summary>
        /// Only the "name" and "description" keys are handled here, matched case-sensitively on the
        /// key's string form; a null value becomes an empty string and an absent key leaves the
        /// current value. The whole dictionary, these keys included, is then passed to the
        /// subclass.
        /// </summary>
        public virtual void PopulateBaseProperties(System.Collections.IDictionary dictionary)
        {
            foreach (System.Collections.DictionaryEntry de in dictionary)
            {
                switch (de.Key.ToString())
                {
                    case "name": Name = (de.Value == null) ? String.Empty : de.Value.ToString(); break;
                    case "description": Description = (de.Value == null) ? String.Empty : de.Value.ToString(); break;
                }
            }

            PopulateProperties(dictionary);
        }

        /// <summary>
        /// Set by Remove; after that, Update neither refreshes the stored bounding box nor signals
        /// Edit.
        /// </summary>
        private bool m_bIsFlagedRemove = false;
        /// <summary>
        /// Empty except between Remove, which assigns a new GUID and passes it with "Removing", and
        /// the next Update, which passes it with "Update" and resets it.
        /// </summary>
        private Guid m_guid = Guid.Empty;
        public override void Update()
        {
            // Captured before base.Update runs, so the Update event reports the state the object
            // had when the save began.
            bool bIsNew = IsNew;

            if (!m_bIsFlagedRemove)
            {
                // Keeps the stored bounding box matching the current shape so the box used to
                // build the cache's quad tree stays current; skipped once the object is flagged
                // for removal.
                BaseDAO.BoundingBox = this.BoundingBox;
            }

            ObjectEventManager eventManager = new ObjectEventManager();

            // Add or Edit is signaled before saving and suppressed while importing; the Update
            // event further down is signaled after every save, importing or not.
            if(bIsNew)
            {
                if(!Importing)
                    eventManager.Signal(this, "Add", null);
            }
            else if(!m_bIsFlagedRemove)
            {
                if(!Importing)
                    eventManager.Signal(this, "Edit", null);
            }

            base.Update();

            // Handlers receive the removal GUID (empty unless Remove set it) and whether the
            // object was new when the save began.
            eventManager.Signal(this, "Update", new object[] { m_guid, bIsNew });
            // Reset so a later save does not report the same removal GUID again.
            m_guid = Guid.Empty;
        }

        /// <summary>
        /// The order matters: the three events are signaled while subscriptions still exist, then
        /// UnsubscribeAll drops them, and only then is the object flagged and deleted. Delete is
        /// skipped while importing; Removing and Remove are always signaled.
        /// </summary>
        public override void Remove()
        {
            m_guid = Guid.NewGuid();
            ObjectEventManager eventManager = new ObjectEventManager();
            if(!Importing)
                eventManager.Signal(this, "Delete", null);
            eventManager.Signal(this, "Removing", m_guid);
            eventManager.Signal(this, "Remove", this.ID);

            eventManager.UnsubscribeAll(this);

            m_bIsFlagedRemove = true;
            base.Remove();
        }

        #endregion ◑ Public methods
        /// <summary>
        /// A plain cast, so a DaoBaseObject of any other type throws InvalidCastException on first
        /// property access.
        /// </summary>
        public virtual GeofenceDAOSQL BaseDAO
        {
            get
            {
                return (GeofenceDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Builds a snapshot with Created set to DateTime.MinValue, Type set to the runtime class's
        /// full name and the tags reduced to their IDs.
        /// </summary>
        public virtual GeofenceBag ToBag()
        {
            return new GeofenceBag(ID, ApplicationID, Name, Description, GetType().FullName, BoundingBox, DateTime.MinValue, Shape, GetTagIds(), AllowedInGeocoding);
        }

        public int[] GetTagIds()
        {
            int[] tagIds = new int[Tags.Count];
            for (int i = 0; i < tagIds.Length; i++)
            {
                tagIds[i] = Tags[i].ID;
            }
            return tagIds;
        }

        public override string ToString()
        {
            return String.Format("{0} Type: {1}", Name, GetType().FullName);
        }

        /// <summary>
        /// A Geofence with a non-zero ID is compared by ID alone, so two instances loaded for row
        /// 42 are equal; unsaved objects fall back to base equality. GetHashCode follows the same
        /// split, returning 42 in that case.
        /// </summary>
        public override bool Equals(object obj)
        {
            Geofence other = obj as Geofence;
            bool bEquals = false;
            if (other != null && other.ID != 0)
            {
                bEquals = ID == other.ID;
            }
            else
            {
                bEquals = base.Equals(obj);
            }
            return bEquals;
        }

        public override int GetHashCode()
        {
            int iHash = 0;
            if (ID != 0)
            {
                iHash = ID;
            }
            else
            {
                iHash = base.GetHashCode();
            }
            return iHash;
        }

        /// <summary>
        /// The base class sees the owning application as this object's parent, identified by
        /// ApplicationID and the fixed type name below.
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

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("Description", Description);
        }

        /// <summary>
        /// The application comes from the import context rather than the XML, and only Name and
        /// Description are read, matching what ExportObjectDataXML writes.
        /// </summary>
        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<string>("Name");
            Description = node.ReadValue<string>("Description");
            ((DAOBase)BaseDAO).DisablePooling();
        }

        public int GetApplicationID()
        {
            return ApplicationID;
        }

        /// <summary>
        /// Only errors from the Add, Edit and Delete operations are rethrown as ScriptingException
        /// with the original message; any other operation name returns without action.
        /// </summary>
        public void OnError(Exception ex, string strOperation)
        {
            if (strOperation == "Add" || strOperation == "Edit" || strOperation == "Delete")
            {
                throw new ScriptingException("Error executing ClickScript. Message: " + ex.Message);
            }
        }
    }

    #region Geofence Cache
    #region GeofenceBag
    /// <summary>
    /// Immutable snapshot of a geofence. It is used for cache results, geocoding and KML import,
    /// where ID and ApplicationID may be -1 for unsaved data.
    /// </summary>
    [Serialize]
    public class GeofenceBag
    {
        private int m_iID;
        private int m_iApplicationID;
        private string m_strCustomID;
        private Shape m_Shape;
        private int[] m_Tags;

        /// <summary>
        /// No shape and no tags: IsInside then always returns false and HasTag finds nothing.
        /// </summary>
        public GeofenceBag(int iID, int iApplicationID, String strName, String strDescription, BoundingBox box, DateTime dtCreated, bool bAllowedInGeocoding)
            : this(iID, iApplicationID, strName, strDescription, box, dtCreated, null, null, bAllowedInGeocoding)
        {
        }

        /// <summary>
        /// Leaves Type null.
        /// </summary>
        public GeofenceBag(int iID, int iApplicationID, String strName, String strDescription, BoundingBox box, DateTime dtCreated, Shape shape, int[] tags, bool bAllowedInGeocoding)
            : this(iID, iApplicationID, strName, strDescription, null, box, dtCreated, shape, tags, bAllowedInGeocoding)
        {
        }

        private string m_strName = null;
        private string m_strDescription = null;
        private string m_strType = null;
        private BoundingBox m_box = null;
        private DateTime m_dtCreated = DateTime.MinValue;
        private bool m_bAllowedInGeocoding = true;

        /// <summary>
        /// Null tags become an empty array, so HasTag can search without a null check.
        /// </summary>
        public GeofenceBag(int iID, int iApplicationID, String strName, String strDescription, string boType, BoundingBox box, DateTime dtCreated, Shape shape, int[] tags, bool bAllowedInGeocoding)
        {
            m_iID = iID;
            m_iApplicationID = iApplicationID;
            m_strName = strName;
            m_strDescription = strDescription;
            m_strType = boType;
            m_box = box;
            m_dtCreated = dtCreated;
            m_Shape = shape;
            m_Tags = tags ?? new int[0];
            m_bAllowedInGeocoding = bAllowedInGeocoding;
        }

        /// <summary>
        /// The only constructor that sets CustomID; every other one leaves it null.
        /// </summary>
        public GeofenceBag(int iID, int iApplicationID, String strName, String strDescription, BoundingBox box, DateTime dtCreated, Shape shape, int[] tags, bool bAllowedInGeocoding, string strCustomId)
            : this(iID, iApplicationID, strName, strDescription, box, dtCreated, shape, tags, bAllowedInGeocoding)
        {
            m_strCustomID = strCustomId;
        }

        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }

        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }

        [Serialize]
        public string Description
        {
            get { return m_strDescription; }
        }

        [Serialize]
        public BoundingBox BoundingBox
        {
            get { return m_box; }
        }

        public DateTime Created
        {
            get { return m_dtCreated; }
        }

        public string CustomID
        {
            get { return m_strCustomID; }
        }

        [Serialize]
        public string Type
        {
            get { return m_strType; }
        }

        [Serialize]
        public Shape Shape
        {
            get { return m_Shape; }
        }

        [Serialize]
        public int[] Tags
        {
            get { return m_Tags; }
        }

        [Serialize]
        public bool AllowedInGeocoding
        {
            get { return m_bAllowedInGeocoding; }
        }

        /// <summary>
        /// False when the snapshot has no shape.
        /// </summary>
        public bool IsInside(Position pos)
        {
            bool v = false;
            if (m_Shape != null)
            {
                v = m_Shape.IsInisde(pos);
            }
            return v;
        }

        /// <summary>
        /// Linear search over the tag IDs.
        /// </summary>
        public bool HasTag(int iTagID)
        {
            return Array.IndexOf(m_Tags, iTagID) > -1;
        }
    }
    #endregion GeofenceBag

    #region GeofenceCacheBag

    /// <summary>
    /// Saves a Geofence in a property to provide single instance
    /// </summary>
    internal class GeofenceCacheBag : IQuadTreeStorable
    {
        private int _ID;
        private BoundingBox _Box;
        private GeofenceBag _Bag;
        /// <summary>
        /// One lock per entry, so loads of different geofences do not wait on each other.
        /// </summary>
        private object _loadLock = new object();
        /// <summary>
        /// Set once the database reports the geofence missing; from then on GetGeofenceBag returns
        /// null without querying again.
        /// </summary>
        private bool _isDeleted = false;

        public GeofenceCacheBag(int id, BoundingBox box)
        {
            _ID = id;
            _Box = box;
            _Bag = null;  _isDeleted = false;
        }

        public int ID { get { return _ID; } }
        public BoundingBox BoundingBox { get { return _Box; } }

        /// <summary>
        /// Triggers the lazy load; a geofence that no longer exists is never inside.
        /// </summary>
        public bool IsInside(Position position)
        {
            GeofenceBag gfb = GetGeofenceBag();
            if (gfb == null) return false;
            return gfb.IsInside(position);
        }

        public bool HasTag(int iTagID)
        {
            GeofenceBag gfb = GetGeofenceBag();
            if (gfb == null) return false;
            return gfb.HasTag(iTagID);
        }

        /// <summary>
        /// Returns 0 when the geofence no longer exists.
        /// </summary>
        public int ApplicationID
        {
            get
            {
                GeofenceBag gfb = GetGeofenceBag();
                if (gfb == null) return 0;
                return gfb.ApplicationID;
            }
        }

        /// <summary>
        /// Checks without the lock first so loaded entries cost no locking, then checks again under
        /// the lock so concurrent callers load at most once. A NotFoundException marks the entry
        /// deleted and yields null. Any other exception propagates and leaves _Bag null, so the
        /// next call tries again.
        /// </summary>
        internal GeofenceBag GetGeofenceBag()
        {
            if (_Bag == null && !_isDeleted)
            {
                DAOFactory.EnsureConnection();
                using (var l = TimedLock.Lock(_loadLock, "GeofenceCacheBag.load"))
                {
                    if (_Bag == null)
                    {
                        try
                        {
                            Geofence gf = BOItem.CreateBoItem("geofence", "geofence_id", this.ID) as Geofence;
                            _Bag = gf.ToBag();
                        }
                        catch (NotFoundException)
                        {
                            _isDeleted = true;
                        }
                    }
                }
            }
            return _Bag;
        }
    }
    #endregion GeofenceCacheBag

    #region GeofenceCache
    public class GeofenceCache
    {
        /// <summary>
        /// Carries cache clears between mirrored instances over RPC.
        /// </summary>
        internal class GeofenceCacheMirrorer : IMirrored
        {
            internal GeofenceCacheMirrorer()
            {
                EnableMirroring = true;
                Mirrorer = new RPCMirrorer(this);
            }

            public Mirrorer Mirrorer
            {
                get;
                set;
            }
            public bool EnableMirroring
            {
                get;
                set;
            }

            public void PropagateClear()
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("operation", "clear"));
            }

            /// <summary>
            /// Calls _ClearSingleton rather than ClearSingleton, so a received clear is not
            /// propagated back out again.
            /// </summary>
            public void HasMutated(MirroredMutatedArgument change)
            {
                string value = change.GetArgument<string>("operation");
                if (value == "clear")
                {
                    GeofenceCache._ClearSingleton();
                }
            }
        }

        private static GeofenceCache _Singleton = null;
        private static object _SingletonLock = new object();
        /// <summary>
        /// Reads the field without locking on the fast path; only when it is null does it take the
        /// lock, re-check, and build a new cache, which loads every geofence entry from the
        /// database.
        /// </summary>
        public static GeofenceCache GetGeofenceCache()
        {
            GeofenceCache ret = _Singleton;
            if (ret != null) return ret;

            DAOFactory.EnsureConnection();
            using (var l = TimedLock.Lock(_SingletonLock))
            {
                if (_Singleton == null)
                {
                    _Singleton = new GeofenceCache();
                }
            }
            return _Singleton;
        }

        /// <summary>
        /// Clears locally and then tells mirrors to clear; the next GetGeofenceCache call rebuilds
        /// from the database. Callers still holding the old instance keep using it.
        /// </summary>
        public static void ClearSingleton()
        {
            _ClearSingleton();
            new GeofenceCacheMirrorer().PropagateClear();
        }

        private static void _ClearSingleton()
        {
            using (var l = TimedLock.Lock(_SingletonLock))
            {
                _Singleton = null;
            }
        }

        /// <summary>
        /// The quad tree answers position queries by bounding box; the dictionary answers lookups
        /// by ID. Both hold the same entry objects.
        /// </summary>
        private QuadTree<GeofenceCacheBag> _quadTree = new QuadTree<GeofenceCacheBag>();
        private Dictionary<int, GeofenceCacheBag> _diItems = new Dictionary<int, GeofenceCacheBag>();

        /// <summary>
        /// Belongs to the cache instance, so clearing the singleton also discards the cached tags.
        /// </summary>
        private GeofenceTagCache m_tagCache = new GeofenceTagCache();
        /// <summary>
        /// Loads every stored geofence as an unloaded entry. If two entries share an ID, the
        /// dictionary keeps the last one while the quad tree holds both.
        /// </summary>
        protected GeofenceCache()
        {
            foreach (GeofenceCacheBag bag in new GeofenceCollection().GetAllGeofenceCacheBags().ToList())
            {
                _quadTree.Insert(bag);
                _diItems[bag.ID] = bag;
            }
        }

        /// <summary>
        /// Null when the ID was not present when the cache was built, or when the geofence has
        /// since been deleted from the database.
        /// </summary>
        public GeofenceBag GetByID(int iID)
        {
            GeofenceCacheBag gcb;

            if (_diItems.TryGetValue(iID, out gcb)) return gcb.GetGeofenceBag();
            else return null;
        }

        /// <summary>
        /// The quad tree returns candidates by bounding box; each candidate is then checked for the
        /// tag and for exact containment in its shape, which loads bags lazily. Deleted entries
        /// fail both checks, so no null bags are returned.
        /// </summary>
        public List<GeofenceBag> FindByTag(Position pos, int iGeofenceTag)
        {
            return _quadTree.Query(pos).FindAll(_gf => _gf.HasTag(iGeofenceTag) && _gf.IsInside(pos)).ConvertAll(_gf => _gf.GetGeofenceBag());
        }

        /// <summary>
        /// Same as FindByTag, but filters by owning application instead of tag.
        /// </summary>
        public List<GeofenceBag> FindByApplication(Position pos, int iApplicationID)
        {
            return _quadTree.Query(pos).FindAll(_gf => _gf.ApplicationID == iApplicationID && _gf.IsInside(pos)).ConvertAll(_gf => _gf.GetGeofenceBag());
        }

        public GeofenceTagCache TagCache
        {
            get
            {
                return m_tagCache;
            }
        }
    }
    #endregion GeofenceCache
    #endregion Geofence Cache
}
