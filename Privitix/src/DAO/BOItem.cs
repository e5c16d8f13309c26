using System;
using System.Collections.Generic;
using NLog;
using Privitix.ObjectEvent;
using Privitix.DomainEvent;
using System.Data;
using Privitix.Templating;
using Privitix.Functional.Linq;

namespace Privitix.DAO
{
    /// <summary>
    /// This is the Base class for a BO Item (Object)
    /// </summary>
    public class BOItem : BOBase
    {
        #region Private Variables
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Should this item create / update it's template?
        /// </summary>
        private bool _bShouldUpdateTemplate = true;
        #endregion

        public BOItem()
        {
        }

        #region Public Constant Strings
        /// <summary>
        /// Constant string used by the ObjectEvenManager to specify an object update.
        /// </summary>
        public const string OBJECT_EVENT_OPERATION_UPDATE = "Update";

        /// <summary>
        /// Constant string used by the ObjectEvenManager to specify an object removing.
        /// </summary>
        public const string OBJECT_EVENT_OPERATION_REMOVING = "Removing";

        /// <summary>
        /// Constant string used by the ObjectEvenManager to specify an object cascade removing.
        /// </summary>
        public const string OBJECT_EVENT_OPERATION_CASCADE_REMOVING = "CascadeRemoving";

        /// <summary>
        /// Constant string used by the ObjectEvenManager to specify an object remove.
        /// </summary>
        public const string OBJECT_EVENT_OPERATION_REMOVE = "Remove";
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns this object when it is new or already of its stored bo_type. Otherwise it
        /// creates an object of the stored bo_type and loads it by the same ID, which gives a
        /// different instance.
        /// </summary>
        public BOItem CreateObjectAsBOType()
        {
            BOItem pItem = null;

            if (this.IsNew)
            {
                pItem = this;
            }
            else if (this.GetType().FullName == this.BOType)
            {
                pItem = this;
            }
            else
            {
                pItem = (BOItem)BOBase.CreateObject(this.BOType);
                if (pItem != null)
                {
                    pItem.LoadByID(this.ID);
                }
            }

            return pItem;
        }

        /// <summary>
        /// Delegate used to load a newly created item.
        /// </summary>
        public delegate void LoadHandler<T>(T item) where T : BOItem;

