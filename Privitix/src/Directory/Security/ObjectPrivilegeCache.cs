using System;
using System.Collections.Generic;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// An object that allows caching of object privileges (the CheckApplicationPrivilege method is slow) and 
    /// utility methods for performing operations using privileges on object.
    /// </summary>
    public class ObjectPrivilegeCache
    {
        private Session m_session;
        private string m_strPrivName;
        /// <summary>
        /// Created on first use, so a cache that is never queried allocates no dictionary.
        /// </summary>
        Dictionary<int, bool> m_cache;

        /// <summary>
        /// Configures an a cache of object-level permission, associated with the session.
        /// </summary>
        public ObjectPrivilegeCache(Session session, string strPrivilegeName)
        {
            if (session == null)
            {
                // The text passed here is used as the parameter name of the ArgumentNullException,
                // not as its message.
                throw new ArgumentNullException("Session cannot be null.");
            }

            if (string.IsNullOrEmpty(strPrivilegeName))
            {
                throw new ArgumentException("Privilege name cannot be null or empty.");
            }

            this.m_session = session;
            this.m_strPrivName = strPrivilegeName;
        }

        /// <summary>
        /// Check object privilege to an object by its map ID, based on the configuration of the
        /// current session. This method adds additional cache to improve performance for repeated
        /// tests on the same object (the CheckApplicationPrivilege method is slow).
        /// </summary>
        /// <param name="iPrivilegeObjectID">The database id of the privilege scoped object</param>
        /// <returns>Return <c>true</c> if the privilege check succeeds and <c>false</c> otherwise.</returns>
        public bool CheckObjectLevelAccess(int iPrivilegeObjectID)
        {
            bool bAllow;

            // Both allowed and denied results are cached, so a change to the session's privileges
            // is not seen by this instance after the first check for an ID.
            if (this.m_cache == null || !this.m_cache.TryGetValue(iPrivilegeObjectID, out bAllow))
            {
                bAllow = this.m_session.CheckApplicationPrivilege(this.m_strPrivName, iPrivilegeObjectID);

                if(this.m_cache == null)
                {
                    this.m_cache = new Dictionary<int,bool>();
                }
                
                // The indexer overwrites rather than adds, so storing an ID again cannot throw.
                this.m_cache[iPrivilegeObjectID] = bAllow;
            }

            return bAllow;
        }

        /// <summary>
        /// A delegate that is used by ObjectPrivilegeCache utility functions to resolve
        /// a item to its associated manageable object ID that's used to manage privilege
        /// in the database.
        /// </summary>
        public delegate int IDResolver<T>(T item);

        /// <summary>
        /// A utility method to enumerate items. Items that do not pass the privilege check (per item database
        /// manageable object ID, resolved via <c>privilegeObjectIDResolver</c>) is not returned.
        /// </summary>
        public IEnumerable<T> FilterByObjectLevelAccess<T>(IEnumerable<T> items, IDResolver<T> privilegeObjectIDResolver)
        {
            // Runs lazily; each enumeration resolves every item again, but repeated IDs hit the
            // cache, so the slow check runs at most once per distinct ID.
            foreach (T item in items)
            {
                int iPrivilegeObjectID = privilegeObjectIDResolver(item);

                if (this.CheckObjectLevelAccess(iPrivilegeObjectID))
                {
                    yield return item;
                }
            }
        }
    }
}
