/*
 * Reads role tags, with their privileges, object restrictions and member users, from the tag
 * tables, and works out which tag and user IDs a session may read. Each public method writes its
 * SQL into m_strSQL, which GetSqlCommand returns, and then walks the rows from Execute. Most of
 * these methods are iterators, so nothing runs until the caller enumerates. The role-loading
 * methods share ExecuteRoleTagReader, which folds rows sorted by tag_id into one RoleTag per tag.
 * They usually pass it a tag-to-users map from m_GetUsers, which saves and restores m_strSQL
 * around its own query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Privitix.DAO;

namespace Privitix.Directory.Security.DAO
{
	/// <summary>
	/// An instance holds one pending query in m_strSQL, which is read when enumeration starts.
	/// Enumerate the result of one call before calling another query method on the same instance,
	/// or the later SQL replaces the earlier one.
	/// </summary>
	public class RoleTagReaderDAOSQL
		: DAOReaderBase
	{
        /// <summary>
        /// SQL text for the next Execute. Each query method sets it, m_GetUsers temporarily swaps
        /// it, and GetSqlCommand hands it back.
        /// </summary>
        private string m_strSQL;

		/// <summary>
		/// Returns the application's role tags that iUserID belongs to. The inner join on tag_users
		/// only filters which tags appear. Member lists come from m_GetUsers, so each role lists
		/// all of its users, not just iUserID.
		/// </summary>
		public IEnumerable<RoleTag> GetRoles(int iApplicationID, int iUserID)
		{
            m_strSQL = "SELECT t.*, p.*, po.obj_id, po.obj_bo_type " +
                "FROM tag t " +
                "JOIN tag_users tu " +
                "ON t.tag_id = tu.tag_id " +
                "LEFT JOIN tag_privileges tp " +
                "ON t.tag_id = tp.tag_id " +
                "LEFT JOIN privilege p " +
                "ON tp.privilege_id = p.privilege_id " +
                "LEFT JOIN tag_privileges_obj po " +
                "ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND tu.user_id = " + iUserID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "ORDER BY t.tag_id, po.obj_id, tp.privilege_id";
			// Arguments are evaluated first, so m_GetUsers runs to completion and restores
			// m_strSQL before the lazy reader later executes the role query above.
			return this.ExecuteRoleTagReader(this.m_GetUsers(iApplicationID));
		}

        /// <summary>
        /// Same as the overload above without the membership filter, so every role tag of the
        /// application is returned.
        /// </summary>
        public IEnumerable<RoleTag> GetRoles(int iApplicationID)
        {
            m_strSQL = "SELECT t.*, p.*, po.obj_id, po.obj_bo_type " +
                "FROM tag t " +
                "LEFT JOIN tag_privileges tp " +
                "ON t.tag_id = tp.tag_id " +
                "LEFT JOIN privilege p " +
                "ON tp.privilege_id = p.privilege_id " +
                "LEFT JOIN tag_privileges_obj po " +
                "ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "ORDER BY t.tag_id, po.obj_id, tp.privilege_id";
            return this.ExecuteRoleTagReader(this.m_GetUsers(iApplicationID));
        }

        /// <summary>
        /// Builds the roles for a session. The first half takes the user's own role tags except
        /// _Master. The UNION ALL adds _Master for every user, stamping iUserID as its user_id. The
        /// final ORDER BY uses unqualified names because it sorts the combined result.
        /// </summary>
        public IEnumerable<RoleTag> LoadForSession(int iApplicationID, int iUserID)
        {
            m_strSQL = "SELECT t.*, tu.user_id, p.*, po.obj_id, po.obj_bo_type " +
                "FROM tag t " +
                "JOIN tag_users tu " +
                "ON t.tag_id = tu.tag_id " +
                "LEFT JOIN tag_privileges tp " +
                "ON t.tag_id = tp.tag_id " +
                "LEFT JOIN privilege p " +
                "ON tp.privilege_id = p.privilege_id " +
                "LEFT JOIN tag_privileges_obj po " +
                "ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "AND t.tag_name <> '_Master' " +
                "AND tu.user_id = " + iUserID + 
                " " +
                "UNION ALL " +
                "SELECT t.*, " + iUserID + " AS user_id, p.*, po.obj_id, po.obj_bo_type " +
                "FROM tag t " +
                "LEFT JOIN tag_privileges tp " +
                "ON t.tag_id = tp.tag_id " +
                "LEFT JOIN privilege p " +
                "ON tp.privilege_id = p.privilege_id " +
                "LEFT JOIN tag_privileges_obj po " +
                "ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "AND t.tag_name = '_Master' " +
                "ORDER BY tag_id, obj_id, privilege_id";
            // No users map is passed, so ExecuteRoleTagReader takes members from the user_id
            // column. Every role, _Master included, therefore lists only iUserID.
            return this.ExecuteRoleTagReader();
        }

        /// <summary>
        /// Yields the IDs of user tags the session may read. Being an iterator, the access check
        /// and query run only on first enumeration.
        /// </summary>
        public IEnumerable<int> LoadTagAccessForSession(int iApplicationID, int iUserID)
        {
            if (this.m_bHasAllTagAccess(iApplicationID, iUserID))
            {
                // With all-tag access, every user tag of the application is readable.
                m_strSQL = "SELECT t.tag_id " +
                    "FROM tag t " +
                    "WHERE t.application_id = " + iApplicationID +
                    " AND t.bo_type = '" + typeof(UserTagWriter).FullName + "'";
            }
            else
            {
                // Otherwise the readable tags are the objects of _ReadData privileges on the
                // user's ordinary roles (role_tag_kind 0 or NULL). The join to t2 drops objects
                // that no longer exist as tags.
                m_strSQL = "SELECT po.obj_id AS tag_id " +
                    "FROM privilege p " +
                    "JOIN tag_privileges tp ON tp.privilege_id = p.privilege_id " +
                    "JOIN tag t ON t.tag_id = tp.tag_id " +
                        "AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                        "AND (t.role_tag_kind = 0 OR t.role_tag_kind IS NULL) " +
                    "JOIN tag_users tu ON tu.tag_id = tp.tag_id " +
                    "JOIN tag_privileges_obj po ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                    "JOIN tag t2 ON t2.tag_id = po.obj_id " +
                    "WHERE p.name = '_ReadData' " +
                    "AND t.application_id = " + iApplicationID +
                    " AND tu.user_id = " + iUserID;
            }

            foreach (IDataReader dr in this.Execute())
            {
                yield return DAOReaderBase.GetInteger(dr, "tag_id");
            }
        }

        /// <summary>
        /// Yields the IDs of users the session may read, following the same all-access or _ReadData
        /// split as LoadTagAccessForSession.
        /// </summary>
        public IEnumerable<int> LoadUserAccessForSession(int iApplicationID, int iUserID)
        {
            // All users in any group of the application. The GROUP BY keeps each user once even
            // when they belong to several groups.
            if (this.m_bHasAllTagAccess(iApplicationID, iUserID))
            {
                //return all users
                m_strSQL = "SELECT u.user_id " +
                    "FROM users u " +
                    "JOIN user_groups ug " +
                    "ON ug.user_id = u.user_id " +
                    "JOIN groups g " +
                    "ON g.group_id = ug.group_id " +
                    "WHERE g.application_id = " + iApplicationID +
                    " GROUP BY u.user_id";
            }
            else
            {
                // For each user tag granted through _ReadData, the members of that tag are
                // returned. The special _Me tag (role_tag_kind 1) resolves to the caller instead.
                // Example: grants on _Me and on a tag with users 3 and 8 yield iUserID, 3 and 8.
                // DISTINCT removes repeats across roles.
                m_strSQL = "SELECT DISTINCT CASE WHEN t2.role_tag_kind = 1 AND t2.tag_name = '_Me' THEN " + iUserID + " ELSE tu2.user_id END AS user_id " +
                    "FROM privilege p " +
                    "JOIN tag_privileges tp ON tp.privilege_id = p.privilege_id " +
                    " JOIN tag t ON t.tag_id = tp.tag_id " +
                        "AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                        "AND (t.role_tag_kind = 0 OR t.role_tag_kind IS NULL) " +
                    "JOIN tag_users tu ON tu.tag_id = tp.tag_id " +
                    " JOIN tag_privileges_obj po ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                    "JOIN tag t2 ON t2.tag_id = po.obj_id " +
                    "LEFT JOIN tag_users tu2 ON tu2.tag_id = t2.tag_id " +
                    "WHERE p.name = '_ReadData' " +
                    "AND t.application_id = " + iApplicationID +
                    " AND tu.user_id = " + iUserID + " ";
            }

            foreach (IDataReader dr in this.Execute())
            {
                yield return DAOReaderBase.GetInteger(dr, "user_id");
            }
        }

        /// <summary>
        /// <para>Determine if the user has '_ReadData' on the '_All' user tag</para>
        /// </summary>
        /// <param name="iApplicationID">The application owning the role tag</param>
        /// <param name="iUserID">The user id to check</param>
        /// <returns>true if the user has all tag access</returns>
        private bool m_bHasAllTagAccess(int iApplicationID, int iUserID)
        {
            // Counts _ReadData grants on the user's ordinary roles whose object is a UserTagWriter
            // tag named _All. Any count above zero means full access.
            string strSQLAccess = "SELECT COUNT(p.privilege_id) " +
                "FROM privilege p " +
                "JOIN tag_privileges tp ON tp.privilege_id = p.privilege_id " +
                "JOIN tag t ON t.tag_id = tp.tag_id " +
                "JOIN tag_users tu ON tu.tag_id = t.tag_id " +
                "JOIN tag_privileges_obj tob ON tob.privilege_id = p.privilege_id " +
                " AND tob.tag_id = t.tag_id" +
                    " AND tob.obj_bo_type = '" + typeof(Privitix.Directory.UserTagWriter).FullName + "' " +
                "JOIN tag t2 ON tob.obj_id = t2.tag_id " +
                "WHERE p.name = '_ReadData' " +
                "AND t.application_id = " + iApplicationID +
                " AND (t.role_tag_kind IS NULL OR t.role_tag_kind = 0) " +
                "AND tu.user_id = " + iUserID +
                " AND t2.tag_name = '_All' ";

            // A separate ScalarDAO runs this count, so m_strSQL and any query pending on this
            // instance stay untouched. ToInt64 accepts whichever integer type the provider boxes
            // the count as.
            return System.Convert.ToInt64(new ScalarDAO().ExecuteScalar(strSQLAccess)) > 0;
        }

        /// <summary>
        /// Minimal DAOBase subclass, used here only to run the ExecuteScalar count.
        /// </summary>
        private class ScalarDAO : DAOBase
        {
            internal ScalarDAO() : base(null)
            {
            }
        }

        /// <summary>
        /// Looks up one role tag by exact name within the application. The name is escaped before
        /// being placed inside the quoted literal.
        /// </summary>
        public RoleTag GetRole(int iApplicationID, string strName)
		{
            m_strSQL = "SELECT t.*, p.*, po.obj_id, po.obj_bo_type " +
                "FROM tag t " +
                "LEFT JOIN tag_privileges tp " +
                "ON t.tag_id = tp.tag_id " +
                "LEFT JOIN privilege p " +
                "ON tp.privilege_id = p.privilege_id " +
                "LEFT JOIN tag_privileges_obj po " +
                "ON po.privilege_id = p.privilege_id AND po.tag_id = t.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.tag_name = '" + DAOReaderBase.EscapeString(strName) +
                "' AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "ORDER BY t.tag_id, po.obj_id, tp.privilege_id";
			RoleTag rt = null;
			// The whole result is materialised. Given the ORDER BY, the first entry is the
			// matching tag with the lowest tag_id. If no tag matches, null is returned.
			List<RoleTag> l = new List<RoleTag>(this.ExecuteRoleTagReader(m_GetUsers(iApplicationID)));
			if(l.Count > 0)
			{
				rt = l[0];
			}
			return rt;
		}

		/// <summary>
		/// Reads role tags with privileges only. There is no restriction join, and each tag gets
		/// empty user and restriction arrays.
		/// </summary>
		public IEnumerable<RoleTag> GetByApplicationExcludingUsers(int iApplicationID)
		{
			m_strSQL = "SELECT t.*, p.* " +
                "FROM tag t " +
				"LEFT JOIN tag_privileges tp " +
				"ON t.tag_id = tp.tag_id " +
				"LEFT JOIN privilege p " +
				"ON p.privilege_id = tp.privilege_id " +
				"WHERE t.application_id = " + iApplicationID +
				" AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
				"ORDER BY t.tag_id, p.privilege_id";
			// A tag ID of 0 means no tag has been read yet. Rows must arrive grouped by tag_id, as
			// the ORDER BY ensures, for the fold below to work.
			int iPrevID = 0;
			string strPrevName = string.Empty;
			string strPrevDesc = string.Empty;
			int iPrevRoleTagKind = 0;
			bool bPrevHidden = false;
			bool bPrevAllowNewItems = false;

			List<Privilege> lPrivileges = new List<Privilege>();

			foreach (IDataReader dr in this.Execute())
			{
				if (iPrevID == 0)
				{
					iPrevID = DAOReaderBase.GetInteger(dr, "tag_id");
					strPrevName = DAOReaderBase.GetString(dr, "tag_name");
					strPrevDesc = DAOReaderBase.GetString(dr, "tag_description");
					iPrevRoleTagKind = DAOReaderBase.GetInteger(dr, "role_tag_kind");
					bPrevHidden = DAOReaderBase.GetBool(dr, "hidden");
					bPrevAllowNewItems = DAOReaderBase.GetBool(dr, "allow_new_items");
				}
				else if (iPrevID != DAOReaderBase.GetInteger(dr, "tag_id"))
				{
					// A new tag_id closes the previous tag, which is yielded with the privileges
					// collected so far.
					RoleTag rt = new RoleTag(iPrevID,
						strPrevName,
						strPrevDesc,
						bPrevAllowNewItems,
						iApplicationID,
						(RoleTagKind)iPrevRoleTagKind,
						bPrevHidden,
						new int[] { },
						lPrivileges,
						new AccessRestrictionBag[] { });
					yield return rt;

					// set new values
					lPrivileges.Clear();

					iPrevID = DAOReaderBase.GetInteger(dr, "tag_id");
					strPrevName = DAOReaderBase.GetString(dr, "tag_name");
					strPrevDesc = DAOReaderBase.GetString(dr, "tag_description");
					// The application ID is taken from the row for later tags. The first tag uses
					// the parameter value.
					iApplicationID = DAOReaderBase.GetInteger(dr, "application_id");
					iPrevRoleTagKind = DAOReaderBase.GetInteger(dr, "role_tag_kind");
					bPrevHidden = DAOReaderBase.GetBool(dr, "hidden");
					bPrevAllowNewItems = DAOReaderBase.GetBool(dr, "allow_new_items");
				}

				// The code treats privilege ID 0 as no privilege, such as a tag the LEFT JOIN
				// paired with none. Repeats from the join are skipped.
				Privilege p = this.ReadPrivilege(dr);
				if (p.ID != 0 && !lPrivileges.Contains(p))
				{
					lPrivileges.Add(p);
				}
			}

			// The last tag has no following row to close it, so it is yielded here. If there are
			// no rows, nothing is yielded.
			if (iPrevID != 0)
			{
				RoleTag rt = new RoleTag(iPrevID,
					strPrevName,
					strPrevDesc,
					bPrevAllowNewItems,
					iApplicationID,
					(RoleTagKind)iPrevRoleTagKind,
					bPrevHidden,
					new int[] { },
					lPrivileges,
					new AccessRestrictionBag[] { });
				yield return rt;
			}
		}

		/// <summary>
		/// Returns one role per tag, sorted by name, carrying member lists for user editing.
		/// Privileges and restrictions are left null.
		/// </summary>
		public IEnumerable<RoleTag> GetRolesForEditUsers(int iApplicationID)
		{
			// The users map is loaded before m_strSQL is set for the tag query, because m_GetUsers
			// restores the field to whatever it held on entry.
			IDictionary<int, IList<int>> diTagUsers = this.m_GetUsers(iApplicationID);

            m_strSQL = "SELECT t.* FROM tag t " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "ORDER BY t.tag_name ASC";

			foreach (IDataReader dr in this.Execute())
			{
				int iTagID = DAOReaderBase.GetInteger(dr, "tag_id");
				RoleTag rt = new RoleTag(iTagID,
					DAOReaderBase.GetString(dr, "tag_name"),
					DAOReaderBase.GetString(dr, "tag_description"),
					DAOReaderBase.GetBool(dr, "allow_new_items"),
					DAOReaderBase.GetInteger(dr, "application_id"),
					(RoleTagKind)DAOReaderBase.GetInteger(dr, "role_tag_kind"),
					DAOReaderBase.GetBool(dr, "hidden"),
                    diTagUsers.ContainsKey(iTagID) ? diTagUsers[iTagID] : null,
					null,
					null
					);
				yield return rt;
			}
		}

        /// <summary>
        /// Yields the IDs of role tags that allow new items and whose owning application has the
        /// fixed bo_type below.
        /// </summary>
        public IEnumerable<int> GetRoleTagWriterTypeIDsForVehicleTracker()
        {
            m_strSQL = "SELECT * FROM tag t " +
                "JOIN applications a " +
                "ON t.application_id = a.application_id " +
                "WHERE t.bo_type = '" + typeof(RoleTagWriter).FullName + "' " +
                "AND allow_new_items=1 " +
                "AND a.bo_type = 'WelmeRel.VehicleTracker.VehicleTrackerApplication'";
            foreach (IDataReader dr in this.Execute())
            {
                int iID = DAOReaderBase.GetInteger(dr, "tag_id");
                yield return iID;
            }
        }

        /// <summary>
        /// With no map, members are read per row from a user_id column, which only LoadForSession
        /// selects.
        /// </summary>
        protected virtual IEnumerable<RoleTag> ExecuteRoleTagReader()
        {
            return this.ExecuteRoleTagReader(null);
        }


		/// <summary>
		/// Folds rows sorted by tag_id into one RoleTag per tag. Privileges are keyed by ID, and
		/// restrictions by privilege and object pair. Members come from diTagUsers when it is
		/// given, and otherwise from each row's user_id.
		/// </summary>
		protected virtual IEnumerable<RoleTag> ExecuteRoleTagReader(IDictionary<int, IList<int>> diTagUsers)
		{
			// A tag ID of 0 means no tag has been read yet.
			int iPrevID = 0;
			string strPrevName = string.Empty;
			string strPrevDesc = string.Empty;
            int iPrevApplicationID = 0;
			int iPrevRoleTagKind = 0;
			bool bPrevHidden = false;
			bool bPrevAllowNewItems = false;
			IList<int> lIDs = new List<int>();
			Dictionary<int, Privilege> dPrivileges = new Dictionary<int, Privilege>();
			Dictionary<string, AccessRestrictionBag> dRestrictions = new Dictionary<string, AccessRestrictionBag>();

			foreach (IDataReader dr in this.Execute())
			{
				if (iPrevID == 0)
				{
					iPrevID = DAOReaderBase.GetInteger(dr, "tag_id");
					strPrevName = DAOReaderBase.GetString(dr, "tag_name");
					strPrevDesc = DAOReaderBase.GetString(dr, "tag_description");
					iPrevApplicationID = DAOReaderBase.GetInteger(dr, "application_id");
					iPrevRoleTagKind = DAOReaderBase.GetInteger(dr, "role_tag_kind");
					bPrevHidden = DAOReaderBase.GetBool(dr, "hidden");
					bPrevAllowNewItems =DAOReaderBase.GetBool(dr, "allow_new_items");
					// The member list is copied from the map rather than shared with it.
					if (diTagUsers != null && diTagUsers.ContainsKey(iPrevID))
                    {
                        lIDs = new List<int>(diTagUsers[iPrevID]);
                    }
				}
				else if (iPrevID != DAOReaderBase.GetInteger(dr, "tag_id"))
				{
					// A new tag_id means the previous tag is complete and is emitted before the
					// collections are reset for the new one.
					RoleTag rt = new RoleTag(iPrevID,
						strPrevName,
						strPrevDesc,
						bPrevAllowNewItems,
						iPrevApplicationID,
						(RoleTagKind)iPrevRoleTagKind,
						bPrevHidden,
						lIDs,
						new List<Privilege>(dPrivileges.Values),
						new List<AccessRestrictionBag>(dRestrictions.Values));
					yield return rt;

					// set new values
                    lIDs.Clear();
					dPrivileges.Clear();
					dRestrictions.Clear();
					iPrevID = DAOReaderBase.GetInteger(dr, "tag_id");
					strPrevName = DAOReaderBase.GetString(dr, "tag_name");
					strPrevDesc = DAOReaderBase.GetString(dr, "tag_description");
					iPrevApplicationID = DAOReaderBase.GetInteger(dr, "application_id");
					iPrevRoleTagKind = DAOReaderBase.GetInteger(dr, "role_tag_kind");
					bPrevHidden = DAOReaderBase.GetBool(dr, "hidden");
					bPrevAllowNewItems = DAOReaderBase.GetBool(dr, "allow_new_items");
					if (diTagUsers != null && diTagUsers.ContainsKey(iPrevID))
					{
						lIDs = new List<int>(diTagUsers[iPrevID]);
					}
				}

                int iPrivilegeID = DAOReaderBase.GetInteger(dr, "privilege_id");
                int iObjectID = DAOReaderBase.GetInteger(dr, "obj_id");
                // The key makes repeated joins collapse. Example: privilege 4 restricted to object
                // 12 gives "4_12", however many rows repeat that pair.
                string objectKeyString = iPrivilegeID + "_" + iObjectID;
                // Members are taken row by row only when no map was supplied. Zero and repeats are
                // skipped.
                if (diTagUsers == null)
                {
                    int iMemberID = DAOReaderBase.GetInteger(dr, "user_id");
                    if (iMemberID != 0 && !lIDs.Contains(iMemberID))
                    {
                        lIDs.Add(iMemberID);
                    }
                }
                // Only the first row of each privilege is read. Privilege ID 0 is treated as no
                // privilege.
                if ((iPrivilegeID != 0) && !(dPrivileges.ContainsKey(iPrivilegeID)))
				{
					dPrivileges[iPrivilegeID] = this.ReadPrivilege(dr);
				}
                // An object ID of 0 means the privilege has no object restriction on this tag, so
                // no bag is made.
                if ((iPrivilegeID != 0) && (iObjectID != 0) && !(dRestrictions.ContainsKey(objectKeyString)))
				{
					dRestrictions[objectKeyString] = this.ReadObjectBag(dr, iPrevID, iPrivilegeID, iObjectID);
				}
			}

			// The last tag is yielded after the loop. If there are no rows, nothing is yielded.
			if (iPrevID != 0)
			{
				RoleTag rt = new RoleTag(iPrevID,
					strPrevName,
					strPrevDesc,
					bPrevAllowNewItems,
					iPrevApplicationID,
					(RoleTagKind)iPrevRoleTagKind,
					bPrevHidden,
					lIDs,
					new List<Privilege>(dPrivileges.Values),
					new List<AccessRestrictionBag>(dRestrictions.Values));
				yield return rt;
			}
		}

		/// <summary>
		/// Reads privilege columns from p.*. The tags column is comma separated, so "a,b" gives
		/// ["a","b"], and a null or empty value gives a null array.
		/// </summary>
		protected virtual Privilege ReadPrivilege(IDataReader dr)
		{
			string s = DAOReaderBase.GetString(dr, "tags");
			string[] a = !(string.IsNullOrEmpty(s)) ? s.Split(',') : null;
			return
				new Privilege(
					DAOReaderBase.GetInteger(dr, "privilege_id"),
					DAOReaderBase.GetString(dr, "name"),
					DAOReaderBase.GetString(dr, "description"),
					DAOReaderBase.GetString(dr, "category"),
					DAOReaderBase.GetBool(dr, "managable"),
					a,
					DAOReaderBase.GetString(dr, "bo_reader_assembly_name"),
					DAOReaderBase.GetString(dr, "bo_reader_type_name"),
					(PrivilegeKind)DAOReaderBase.GetInteger(dr, "kind"),
					DAOReaderBase.GetBool(dr, "app_local_objs")
					);
		}

		/// <summary>
		/// The "name" column read here is the privilege name from p.*. The object type comes from
		/// tag_privileges_obj.
		/// </summary>
		protected virtual AccessRestrictionBag ReadObjectBag(IDataReader dr, int iTagID, int iPrivilegeID, int iObjectID)
		{
			return
				new AccessRestrictionBag(iTagID,
					iPrivilegeID,
					DAOReaderBase.GetString(dr, "name"),
					iObjectID,
					DAOReaderBase.GetString(dr, "obj_bo_type"));
		}

		/// <summary>
		/// Maps each role tag of the application to its member user IDs. m_strSQL is saved first
		/// and restored afterwards, so the caller's query survives.
		/// </summary>
		private IDictionary<int, IList<int>> m_GetUsers(int iApplicationID)
		{
			string strOldSQL = this.m_strSQL;
			IDictionary<int, IList<int>> diUsers = new Dictionary<int, IList<int>>();
            // The LEFT JOIN gives every role tag a row, so tags without users still get a key with
            // an empty list.
            m_strSQL = "SELECT t.tag_id, tu.user_id " +
                "FROM tag t LEFT JOIN tag_users tu " +
                "ON t.tag_id = tu.tag_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(RoleTagWriter).FullName + "' ";
			foreach (IDataReader dr in this.Execute())
			{
				int iTagID = DAOReaderBase.GetInteger(dr, "tag_id");
				int iTagUserID = DAOReaderBase.GetInteger(dr, "user_id");
				if (!diUsers.ContainsKey(iTagID))
				{
					diUsers[iTagID] = new List<int>();
				}
				// Only positive IDs are added, so the empty user column of an unjoined tag adds
				// nothing.
				if (iTagUserID > 0) { diUsers[iTagID].Add(iTagUserID); }
			}
			m_strSQL = strOldSQL;
			return diUsers;
		}

		/// <summary>
		/// Supplies whatever SQL the last query method stored.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return this.m_strSQL;
		}
	}
}
