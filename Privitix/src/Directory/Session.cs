using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using NLog;
using System.Net;
using System.Threading;

using Privitix.Directory.Security;
using Privitix.Directory.DAO;
using Privitix.Directory.Activity;

using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Localization;
using Privitix.Configuration;
using Privitix.Threading;

namespace Privitix.Directory
{
	/// <summary>
	/// Summary description for Session.
	/// </summary>
	public class Session : BOItem, ISession, IPublisher, ISignalError
	{
		/// <summary>
		/// Gets the Session associated with the current thread
		/// <exception cref="System.InvalidOperationException">Thrown if StartSession() never was called for thsi roundtrip</exception>
		/// </summary>
		public static Session CurrentSession
		{
			get
			{
				if(_session == null)
				{
					throw new InvalidOperationException("StartSessionRoundTrip() has not been called in this RoundTrip");
				}

				return _session;
			}
		}

		/// <summary>
		/// Gets the current session if the current thread already has a session.
		/// </summary>
		/// <param name="session"></param>
		/// <returns>True if a session was set for the current thread. False otherwise</returns>
		public static bool TryGetCurrentSession(out Session session)
		{
			session = _session;
			return session != null;
		}

		/// <summary>
		/// Starts a session RoundTrip.
		/// <param name="session">The Session the RoundTrip should use when accessing the database</param>
		/// </summary>
		public static void StartSessionRoundTrip(Session session)
		{
			try
			{
				// The finally block clears the block flag even when the exception is thrown, so a
				// blocked thread is denied only this one round trip and the next call from it goes
				// through.
				if (DAOFactory.BlockRoundTrip)
				{
					throw new BlockException("BlockEnabled. RoundTrip is denied access.");
				}
			}
			finally
			{
				/* Reset the block state to enable new roundtrips from this thread */
				DAOFactory.BlockRoundTrip = false;
			}

			// A null argument leaves whatever session the thread already holds in place rather
			// than clearing it.
			if(session != null)
			{
				_session = session;
			}
		}

		/// <summary>
		/// Ends a session RoundTrip.
		/// </summary>
		public static void EndSessionRoundTrip()
		{
			_session = null;
		}

		/// <summary>
		/// Clears the thread static Session cache
		/// </summary>
		public static void ClearCache() {
			_session = null;
		}

		private SessionDAOSQL m_sessionDAO
		{
			get
			{
				return (SessionDAOSQL)DaoBaseObject;
			}
		}

		public Session() : base()
		{
			SetDaoObject(DirDAOFactory.GetDAOFactory().GetSessionDAO());

			this.m_sessionDAO.Created = System.DateTime.UtcNow;
			// New sessions start with one hour to live and renew by 60 minutes on each qualifying
			// check.
			this.Expires = System.DateTime.UtcNow.AddHours(1);
			this.ExpireIncrementation = 60;

		}

		/// <summary>
		/// Loads the session matching the id requested. 
		/// </summary>
		/// <exception cref="SessionDoesNotExistException">Thrown if the requested session does not exist in the database</exception>
		/// <exception cref="SessionExpiredException">Thrown if the session is loaded and has expired</exception>
		/// <exception cref="System.Data.SqlClient.SqlException">Thrown if the database throws an exception</exception>
		/// <exception cref="Privitix.DAO.BlockException">Thrown if the return ticket has not been revoked</exception>
		/// <param name="iID">ID of the session to load</param>
		/// <returns></returns>
		public override void LoadByID(int iID)
		{
			Load(iID);
		}

		/// <summary>
		/// Loads the session matching the id requested. 
		/// </summary>
		/// <exception cref="SessionDoesNotExistException">Thrown if the requested session does not exist in the database</exception>
		/// <exception cref="SessionExpiredException">Thrown if the session is loaded and has expired</exception>
		/// <exception cref="System.Data.SqlClient.SqlException">Thrown if the database throws an exception</exception>
		/// <exception cref="Privitix.DAO.BlockException">Thrown if the return ticket has not been revoked</exception>
		/// <param name="iID">ID of the session to load</param>
		/// <returns></returns>
		public virtual void Load(int iID)
		{
		    m_sessionDAO.LoadByID(iID);
			if (m_sessionDAO.IsBaseEmpty)
			{
				throw new SessionDoesNotExistException("Session was not found with Session id = " + iID);
			}

			this.CheckExpire();
		}

		/// <summary>
		/// Updates the sessions expiration (using ExpireIncrementation)
		/// unless it's a void session.
		/// </summary>
		/// <exception cref="SessionExpiredException">Thrown if the session has expired</exception>
		/// <exception cref="Privitix.DAO.BlockException">Thrown if the return ticket has not been revoked</exception>
		public void CheckExpire()
		{
			this.CheckExpire(true);
		}

