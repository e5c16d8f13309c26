/*
 * RoleManager answers which privileges, roles and per-object grants an application has. It loads
 * lists through PrivilegeManager and RoleTagReader on first use and keeps them in fields for the
 * life of the instance. Every access check joins a role's own privileges and access restrictions
 * with those of the role named "_Master". Save and Diff pass a FeatureCollection through m_Update,
 * which either writes changes through RoleTagWriter or only reports them as "Enable:"/"Disable:"
 * strings. When the writer holds a master role, the same features cascade into each non-master
 * role from GetRolesExcludingUsers.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.Configuration;

namespace Privitix.Directory.Security
{
	public class RoleManager
	{
		/// <summary>
		/// Lazily filled caches: null means not loaded yet, and no member of this class sets them
		/// back to null, so later writes are not seen by this instance.
		/// </summary>
		private List<string> m_lstCategories = null;
		private List<Privilege> m_lstPrivileges = null;
		/// <summary>
		/// Object lists keyed by privilege name; if a load throws before its list is stored, no
		/// entry is made and the next call tries again.
		/// </summary>
		private Dictionary<string, List<IBORepresentation>> m_dctObjects = null;
		private List<RoleTag> m_lstRoles = null;
		private List<RoleTag> m_lstRolesExcludingUsers = null;

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public RoleManager(int iApplicationID, string strApplicationType)
		{
			ApplicationID = iApplicationID;
			ApplicationType = strApplicationType;
		}

		protected int ApplicationID { get; set; }
		protected string ApplicationType { get; set; }

		/// <summary>
		/// Each plugin object's name removes one matching category, so plugin privileges stay out
		/// of the category list.
		/// </summary>
		public List<string> GetCategories()
		{
			if (m_lstCategories == null)
			{
				PrivilegeManager pm = new PrivilegeManager();
				m_lstCategories = new List<string>(pm.GetCategories(ApplicationType));

				foreach (IBORepresentation ipr in GetPlugins())
				{
					m_lstCategories.Remove(ipr.Name);
				}

				// Uses the default string comparer, not the case-insensitive comparison used for
				// privileges.
				m_lstCategories.Sort();
			}

			return m_lstCategories;
		}

		public List<Privilege> GetPrivileges()
		{
			if (m_lstPrivileges == null)
			{
				PrivilegeManager pm = new PrivilegeManager();
				m_lstPrivileges = new List<Privilege>(pm.GetManagablePrivileges(ApplicationType));
				m_lstPrivileges.Sort(delegate(Privilege a, Privilege b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });
			}

			return m_lstPrivileges;
		}

		public List<Privilege> GetPrivilegesByCategory(string strCategory)
		{
			return GetPrivileges().FindAll(p => p.Category == strCategory);
		}

		/// <summary>
		/// Like the other Find lookups, returns null when nothing matches.
		/// </summary>
		public Privilege GetPrivilegeByID(int iID)
		{
			return GetPrivileges().Find(p => p.ID == iID);
		}

		public Privilege GetPrivilegeByName(string strName)
		{
			// Name match is exact and case-sensitive, although the list is sorted ignoring case.
			return GetPrivileges().Find(p => p.Name == strName);
		}

		/// <summary>
		/// Only privileges with instance-level access load objects; any other privilege gets a new
		/// empty list unless an entry already exists under its name. The returned list is the
		/// cached instance, so changes to it change the cache.
		/// </summary>
		public List<IBORepresentation> GetObjects(Privilege priv)
		{
			if (priv.SupportInstanceLevelAccess)
			{
				if (m_dctObjects == null)
				{
					m_dctObjects = new Dictionary<string, List<IBORepresentation>>();
				}

				if (!m_dctObjects.ContainsKey(priv.Name))
				{
					try
					{
						m_dctObjects[priv.Name] = new List<IBORepresentation>(priv.GetBORepresentationReader().GetByApplication(ApplicationID));

						// Only the first element is tested; when it implements IComparable, the
						// whole list is compared through that interface.
						if (m_dctObjects[priv.Name].Count > 0 && m_dctObjects[priv.Name][0] is IComparable<IBORepresentation>)
						{
							m_dctObjects[priv.Name].Sort(delegate(IBORepresentation a, IBORepresentation b) { return ((IComparable<IBORepresentation>)a).CompareTo(b); });
						}
						else
						{
							m_dctObjects[priv.Name].Sort(delegate(IBORepresentation a, IBORepresentation b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });
						}
					}
					catch (Exception ex)
					{
						// The error is logged and swallowed, so the caller gets an empty list
						// rather than an exception.
						m_nlog.ErrorException(string.Format( "Unable to load objects for privilege '{0}'", priv.Name ), ex);
					}
				}
			}

			return m_dctObjects != null && m_dctObjects.ContainsKey(priv.Name) ? m_dctObjects[priv.Name] : new List<IBORepresentation>();
		}

		/// <summary>
		/// Lazy iterator that yields objects the role can use. For an Allow privilege an object
		/// must be listed as a restriction, and for Deny it must not be. For example, with a Deny
		/// privilege where the role lists object 5, the check gives true, which is not false, so
		/// object 5 is skipped. The master role must agree unless objects are application-local.
		/// </summary>
		public IEnumerable<IBORepresentation> GetRoleObjects(RoleTag role, Privilege priv)
		{
			if (IsPrivilegeEnabledInRole(role, priv))
			{
				bool bKindAllow = priv.Kind == PrivilegeKind.Allow;
				RoleTag rtMaster = GetMasterRole();

				foreach (IBORepresentation obj in GetObjects(priv))
				{
					if (role.ContainsAccessRestriction(priv.Name, obj.ID) == bKindAllow &&
						(priv.ApplicationLocalObjects || rtMaster.ContainsAccessRestriction(priv.Name, obj.ID) == bKindAllow))
					{
						yield return obj;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Same test as GetRoleObjects, but it checks only the role's own privilege list and
		/// ignores the master role.
		/// </summary>
		private IEnumerable<IBORepresentation> m_getRoleObjects(RoleTag role, Privilege priv)
		{
			if (role.Privileges.Contains(priv))
			{
				bool bKindAllow = priv.Kind == PrivilegeKind.Allow;

				foreach (IBORepresentation obj in GetObjects(priv))
				{
					if (role.ContainsAccessRestriction(priv.Name, obj.ID) == bKindAllow)
						yield return obj;
				}
			}
			yield break;
		}

		public IBORepresentation GetObjectByID(int iID, Privilege priv)
		{
			return GetObjects(priv).Find(bor => bor.ID == iID);
		}

		/// <summary>
		/// Plugins are the objects attached to the privilege named "_UsePlugin".
		/// </summary>
		public List<IBORepresentation> GetPlugins()
		{
			Privilege privPlugin = GetPrivilegeByName("_UsePlugin");
			return GetObjects(privPlugin);
		}

		public IBORepresentation GetPluginByID(int iID)
		{
			Privilege privPlugin = GetPrivilegeByName("_UsePlugin");
			return GetObjectByID(iID, privPlugin);
		}

		public List<RoleTag> GetRoles()
		{
			if (m_lstRoles == null)
			{
				PrivilegeManager pm = new PrivilegeManager();
				m_lstRoles = new List<RoleTag>(pm.GetRoles(ApplicationID));
			}

			return m_lstRoles;
		}

		/// <summary>
		/// Not cached; each call queries PrivilegeManager again.
		/// </summary>
		public IEnumerable<RoleTag> GetRolesByUser(int iUserID)
		{
			PrivilegeManager pm = new PrivilegeManager();
			return new List<RoleTag>(pm.GetRoles(ApplicationID, iUserID));
		}

		public RoleTag GetRoleByID(int iID)
		{
			return GetRoles().Find(rt => rt.ID == iID);
		}

		public bool IsPrivilegeEnabledInRole(RoleTag role, Privilege priv)
		{
			return role.Privileges.Contains(priv) && GetMasterRole().Privileges.Contains(priv);
		}

		/// <summary>
		/// Checks only the role's restriction, not whether the privilege is enabled for the role or
		/// the master.
		/// </summary>
		public bool RoleObjectAccessEnabled(RoleTag role, Privilege priv, int iObjectID)
		{
			bool bKindAllow = priv.Kind == PrivilegeKind.Allow;
			return role.ContainsAccessRestriction(priv.Name, iObjectID) == bKindAllow;
		}

		public bool RoleHasAccess(RoleTag role, Privilege priv, int iObjectID)
		{
			bool bKindAllow = priv.Kind == PrivilegeKind.Allow;
			bool bLocalObj = priv.ApplicationLocalObjects;

			return IsPrivilegeEnabledInRole(role, priv) &&
				role.ContainsAccessRestriction(priv.Name, iObjectID) == bKindAllow &&
				(bLocalObj || GetMasterRole().ContainsAccessRestriction(priv.Name, iObjectID) == bKindAllow);
		}

		public IEnumerable<RoleTag> GetRolesWithPrivilege(Privilege priv)
		{
			IEnumerable<RoleTag> roles = m_filterByKind(GetRoles(), RoleTagKind.Normal);
			return m_filterByPrivilege(roles, priv);
		}

		public IEnumerable<RoleTag> GetRolesByUserWithPrivilege(int iUserID, Privilege priv)
		{
			// The user's roles are copied into a list before filtering, so only Normal roles
			// holding the privilege remain.
			IEnumerable<RoleTag> roles = m_filterByKind(new List<RoleTag>(GetRolesByUser(iUserID)), RoleTagKind.Normal);
			return m_filterByPrivilege(roles, priv);
		}

		public IEnumerable<RoleTag> GetRolesWithAccess(Privilege priv, int iObjectID)
		{
			return m_filterByAccess(GetRolesWithPrivilege(priv), priv, iObjectID);
		}

		public RoleTag GetRoleByName(string strName)
		{
			return GetRoles().Find(rt => rt.Name == strName);
		}

		/// <summary>
		/// The master role is looked up by name in the cached role list.
		/// </summary>
		public RoleTag GetMasterRole()
		{
			return GetRoleByName("_Master");
		}

		public List<RoleTag> GetRolesExcludingUsers()
		{
			if (m_lstRolesExcludingUsers == null)
			{
				RoleTagReader rtr = new RoleTagReader();
				m_lstRolesExcludingUsers = new List<RoleTag>(rtr.GetByApplicationExcludingUsers(ApplicationID));
			}

			return m_lstRolesExcludingUsers;
		}

		/// <summary>
		/// Loads the "_Master" writer, so this overload always cascades to the other roles.
		/// </summary>
		public void Save(FeatureCollection features)
		{
			RoleTagWriter rtw = new RoleTagWriter();
			rtw.LoadByName("_Master", ApplicationID);

			Save(features, rtw);
		}

		public void Save(FeatureCollection features, RoleTagWriter rtw)
		{
			// This tag of the writer's role becomes the parent that m_Update compares each child
			// role against.
			RoleTag rt = (RoleTag)rtw.ToTag();

			m_Update(rtw, null, features, true);

			if (rtw.Kind == RoleTagKind.Master)
			{
				foreach (RoleTag rtRole in GetRolesExcludingUsers())
				{
					if (rtRole.Kind != RoleTagKind.Master)
					{
						RoleTagWriter rtwRole = new RoleTagWriter();
						rtwRole.LoadByID(rtRole.ID);
						m_Update(rtwRole, rt, features, true);
					}
				}
			}
		}

		/// <summary>
		/// Same walk as Save with bSave false: nothing is written and the would-be changes come
		/// back as strings.
		/// </summary>
		public List<string> Diff(FeatureCollection features)
		{
			RoleTagWriter rtw = new RoleTagWriter();
			rtw.LoadByName("_Master", ApplicationID);

			return Diff(features, rtw);
		}

		public List<string> Diff(FeatureCollection features, RoleTagWriter rtw)
		{
			RoleTag rt = (RoleTag)rtw.ToTag();
			List<string> lst = new List<string>();

			lst.AddRange(m_Update(rtw, null, features, false));

			if (rtw.Kind == RoleTagKind.Master)
			{
				foreach (RoleTag rtRole in GetRolesExcludingUsers())
				{
					if (rtRole.Kind != RoleTagKind.Master)
					{
						RoleTagWriter rtwRole = new RoleTagWriter();
						rtwRole.LoadByID(rtRole.ID);
						lst.AddRange(m_Update(rtwRole, rt, features, false));
					}
				}
			}

			return lst;
		}

		/// <summary>
		/// Adds the privilege when access is enabled on a role that lacks it. The object flag
		/// changes only when it differs from bEnabled. Update is called in every case.
		/// </summary>
		public void RoleSetObjectAccess(int iRoleID, Privilege priv, IBORepresentation obj, bool bEnabled)
		{
			RoleTagWriter rtw = new RoleTagWriter();
			rtw.LoadByID(iRoleID);

			RoleTag rt = (RoleTag)rtw.ToTag();

			bool bEnableAccess = rtw.Contains(priv);
			if (bEnabled && !bEnableAccess)
			{
				rtw.AddPrivilege(priv);
				bEnableAccess = true;
			}

			if (bEnableAccess)
			{
				if (rt.GetObjectAccess(priv, obj.ID) != bEnabled)
				{
					rtw.SetObjectAccess(priv, obj, bEnabled);

					if (!bEnabled)
					{
						// Counted on the tag read before the change; with one visible object left,
						// as when object 3 is the only one and is now disabled, the whole
						// privilege is dropped.
						int instanceCount = new List<IBORepresentation>(m_getRoleObjects(rt,priv)).Count;
						
						if (instanceCount == 1)
						{
							rtw.RemovePrivilege(priv);
						}
					}
				}
			}

			rtw.Update();
		}

		private static IEnumerable<RoleTag> m_filterByKind(IEnumerable<RoleTag> roles, RoleTagKind kind)
		{
			foreach (RoleTag r in roles)
			{
				if (kind == r.Kind)
					yield return r;
			}
			yield break;
		}

		/// <summary>
		/// If a master exists without the privilege, nothing is yielded; with no master, only each
		/// role's own list is checked.
		/// </summary>
		private IEnumerable<RoleTag> m_filterByPrivilege(IEnumerable<RoleTag> roles, Privilege priv)
		{
			RoleTag rtMaster = GetMasterRole();

			if (rtMaster != null && !rtMaster.Privileges.Contains(priv))
				yield break;

			foreach (RoleTag r in roles)
			{
				if (r.Privileges.Contains(priv))
					yield return r;
			}
			yield break;
		}

		private IEnumerable<RoleTag> m_filterByAccess(IEnumerable<RoleTag> roles, Privilege priv, int iObjectID)
		{
			// Holds true for Deny privileges. A role is dropped when its restriction's presence
			// equals this value: for Allow, when the object is not listed; for Deny, when it is.
			bool bKindAllow = priv.Kind == PrivilegeKind.Deny;
			RoleTag rtMaster = GetMasterRole();

			// Nothing is yielded when the master itself lacks access, unless the objects are
			// application-local.
			if (rtMaster != null && !priv.ApplicationLocalObjects && rtMaster.ContainsAccessRestriction(priv.Name, iObjectID) == bKindAllow)
				yield break;

			foreach (RoleTag r in roles)
			{
				if (r.ContainsAccessRestriction(priv.Name, iObjectID) == bKindAllow)
					continue;

				yield return r;
			}
			yield break;
		}

		/// <summary>
		/// When cascading (rtParent set), a privilege is added only if the parent lacks it, no
		/// other non-master role holds it, and the privilege's Tags list this role's name. Null
		/// Tags count as an empty list. Removals happen only without cascading.
		/// </summary>
		private List<string> m_Update(RoleTagWriter rtw, RoleTag rtParent, FeatureCollection features, bool bSave)
		{
			RoleTag rt = (RoleTag)rtw.ToTag();
			bool bCascade = rtParent != null;
			List<string> lst = new List<string>();

			foreach (Feature f in features)
			{
				bool bPrivilegeChanged = false;

				if (f.Checked.HasValue && f.Privilege.Managable)
				{
					string[] apriv = f.Privilege.Tags ?? new string[0];

					if (f.Checked.Value &&
						!rtw.Contains(f.Privilege) &&
						(!bCascade || !rtParent.Privileges.Contains(f.Privilege) &&
						!m_HasPrivilegeConfig(rt, bCascade, f) && Array.Exists(apriv, roleName => roleName == rtw.Name)))
					{
						if (bSave)
						{
							rtw.AddPrivilege(f.Privilege);
						}
						lst.Add("Enable: " + rtw.Name + "." + f.Privilege.Name);
						bPrivilegeChanged = true;
					}
					else if (!f.Checked.Value && rtw.Contains(f.Privilege) && !bCascade)
					{
						if (bSave)
						{
							rtw.RemovePrivilege(f.Privilege);
						}
						lst.Add("Disable: " + rtw.Name + "." + f.Privilege.Name);
					}
				}

				// bPrivilegeChanged lets Diff report object changes for a privilege it only would
				// have added, since rtw.Contains stays false when bSave is false.
				if (rtw.Contains(f.Privilege) ||
					bPrivilegeChanged)
				{
					foreach (FeatureObject fo in f.Objects)
					{
						// Cascaded object grants also need the parent to lack access, no other
						// non-master role to restrict the object, and the role's AutoAllowNewItems
						// set.
						if (fo.Checked &&
							!rt.GetObjectAccess(f.Privilege, fo.ID) &&
							(!bCascade || !rtParent.GetObjectAccess(f.Privilege, fo.ID) &&
							!m_HasObjectConfig(rt, bCascade, f, fo) && rtw.AutoAllowNewItems))
						{
							if (bSave)
							{
								rtw.SetObjectAccess(f.Privilege, fo.Object, true);
							}
							lst.Add("Enable: " + rtw.Name + "." + f.Privilege.Name + "." + fo.Name);
						}
						else if (!fo.Checked && rt.GetObjectAccess(f.Privilege, fo.ID) && !bCascade)
						{
							if (bSave)
							{
								rtw.SetObjectAccess(f.Privilege, fo.Object, false);
							}
							lst.Add("Disable: " + rtw.Name + "." + f.Privilege.Name + "." + fo.Name);
						}
					}
				}
			}

			// All changes for one role are persisted by a single Update after every feature is
			// processed.
			if (bSave)
			{
				rtw.Update();
			}

			return lst;
		}

		/// <summary>
		/// Returns true when any other non-master role in the cached list already holds the
		/// privilege; always false when not cascading.
		/// </summary>
		private bool m_HasPrivilegeConfig(RoleTag rtCurrent, bool bCascade, Feature f)
		{
			bool bHasPrivilegeConfig = false;

			if (bCascade)
			{
				foreach (RoleTag rt in GetRoles())
				{
					if (rt.Kind != RoleTagKind.Master && rt.ID != rtCurrent.ID && rt.Privileges.Contains(f.Privilege))
					{
						bHasPrivilegeConfig = true;
						break;
					}
				}
			}

			return bHasPrivilegeConfig;
		}

		/// <summary>
		/// Same scan as m_HasPrivilegeConfig, but it looks for an access restriction on this
		/// feature object.
		/// </summary>
		private bool m_HasObjectConfig(RoleTag rtCurrent, bool bCascade, Feature f, FeatureObject fo)
		{
			bool bHasObjectConfig = false;

			if (bCascade)
			{
				foreach (RoleTag rt in GetRoles())
				{
					if (rt.Kind != RoleTagKind.Master && rt.ID != rtCurrent.ID && rt.ContainsAccessRestriction(f.Privilege.Name, fo.ID))
					{
						bHasObjectConfig = true;
						break;
					}
				}
			}

			return bHasObjectConfig;
		}
	}

}
