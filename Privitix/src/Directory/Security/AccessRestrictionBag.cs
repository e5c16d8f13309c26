/*
 * Identifies a privilege granted on an object under a role tag. Equality compares the three IDs
 * after a hash check, and the hash is computed once and cached.
 */
using System;

namespace Privitix.Directory.Security
{
	public struct AccessRestrictionBag
	{
		private Int32 m_iRoleTagID;
		private Int32 m_iPrivilegeID;
		private string m_strPrivilegeName;
		private Int32 m_iObjID;
		private string m_strObjBOType;
		/// <summary>
		/// Null until the first GetHashCode call on this copy of the struct.
		/// </summary>
		private Int32? m_hash;

		public AccessRestrictionBag(Int32 iRoleTagID, Int32 iPrivilegeID, string strPrivilegeName, Int32 iObjID, string strObjBOType)
		{
			this.m_iRoleTagID = iRoleTagID;
			this.m_iPrivilegeID = iPrivilegeID;
			// Mapping null to empty lets GetHashCode call GetHashCode on the name.
			this.m_strPrivilegeName = (strPrivilegeName == null ? String.Empty : strPrivilegeName);
			this.m_iObjID = iObjID;
			this.m_strObjBOType = strObjBOType;
			m_hash = null;
		}

		public Int32 ObjID
		{
			get { return this.m_iObjID; }
		}

		public string ObjBOType
		{
			get { return this.m_strObjBOType; }
		}

		public string PrivilegeName
		{
			get { return this.m_strPrivilegeName; }
		}

		public Int32 PrivilegeID
		{
			get { return this.m_iPrivilegeID; }
		}

		public Int32 RoleTagID
		{
			get { return this.m_iRoleTagID; }
		}


		public override bool Equals(object obj)
		{
			if (!(obj is AccessRestrictionBag)) return false;
			// The hash includes the privilege name, so bags with equal IDs but different names
			// usually fail here even though the name is not compared below.
			if (obj.GetHashCode() != GetHashCode()) return false;

			AccessRestrictionBag that = (AccessRestrictionBag)obj;

			return (that.PrivilegeID == m_iPrivilegeID && that.ObjID == m_iObjID && that.RoleTagID == m_iRoleTagID);
		}

		public override int GetHashCode()
		{
			if (!m_hash.HasValue)
			{

				// Example: ObjID 1, RoleTagID 2, PrivilegeID 3 gives 714, 22136 and 686219 before
				// the name's hash is mixed in.
				int hash = 23;
				hash = hash * 31 + m_iObjID;
				hash = hash * 31 + m_iRoleTagID;
				hash = hash * 31 + m_iPrivilegeID;
				hash = hash * 31 + m_strPrivilegeName.GetHashCode();

				m_hash = hash;
			}

			return m_hash.Value;
		}
	}

}
