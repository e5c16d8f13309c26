/*
 * Manages a script application record (name, description, owning application, role IDs) through a
 * SQL DAO, and writes it to and reads it from XML templates. On import, click scripts and explicit
 * references are only gathered; Update attaches them in the same transaction that saves the app,
 * once the app's ID exists. Implicit references are found by running a throwaway template export
 * and collecting every referable object it writes. While that export runs, the ExplicitRefs
 * section is skipped. The nested Sync class keeps static, thread-shared maps of per-ID lock
 * objects and of locked, freshly loaded copies. GetLockedApp must be matched by UpdateAndUnlock on
 * the same thread, or by disposing the lock directly as SyncRemove does.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Scripting;
using Privitix.Directory;
using Privitix.ObjectEvent;
using NLog;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Directory.Security;

using WelmeRel.Online.Scripting.DAO;

namespace WelmeRel.Online.Scripting
{
    public class ScriptApp : BOItem, IExtensible, ITemplate, ISubscriber
    {
        /// <summary>
        /// Shared by all instances; used to log which delegate threw before the exception is
        /// rethrown.
        /// </summary>
        private static Logger _nlog = LogManager.GetCurrentClassLogger();

        // Extended from outside the class
        public ExtenderHandler<ScriptApp> OnRemove = null;
        /// <summary>
        /// Extension points filled in by extenders. OnTemplateExport and OnTemplateImport handlers
        /// are called one at a time at the end of export and import, and OnRemove handlers are
        /// called in SyncRemove. The first handler that throws is logged and rethrown, so the
        /// handlers after it do not run.
        /// </summary>
        public ScriptApp.TemplateExportHandler OnTemplateExport = null;
        public ScriptApp.TemplateImportHandler OnTemplateImport = null;

        #region Implicit ref finding logic

        /// <summary>
        /// Non-null only while an ImplicitRefFinder export is writing this instance;
        /// ExportObjectDataXML then omits the ExplicitRefs element, so explicit references are not
        /// counted as implicit ones.
        /// </summary>
        private ImplicitRefFinder _implicitRefFinder = null;

        /// <summary>
        /// Runs a full element export of this app and returns every IScriptAppReferable object
        /// written during it. The using block clears the finder flag on the app again even if the
        /// export throws.
        /// </summary>
        internal ScriptAppReference[] GetImplicitlyReferencedObjects()
        {
            using (ImplicitRefFinder refFinder = new ImplicitRefFinder(this))
            {
                return refFinder.Find();
            }
        }

        /// <summary>
        /// Uses the template exporter's object walk only to visit objects; the XML it produces is
        /// thrown away.
        /// </summary>
        private class ImplicitRefFinder : TemplateExporter, IDisposable
        {
            private List<ScriptAppReference> _result = new List<ScriptAppReference>();
            private ScriptApp _app = null;

            public ImplicitRefFinder(ScriptApp app)
                : base(app)
            {
            }

            /// <summary>
            /// Called for each object the export writes. It marks ScriptApp instances and records
            /// referable items before delegating to the base writer.
            /// </summary>
            protected override void WriteObject(XmlWriter writer, TemplateBag template, BOItem item, List<Guid> lstPartialTemplateMerges)
            {
                ScriptApp app = item as ScriptApp;
                if (app != null)
                {
                    // Must be set before base.WriteObject, because that call reaches
                    // ExportObjectDataXML, which checks this flag.
                    app._implicitRefFinder = this;
                    _app = app;
                }

                Privitix.Scripting.IScriptAppReferable refer = item as Privitix.Scripting.IScriptAppReferable;
                if( refer != null )
                {
                    _result.Add(new ScriptAppReference(refer, false));
                }

                base.WriteObject(writer, template, item, lstPartialTemplateMerges);
            }

            /// <summary>
            /// The memory stream is disposed right away; only the references collected during
            /// Export are returned.
            /// </summary>
            public ScriptAppReference[] Find()
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Export(stream, TemplateType.Element);
                }

                return _result.ToArray();
            }

            /// <summary>
            /// Clears the flag only on the last ScriptApp the export wrote.
            /// </summary>
            public void Dispose()
            {
                if (_app != null)
                {
                    _app._implicitRefFinder = null;
                }
            }
        }

        #endregion

        #region Synchronized loading

        public delegate void TemplateExportHandler(ScriptApp app, TemplateXmlWriter writer, TemplateExportContext context);
        public delegate void TemplateImportHandler(ScriptApp app, TemplateXmlNode node, TemplateImportContext context, List<IScriptAppItem> imported);

        /// <summary>
        /// Holds a timed lock on one script app ID's lock object, a copy of the app loaded while
        /// holding that lock, and the ID of the thread that took it.
        /// </summary>
        private class SyncScriptApp : ILockedScriptApp
        {
            private Privitix.Threading.TimedLock _lock;
            private ScriptApp _app;
            private int _iManagedThreadId;

            /// <summary>
            /// The lock is taken before loading, so the load sees no concurrent holder of the same
            /// ID. If LoadByID throws, the lock is released and the exception rethrown, so a failed
            /// load leaves nothing locked. The thread ID is recorded only after a successful load.
            /// </summary>
            internal SyncScriptApp(object oAppLock, int iScriptAppID)
            {
                _lock = Privitix.Threading.TimedLock.Lock(oAppLock);
                try
                {
                    _app = new ScriptApp();
                    _app.LoadByID(iScriptAppID);
                }
                catch
                {
                    _lock.Dispose();
                    throw;
                }
                _iManagedThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// Reads and writes the DAO's State on the locked copy; the value is stored when
            /// UpdateAndUnlock calls Update.
            /// </summary>
            public string State
            {
                get
                {
                    return _app.m_DAO.State;
                }
                set
                {
                    _app.m_DAO.State = value;
                }
            }

            internal ScriptApp App
            {
                get
                {
                    return _app;
                }
            }

            internal Privitix.Threading.TimedLock Lock
            {
                get
                {
                    return _lock;
                }
            }

            /// <summary>
            /// Lets UpdateAndUnlock ignore calls from any thread other than the one that locked the
            /// app.
            /// </summary>
            internal int ManagedThreadId
            {
                get
                {
                    return _iManagedThreadId;
                }
            }
        }

        internal static class Sync
        {
            #region "Private Members"

            /// <summary>
            /// Entries are only ever added, so every caller asking for the same ID gets the same
            /// lock object. Each map is guarded by its own reader/writer lock.
            /// </summary>
            private static Dictionary<int, object> _dicAppLockObjects = new Dictionary<int, object>();
            private static System.Threading.ReaderWriterLock _rwLockDicAppLockObjects = new System.Threading.ReaderWriterLock();

            /// <summary>
            /// One entry for each script app ID currently held through GetLockedApp.
            /// </summary>
            private static Dictionary<int, SyncScriptApp> _dicLoaded = new Dictionary<int, SyncScriptApp>();
            private static System.Threading.ReaderWriterLock _rwLockDicLoaded = new System.Threading.ReaderWriterLock();

            #endregion

            #region "Internal Methods"

            /// <summary>
            /// Blocks on the ID's lock (subject to TimedLock's timeout), loads a fresh copy of the
            /// app and registers it. The caller then owns the lock until UpdateAndUnlock runs on
            /// the same thread.
            /// </summary>
            internal static ILockedScriptApp GetLockedApp(int iScriptAppID)
            {
                object oAppLock = _getLockObject(iScriptAppID);

                SyncScriptApp app = new SyncScriptApp(oAppLock, iScriptAppID);

                using (Privitix.Threading.TimedReaderWriterLock.WriterLock(
                    _rwLockDicLoaded, "_oLockDicLoaded timeout"))
                {
                    // Because we had an exclusive lock on app, we should assume app isn't in the list
                    _dicLoaded[iScriptAppID] = app;
                }
                return app;
            }

            /// <summary>
            /// Double-checked lookup. A miss under the cheap reader lock is checked again under the
            /// writer lock, because another thread may have inserted the ID in between. This makes
            /// sure only one lock object ever exists per ID.
            /// </summary>
            private static object _getLockObject(int iScriptAppID)
            {
                bool bFound = false;

                object oLockObject = null;
                using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(
                    _rwLockDicAppLockObjects, "_rwLockDicAppLockObjects timeout"))
                {
                    bFound = _dicAppLockObjects.TryGetValue(iScriptAppID, out oLockObject);
                }
                if (!bFound)
                {
                    using (Privitix.Threading.TimedReaderWriterLock.WriterLock(
                        _rwLockDicAppLockObjects, "_rwLockDicAppLockObjects timeout"))
                    {
                        // Check again, maybe another thread created the app meanwhile
                        if (!_dicAppLockObjects.TryGetValue(iScriptAppID, out oLockObject))
                        {
                            // The lock-object doesn't exist yet, create it
                            oLockObject = new object();
                        }
                        // Should be redundant to write it in the dictionary if it existed:
                        _dicAppLockObjects[iScriptAppID] = oLockObject;
                    }
                }
                return oLockObject;
            }

            /// <summary>
            /// Does nothing unless the ID is registered and was locked by the calling thread.
            /// Otherwise it saves the locked copy, unregisters it, and releases the lock in
            /// finally. If Update throws, the entry stays registered but the lock is still
            /// released.
            /// </summary>
            internal static void UpdateAndUnlock(int iScriptAppID)
            {
                bool bFound;
                SyncScriptApp app;

                using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(
                    _rwLockDicLoaded, "_oLockDicLoaded timeout"))
                {
                    bFound = _dicLoaded.TryGetValue(iScriptAppID, out app);
                }

                // We don't want other threads to remove our own lock
                if (bFound &&
                    app.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    try
                    {
                        // Cleared before saving so this Update runs with template updating turned
                        // off.
                        app.App.ShouldUpdateTemplate = false;
                        app.App.Update();

                        using (Privitix.Threading.TimedReaderWriterLock.WriterLock(
                            _rwLockDicLoaded, "_oLockDicLoaded timeout"))
                        {
                            _dicLoaded.Remove(iScriptAppID);//Remove lock
                        }
                    }
                    finally
                    {
                        app.Lock.Dispose();//Unlock
                    }
                }
            }

            #endregion
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Filled by ImportObjectDataXML and emptied by Update during import, because the children
        /// need this app's ID, which exists only after base.Update.
        /// </summary>
        private List<IScriptAppItem> m_importedChildren = new List<IScriptAppItem>();
        private List<Privitix.Scripting.IScriptAppReferable> m_importedExplicitRefs = new List<Privitix.Scripting.IScriptAppReferable>();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptApp()
        {
            // Every instance is backed by a ScriptAppDAOSQL; m_DAO casts DaoBaseObject back to
            // that type.
            SetDaoObject(new ScriptAppDAOSQL());
            Extender.Extend<ScriptApp>(this);
        }

        #endregion

        #region Properties

        protected ScriptAppDAOSQL m_DAO
        {
            get
            {
                return (ScriptAppDAOSQL)DaoBaseObject;
            } 
        }

        public string Name
        {
            get
            {
                return m_DAO.Name;
            }
            set
            {
                m_DAO.Name = value;
            }
        }

        public string Description
        {
            get
            {
                return m_DAO.Description;
            }
            set
            {
                m_DAO.Description = value;
            }
        }

        public int ApplicationID
        {
            get
            {
                return m_DAO.ApplicationID;
            }
            set
            {
                m_DAO.ApplicationID = value;
            }
        }

        public IEnumerable<int> RoleIDs
        {
            get
            {
                return m_DAO.RoleIDs;
            }
            set
            {
                m_DAO.RoleIDs = value;
            }
        }

        /// <summary>
        /// Read-only here; its value comes only from the DAO.
        /// </summary>
        public int RunAsUserID
        {
            get
            {
                return m_DAO.RunAsUserID;
            }
        }

        #endregion

        #region BOBase Overrides

        /// <summary>
        /// Remove
        /// </summary>
        public override void Remove()
        {
            base.Remove();
        }

        /// <summary>
        /// Update
        /// </summary>
        public override void Update()
        {
            // base.Update runs first so the ID is known. Imported click scripts then receive that
            // ID and are saved, and imported explicit references are added through
            // AppendReferencedObject. A failure at any step leaves the transaction uncommitted.
            using (AutoTransaction trans = new AutoTransaction())
            {
                base.Update();

                // Things need to be done in just the import phase or after the import!
                if (Importing)
                {
                    foreach (IScriptAppItem item in m_importedChildren)
                    {
                        item.ScriptAppID = this.ID;
                        item.Update();
                    }
                    m_importedChildren.Clear();

                    foreach (Privitix.Scripting.IScriptAppReferable refobject in m_importedExplicitRefs)
                    {
                        // Goes through AppendReferencedObject rather than the DAO directly, so the
                        // implicit-reference check and the event subscription both apply.
                        AppendReferencedObject(refobject);
                    }
                    m_importedExplicitRefs.Clear();
                }

                trans.Commit();
            }
        }

        #endregion

        #region Synchronized removal

        /// <summary>
        /// Removes this script application and all its click scripts in a synchronized way to avoid deadlocks.
        /// </summary>
        public void SyncRemove()
        {
            // Order inside one transaction: delete this app's click scripts, run the OnRemove
            // handlers, then lock the ID and remove a freshly loaded copy rather than this
            // instance.
            using (AutoTransaction trans = new AutoTransaction())
            {
                AppScriptReader appScriptReader = new AppScriptReader();
                // Snapshots the reader's result into a list before any script is removed.
                foreach (ClickScriptBag bag in new List<ClickScriptBag>(
                    appScriptReader.GetClickScriptsByApplicationAndScriptApp(this.ApplicationID, this.ID)))
                {
                    ClickScript script = ClickScript.Create(bag.ID, bag.ApplicationID);
                    script.Remove();
                    // Update after Remove stores the removal; for a TimerClickScript it also
                    // deletes the scheduled task.
                    script.Update();
                }

                if (OnRemove != null)
                {
                    foreach (ExtenderHandler<ScriptApp> handler in OnRemove.GetInvocationList())
                    {
                        try
                        {
                            handler(this);
                        }
                        catch (Exception)
                        {
                            _nlog.Error(string.Format("Delegate: {0}, target {1}", handler, handler.Target));
                            throw;
                        }
                    }
                }

                // The lock is released in finally directly, not through UpdateAndUnlock, so the
                // _dicLoaded entry for this ID is left in place.
                SyncScriptApp app = Sync.GetLockedApp(this.ID) as SyncScriptApp;
                try
                {
                    app.App.Remove();
                    app.App.Update();
                }
                finally
                {
                    app.Lock.Dispose();
                }

                trans.Commit();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a snapshot of the current values, not a live view.
        /// </summary>
        public ScriptAppBag ToBag()
        {
            return new ScriptAppBag(
                ID,
                ApplicationID,
                Name,
                Description,
                RoleIDs);
        }

        #endregion

        #region Managing references

        /// <summary>
        /// Returns false without touching the DAO when an implicit reference already has the same
        /// ID and full type name. Example: item 42 of type X, found by the export walk as 42/X,
        /// returns false. Each call runs a full export to compute the implicit set. When the DAO
        /// reports a new reference, this app subscribes to the item's "Removing" event in its
        /// application.
        /// </summary>
        public bool AppendReferencedObject(Privitix.Scripting.IScriptAppReferable item)
        {
            // Check whether the object is already referenced implicitly
            if (Array.FindIndex<ScriptAppReference>(GetImplicitlyReferencedObjects(),
                    x => x.ID == item.ID && x.BOType == item.GetType().FullName) != -1)
            {
                return false;
            }

            bool bRetValue = m_DAO.AppendReferencedObject(item);

            if (bRetValue)
            {
                IApplicationAwarePublisher publisher = item as IApplicationAwarePublisher;

                ObjectEventManager evtManager = new ObjectEventManager();
                evtManager.Subscribe(
                    item.ID,
                    item.GetType(),
                    ID,
                    GetType(),
                    "Removing",
                    ApplicationID);
            }



            return bRetValue;
        }

        /// <summary>
        /// Unsubscribes from the item's "Removing" event whatever the DAO removal did.
        /// </summary>
        public void RemoveReferencedObject(Privitix.Scripting.IScriptAppReferable item)
        {
            m_DAO.RemoveReferencedObject(item);

            IApplicationAwarePublisher publisher = item as IApplicationAwarePublisher;

            ObjectEventManager evtManager = new ObjectEventManager();
            evtManager.Unsubscribe(
                item.ID,
                item.GetType(),
                this.ID,
                this.GetType(),
                "Removing",
                ApplicationID);
        }

        #endregion

        #region ITemplate Members

        /// <summary>
        /// Writes Name, Description, the GUIDs of click scripts, the GUIDs of roles and, outside
        /// implicit-reference walks, the GUIDs of explicit references, then runs the export
        /// handlers. Everything is written as GUIDs from the export context rather than database
        /// IDs.
        /// </summary>
        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("Description", Description);

            // Write click scripts
            writer.WriteStartElement("ClickScripts");
            foreach (ClickScriptBag bag in new AppScriptReader().GetClickScriptsByApplicationAndScriptApp(this.ApplicationID, this.ID))
            {
                writer.WriteValue("ClickScriptRef", context.GetGuid(bag.ID, bag.BOType));
            }
            writer.WriteEndElement();

            // Write roles
            writer.WriteStartElement("Roles");
            foreach( int iRoleID in RoleIDs)
            {
                // Each role is loaded so its ID and BOType can be mapped to a GUID.
                RoleTagWriter role = new RoleTagWriter();
                role.LoadByID(iRoleID);
                writer.WriteValue("RoleRef", context.GetGuid(role.ID, role.BOType, true, true));
            }
            writer.WriteEndElement();
            
            // Write explicitly referenced objects
            if( _implicitRefFinder == null )
            {
                writer.WriteStartElement("ExplicitRefs");
                foreach (ScriptAppReference refdata in new AppScriptReader().GetReferencesByScriptApp(this.ID, true, false))
                {
                    // The object is built from its stored type name and loaded so its ID and
                    // runtime type name can be mapped to a GUID.
                    BOItem refitem = BOBase.CreateObject(refdata.BOType) as BOItem;
                    refitem.LoadByID(refdata.ID);
                    writer.WriteValue("Ref", context.GetGuid(refitem.ID, refitem.GetType().FullName, true));
                }
                writer.WriteEndElement();
            }

            // Copied to a local so the invocation list cannot change between the null check and
            // the loop.
            TemplateExportHandler cb = OnTemplateExport;
            if (cb != null)
            {
                foreach (TemplateExportHandler handler in cb.GetInvocationList())
                {
                    try
                    {
                        handler(this, writer, context);
                    }
                    catch (Exception)
                    {
                        _nlog.Error(string.Format("Delegate: {0}, target {1}", handler, handler.Target));
                        throw;
                    }
                }
            }
        }
        
        /// <summary>
        /// Clears the import buffers first so a repeated import does not add entries twice. The app
        /// is assigned to the context's parent object. Roles are applied at once as IDs, while
        /// click scripts and explicit references are only resolved here and attached later by
        /// Update. Import handlers receive the same children list, so any items they add are saved
        /// by Update too.
        /// </summary>
        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            m_importedChildren.Clear();
            m_importedExplicitRefs.Clear();

            ApplicationID = context.ParentObjectID;
            this.Name = node.ReadValue<string>("Name");
            this.Description = node.ReadValue<string>("Description");

            // Imported in the Update() method:
            foreach (TemplateXmlNode clickscriptRef in node.SelectNodes("ggs:ClickScripts/ggs:ClickScriptRef"))
            {
                ClickScript script = (ClickScript)context.GetRef(new Guid( clickscriptRef.ReadValue<string>() ));

                m_importedChildren.Add(script);
            }

            // Roles
            List<int> lstRoleIds = new List<int>();
            foreach (TemplateXmlNode roleRef in node.SelectNodes("ggs:Roles/ggs:RoleRef"))
            {
                RoleTagWriter role = (RoleTagWriter)context.GetRef( new Guid( roleRef.ReadValue<string>() ), true);
                lstRoleIds.Add( role.ID );
            }
            this.RoleIDs = lstRoleIds.ToArray();

            // Imported in the Update() method:
            foreach (TemplateXmlNode itemRef in node.SelectNodes("ggs:ExplicitRefs/ggs:Ref"))
            {
                IScriptAppReferable refobj = (IScriptAppReferable)context.GetRef(new Guid(itemRef.ReadValue<string>()), true);

                m_importedExplicitRefs.Add(refobj);
            }

            TemplateImportHandler cb = OnTemplateImport;
            if (cb != null)
            {
                foreach (TemplateImportHandler handler in cb.GetInvocationList())
                {
                    try
                    {
                        handler( this, node, context, m_importedChildren );
                    }
                    catch (Exception)
                    {
                        _nlog.Error(string.Format("Delegate: {0}, target {1}", handler, handler.Target));
                        throw;
                    }
                }
            }
        }

        #endregion

        #region Member Implementations and overrides

        /// <summary>
        /// Tells the base class the parent's type; the parent's ID is ApplicationID.
        /// </summary>
        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }

        protected override int ParentObjectID
        {
            get { return ApplicationID; }
        }

       /// <summary>
        /// OnEvent
        /// </summary>
        /// <param name="iSubscriberID"></param>
        /// <param name="sender"></param>
        /// <param name="strOperation"></param>
        /// <param name="arg"></param>
        public virtual void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
        }

        #endregion

        #region IExtensible Members

        /// <summary>
        /// Explicit interface implementation that returns the runtime type through the base class.
        /// </summary>
        Type IExtensible.GetType()
        {
            return base.GetType();
        }

        #endregion
    }
}
