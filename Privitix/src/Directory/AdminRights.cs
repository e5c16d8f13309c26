using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Threading;
namespace Privitix.Directory
{
	/// <summary>
	/// Summary for WelmeRelGroupDAO_AdminRights
	/// </summary>
	public class AdminRights : BOItem
	{
		/// <summary>
		/// Clears the cache for Rights
		/// </summary>
		public static void ClearCache()
		{
			// The whole cache is dropped, so the next GetRights call reloads each entry from the
			// database.
			using (TimedReaderWriterLock.WriterLock(m_rwLockRights, "AdminRights.ClearCache"))
			{
				m_cachedRights.Clear();
			}
		}


		/// <summary>
		/// Gets the Rights from cache. The cached version is ReadOnly. You cannot 
		/// add users or modify the rights object.
		/// It is cached, to reduce database access and improve performance.
		/// </summary>
		/// <param name="strNamespace"></param>
		public static AdminRights GetRights(string strNamespace, AdminRight adminRight)
		{
			AdminRights rights = null;

			// Check existing
			using (TimedReaderWriterLock.ReaderLock(m_rwLockRights, "AdminRights.GetRights"))
			{
				if (m_cachedRights.ContainsKey(strNamespace + adminRight.ToString()))
				{
					rights = m_cachedRights[strNamespace + adminRight.ToString()];
				}
			}

			// Create new !!!Reader-lock is freed here
			if (rights == null)
			{
				// The reader lock is released before the writer lock is taken, so another thread
				// may create the same entry in between. The entry stored last wins, and both loads
				// go to the same database row.
				using (TimedReaderWriterLock.WriterLock(m_rwLockRights, "AdminRights.GetRights"))
				{
					// A missing right is created in the database while the writer lock is held.
					AdminRights rightsCached = new AdminRights(strNamespace, adminRight, true);
					m_cachedRights[strNamespace + adminRight.ToString()] = rightsCached;
					rights = rightsCached;
				}
			}

			return rights;
		}

		// Creates a ReadOnly AdminRights
		private AdminRights(string strNamespace, AdminRight adminRight, bool bReadOnly) : this()
		{
			// The read-only flag is set only after loading, because the load and any create and
			// update would otherwise throw.
			createLoadGroupRights(strNamespace, adminRight);
			m_bReadOnly = bReadOnly;
		}

		private DAO.AdminRightsDAOSQL
			m_adminRightsDao
		{
			get { return (DAO.AdminRightsDAOSQL)DaoBaseObject; }
		}

		public AdminRights()
		{
			Privitix.Directory.DAO.DirDAOFactory factory =
				Privitix.Directory.DAO.DirDAOFactory.GetDAOFactory();
			SetDaoObject(factory.GetAdminRightsDAO());
		}

		/// <summary>
		/// Initiates WelmeRelGroupDAO_AdminRights.
		/// </summary>
		/// <param name="AdminRightsDAO">ADOAdminRightsDAO object </param>
		public AdminRights(Privitix.Directory.DAO.AdminRightsDAOSQL AdminRightsDAO)
		{
			SetDaoObject(AdminRightsDAO);
		}

		/// <summary>
		/// Loads a specific AdminRights by id
		/// </summary>
		/// <param name="iID">The AdminRights id.</param>
		/// <returns>If the function fails nothing is returned.</returns>
		/// <exception>DataAccessException</exception>
		public override void LoadByID(int iID)
		{
			if (m_bReadOnly)
				throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

			base.LoadByID(iID);
		}

		public virtual Boolean LoadByUserAndGroup(User user, Group group)
		{
			if (m_bReadOnly)
				throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

			return m_adminRightsDao.LoadByUserAndGroup(user.ID, group.ID);
		}

		/// <summary>
		/// Loads a specific AdminRights by Name
		/// </summary>
		/// <param name="adminRight">
		/// The AdminRight. This correspond to the Rigths value to be loaded
		/// </param>
		/// <returns>If the function fails nothing is returned.</returns>
		/// <exception>DataAccessException</exception>
		public virtual Boolean LoadByName(AdminRight adminRight)
		{
			if (m_bReadOnly)
				throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

			return m_adminRightsDao.LoadByName(adminRight);
		}

		/// <summary>
		/// Loads a specific AdminRights by Namespace and Name
		/// </summary>
		/// <param name="strNamespace">The namespace to be loaded</param>
		/// <param name="adminRight">namespace.Name, for example "privitix.skills" and AdminRight.Administrator</param>
		/// <returns>If the function fails nothing is returned.</returns>
		/// <exception>DataAccessException</exception>
		public virtual Boolean LoadByNamespaceAndName(string strNamespace, AdminRight adminRight)
		{
			if (m_bReadOnly)
				throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

			return m_adminRightsDao.LoadByNamespaceAndName(strNamespace, adminRight);
		}

		/// <summary>
		/// Updates the AdminRights object
		/// </summary>
		public override void Update()
		{
			// Any write clears every cached entry, so stale shared copies are not handed out
			// again.
			if (m_bReadOnly)
				throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

			base.Update();
			AdminRights.ClearCache();
		}


		/// <summary>
		/// Gets/Sets the AdminRight.
		/// </summary>
		/// <value>AdminRight as AdminRight</value>
		/// <exception>DataAccessException</exception>
		public virtual AdminRight AdminRight
		{
			get
			{
				return m_adminRightsDao.AdminRight;
			}
			set
			{
				if (m_bReadOnly)
					throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

				m_adminRightsDao.AdminRight = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Namespace.
		/// </summary>
		/// <value>Namespace as String</value>
		public virtual string Namespace
		{
			get
			{
				return m_adminRightsDao.Namespace;
			}
			set
			{
				if (m_bReadOnly)
					throw new InvalidOperationException("Read only object. You cannot modify objects returned from GetRights()");

				m_adminRightsDao.Namespace = value;
			}
		}

	
		/// <summary>
		/// Returns a string
		/// </summary>
		public override string ToString()
		{
			return this.AdminRight.ToString();
		}


		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Two instances are equal when their database ids match.
		/// </summary>
		public override bool Equals(object obj)
		{
			AdminRights rights = obj as AdminRights;

			if (rights != null)
				return (rights.ID == this.ID);
			else
				return false;
		}


		#region private methods

		/// <summary>
		/// The record is loaded if it exists; otherwise the name and namespace are set and it is
		/// inserted.
		/// </summary>
		private void createLoadGroupRights(string strNamespace, AdminRight adminRight)
		{
			if (!LoadByNamespaceAndName(strNamespace, adminRight))
			{
				this.AdminRight = adminRight;
				this.Namespace = strNamespace;
				this.Update();
			}
		}
		#endregion private methods

		#region Caching
		/// <summary>
		/// The flag is set only by the private constructor used for the cache.
		/// </summary>
		bool m_bReadOnly = false; // Write or read
		static Dictionary<string, AdminRights> m_cachedRights = new Dictionary<string, AdminRights>();
		static ReaderWriterLock m_rwLockRights = new ReaderWriterLock();
		#endregion Caching

	}
}