		/// <summary>
		/// Updates the sessions expiration (using ExpireIncrementation)
		/// unless it's a void session.
		/// </summary>
		/// <exception cref="SessionExpiredException">Thrown if the session has expired</exception>
		/// <exception cref="Privitix.DAO.BlockException">Thrown if the return ticket has not been revoked</exception>
		/// <exception cref="System.Data.SqlClient.SqlException">Thrown if the database throws an exception</exception>
		/// <exception cref="Privitix.DAO.BlockException">Thrown if the return ticket has not been revoked</exception>
		public void CheckExpire(bool bCanUpdateExpiration)
		{
			bool bUpdateSessionExpiration = false;
			using (TimedLock.Lock(m_lockThisSession, "Session.CheckExpire"))
			{
				// An expired session throws here before any renewal, so a session can never be
				// brought back by being checked.
				if (this.Expires.CompareTo(DateTime.UtcNow) < 0)
				{
					throw new SessionExpiredException("Session has expired");
				}

				if(bCanUpdateExpiration)
				{
					// The expiry only moves when the new value is at least one minute past the
					// stored one. With an increment of 60, expiry 10:30 and a check at 10:00, the
					// new expiry 11:00 is 30 minutes later, so it is saved. A second check at
					// 10:00:30 gives 11:00:30, only half a minute later, so nothing is written.
					// This keeps the database to at most one write per minute per session.
					DateTime now = System.DateTime.UtcNow.AddMinutes(this.ExpireIncrementation);				
					if(System.TimeSpan.FromTicks(now.Ticks - this.Expires.Ticks).TotalMinutes >= 1)
					{
						this.TimeStamp = System.DateTime.UtcNow;
						this.Expires = now;
						bUpdateSessionExpiration = true;
					}
				}
			}

			// The database write happens after the first lock is released and after
			// EnsureConnection, so the expiry check itself never waits on the connection; the lock
			// is taken again only around Update.
			if(bUpdateSessionExpiration)
            {
				DAOFactory.EnsureConnection();
				using (TimedLock.Lock(m_lockThisSession, "Session.CheckExpire Update"))
				{
					this.Update();
				}
			}
		}

		public virtual DateTime TimeStamp
		{
			get
			{
				using (TimedLock.Lock(m_lockThisSession, "Session.Timestamp"))
				{
					return m_sessionDAO.TimeStamp;
				}
			}
			set
			{
				using (TimedLock.Lock(m_lockThisSession, "Session.Timestamp"))
				{
					// Values less than one minute after the stored timestamp, including earlier
					// values, are ignored, matching the one-minute granularity of the expiry
					// renewal.
					if(System.TimeSpan.FromTicks(value.Ticks - this.TimeStamp.Ticks).TotalMinutes >= 1)
					{
						m_sessionDAO.TimeStamp = value;
					}
				}
			}
		}

		public virtual DateTime Expires
		{
			get
			{
				using (TimedLock.Lock(m_lockThisSession, "Session.Expires"))
				{
					return m_sessionDAO.Expires;
				}
			}
			set
			{
				using (TimedLock.Lock(m_lockThisSession, "Session.Expires"))
				{
					m_sessionDAO.Expires = value;
				}
			}
		}

		public virtual User User
		{
			get
			{
                if (m_User == null) {
                    m_User = (User) BOItem.CreateBoItem("users", "user_id", m_sessionDAO.UserID);
                }

				return m_User;
			}
			set
			{
				if(m_User == null) {
                    // When the object is exactly User but its BOType names another type, it is
                    // rebuilt through CreateBoItem so the session holds an instance of the type
                    // BOType names.
                    if (value.GetType().Equals(typeof (User)) && value.GetType().FullName != value.BOType) {
                        m_User = (User) BOItem.CreateBoItem("users", "user_id", value.ID);
                    }
                    else {
                        m_User = value;
                    }

					// UserID follows the User object; the User setter checks only m_User, not
					// whether UserID was already set.
					m_sessionDAO.UserID = m_User.ID;
				} else {
					throw new System.InvalidOperationException("Cannot set User for Session twice!");
				}
			}
		}

