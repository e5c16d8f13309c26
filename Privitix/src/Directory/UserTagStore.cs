using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using NLog;

namespace Privitix.Directory
{
    /// <summary>
    /// The singleton that keeps an in-memory store of all the tags that exist in an application.
    /// </summary>
    public sealed class UserTagStore : IMirrored
    {
        
        #region "Member fields"
        /// <summary>
        /// Process-wide singleton built by the static initializer. All per-application caches and
        /// event subscribers hang off this one instance.
        /// </summary>
        private static readonly UserTagStore _instance = new UserTagStore(); // static, so only instantiated once.
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion

        #region ChangedHandler

        /// <summary>
        /// Handlers receive the tag and whether it was added, updated or removed. The order of the
        /// ChangeOperation values is only the enum order.
        /// </summary>
        public delegate void ChangedHandler<T>(T tag, ChangeOperation operation);

        public event ChangedHandler<UserTag> OnUserTagStoreChanged;

        public enum ChangeOperation : int
        {
            Add,
            Update,
            Remove,
        }

        #endregion ChangedHandler


        public static UserTagStore GetInstance()
        {
            return _instance;
        }


        #region Constructors / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UserTagStore"/> class.
        /// </summary>
        private UserTagStore()
        {
            // Local mutations are sent to other servers through this mirrorer. Incoming changes
            // arrive via HasMutated, which updates the cache without propagating again.
            Mirrorer = new RPCMirrorer(this);
            EnableMirroring = true;

        }
        #endregion

        #region Public

