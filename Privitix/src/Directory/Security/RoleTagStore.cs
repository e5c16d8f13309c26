/*
 * Caches each application's RoleTag array in one process-wide instance, loading the roles on first
 * read and keeping a version number that changes on each load or put. Put, Remove and Clear change
 * the local cache first and then send a small description of the change through the Mirrorer.
 * HasMutated applies such descriptions from mirrors through the private put and remove, so
 * received changes are not sent back out. The outer Hashtable and each ApplicationTagStore take
 * their own TimedLock for writes, while reads check without a lock and recheck under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.Threading;
using Privitix.DAO;
using NLog;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// This class is NOT thread-safe, but works regardless of calling thread.
    /// <para>Usage of the instance returned by GetInstance() is the preferred usage</para>
    /// </summary>
    public class RoleTagStore : IMirrored
    {
        /// <summary>
        /// The constructor is private, so this instance, built when the type is first used, is the
        /// only one.
        /// </summary>
        private static readonly RoleTagStore _instance = new RoleTagStore();

        public static RoleTagStore GetInstance() { return _instance; }

        #region Implementation of IMirrored

        public Mirrorer Mirrorer { get; set; }

        public bool EnableMirroring { get; set; }

        #endregion

        #region data members

        /// <summary>
        /// Keys are application IDs boxed as int; values are ApplicationTagStore objects, created
        /// on demand by _GetStore.
        /// </summary>
        private readonly Hashtable _stores = new Hashtable();

        private RoleTagStore()
        {
            Mirrorer = new RPCMirrorer(this);
            EnableMirroring = true;
        }
        #endregion

        /// <summary>
        /// This method changes the store and propagates the changes to mirrored RoleTagStores.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="bIsNew">A value indicating whether the tag is a new one.</param>
        public void Put(RoleTag tag, bool bIsNew)
        {
            // The message carries only the application and tag IDs, so each receiver reloads the
            // tag by ID rather than getting the object itself.
            put(tag);

            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "add").AddArgument("iApplicationID", tag.ApplicationID).AddArgument("iTagID", tag.ID));
        }

        private void put(RoleTag tag)
        {
            ApplicationTagStore store = _GetStore(tag.ApplicationID);
            store.Put(tag);
        }

        public void Remove(RoleTag tag)
        {
            // The whole application store is dropped, not only this tag, so the next read reloads
            // all roles of that application from PrivilegeManager.
            @remove(tag.ApplicationID);
            Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "remove").AddArgument("iApplicationID", tag.ApplicationID));
        }

        private void @remove(int iApplicationID)
        {
            using (TimedLock tempLock = TimedLock.Lock(_stores, "remove"))
            {
                _stores.Remove(iApplicationID);
            }
        }

        public RoleTag[] Get(int iApplicationID)
        {
            ApplicationTagStore store = _GetStore(iApplicationID);
            return store.All();
        }

        public RoleTag[] Get(int iUserID, int iApplicationID)
        {
            ApplicationTagStore store = _GetStore(iApplicationID);
            return store.Get(iUserID);
        }

        /// <summary>
        /// Calling this creates an empty store if none exists, without loading roles. Example: a
        /// store created with version 42 reports 43 after its first load and 44 after one Put.
        /// </summary>
        public int GetStoreVersion(int iApplicationID)
        {
            ApplicationTagStore store = _GetStore(iApplicationID);
            return store.StoreVersion;
        }

        /// <summary>
        /// This method clears the underlying store
        /// </summary>
        /// <param name="bPropagateChanges">A value indicating whether the change should be propagated to all mirrors</param>
        public void Clear(bool bPropagateChanges)
        {
            using (TimedLock tempLock = TimedLock.Lock(_stores, "Clear")) { _stores.Clear(); }
            // HasMutated passes false here, so a clear received from a mirror is not sent back to
            // the mirrors.
            if (bPropagateChanges)
            {
                Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("type", "clear"));
            }
        }

        /// <summary>
        /// Double-checked creation: the first lookup takes no lock, and the recheck under the lock
        /// makes sure two racing callers share one store for the same ID.
        /// </summary>
        private ApplicationTagStore _GetStore(int iApplicationID)
        {
            ApplicationTagStore store = _stores[iApplicationID] as ApplicationTagStore;
            if (store == null)
            {
                using (TimedLock tempLock = TimedLock.Lock(_stores, "_GetStore"))
                {
                    store = _stores[iApplicationID] as ApplicationTagStore;
                    if (store == null)
                    {
                        store = new ApplicationTagStore(iApplicationID);
                        _stores[iApplicationID] = store;
                    }
                }
            }
            return store;
        }

        #region class ApplicationTagStore

        private class ApplicationTagStore
        {
            private int _storeVersion;

            private int _iApplicationID;
            private RoleTag[] _arrRoles;
            private readonly object _lock = new object();

            public ApplicationTagStore(int iApplicationID)
            {
                _iApplicationID = iApplicationID;
                // Starting from a random value makes it unlikely that a version seen before a
                // Remove or Clear equals the version of the store created afterwards.
                _storeVersion = new Random().Next(int.MinValue, int.MaxValue);
            }

            /// <summary>
            /// Filters the loaded roles by IsInTag; a user in no role gets an empty array.
            /// </summary>
            public RoleTag[] Get(int iUserID)
            {
                RoleTag[] tags = All();
                return Array.FindAll(tags,
                                     delegate(RoleTag role)
                                         {
                                             return role.IsInTag(iUserID);
                                         });
            }

            public RoleTag[] All()
            {
                if (_arrRoles == null)
                {
                    // The connection is ensured before the lock is taken, so that call is not made
                    // while holding the lock.
                    DAOFactory.EnsureConnection();
                    using (TimedLock tempLock = TimedLock.Lock(_lock, "RoleTagStore.Get(X)"))
                    {
                        if (_arrRoles == null)
                        {
                            // Loading counts as a change, so the version rises once after the
                            // first successful load.
                            _arrRoles = new List<RoleTag>(new PrivilegeManager().GetRoles(_iApplicationID)).ToArray();
                            ++_storeVersion;
                        }
                    }
                }
                return _arrRoles;
            }

            public void Put(RoleTag tag)
            {
                // Forces the initial load, so _arrRoles is not null when it is read under the lock
                // below.
                RoleTag[] tags = All();

                using (TimedLock tempLock = TimedLock.Lock(_lock, "RoleTagStore.Put(X)"))
                {
                    // Re-read under the lock, so a Put made between All() and the lock is kept.
                    tags = _arrRoles;
                    int iPos = Array.FindIndex(tags,
                                               delegate(RoleTag role)
                                                   {
                                                       return role.ID == tag.ID;
                                                   });
                    // A new ID is appended by copying into an array one longer, so arrays already
                    // handed out by All keep their old content; an existing ID is replaced in
                    // place, which callers holding that array will see.
                    if (iPos == -1)
                    {
                        RoleTag[] arrNewRoles = new RoleTag[tags.Length + 1];
                        Array.Copy(tags, arrNewRoles, tags.Length);
                        arrNewRoles[arrNewRoles.Length - 1] = tag;
                        _arrRoles = arrNewRoles;
                    }
                    else
                    {
                        tags[iPos] = tag;
                        _arrRoles = tags;
                    }
                    ++_storeVersion;
                }
            }

            public int StoreVersion
            {
                get { return _storeVersion; }
            }
        }
        #endregion

        #region IMirrored Member

        /// <summary>
        /// This method is called when an instance has mutated, usually through a call on another machine.
        /// </summary>
        /// <param name="change"></param>
        public void HasMutated(MirroredMutatedArgument change)
        {
            string type = change.GetArgument<string>("type");
            if (type == "add")
            {
                int tagID = change.GetArgument<int>("iTagID");
                int applicationID = change.GetArgument<int>("iApplicationID");
                // Messages with a zero or negative ID are ignored.
                if (tagID > 0 && applicationID > 0)
                {
                    RoleTagWriter tag = new RoleTagWriter();
                    tag.LoadByID(tagID);
                    // The private put is used so the tag loaded from a mirror's message is not
                    // propagated again.
                    RoleTagStore.GetInstance().put((RoleTag)tag.ToTag());
                }

            }
            else if (type == "remove")
            {
                int applicationID = change.GetArgument<int>("iApplicationID");
                if (applicationID > 0)
                {
                    // The private remove drops the store locally without sending a new message.
                    RoleTagStore.GetInstance().@remove(applicationID);
                }
            }
            else if (type == "clear")
                RoleTagStore.GetInstance().Clear(false);
        }

        #endregion
    }
}
