using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Represents a role of users in an application, and what privileges they've got.
    /// Links used are: 
    /// Tag/RoleTag
    /// RoleTag/Privilege
    /// </summary>
    public class RoleTag : UserTag, IBORepresentation
    {
        /// <summary>
        /// Kept in the order given; the lookup dictionary below holds indexes into this list, so it
        /// must never be reordered or trimmed.
        /// </summary>
        private List<Privilege> m_Privileges;
        public RoleTag(int iID, string strName, string strDescription, bool bAutoAllowNewItems,
                       int iApplicationID, RoleTagKind kind, bool bHidden, IEnumerable<int> listUsers,
                       IEnumerable<Privilege> listPrivileges, IEnumerable<AccessRestrictionBag> enRestrictedObjects)
            : base(iID, strName, strDescription, iApplicationID, UserTagKind.Normal, listUsers)
        {
            m_bAutoAllowNewItems = bAutoAllowNewItems;
            m_Kind = kind;
            m_Hidden = bHidden;
            m_Privileges = listPrivileges == null ? new List<Privilege>() : new List<Privilege>(listPrivileges);
            m_privilegeLookupDictionary = new Dictionary<string, int>();
            for (int i = 0; i < m_Privileges.Count; i++)
            {
                // With duplicate names the later index wins, so FindPrivilege returns the last
                // privilege of that name.
                m_privilegeLookupDictionary[m_Privileges[i].Name] = i;
            }
            // A null argument gives an empty list, so an absent set of restrictions means no
            // object is restricted.
            m_Objects = enRestrictedObjects == null ? new List<AccessRestrictionBag>() : new List<AccessRestrictionBag>(enRestrictedObjects);
        }

        public ReadOnlyCollection<Privilege> Privileges
        {
            get { return m_Privileges.AsReadOnly(); }
        }

        public Privilege FindPrivilege(string privilegeName)
        {
            int index;
            // Null privilegeName throws here, since Dictionary rejects null keys.
            if (m_privilegeLookupDictionary.TryGetValue(privilegeName, out index))
                return m_Privileges[index];
            // An unknown name gives Privilege.Empty rather than null, so callers need no null
            // check.
            return Privilege.Empty;
        }

        /// <summary>
        /// use for verification purposes
        /// </summary>
        /// <param name="privilegeName"></param>
        /// <returns></returns>
        public bool ContainsPrivilegeName(string privilegeName)
        {
            return m_privilegeLookupDictionary.ContainsKey(privilegeName);
        }

        private Dictionary<string, int> m_privilegeLookupDictionary = null;

        private RoleTagKind m_Kind;
        public RoleTagKind Kind { get { return m_Kind; } }

        private bool m_Hidden;
        /// <summary>
        /// Get the IsHidden property
        /// </summary>
        public bool IsHidden { get { return m_Hidden; } }

        private bool m_bAutoAllowNewItems;
        /// <summary>
        /// Gets a value indicating whether the role should automatically allow access to new items
        /// </summary>
        public bool AutoAllowNewItems { get { return m_bAutoAllowNewItems; } }

        private List<AccessRestrictionBag> m_Objects;
        /// <summary>
        /// Holds the ids of the objects having restricted access for each privilege
        /// </summary>
        public ReadOnlyCollection<AccessRestrictionBag> ObjectsWithRestrictedAccess { get { return m_Objects.AsReadOnly(); } }

        /// <summary>
        /// Returns the current access for the current role to the supplied object
        /// </summary>
        /// <param name="priv"></param>
        /// <param name="iObjID"></param>
        /// <returns></returns>
        public bool GetObjectAccess(Privilege priv, int iObjID)
        {
            // A restriction entry inverts the privilege: for an Allow privilege a listed object is
            // allowed, for any other kind a listed object is denied and every unlisted one
            // allowed.
            bool bAllow = priv.Kind == PrivilegeKind.Allow;
            return ContainsAccessRestriction(priv.Name, iObjID) == bAllow;
        }

        public bool ContainsAccessRestriction(string strPrivilegeName, int iObjID)
        {
            bool bAccess = false;
            // Linear scan over all restrictions, costing O(n) per call; names are compared
            // ordinally and case-sensitively.
            for (int i = 0; i < m_Objects.Count; ++i)
            {
                if (m_Objects[i].PrivilegeName == strPrivilegeName && m_Objects[i].ObjID == iObjID)
                {
                    bAccess = true;
                    break;
                }
            }
            return bAccess;
        }

        #region IBORepresentation

        /// <summary>
        /// <see cref="IBORepresentation.RepresentingBOType"/>
        /// </summary>
        public override System.Type RepresentingBOType
        {
            get { return typeof(RoleTagWriter); }
        }

        #endregion
    }
}