		/// <summary>
		/// Gets or sets the User ID for this session.
		/// </summary>
		public virtual int UserID
		{
			get
			{
				return m_sessionDAO.UserID;
			}
			set
			{
				// Zero means "not set yet"; any nonzero value can be assigned only once.
				if(m_sessionDAO.UserID == 0)
				{
					m_sessionDAO.UserID = value;
				}
				else
				{
					throw new System.InvalidOperationException("Cannot set User for Session twice!");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Device ID for this session.
		/// </summary>
		public virtual int DeviceID
		{
			get
			{
				return m_sessionDAO.DeviceID;
			}
			set
			{
				// Zero means "not set yet"; any nonzero value can be assigned only once.
				if(m_sessionDAO.DeviceID == 0)
				{
					m_sessionDAO.DeviceID = value;
				}
				else
				{
					throw new System.InvalidOperationException("Cannot set DeviceID for Session twice!");
				}
			}
		}

		public virtual DateTime Created
		{
			get
			{
				return m_sessionDAO.Created;
			}
		}

		public virtual int ExpireIncrementation
		{
			get
			{
				return m_iExpireIncrement;
			}
			set
			{
				m_iExpireIncrement = value;
			}
		}

		public virtual string SourceAddress
		{
			get
			{
				return m_sessionDAO.SourceAddress;
			}
			set
			{
                // A new, unsaved session reports no previous address, so its first assignment
                // never counts as an address change.
                string oldSourceAddress = m_sessionDAO.IsBaseNew ? null : m_sessionDAO.SourceAddress;
				m_sessionDAO.SourceAddress = value;
                // Addresses are compared without port, so a client reconnecting from another port
                // of the same host does not signal. Addresses that are not IP literals reduce to
                // null on both sides and therefore also compare equal. m_IsSessionValid resets
                // ValidSince when it returns false, so it must be evaluated on each set, not
                // cached.
                if ((oldSourceAddress != null && m_StripIPAddressPortNumber(m_sessionDAO.SourceAddress) != m_StripIPAddressPortNumber(oldSourceAddress)) || !m_IsSessionValid())
                {
                    Signal("SourceAddressChanged");
                }
			}
		}

		/// <summary>
		/// Gets the Locale for the current session using the ApplicationID, UserID and the ServerConfiguration.LanguagesAbsolutePath settings.
		/// </summary>
		public Locale Locale
		{
			get
			{
				return LocaleFactory.CreateLocale(this.ApplicationID, this.UserID, ServerConfiguration.LanguagesAbsolutePath);
			}
		}

		public string Transport
		{
			get
			{
				return m_strTransport;
			}
			set
			{
				m_strTransport = value;
			}
		}

        /// <summary>
        /// Gets whether the session is currently impersonated by a system user.
        /// If not, UnimpersonatedUser is null.
        /// </summary>
        public bool IsImpersonated {
            get {
                return UnimpersonatedUser != null;
            }
        }

        /// <summary>
        /// If authenticated as a real user, this property is set with the
        /// actual user which performed the login.
        /// </summary>
        public User UnimpersonatedUser { get; internal set; }

		/// <summary>
		/// Verifys that the current user of the session has the privilege with the name strPrivilegeName
		/// </summary>
		/// <param name="strPrivilegeName">Privilege to veify</param>
		public virtual bool CheckApplicationPrivilege(string strPrivilegeName, int iObjectID)
		{
			// The system user passes every privilege check without loading roles.
			if(User.Username == User.SYSTEM_USERNAME) return true;
			return _CheckApplicationPrivilege(this.m_GetAccessContainer().GetRoles(), strPrivilegeName, iObjectID);
		}

		/// <summary>
		/// Verifys that the current user of the session has the privilege with the name strPrivilegeName
		/// </summary>
		/// <param name="strPrivilegeName">Privilege to veify</param>
		public virtual bool CheckApplicationPrivilege(string strPrivilegeName)
		{
			if(User.Username == User.SYSTEM_USERNAME) return true;
			return _CheckApplicationPrivilege(this.m_GetAccessContainer().GetRoles(), strPrivilegeName, null);
		}

		private static bool _CheckApplicationPrivilege(RoleTag[] roles, string strPrivilegeName, int? iObjectID)
		{
			if(null == iObjectID) return Privitix.Directory.Security.PrivilegeManager.AccessController.CheckAccess(roles, strPrivilegeName);
			else return Privitix.Directory.Security.PrivilegeManager.AccessController.CheckAccess(roles, strPrivilegeName, iObjectID.Value);
		}

		public delegate int IDResolver<T>(T item);

		/// <summary>
		/// Removes the entries that the current user does not have user level access to.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items"></param>
		/// <param name="userIDResolver">Delegate that should return the userid for the item</param>
		/// <returns></returns>
		public IEnumerable<T> FilterUserLevelDataAccess<T>(IEnumerable<T> items, IDResolver<T> userIDResolver)
		{
			// Both privileges are checked when enumeration starts, not when the method is called,
			// because this is an iterator.
			bool bIsSiteAdminLogin = CheckApplicationPrivilege("_SiteAdminUILogin");
			bool bIsReadData = CheckApplicationPrivilege("_ReadData");

			if(false == bIsSiteAdminLogin && false == bIsReadData)
			{
				yield break;
			}

			if(true == bIsSiteAdminLogin)
			{
				foreach(T item in items)
				{
					yield return item;
				}
			}
			else
			{
				int[] iTagReadDataUsers = m_GetAccessContainer().GetUserAccess();

				foreach(T item in items)
				{
					int iUserID = userIDResolver(item);

					// Valid only because GetUserAccess returns a sorted array.
					if(Array.BinarySearch(iTagReadDataUsers, iUserID) > -1)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// Removes the entries that the current user does not have tag level access to.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items"></param>
		/// <param name="tagIDResolver">Delegate that should return the tagid for the item</param>
		/// <returns></returns>
		public virtual IEnumerable<T> FilterTagLevelDataAccess<T>(IEnumerable<T> items, IDResolver<T> tagIDResolver)
		{
			// Both privileges are checked when enumeration starts, not when the method is called,
			// because this is an iterator.
			bool bIsSiteAdminLogin = CheckApplicationPrivilege("_SiteAdminUILogin");
			bool bIsReadData = CheckApplicationPrivilege("_ReadData");

			if(false == bIsSiteAdminLogin && false == bIsReadData)
			{
				yield break;
			}

			if(true == bIsSiteAdminLogin)
			{
				foreach(T item in items)
				{
					yield return item;
				}
			}
			else
			{
				UserTag[] tags = m_GetAccessContainer().GetTagAccess();

				foreach(T item in items)
				{
					// The binary search assumes the tags are in ascending ID order.
					if(Algorithm.BinarySearch(tags, (_tag) => tagIDResolver(item).CompareTo(_tag.ID)) > -1) {
						yield return item;
					}
				}
			}
		}
		
			
        /// <summary>
        /// Removes the entries that the current user does not have privilege on.
        /// When calling this function it's mandatory to have HierarchyManager as DataSource!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strPrivilegeName">Access that session user must have to access the object</param>
        /// <param name="en">Enumerable of objects to filter</param>
        /// <returns>Access filtered enumerable</returns>
		public virtual IEnumerable<T> FilterAccessRestrictedObjects<T>(string strPrivilegeName, IEnumerable<T> en) where T : IBORepresentation
		{
			if (User.Username == User.SYSTEM_USERNAME)
			{
				return en;
			}
			else
			{
				RoleTag[] roles = m_GetAccessContainer().GetRoles();
				return Privitix.Directory.Security.PrivilegeManager.AccessController.FilterAccessRestrictedObjects(roles, UserID, en, strPrivilegeName);
			}
		}

		/// <summary>
		/// Removes the entries that are not within the current users application.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items"></param>
		/// <param name="applicationIDResolver">Delegate that should return the application id for the item</param>
		/// <returns></returns>
		public virtual IEnumerable<T> FilterByApplication<T>(IEnumerable<T> items, IDResolver<T> applicationIDResolver)
		{
			// Read once, when enumeration starts; every item is compared to this one id.
			var nApplicationId = Application.ID;

			foreach(var item in items)
			{
				if(applicationIDResolver(item) == nApplicationId)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Check for User level access.
		/// </summary>
		/// <param name="iUserID">User id to access</param>
		/// <returns>true if the current user has access to the user with the specified id, otherwise false.</returns>
		public virtual bool CheckUserLevelAccess(int iUserID)
		{
			if(User.Username == User.SYSTEM_USERNAME) return true;

			AccessContainer container = m_GetAccessContainer();
			var roles = container.GetRoles();

			/* First check if the user can login at all. */
			if(_CheckApplicationPrivilege(roles, "_SiteAdminUILogin", null))
			{
				return true;
			}

			if(!_CheckApplicationPrivilege(roles, "_ReadData", null))
			{
				return false;
			}

			int[] iTagReadDataUsers = container.GetUserAccess();
			return Array.BinarySearch(iTagReadDataUsers, iUserID) > -1;
		}

		/// <summary>
		/// Check if the session user has the permission to access tag.
		/// </summary>
		/// <param name="iTagID">TagID to access</param>
		/// <returns>true if the current user can access the tag with the specified id, otherwise false.</returns>
		public virtual bool CheckTagLevelAccess(int iTagID)
		{
			if(User.Username == User.SYSTEM_USERNAME) return true;

			// Site admin login grants every tag; otherwise _ReadData and read access to the tag
			// itself are required.
			if(CheckApplicationPrivilege("_SiteAdminUILogin"))
			{
				return true;
			}

			if(!CheckApplicationPrivilege("_ReadData"))
			{
				return false;
			}

			UserTag[] tags = m_GetAccessContainer().GetTagAccess();
			return Algorithm.BinarySearch(tags, (_tag) => iTagID.CompareTo(_tag.ID)) > -1;
		}
	
		/// <summary>
		/// Asserts that the current user of the session has the specified privileges.
		/// </summary>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">
		/// Thrown if the user does not have one or more of the specified privileges.
		/// AuthorizationException.Message will contain information on what privilege(s)
		/// were missing for the user.
		/// </exception>
		public virtual void AssertApplicationPrivileges(params string[] arrPrivilegeNames)
		{
			if(User.Username != User.SYSTEM_USERNAME)
			{
				var roles = m_GetAccessContainer().GetRoles();

				List<string> missingPrivs = new List<string>();
				// Every privilege is checked, so the exception lists all missing privileges, not
				// just the first.
				foreach(string privilegeName in arrPrivilegeNames)
				{
					if(!PrivilegeManager.AccessController.CheckAccess(roles, UserID, privilegeName))
					{
						missingPrivs.Add(privilegeName);
					}
				}

				if(missingPrivs.Count > 0)
				{
					string userAndApp = string.Format("{0}@{1}", User.Username, Application == null ? null : Application.Name);
					string privs = string.Join(", ", missingPrivs.ToArray());
					string exMessage = string.Format("You have insufficient rights to perform this operation. Missing {0} for {1}", privs, userAndApp);
					throw new AuthorizationException(exMessage, AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}
			}
		}

		/// <summary>
		/// Asserts that the current user of the session has the specified privilege on the object with the specified id.
		/// </summary>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">
		/// Thrown if the user does not have the specified privilege on the object.
		/// </exception>
		public virtual void AssertApplicationPrivilege(string strPrivilegeName, int iObjectID)
		{
			if(User.Username != User.SYSTEM_USERNAME)
			{
				var roles = m_GetAccessContainer().GetRoles();
				if(!PrivilegeManager.AccessController.CheckAccess(roles, UserID, strPrivilegeName, iObjectID))
				{
					string userAndApp = string.Format("{0}@{1}", User.Username, Application == null ? null : Application.Name);
					string exMessage = string.Format("You have insufficient rights to access object {0} using privilege {1} for {2}", iObjectID, strPrivilegeName, userAndApp);
					throw new AuthorizationException(exMessage, AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}
			}
		}

		/// <summary>
		/// Checks that item belongs to the same application as session user.
		/// </summary>
		/// <param name="boItem"></param>
		public void AssertApplicationID(IApplicationAwareBOItem boItem)
		{
			/* Within session security context, each application dependent object property (e.g user_folder_id, tag_id)
			 * should contain valid application id and match (or be equal, or const from derived type) application id
			 * supplied by session if not exception is thrown. */

			int appId = boItem.GetApplicationID();
			// An application id of zero is always rejected, even if the session application were
			// also zero.
			if (!(appId != 0 && appId == this.Application.ID))
			{
				throw new AuthorizationException("Item does not belong to the application (" + appId + ")", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
			}
		}

		/// <summary>
		/// Asserts that the current user of the session has user level access to the user with the specified id.
		/// </summary>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">
		/// Thrown if the user does not have access to the specified user.
		/// </exception>
		public void AssertUserLevelAccess(int iUserID)
		{
			if(!CheckUserLevelAccess(iUserID))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation. Missing _ReadData privilege to access User(" + iUserID + ")", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
		}

		/// <summary>
		/// Checks wether the current users belongs to the role with the specified quid
		/// </summary>
		/// <param name="strRoleName">The name the role to check</param>
		/// <returns></returns>
		public bool IsMemberOfRole(string strRoleName)
		{
			if(string.IsNullOrEmpty(strRoleName)) return false;

			RoleTag[] roles = m_GetAccessContainer().GetRoles();
			if(null == roles || roles.Length == 0) return false;

			// Role names must match exactly, including case.
			return Array.Exists(roles, delegate(RoleTag _role) { return string.Compare(_role.Name, strRoleName, StringComparison.InvariantCulture) == 0; });
		}

		public Privilege[] GetApplicationPrivileges()
		{
			RoleTag[] roles = m_GetAccessContainer().GetRoles();
			return Privitix.Directory.Security.PrivilegeManager.AccessController.GetApplicationPrivileges(roles, UserID).ToArray();
		}

		private AccessContainer m_GetAccessContainer()
		{
			int appId = ApplicationID;
			// Every access check below needs an application; zero means none has been set.
			if(appId == 0) throw new InvalidOperationException("Session application is not set.");

			// Double-checked lookup: the unlocked read is the fast path, and the second read under
			// the lock stops two threads from each creating a container for the same application.
			// Containers are per session instance and per application.
			AccessContainer container = _accessContainers[appId] as AccessContainer;
			if(container == null)
			{
				using(TimedLock.Lock(_accessContainers, "AccessContainer(x)"))
				{
					if((container = _accessContainers[appId] as AccessContainer) == null)
					{
						container = new AccessContainer(appId, this);
						_accessContainers[appId] = container;
					}
				}
			}
			return container;

		}

		/// <summary>
		/// Caches one user's roles and readable user ids for one application, and reloads them when
		/// the role or tag store version for that application changes.
		/// </summary>
		private class AccessContainer
		{
			int _applicationID;
			int[] _readDataUsers;
			RoleTag[] _roles;

			public AccessContainer(int iApplicationID, Session session)
			{
				_applicationID = iApplicationID;
				_session = session;
			}

			public int[] GetUserAccess()
			{
				int nRoleStoreVersion = RoleTagStore.GetInstance().GetStoreVersion(_applicationID);
				int nTagStoreVersion = UserTagStore.GetInstance().GetStoreVersion(_applicationID);

				if(!(_readDataUsers != null && _readDataLoadedWithRoleStoreVersion == nRoleStoreVersion &&  _readDataLoadedWithTagStoreVersion == nTagStoreVersion))
				{
					bool usersAreLoaded = false;
					UserTag[] tags = null;
					// GetTagAccess can wait on the stores, so it runs before the lock is taken and
					// its result is handed in for the first load only.
					if(null == _readDataUsers) 
					{
						//Query for tags with possible WaitHandle usage, do not lock before calling
						tags = GetTagAccess();
					}

					using(TimedLock.Lock(_lock, "AccessContainer.GetUserAccess()")) {
						nRoleStoreVersion = RoleTagStore.GetInstance().GetStoreVersion(_applicationID);
						nTagStoreVersion = UserTagStore.GetInstance().GetStoreVersion(_applicationID);

						if(!(_readDataUsers != null && _readDataLoadedWithRoleStoreVersion == nRoleStoreVersion && _readDataLoadedWithTagStoreVersion == nTagStoreVersion))
						{
							// The first load happens under the lock. A later reload, after a
							// version change, only records the new versions here and is done
							// below, outside the lock, with freshly read tags; the new array then
							// replaces the old reference in one assignment.
							if(_readDataUsers == null)
							{
								_readDataUsers = _initReadDataUsers(tags);
							} else {
								usersAreLoaded = true;
							}
							// Versions are recorded before the reload below finishes, so other
							// threads keep getting the previous array until the new one is
							// assigned.
							_readDataLoadedWithTagStoreVersion = nTagStoreVersion;
							_readDataLoadedWithRoleStoreVersion = nRoleStoreVersion;
						}
					}

					if(usersAreLoaded)
					{
						tags = GetTagAccess();
						_readDataUsers = _initReadDataUsers(tags);
					}

				}

				return _readDataUsers;
			}

			/// <summary>
			/// Builds a sorted array of distinct user ids, which the Array.BinarySearch calls in
			/// the access checks rely on.
			/// </summary>
			private int[] _initReadDataUsers(UserTag[] tags)
			{
				List<int> users = new List<int>();

				foreach(UserTag tag in tags)
				{
					// A tag of kind Me grants only the session's own user, whatever users the tag
					// lists.
					if(tag.Kind == UserTagKind.Me)
					{
						int nBinarySearchResult = -1;
						// A negative result is the complement of the insertion point. For [3, 7]
						// and id 5, BinarySearch returns -2, ~(-2) is 1, and inserting there gives
						// [3, 5, 7]. Ids already present are skipped.
						if((nBinarySearchResult = users.BinarySearch(_session.UserID)) < 0)
						{
							if(~nBinarySearchResult == users.Count) users.Add(_session.UserID);
							else users.Insert(~nBinarySearchResult, _session.UserID);
						}
					}
					else
					{
						foreach(int iUserID in tag.UsersIDs)
						{
							int nBinarySearchResult = -1;
							if((nBinarySearchResult = users.BinarySearch(iUserID)) < 0)
							{
								if(~nBinarySearchResult == users.Count) users.Add(iUserID);
								else users.Insert(~nBinarySearchResult, iUserID);
							}
						}
					}
				}
				return users.ToArray();
			}

			public RoleTag[] GetRoles()
			{
				int nRoleStoreVersion = RoleTagStore.GetInstance().GetStoreVersion(_applicationID);

				// Roles are reloaded only when the role store version differs from the one they
				// were loaded with; the second check under the lock stops parallel reloads.
				if(null == _roles || _rolesLoadedWithStoreVersion != nRoleStoreVersion)
				{
					using(TimedLock.Lock(_lock, "AccessContainer.GetRoles()"))
					{
						nRoleStoreVersion = RoleTagStore.GetInstance().GetStoreVersion(_applicationID);
						if(null == _roles || _rolesLoadedWithStoreVersion != nRoleStoreVersion)
						{
							_roles = RoleTagStore.GetInstance().Get(_session.UserID, _applicationID);
							_rolesLoadedWithStoreVersion = nRoleStoreVersion;
						}
					}
				}

				return _roles;
			}
			
			/// <summary>
			/// Not cached: each call reads both stores. Roles are taken straight from the store
			/// here rather than from the cached _roles.
			/// </summary>
			public UserTag[] GetTagAccess()
			{
				UserTag[] tags = UserTagStore.GetInstance().Get(_applicationID, true);
				RoleTag[] roles = RoleTagStore.GetInstance().Get(_session.UserID, _applicationID);

				List<UserTag> returnTags = new List<UserTag>();

				foreach(UserTag tag in tags)
				{
					if(Session._CheckApplicationPrivilege(roles, "_ReadData", tag.ID))
					{
						// Read access on a tag of kind All returns every tag of the application,
						// including tags not yet checked in this loop.
						if(tag.Kind == UserTagKind.All)
						{
							return tags;
						}
						returnTags.Add(tag);
					}
				}
				return returnTags.ToArray();
			}
			
			private object _lock = new object();
			private int _readDataLoadedWithTagStoreVersion = 0;
			private int _readDataLoadedWithRoleStoreVersion = 0;
			private int _rolesLoadedWithStoreVersion = 0;
			private Session _session;
		}

		private Hashtable _accessContainers = new Hashtable();



		/// <summary>
		/// Local time, like m_IsSessionValid; SessionsInvalidSince must therefore be set in local
		/// time, not UTC, for the comparison to hold.
		/// </summary>
		private DateTime m_dtValidSince = DateTime.Now;
		private ReaderWriterLock m_rwPriv = new ReaderWriterLock();

		private object m_lockThisSession = new object();

		/// <summary>
		/// Thread-static, so each request thread sees only the session it started;
		/// EndSessionRoundTrip or ClearCache must run before the thread is reused, or the next
		/// round trip on it inherits this session.
		/// </summary>
		[ThreadStatic]
		private static Session _session = null;
		private int m_iAppIndex = 0;
		private string m_strTransport = null;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private static DateTime m_dtSessionsInvalidSince = DateTime.MinValue;

		private User m_User;
		private int m_iExpireIncrement;

		private Dictionary<int, int[]> m_dicAppUsers = new Dictionary<int, int[]>();
		private Dictionary<int, int[]> m_dicAppTags = new Dictionary<int, int[]>();
		private List<Object> m_lstApp = new List<object>();

		/// <summary>
		/// Forces the session to emit a session event.
		/// IMPORTANT! This signal will not be queued since it's a
		/// synchronization mechanism event.
		/// </summary>
		public void Signal(string strOperation)
		{
			ObjectEventManager objEvtMgr = new ObjectEventManager();
			objEvtMgr.Signal(this, strOperation, null);
		}

		void ISignalError.OnError(Exception ex, string strOperation)
		{
			// We really don't want to leave the invalid session, therefore
			// we rethrow the exception.
			if (strOperation.Equals("ApplicationChanged") || strOperation.Equals("SourceAddressChanged"))
			{
				// Rethrowing makes a failed handler for these two events abort the property set
				// that raised them instead of leaving the session in the changed state.
				throw ex;
			}
		}

		public static DateTime SessionsInvalidSince
		{
			get
			{
				return Session.m_dtSessionsInvalidSince;
			}
			set
			{
				Session.m_dtSessionsInvalidSince = value;
			}
		}

		/// <summary>
		/// Get or Set the DateTime since when this session is a valid session.
		/// If the session is not valid, false will be returned on IsSessionValid().
		/// </summary>
		public DateTime ValidSince
		{
			get
			{
				return m_dtValidSince;
			}
			set
			{
				m_dtValidSince = value;
			}
		}

		/// <summary>
		/// This check has a side effect: a session found invalid is stamped valid from now, so only
		/// the first check after SessionsInvalidSince moves reports false.
		/// </summary>
		private bool m_IsSessionValid()
		{
			if (m_dtValidSince <= m_dtSessionsInvalidSince)
			{
				m_dtValidSince = DateTime.Now;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the bare IP address, or null for empty input or anything that is not an IP
		/// literal.
		/// </summary>
		private string m_StripIPAddressPortNumber(string strSourceAddress)
		{
			if (string.IsNullOrEmpty(strSourceAddress))
			{
				return null;
			}

			// IPv4?
			IPAddress ipAddress = null;
			if (IPAddress.TryParse(strSourceAddress, out ipAddress))
			{
				return ipAddress.ToString();
			}

			// IPv6?
			Uri uri = null;
			// Forms with a port, such as host:port or a bracketed IPv6 address with port, fail a
			// direct parse; prefixing a scheme lets Uri split the host off so it can be parsed
			// alone.
			if (Uri.TryCreate(string.Format("http://{0}", strSourceAddress), UriKind.Absolute, out uri) &&
				IPAddress.TryParse(uri.Host, out ipAddress)) {

				return ipAddress.ToString();
			}

			return null;
		}

		public Application Application
		{
			get
			{
				Application application = null;

				bool bGetAppFromIndex = false;
				// m_lstApp holds either a bare application id or a loaded Application. An id found
				// here is loaded, and the slot is replaced with the object under the writer lock
				// so later reads skip the load.
				int nApplicationIndex = m_AppIndex();

				using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(m_rwPriv, "Session.Application"))
				{
					if (m_lstApp.Count >= 1)
					{

						Object obj = m_lstApp[nApplicationIndex];

						if (obj.GetType() == typeof(int))
						{
							application = BOItem.CreateBoItem("applications", "application_id", (int)obj) as Application;
							bGetAppFromIndex = true;
						}
						else
						{
							application = obj as Application;
						}

					}
				}

				if (bGetAppFromIndex)
				{
					using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwPriv, "Session.get_Application"))
					{
						m_lstApp[nApplicationIndex] = application;
					}
				}

				return application;
			}
			set
			{
				// A null application or one with ID 0 is ignored without error.
				if (value != null && value.ID != 0)
				{
					bool bAppAlreadyExists = false;
					bool bAppIDAlreadyExists = false;

					using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwPriv, "Session.set_Application"))
					{

						int nIndex = 0;
						foreach (Object obj in m_lstApp)
						{
							if (obj.GetType() == typeof(int))
							{
								int iAppCorp = (int)obj;
								if (iAppCorp == value.ID)
								{
									bAppIDAlreadyExists = true;
									break;
								}
							}
							else
							{
								Application appCorp = obj as Application;
								if (appCorp != null && appCorp.ID == value.ID)
								{
									bAppAlreadyExists = true;
									break;
								}
							}

							nIndex++;
						}

						if (!bAppAlreadyExists && !bAppIDAlreadyExists)
						{
							m_lstApp.Add(value);
						}
						else if (bAppIDAlreadyExists)
						{
							// A slot holding only the id is replaced with the object; a slot
							// already holding an object for this id keeps that object.
							m_lstApp[nIndex] = value;
						}
						// When nothing matched, nIndex equals the old count, which is the index of
						// the item just added, so the session switches to it either way.
						this.m_iAppIndex = nIndex;
					}
					// ApplicationChanged fires only for an application new to this session, or
					// when the session has been invalidated since it became valid.
					if (!(bAppAlreadyExists || bAppIDAlreadyExists) || !m_IsSessionValid())
					{
						Signal("ApplicationChanged");
					}
				}
			}
		}

		public int ApplicationID
		{
			get
			{
				int nApplication = 0;

				using (Privitix.Threading.TimedReaderWriterLock.ReaderLock(m_rwPriv, "Session.get_ApplicationID"))
				{
					if (m_lstApp.Count >= 1)
					{

						int nApplicationIndex = m_AppIndex();
						Object obj = m_lstApp[nApplicationIndex];

						if (obj.GetType() == typeof(int))
						{
							nApplication = (int)obj;
						}
						else
						{
							Application application = obj as Application;
							if (application != null)
							{
								nApplication = application.ID;
							}
						}

					}
				}

				return nApplication;
			}
			set
			{
				if (value != 0)
				{
					bool bAppExists = false;
					bool bAppIDExists = false;
					using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwPriv, "Session.set_ApplicationID"))
					{

						int nIndex = 0;
						foreach (Object obj in m_lstApp)
						{
							if (obj.GetType() == typeof(int))
							{
								int iAppCorp = (int)obj;
								if (iAppCorp == value)
								{
									bAppIDExists = true;
									break;
								}
							}
							else
							{
								Application appCorp = obj as Application;
								if (appCorp != null && appCorp.ID == value)
								{
									bAppExists = true;
									break;
								}
							}
							nIndex++;
						}
						// Unknown ids are stored bare and loaded lazily by the Application getter.
						if (!bAppExists && !bAppIDExists)
						{
							m_lstApp.Add(value);
						}
						this.m_iAppIndex = nIndex;

					}
					if (!(bAppExists || bAppIDExists) || !m_IsSessionValid())
					{
						Signal("ApplicationChanged");
					}
				}
			}
		}

		public override void Update()
		{
			// Sessions with the source address "void", in any letter case, are never written, so
			// renewals and Close on them change only the in-memory object.
			if (this.SourceAddress != null && string.Compare("void", this.SourceAddress, true) == 0)
			{
				// Do not save this session.
				// Or any session not created by a client.
				// Implicit login would trigger this check!
			}
			else
			{
				base.Update();
			}
		}

		private int m_AppIndex()
		{
			return m_iAppIndex;
		}


		/// <summary>
		/// Terminates the session of a user. (Logout)
		/// </summary>
		public virtual void Close()
		{
			using (TimedLock.Lock(m_lockThisSession, "Session.Close"))
			{
				m_nlog.Info("Closing session " + this.ID);
				// A fixed date in the past makes every later CheckExpire throw
				// SessionExpiredException for this session.
				this.Expires = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				this.Update();

				ActivityCache.CloseSession(this);
			}
		}
	}
}