        /// <summary>
        /// Static constructor
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strPrimaryColumn"></param>
        /// <param name="iID"></param>
        /// <returns></returns>
        public static T CreateBoItem<T>(string strTableName, string strPrimaryColumn, int iID, LoadHandler<T> loadHandler)
            where T : BOItem
        {
            ObjectLoader ol = new ObjectLoader(strTableName, strPrimaryColumn);
            ol.LoadByID(iID);
            T retVal = (T)BOBase.CreateObject(ol.bo_type);

            loadHandler(retVal);
            
            return retVal;
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strPrimaryColumn"></param>
        /// <param name="iID"></param>
        /// <returns></returns>
        public static BOItem CreateBoItem(string strTableName, string strPrimaryColumn, int iID)
        {
            return CreateBoItem<BOItem>(strTableName, strPrimaryColumn, iID, item => item.LoadByID(iID));
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strPrimaryColumn"></param>
        /// <param name="strID"></param>
        /// <returns></returns>
        public static BOItem CreateBoItem(string strTableName, string strPrimaryColumn, string strID)
        {
            ObjectLoader ol = new ObjectLoader(strTableName, strPrimaryColumn);
            ol.LoadByID(strID);
            BOItem retVal = (BOItem)BOBase.CreateObject(ol.bo_type);
            retVal.LoadByID(strID);
            return retVal;
        }

        /// <summary>
        /// Returns the BO type for this instance
        /// </summary>
        public virtual string BOType
        {
            // A new item reports its own CLR type. A stored item reports the bo_type saved in its
            // row, which can name a more derived type than this instance.
            get 
            {
                if (this.IsNew)
                {
                    return this.GetType().FullName;
                }
                else
                {
                    return this.DAOItem.BOType; 
                }
            }
        }

        /// <summary>
        /// Update update into database and all data buffered in the object.
        /// Throws PrivitixConcurrencyException if a concurrency conflict is encountered.
        /// Any other exception might cause data inconsistency.
        /// ConcurrencyOption.LastUpdateWins is used implicitly.
        /// </summary>
        public override void Update()
        {
            // The bo_type column is written only on insert, which keeps CreateObject able to
            // rebuild the right type later.
            if (this.IsNew)
            {
                this.DAOItem.BOType = this.BOType;
            }

            if (typeof(ITemplate).IsAssignableFrom(this.GetType()))
            {
                // Uses the keys saved by Remove(). Remove has to be called before Update so that
                // m_InitRemoveTemplate has filled them in.
                if (this.IsMarkedForRemoval)
                {
                    m_RemoveTemplate();
                }
                else if (this.ShouldUpdateTemplate)
                {
                    // The handler unsubscribes itself on its first call, so each Update adds one
                    // handler that fires once.
                    this.DAOItem.Updated += new DAOItem.UpdatedEventHandler(DAOItem_Updated);
                }
            }

            base.Update();
        }

        /// <summary>
        /// Runs after the row is saved, so this.ID is valid. An insert adds a template record; an
        /// update raises this item's revision. The parent revision is raised in both cases.
        /// </summary>
        private void DAOItem_Updated(bool bIsNew)
        {
            this.DAOItem.Updated -= DAOItem_Updated;

            // An insert calls UpdateTemplate(false), which adds a record even when
            // ShouldUpdateTemplate has been changed since Update subscribed.
            if(bIsNew)
            {
                this.UpdateTemplate();
            }
            else
            {
                this.IncrementOwnTemplateRevision();
            }
            this.IncrementParentTemplateRevision();

            if (this.Updated != null)
            {
                this.Updated(this, bIsNew, this.TemplateGuid);
            }
        }
        /// <summary>
        /// increments the revision number of the parent template
        /// </summary>
        private void IncrementParentTemplateRevision()
        {
            TemplateManager tm = new TemplateManager();
            TemplateBag tb = tm.GetTemplateByObject(this.ID, this.GetType().FullName);
            if (tb != null)
            {
                tm.IncrementRevision(tb.ParentID);
            }
        }

        /// <summary>
        /// increments the revision number of this items template
        /// </summary>
        private void IncrementOwnTemplateRevision()
        {
            if (this.ShouldUpdateTemplate)
            {
                TemplateManager tm = new TemplateManager();
                TemplateBag tb = tm.GetTemplateByObject(this.ID, this.GetType().FullName);
                if (tb != null)
                {
                    tm.IncrementRevision(tb.ID);
                }
            }
        }

        /// <summary>
        /// Determines whether or not we should update the template for this item.
        /// </summary>
        public bool ShouldUpdateTemplate
        {
            get
            {
                return _bShouldUpdateTemplate;
            }
            set
            {
                _bShouldUpdateTemplate = value;
            }
        }
        #region Template Update
        /// <summary>
        /// Raised after a template item is saved. templateGuid is the value in effect at that
        /// moment: a fresh Guid by default, Guid.Empty after InitExport, or the imported guid after
        /// InitImport.
        /// </summary>
        public delegate void UpdatedEventHandler(BOItem item, bool bIsNew, Guid templateGuid);
        public event UpdatedEventHandler Updated;
        #endregion

        /// <summary>
        /// Removes (Deletes) the data inside the database with this object ID.
        /// No other activity is then possible.
        /// The .Update() method is not need to be invoked after a successful delete.
        /// The .IsRemoved property can be used to veryfy is some other operation has invalidated this object.
        /// 
        /// Uses the ConcurrencyOption; ConcurrenceOption.LastUpdateWins as default.
        /// </summary>
        public virtual void Remove()
        {
            // Only the keys are saved here. The template record itself is removed by the following
            // Update, through m_RemoveTemplate.
            if (typeof(ITemplate).IsAssignableFrom(this.GetType()))
            {
                this.m_InitRemoveTemplate(this.ID, this.GetType().FullName, this.ParentObjectID, this.ParentObjectType);
            }
            this.DAOItem.Remove();
        }
        #endregion
        #region Protected Properties
        protected virtual DAOItem DAOItem
        {
            get
            {
                return (DAOItem)this.DaoBaseObject;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Not very well tested and used
        /// </summary>
        public virtual bool IsNew
        {
            get
            {
                // An object that has no DAO object yet counts as new.
                return this.DaoBaseObject == null || this.DaoBaseObject.IsBaseNew;
            }
        }

        /// <summary>
        /// Not very well tested and used (Only used if database changed outside of the program)
        /// </summary>
        public virtual bool IsRemoved
        {
            get
            {
                return this.DaoBaseObject != null && this.DaoBaseObject.IsBaseRemoved;
            }
        }

        /// <summary>
        /// Return true if remove has been called on this object.
        /// Before Update class user is responsible for Remove not call
        /// Uses the ConcurrencyOption; ConcurrenceOption.LastUpdateWins as default.
        /// </summary>
        public virtual bool IsMarkedForRemoval
        {
            get
            {
                return this.DAOItem.IsBaseDataRowDeleted;
            }
        }

        public virtual Int32 ID
        {
            get
            {
                return this.DAOItem.ID;
            }
        }

        /// <summary>
        /// Sets all underlying data and buffered data from the 
        /// supplied DataRow
        /// </summary>
        public virtual void LoadByDataRow(DataRow row)
        {
            this.DAOItem.LoadByDataRow(row);
        }

        public virtual void LoadByDict(Dictionary<string, object> dicRow)
        {
            this.DAOItem.LoadByDict(dicRow);
        }

        public virtual void LoadByID(int iID)
        {
            if (this.DAOItem == null) throw new InvalidOperationException("DAO object not set. This is normally a programming error.");
            this.DAOItem.LoadByID(iID);
        }

        public virtual void LoadByID(string strID)
        {
            throw new System.NotImplementedException("LoadByID(string) is not implemented for this class. Override and implement!");
        }
        #endregion
        #region Public Overwriten Methods
        /// <summary>
        /// Two new items are equal only when they are the same reference. Stored items are equal
        /// when their hash codes match, which compares type name plus ID.
        /// </summary>
        public override bool Equals(Object obj)
        {
            BOItem pItem = obj as BOItem;

            bool bIsEqual = false;

            if (pItem != null)
            {
                if (pItem.IsNew || this.IsNew)
                {
                    bIsEqual = base.Equals(obj);
                }
                else
                {
                    bIsEqual = (pItem.GetHashCode() == this.GetHashCode());
                }
            }

            return bIsEqual;
        }

        public override int GetHashCode()
        {
            // An int sum that can overflow. Unchecked arithmetic wraps around, so different type
            // and ID pairs can give the same value and then compare equal.
            return this.GetType().FullName.GetHashCode() + this.ID.GetHashCode();
        }
        #endregion

        #region Protected Properties
        protected virtual int ParentObjectID
        {
            get 
            {
                return 0;
            }
        }
        protected virtual string ParentObjectType
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Whether or not this object should be skipped when exporting a template.
        /// This hides it from the template.
        /// </summary>
        public virtual bool TemplateSkipObject
        {
            get
            {
                return false;
            }
        }

        protected bool Exporting
        {
            get
            {
                return m_bExporting;
            }
        }

        protected bool Importing
        {
            get
            {
                return m_bImporting;
            }
            set
            {
                m_bImporting = value;
            }
        }

         protected virtual Guid TemplateGuid
        {
            get
            {
                return m_templateGuid;
            }
        }
        /// <summary>
        /// Template Version
        /// </summary>
        protected virtual int TemplateVersion
        {
            get
            {
                return m_iTemplateVersion;
            }
        }
        /// <summary>
        /// Outside an import this is always true, so exported and locally saved templates count as
        /// originals.
        /// </summary>
        protected virtual bool Original
        {
            get
            {
                return m_bOriginal || !Importing;
            }
            set
            {
                m_bOriginal = value;
            }
        }
        /// <summary>
        /// Is this a Partial override template
        /// </summary>
        protected virtual bool Partial
        {
            get
            {
                return m_bPartial;
            }
        }
        /// <summary>
        /// Should this partial be hidden from the GUI
        /// </summary>
        protected virtual bool Hidden
        {
            get
            {
                return m_bHidden;
            }
        }
        /// <summary>
        /// Can this partial be removed by the user via the GUI
        /// </summary>
        protected virtual bool ReadOnly
        {
            get
            {
                return m_bReadOnly;
            }
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Initiate Export Status, called before exporting a template to set the busines object flags for templates
        /// </summary>
        public void InitExport()
        {
            InitExport(false, false, false);
        }
        /// <summary>
        /// Initiate Export Status, called before exporting a template to set the busines object flags for templates
        /// </summary>
        /// <param name="bPartial">Is this a partial override export</param>
        /// <param name="bHidden">Should this partial be not visible from the GUIs</param>
        /// <param name="bReadOnly">Can this partial be removed by the user via the GUI</param>
        public void InitExport(bool bPartial, bool bHidden, bool bReadOnly)
        {
            if (!typeof(ITemplate).IsAssignableFrom(this.GetType()))
            {
                throw new InvalidOperationException("Object '" + this.GetType() + "' does not implement ITemplate.");
            }
            m_bExporting = true;
            m_bImporting = false;
            m_templateGuid = Guid.Empty;
            m_iTemplateVersion = 0;
            m_bOriginal = false;
            m_bPartial = bPartial;
            m_bHidden = bHidden;
            m_bReadOnly = bReadOnly;
        }
        /// <summary>
        /// Call the business object to set the template status for importing the business object
        /// </summary>
        /// <param name="templateGuid">Template guid for sent document</param>
        /// <param name="iTemplateVersion">Template version for sent document</param>
        /// <param name="bOriginal">Is this an original send of the template</param>
        public void InitImport(Guid templateGuid, int iTemplateVersion, bool bOriginal)
        {
            InitImport(templateGuid, iTemplateVersion, bOriginal, false, false, false);
        }
        /// <summary>
        /// Call the business object to set the template status for importing the business object
        /// </summary>
        /// <param name="templateGuid">Template guid for sent document</param>
        /// <param name="iTemplateVersion">Template version for sent document</param>   
        /// <param name="bOriginal">Is this an original send of the template</param>
        /// /// <param name="bPartial">Is this a partial override template</param>
        /// <param name="bHidden">Should this partial be hidden from the GUI</param>
        /// <param name="bReadOnly">Can this partial be removed by the user via the GUI</param>
        public void InitImport(Guid templateGuid, int iTemplateVersion, bool bOriginal, bool bPartial, bool bHidden, bool bReadOnly)
        {
            if (!typeof(ITemplate).IsAssignableFrom(this.GetType()))
            {
                throw new InvalidOperationException("Object '" + this.GetType() + "' does not implement ITemplate.");
            }
            m_bExporting = false;
            m_bImporting = true;
            m_templateGuid = templateGuid;
            m_iTemplateVersion = iTemplateVersion;
            m_bOriginal = bOriginal;
            m_bPartial = bPartial;
            m_bHidden = bHidden;
            m_bReadOnly = bReadOnly;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Call database to update template information, called by TOBusiness
        /// </summary>
        public void UpdateTemplate()
        {
            UpdateTemplate(false);
        }
        /// <summary>
        /// Call database to update template information, called by TOBusiness
        /// </summary>
        public void UpdateTemplate(bool bForceUpdate)
        {
            TemplateManager tm = new TemplateManager();
            if (bForceUpdate)
            {
                tm.Update(this.ID, this.GetType().FullName,this.ParentObjectID,this.ParentObjectType, this.TemplateGuid, this.TemplateVersion, this.Original, this.ReadOnly, this.Partial, this.Hidden);
            }
            else
            {
                tm.Add(this.ID, this.GetType().FullName, this.ParentObjectID, this.ParentObjectType, this.TemplateGuid, this.TemplateVersion, this.Original, this.ReadOnly, this.Partial, this.Hidden);
            }
        }
        private void m_InitRemoveTemplate(int iObjectID, string strObjectType, int iParentObjectID, string strParentObjectType)
        {
            m_iObjectID = iObjectID;
            m_strObjectType = strObjectType;
            m_iParentObjectID = iParentObjectID;
            m_strParentObjectType = strParentObjectType;
        }

        /// <summary>
        /// After the removal the saved keys are reset to their defaults.
        /// </summary>
        private void m_RemoveTemplate()
        {
            TemplateManager tm = new TemplateManager();
            tm.Remove(m_iObjectID, m_strObjectType, m_iParentObjectID, m_strParentObjectType);
            m_iObjectID = 0;
            m_strObjectType = string.Empty;
            m_iParentObjectID = 0;
            m_strParentObjectType = string.Empty;
        }
        #endregion
        private bool m_bExporting = false;
        private bool m_bImporting = false;
        /// <summary>
        /// Each instance starts with a fresh guid until InitExport or InitImport replaces it.
        /// </summary>
        private Guid m_templateGuid = Guid.NewGuid();
        private int m_iTemplateVersion = 0;
        private bool m_bOriginal = false;
        private bool m_bPartial = false;
        private bool m_bHidden = false;
        private bool m_bReadOnly = false;
        private int m_iObjectID = 0;
        private string m_strObjectType = string.Empty;
        private int m_iParentObjectID = 0;
        private string m_strParentObjectType = string.Empty;

        #region Domain Event Classes for BOItem
        /// <summary>
        /// This is the Domain Event Object Event Args for Event in Object "BOItem"
        /// Operation "Update"
        /// </summary>
        [ObjectEvent(typeof(BOItem), OBJECT_EVENT_OPERATION_UPDATE)]
        public sealed class BOItemUpdateDomainEvent : DomainObjectEventBase
        {
            /// <summary>
            /// Id of the object that was updated.
            /// </summary>
            public Guid ID { get; private set; }

            /// <summary>
            /// Indicates if the object is new.
            /// </summary>
            public bool IsNew { get; private set; }

            /// <summary>
            /// Indicates if the object is new because it is being imported.
            /// </summary>
            public bool IsImporting { get; private set; }

            public BOItemUpdateDomainEvent()
            {
                this.Reset();
            }
            [Obsolete]
            public BOItemUpdateDomainEvent(Guid guidID, bool bIsNew)
                : this(guidID, bIsNew, false) // needed to be updated everywhere, to ensure parameter is set. Call without isImporting param is not enough.
            {
            }

            public BOItemUpdateDomainEvent(Guid guidID, bool bIsNew, bool bIsImporting)
                : this()
            {
                this.ID = guidID;
                this.IsNew = bIsNew;
                this.IsImporting = bIsImporting;
            }

            /// <summary>
            /// Reads the first Guid as ID, then the Booleans in order as IsNew and IsImporting.
            /// Missing values keep their Reset defaults, and a non-array argument leaves everything
            /// at the defaults.
            /// </summary>
            public override void FromObjectEventArg(Object arg)
            {
                this.Reset();
                object[] args = arg as object[];

                if (args == null) return;

                var val = args.OfType<Guid>().Select(guid => new Guid?(guid)).FirstOrDefault();
                if (val.HasValue) { this.ID = val.Value; }

                var values = args.OfType<Boolean>().ToArray();
                if (values.Length >= 1) this.IsNew = values.ElementAt(0);
                if (values.Length >= 2) this.IsImporting = values.ElementAt(1);
            }

            public override Object ToObjectEventArg()
            {
                return new object[] { this.ID, this.IsNew, this.IsImporting };
            }

            private void Reset()
            {
                this.ID = Guid.Empty;
                this.IsNew = false;
                this.IsImporting = false;
            }
        }

        /// <summary>
        /// This is the Domain Event Object Event Args for Event in Object "BOItem"
        /// Operation "Removing"
        /// </summary>
        [ObjectEvent(typeof(BOItem), OBJECT_EVENT_OPERATION_REMOVING)]
        public sealed class BOItemRemovingDomainEvent : BOItemRemovingDomainEventBase
        {
            public BOItemRemovingDomainEvent()
            {
            }
        }

        /// <summary>
        /// This is the Domain Event Object Event Args for Event in Object "BOItem"
        /// Operation "CascadeRemoving"
        /// </summary>
        [ObjectEvent(typeof(BOItem), OBJECT_EVENT_OPERATION_CASCADE_REMOVING)]
        public sealed class BOItemCascadeRemovingDomainEvent : BOItemRemovingDomainEventBase
        {
            public BOItemCascadeRemovingDomainEvent()
            {
            }
        }

        /// <summary>
        /// BOItem removing event base class.
        /// </summary>
        public class BOItemRemovingDomainEventBase : DomainObjectEventBase
        {
            /// <summary>
            /// Id of the object that is being removed.
            /// </summary>
            public Guid ID { get; private set; }

            public BOItemRemovingDomainEventBase()
            {
                this.Reset();
            }

            /// <summary>
            /// Does not call Reset; the ID is set directly.
            /// </summary>
            public BOItemRemovingDomainEventBase(Guid guidID)
            {
                this.ID = guidID;
            }

            /// <summary>
            /// Accepts either a Guid[] or an object[]; the first Guid becomes the ID.
            /// </summary>
            public override void FromObjectEventArg(Object arg)
            {
                this.Reset();

                Guid[] args = arg as Guid[];

                if (args == null)
                {
                    object[] objArgs = arg as object[];
                    if (objArgs == null) return;
                    args = objArgs.OfType<Guid>().ToArray();
                }

                if (args.Length > 0)
                {
                    this.ID = args[0];
                }
            }

            public override Object ToObjectEventArg()
            {
                return new object[] { this.ID };
            }

            private void Reset()
            {
                this.ID = Guid.Empty;
            }
        }

        /// <summary>
        /// This is the Domain Event Object Event Args for Event in Object "BOItem"
        /// Operation "Remove"
        /// </summary>
        [ObjectEvent(typeof(BOItem), OBJECT_EVENT_OPERATION_REMOVE)]
        public sealed class BOItemRemoveDomainEvent : DomainObjectEventBase
        {
            /// <summary>
            /// Id of the object that was removed.
            /// </summary>
            public Int32 ID { get; private set; }

            public BOItemRemoveDomainEvent()
            {
                this.Reset();
            }

            public BOItemRemoveDomainEvent(Int32 iID)
            {
                this.ID = iID;
            }

            /// <summary>
            /// Accepts either an Int32[] or an object[]; the first Int32 becomes the ID.
            /// </summary>
            public override void FromObjectEventArg(Object arg)
            {
                this.Reset();

                Int32[] args = arg as Int32[];

                if (args == null)
                {
                    object[] objArgs = arg as object[];
                    if (objArgs == null) return;
                    args = objArgs.OfType<Int32>().ToArray();
                }

                if (args.Length > 0)
                {
                    this.ID = args[0];
                }
            }

            public override Object ToObjectEventArg()
            {
                return new object[] { this.ID };
            }

            private void Reset()
            {
                this.ID = 0;
            }
        }
        #endregion
    }
}