        /// <summary>
        /// Puts the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="bIsNew">if set to <c>true</c> [is new].</param>
        public void Put(UserTag tag, bool bIsNew)
        {
            // A null tag is ignored entirely: there is no event and nothing is mirrored.
            if (tag == null) return;

            // The local cache is updated before subscribers are notified, so handlers that read
            // the store see the new tag.
            m_put(tag);

            m_TriggerStoreChangedEvent(tag, bIsNew ? ChangeOperation.Add : ChangeOperation.Update);

            // Only the tag ID is mirrored. Receiving servers reload the tag from the database
            // rather than trusting a sent copy.
            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "add").AddArgument("iTagID", tag.ID));
        }

        /// <summary>
        /// Removes the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public void Remove(UserTag tag)
        {
            if (tag == null) return;

            m_remove(tag);

            m_TriggerStoreChangedEvent(tag, ChangeOperation.Remove);

            // Receivers reload the tag by this ID before removing it. After a database delete,
            // that load may not reproduce the removed tag's data.
            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "remove").AddArgument("iTagID", tag.ID));
        }

        /// <summary>
        /// Removes the user from all the tags which they belong to.
        /// </summary>
        /// <param name="iAppID">The ID of the application.</param>
        /// <param name="iUserID">The ID of the user.</param>
        public void RemoveUser(int iAppID, int iUserID)
        {
            //Remove the user from all the tags which they belong to.
            m_removeUser(iAppID, iUserID);

            //Inform all the applications that use the tag to reload.
            foreach (UserTag _tag in m_GetStore(iAppID).All())
            {
                // Every cached tag of the application is reported as updated, not just the tags
                // the user was in. Subscribers therefore reload for each tag.
                m_TriggerStoreChangedEvent(_tag, ChangeOperation.Update);
            }

            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "removeUser").
                AddArgument("iApplicationID", iAppID).AddArgument("iUserID", iUserID));
        }

        private void m_removeUser(int iAppID, int iUserID)
        {
            //Remove the user from all the tags which they belong to.
            m_GetStore(iAppID).RemoveUser(iUserID);
        }

        /// <summary>
        /// Puts the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        private void m_put(UserTag tag)
        {
            m_GetStore(tag.ApplicationID).Put(tag);
        }

        /// <summary>
        /// Removes the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        private void m_remove(UserTag tag)
        {
            m_GetStore(tag.ApplicationID).Remove(tag);
        }

        /// <summary>
        /// Clears the application.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <returns>True if the application were cached, false otherwise.</returns>
        private bool m_clearApplication(int iApplicationID)
        {

            // Only the outer table is locked here. A reader that already obtained the old
            // ApplicationTagStore keeps using it after removal.
            using (Threading.TimedLock.Lock(_stores, "m_clearApplication"))
            {
                // If the application was never cached, this returns false. The public
                // ClearApplication then skips mirroring.
                bool bRet = _stores[iApplicationID] != null;

                _stores.Remove(iApplicationID);

                return bRet;
            }
        }


        /// <summary>
        /// Gets the specified tags.
        /// </summary>
        /// <param name="iUserID">The user ID.</param>
        /// <param name="iApplicationID">The application ID.</param>
        /// <returns></returns>
        public UserTag[] GetByUser(int iUserID, int iApplicationID)
        {
            return m_GetStore(iApplicationID).Get(iUserID);
        }

        /// <summary>
        /// The flag name is kept as declared. When it is false, only Normal-kind tags are returned.
        /// </summary>
        public UserTag[] Get(int iApplicationID, bool bIncludeSpecial)
        {
            if (bIncludeSpecial)
                return m_GetStore(iApplicationID).All();
            return Array.FindAll(m_GetStore(iApplicationID).All(), _tag => _tag.Kind == UserTagKind.Normal);
        }

        /// <summary>
        /// Gets all tags from a application.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <returns></returns>
        public UserTag[] Get(int iApplicationID)
        {
            return Get(iApplicationID, false);
        }

        /// <summary>
        /// Gets the store version for a application.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <returns></returns>
        public int GetStoreVersion(int iApplicationID)
        {
            // The version starts at a random value and increases on each change. Callers should
            // compare it for equality, not order, because it can wrap past Int32.MaxValue.
            return m_GetStore(iApplicationID).StoreVersion;
        }

        /// <summary>
        /// Explicitly clears an application from the in-memory cache.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        public void ClearApplication(int iApplicationID)
        {
            if (m_clearApplication(iApplicationID))
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "clear").AddArgument("iApplicationID", iApplicationID));
            }
        }

        /// <summary>
        /// Explicitly clears the entire tagstore from the in-memory cache.
        /// </summary>
        public void Clear(bool bPropagateChanges)
        {
            // When bPropagateChanges is false, only this server is cleared. HasMutated uses that
            // to avoid echoing a mirrored clear.
            using (Threading.TimedLock.Lock(_stores, "Clear"))
            {
                _stores.Clear();
            }
            if (bPropagateChanges)
            {
                // The application ID is omitted here, so receivers read 0 and clear everything.
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "clear"));
            }
        }

        #endregion Public

        #region Private
        
        /// <summary>
        /// Gets the store.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <returns></returns>
        private ApplicationTagStore m_GetStore(int iApplicationID)
        {
            // This first read is unlocked, which Hashtable allows alongside a single writer. The
            // lock and second check make sure only one store is created per application.
            ApplicationTagStore _store = _stores[iApplicationID] as ApplicationTagStore;

            if (_store == null)
            {
                using (Threading.TimedLock.Lock(_stores, "m_GetStore"))
                {
                    _store = _stores[iApplicationID] as ApplicationTagStore;
                    if (_store == null)
                    {
                        _store = new ApplicationTagStore(iApplicationID);
                        _stores[iApplicationID] = _store;
                    }
                }
            }

            return _store;
        }

        /// <summary>
        /// Trigger OnUserTagStoreChanged event.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="operation">The operation.</param>
        private void m_TriggerStoreChangedEvent(UserTag tag, ChangeOperation operation)
        {
            // Each handler is invoked separately, so an exception in one is logged and the
            // remaining handlers still run.
            if (OnUserTagStoreChanged != null)
            {
                foreach (ChangedHandler<UserTag> _onUserTagStoreChanged in OnUserTagStoreChanged.GetInvocationList())
                {
                    try
                    {
                        _onUserTagStoreChanged(tag, operation);
                    }
                    catch (Exception _e)
                    {
                        m_nlog.ErrorException(_e.GetType().ToString(), _e); ;
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by application ID, with ApplicationTagStore values. Writers lock on this table,
        /// and reads are done without the lock.
        /// </summary>
        private readonly Hashtable _stores = new Hashtable();

        #endregion Private



        #region IMirrored Members

        /// <summary>
        /// Invoked when the implementing object has been mutated and its state needs
        /// to be brought up to date (mirrored)
        /// </summary>
        /// <param name="change">The change.</param>
        public void HasMutated(MirroredMutatedArgument change)
        {
            // The type is one of add, remove, clear or removeUser. Any other value is ignored.
            String _strType = change.GetArgument<String>("type");

            // Single tag added
            if (_strType == "add")
            {
                int iTagID = change.GetArgument<int>("iTagID");
                // A non-positive ID is ignored, so no database load happens.
                if (iTagID > 0)
                {
                    // Load the tag
                    UserTagWriter _customTag = new UserTagWriter();
                    // The tag's current state is loaded from the database on this server, so the
                    // cache reflects committed data.
                    _customTag.LoadByID(iTagID);

                    // Add it
                    GetInstance().m_put(_customTag.ToTag());
                }

            }
            // Single tag removed
            else if (_strType == "remove")
            {
                int iTagID = change.GetArgument<int>("iTagID");
                if (iTagID > 0)
                {
                    // Load the tag
                    UserTagWriter _customTag = new UserTagWriter();
                    _customTag.LoadByID(iTagID);

                    // Remove it
                    GetInstance().m_remove(_customTag.ToTag());
                }
            }
            else if (_strType == "clear")
            {
                int iApplicationID = change.GetArgument<int>("iApplicationID");
                
                // A missing application ID reads as 0, which means clear all. This matches Clear,
                // which sends no ID.
                if (iApplicationID > 0)
                    GetInstance().m_clearApplication(iApplicationID);
                else
                    GetInstance().Clear(false);
            }
            else if (_strType == "removeUser")
            {
                int iApplicationID = change.GetArgument<int>("iApplicationID");
                int iUserID = change.GetArgument<int>("iUserID");
                // Only the cache is changed here. No change events fire for mirrored updates.
                GetInstance().m_removeUser(iApplicationID, iUserID);
            }
        }
        public Mirrorer Mirrorer { get; set; }

        public bool EnableMirroring { get; set; }
        #endregion
        #region Nested type: ApplicationTagStore

        /// <summary>
        /// An in-memory cache implementation for a particular application
        /// </summary>
        private class ApplicationTagStore
        {

            #region Member fields
            #region Public Property Store

            private readonly int _iApplicationID;
            private UserTag[] _arrTag;
            private int _storeVersion;
            private readonly object _rwLock = new object();
            #endregion Public Property Store

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ApplicationTagStore"/> class.
            /// </summary>
            /// <param name="iApplicationID">The application ID.</param>
            public ApplicationTagStore(int iApplicationID)
            {
                _iApplicationID = iApplicationID;
                // The random start makes a fresh store's version unlikely to match one a client
                // saw before a clear or restart.
                _storeVersion = new Random().Next(Int32.MinValue, Int32.MaxValue);
            }
            #endregion Constructors

            #region Public Overridden Methods
            /// <summary>
            /// Gets the tags that the specified user belongs to.
            /// </summary>
            /// <param name="iUserID">The user ID.</param>
            /// <returns></returns>
            public UserTag[] Get(int iUserID)
            {
                UserTag[] _tag = All();
                return Array.FindAll(_tag, tag => tag.IsInTag(iUserID));


            }

            /// <summary>
            /// Retrieves all tags that are known to an application.
            /// </summary>
            /// <returns>All cached tags</returns>
            public UserTag[] All()
            {
                // The first check is unlocked. The check inside the lock ensures only one thread
                // loads from the database.
                if (_arrTag == null)
                {
                    DAOFactory.EnsureConnection();

                    using (var _l = Privitix.Threading.TimedLock.Lock(_rwLock, "TagStore.Get(X)"))
                    {
                        if (_arrTag == null)
                        {
                            // Special kinds are included here, so the cache holds every kind.
                            // Public getters filter them as needed.
                            var _lstTags = new List<UserTag>(new UserTagReader().GetByApplication(_iApplicationID, true));
                            _lstTags.Sort((left, right) => left.ID.CompareTo(right.ID));
                            _arrTag = _lstTags.ToArray();
                        }
                    }
                    // The version is bumped whenever a thread saw an unloaded store, so concurrent
                    // first callers may each increment it.
                    System.Threading.Interlocked.Increment(ref _storeVersion);
                }
                return _arrTag;
            }

            /// <summary>
            /// Puts the tag into the store. The argument tag will be looked up and,
            /// if found, replaced by the argument tag.
            /// </summary>
            /// <param name="tag">The tag.</param>
            public void Put(UserTag tag)
            {
                // All-kind tags are never stored. The version is still bumped for them.
                if (tag.Kind != UserTagKind.All)
                {
                    // Force an initial load if this TagStore is empty.
                    UserTag[] _arrTagOld = All();

                    using (var _l = Threading.TimedLock.Lock(_rwLock, "TagStore.Put(X)"))
                    {
                        // The search runs on the current array, re-read under the lock, so a
                        // replacement made between All() and taking the lock is seen.
                        _arrTagOld = _arrTag;
                        int _iTagIndexOld = Array.FindIndex(_arrTagOld, roTag => roTag.ID == tag.ID);

                        if (_iTagIndexOld == -1)
                        {
                            // For a new ID, a copy one element longer is built and re-sorted,
                            // keeping ascending ID order. For example, IDs [3,7] plus 5 gives
                            // [3,5,7].
                            UserTag[] _arrTagNew = new UserTag[_arrTagOld.Length + 1];
                            Array.Copy(_arrTagOld, _arrTagNew, _arrTagOld.Length);
                            _arrTagNew[_arrTagNew.Length - 1] = tag;
                            m_sort(_arrTagNew);
                            _arrTag = _arrTagNew;
                        }
                        else
                        {
                            // An existing ID is replaced in place within the shared array, so
                            // readers holding that array also see the new tag.
                            _arrTagOld[_iTagIndexOld] = tag;
                            _arrTag = _arrTagOld;
                        }
                    }
                }
                System.Threading.Interlocked.Increment(ref _storeVersion);
            }

            /// <summary>
            /// Gets the store version.
            /// </summary>
            public int StoreVersion { get { return _storeVersion; } }

            /// <summary>
            /// Sorts the specified array.
            /// </summary>
            /// <param name="array">The array.</param>
            private static void m_sort(UserTag[] array)
            {
                Array.Sort(array, (left, right) => left.ID.CompareTo(right.ID));
            }

            /// <summary>
            /// Removes the tag with the same ID as the argument tag from the store.
            /// </summary>
            /// <param name="tag">The tag.</param>
            public void Remove(UserTag tag)
            {
                // As in Put, All-kind tags are skipped but the version still changes.
                if (tag.Kind != UserTagKind.All)
                {
                    // Force an initial load if this TagStore is empty.
                    if (_arrTag == null)
                        All();

                    if (_arrTag != null)
                    {
                        using (var _l = Threading.TimedLock.Lock(_rwLock, "TagStore.Remove(X)"))
                        {
                            if (_arrTag != null)
                            {
                                // A filtered copy replaces the array. An ID that is not present
                                // leaves the contents unchanged.
                                _arrTag = Array.FindAll(_arrTag, t => t.ID != tag.ID);
                            }
                        }
                    }
                }
                System.Threading.Interlocked.Increment(ref _storeVersion);
            }

            /// <summary>
            /// Removes the specific user from all tags that they belong to.
            /// </summary>
            /// <param name="iUserID">The ID of the user.</param>
            public void RemoveUser(int iUserID)
            {

                // The tag objects themselves are mutated in place. A UserTag returned earlier to
                // any caller loses the user too.
                using (var _l = Threading.TimedLock.Lock(_rwLock, "TagStore.RemoveUser(X)"))
                {
                    // Don't set this._arrTags to null since some other thread might still use it,
                    // which would cause all kinds of updating problems for UserTag objects.
                    foreach (UserTag userTag in All())
                    {
                        userTag.RemoveUser(iUserID);
                    }
                }
                System.Threading.Interlocked.Increment(ref _storeVersion);
            }

            #endregion  Public Methods
        }
        #endregion
    }
}
