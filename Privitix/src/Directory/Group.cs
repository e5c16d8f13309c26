using System;
using Privitix.DAO;
using Privitix.Directory.DAO;
using NLog;
using Privitix.Directory.Security;
using Privitix.Serialization;

namespace Privitix.Directory
{
    using DAO;
    using System.Collections.Generic;

    /// <summary>
    /// Members of a group is known as <see cref="User"/>. A group is also placed into an <see cref="Application"/>,
    /// which makes it possible to have multiple applications with the same group names and so on.
    /// The group also have access to a specific set of <see cref="Rights"/> in <see cref="Application"/>.
    /// </summary>
    [Serialize]
    public class Group : BOItem
    {

        #region Constructors... --------------------------------
        
        /// <summary>
        /// Construct a new Group object.
        /// </summary>
        public Group()
        {
            // Takes its DAO from the directory factory. The other constructor uses the DAO passed
            // in.
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetGroupDAO());
        }


        /// <summary>
        /// Construct a new Group object.
        /// </summary>
        public Group(GroupDAOSQL GroupDAO)
        {
            SetDaoObject(GroupDAO);
        }

        #endregion --------------------------------------------

        #region  Load... ---------------------------------------

        /// <summary>
        /// Name of the data rights that AddUser(User) gives to new members.
        /// </summary>
        public static readonly string GroupRightMember = "Member";

		/// <summary>
		/// Evaluates to "Privitix.Directory". Rights lookups are keyed by it, so moving Group to
		/// another namespace changes which rights are found.
		/// </summary>
		public static readonly string RightsNamespace = typeof(Group).Namespace;

        
        /// <summary>
	    /// Used to load a group by name, should only be used when you are looking specifically
	    /// for the name of the group only (all other values are ignored)
	    /// </summary>
	    /// <param name="strGroupName">Name of the group</param>
	    ///<remarks>If you need to specify the application you should use <see cref="LoadByNameAndApplication"/></remarks>
	    public virtual void LoadByName(string strGroupName)
        {
            // Group names can repeat across applications. Use LoadByNameAndApplication when the
            // application matters.
            m_groupDAO.LoadByName(strGroupName);
        }

        /// <summary>
        /// Used when you need so load a specific group within a <see cref="Application"/>. 
        /// This is something is normally done initially when a <see cref="User"/> logs in to
        /// an application or having a form for editing certain Group/Role on the web
        /// interface.
        /// </summary>
        /// <param name="strGroupName">Name of the group you are looking for</param>
        /// <param name="iApplicationID">ApplicationId that the group is assigned to</param>
        /// <remarks>It is possible to have one group with the same name but having different attributes, use the
        /// <see cref="Application"/> to provide objects that are named the same but belonging to
        /// different areas.</remarks>
        public virtual void LoadByNameAndApplication(string strGroupName, Int32 iApplicationID)
        {
            m_groupDAO.LoadByNameAndApplication(strGroupName, iApplicationID);
        }

        /// <summary>
        /// Determines if a Role should be created for the group, if so return the Role name
        /// </summary>
        /// <remarks>The role name is based on the BOType and the Name of the group.</remarks>
        /// <returns>If the group is to be tagged as a role, return the rolename, if not, return null</returns>
        public string ToRoleName()
        {
            // Each check pairs a distinct BOType or name, so at most one can match. BOType and
            // name are compared exactly and case-sensitively, and any other group gets null and no
            // role.
            string strRoleName = null;
            if (this.BOType == "WelmeRel.Online.VehicleGroup")
                strRoleName = "_Unit";
            if (this.Name == "Operators" && this.BOType == "Privitix.Directory.Group")
                strRoleName = "_Operator";
            if (this.Name == "Administrators" && this.BOType == "Privitix.Directory.AdministratorGroup")
                strRoleName = "_Administrator";
            if (this.BOType == "WelmeRel.BuddyTracker.BTBuddyGroup")
                strRoleName = "_Buddy";
            if (this.Name == "_SYSTEM" && this.BOType == "Privitix.Directory.Group")
                strRoleName = "_SYSTEM";				// Designated for the Web Manager System role

            return strRoleName;
        }

        #endregion --------------------------------- End of Load

        /// <summary>
		/// Add a <see cref="User"/> to the Group object. The user will get the
		/// default member rights. The new rights will be added to the database when calling
		/// <see cref="Update"/>.
		/// </summary>
		/// <param name="user">User to add</param>
		/// <exception cref="Privitix.DAO.IsNewException">When this group object is new, please
		/// call <see cref="Update"/> before using this method</exception>
		public virtual void AddUser(User user)
		{
			// New members get the Member admin rights and the Member data rights from
			// RightsNamespace.
			if (user == null) throw new ArgumentNullException("user", "user is null.");

            Rights rights = new Rights();
			rights.AdminRights = AdminRights.GetRights(RightsNamespace, AdminRight.Member);
            rights.DataRights = GroupRights.GetRights(RightsNamespace, GroupRightMember);

			AddUser(user, rights);
			
		}

		/// <summary>
		/// Add a <see cref="User"/> to the Group object. The new rights will be added to the database when calling
		/// <see cref="Update"/>.
		/// </summary>
		/// <param name="user">User to add</param>
		/// <param name="rights">Rights that the user should have within the
		/// group. Normally this will not be set to the user object directly.</param>
		/// <exception cref="Privitix.DAO.IsNewException">When this group object is new, please
		/// call <see cref="Update"/> before using this method</exception>
		public virtual void AddUser(User user, GroupRights rights)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
			if (rights == null) throw new ArgumentNullException("rights", "rights is null.");

			// The DAO needs the saved group's identity, so a group that was never updated is
			// refused before anything is written.
			if (m_groupDAO.IsBaseNew)
			{
				throw new IsNewException("For a new Group Update() must be called before calling this method.");
			}

			m_groupDAO.AddUser(user.ID, rights.ID);

            // New users, and users with no original application (0), are queued. Update recomputes
            // their OriginalApplicationID after the group is saved.
            if (user.IsNew || user.OriginalApplicationID == 0)
            {
                m_usersWithInvalidOriginalApplicationID.Add(user);
            }
        }

		public virtual void AddUser(User user, Rights rights)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
			if (rights == null) throw new ArgumentNullException("rights", "rights is null.");

			if (m_groupDAO.IsBaseNew)
			{
				throw new IsNewException("For a new Group Update() must be called before calling this method.");
			}

			// Both DataRights and AdminRights on rights must be set; only rights itself is
			// null-checked.
			m_groupDAO.AddUser(user.ID, rights.DataRights.ID, rights.AdminRights.ID);

            if (user.IsNew || user.OriginalApplicationID == 0)
            {
                m_usersWithInvalidOriginalApplicationID.Add(user);
            }
        }

		#region Private helper functions

		/// <summary>
		/// A user is added only to a role tag that already exists. A missing role is not created,
		/// and groups with no role name are skipped.
		/// </summary>
		private void m_AddToRole( int iUserID )
		{
			String strRoleName = this.ToRoleName();
			if( strRoleName != null )
			{
				RoleTagWriter roleTag = new RoleTagWriter();
				roleTag.LoadByName( strRoleName, this.ApplicationID );
				if (!roleTag.IsNew)
				{
					// The change is saved at once through the role tag, independent of
					// Group.Update.
					roleTag.UserIDs.Add( iUserID );
					roleTag.Update();
				}
			}
		}
		#endregion

        /// <summary>
        /// Get the track visibility of a <see cref="User"/> within this group object
        /// </summary>
        /// <param name="user">User to check</param>
        /// <returns>Returns the track visibility of the user in the group</returns>
        public virtual bool GetTrackVisibilityForUser(User user)
        {
            // user must not be null; its ID is read without a check.
            return m_groupDAO.GetTrackVisibilityForUser(user.ID);
        }

        #region Properties... ----------------------------------
        
        /// <summary>
        /// Get/Set Name of the group.
        /// </summary>
        [Serialize]
        public virtual string Name
        {
            get
            {
                return m_groupDAO.Name;
            }
            set
            {
                m_groupDAO.Name = value;				
            }
        }

        /// <summary>
        /// Get/Set when the group was created.
        /// </summary>
        [Serialize]
        public virtual DateTime Created
        {
            get
            {
                return m_groupDAO.Created;
            }
            set
            {
                m_groupDAO.Created = value;
            }
        }

        /// <summary>
        /// Get/Set Description of the group.
        /// </summary>
        [Serialize]
        public virtual string Description
        {
            get
            {
                return m_groupDAO.Description;
            }
            set
            {
                m_groupDAO.Description = value;
            }
        }

        /// <summary>
        /// Get/Set the ApplicationID of the group.
        /// </summary>
        public virtual Int32 ApplicationID
        {
            get
            {
                return m_groupDAO.ApplicationId;
            }
            set
            {
                m_groupDAO.ApplicationId = value;
            }
        }

        /// <summary>
        /// Is group public or not, default to <i>false</i>
        /// </summary>
        [Serialize]
        public virtual bool IsPublic
        {
            get
            {
                return m_groupDAO.IsPublic;
            }
            set
            {
                m_groupDAO.IsPublic = value;
            }
        }

        #endregion --------------------------------------------
        
		#region Rights Functions ...--------------------------
		/// <summary>
		/// Used to set the group rights of a user.
		/// </summary>
		/// <param name="user">User to set the rights of.</param>
		/// <param name="groupRights">
		/// Rights to set. Please
		/// see <see cref="GetGroupRightsForUser"/> for example
		/// on how to retrive a collection of possible rights.
		/// The value is user by ID.
		/// </param>
		/// <exception cref="ArgumentNullException">Raised when user is null.</exception>
		/// <exception cref="ArgumentNullException">Raised when groupRights is null.</exception>
		public virtual void SetGroupRightsToUser(User user, GroupRights groupRights)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
			if (groupRights == null) throw new ArgumentNullException("groupRights", "groupRights is null.");

			m_groupDAO.SetGroupRightsToUser(user.ID, groupRights.ID);
		}

		/// <summary>
		/// Used to set both <see cref="GroupRights"/> and
		/// <see cref="AdminRights"/> of a user.
		/// </summary>
		/// <param name="user">User to set the rights of.</param>
		/// <param name="rights">Rights to set</param>
		/// <exception cref="ArgumentNullException">Raised when user is null.</exception>
		/// <exception cref="ArgumentNullException">Raised when rights is null</exception>
		public virtual void SetRightsToUser(User user, Rights rights)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
			if (rights == null) throw new ArgumentNullException("rights", "rights is null.");

			m_groupDAO.SetRightsToUser(user.ID, rights.DataRights.ID, rights.AdminRights.ID);
		}

		#endregion

		/// <summary>
		/// Removes a user from this Group object.
		/// </summary>
		/// <param name="user">User to Remove</param>
		public virtual void RemoveUserFromGroup(User user)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
            
			m_groupDAO.RemoveUserFromGroup(user.ID);

            // A user whose original application was this group's application is queued. The next
            // Update recomputes that value, since this membership may have been its source.
            if (user.OriginalApplicationID == this.ApplicationID)
            {
                m_usersWithInvalidOriginalApplicationID.Add(user);
            }
		}

        /// <summary>
        /// Unlike the other overload, userToRemove is not null-checked. The second user is not read
        /// by this body.
        /// </summary>
        public virtual void RemoveUserFromGroup(User userToRemove, User userThatRemoves)
        {
            m_nlog.Info("Removing User = {0} from Group = {1}", userToRemove, this);

            m_groupDAO.RemoveUserFromGroup(userToRemove.ID);
            if (userToRemove.OriginalApplicationID == this.ApplicationID)
            {
                m_usersWithInvalidOriginalApplicationID.Add(userToRemove);
            }
        }

        public virtual void SetTracksPrivacyToUser(User user, bool bEnablePublicTracks)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "user is null.");
            }
            // The user's rights in this group are loaded, changed and saved here, without waiting
            // for Group.Update.
            GroupRights groupRights = new GroupRights();
            groupRights.LoadByUserAndGroup(user, this);
            groupRights.AddTrackPrivacyToUser(user, this, bEnablePublicTracks);
            groupRights.Update();
        }

        /// <summary>
        /// Get the GroupRight object reflecting the GroupRights of a user.
        /// </summary>
        /// <param name="user">The user to get the GroupRights of.</param>
        /// <returns>Returns GroupRight object refelecting the rights that
        /// the user has within the group. To change the rights, simply 
        /// call <see cref="SetRightsToUser"/>/<see cref="SetGroupRightsToUser"/>.</returns>
        /// <exception cref="ArgumentNullException">Raised when user is null.</exception>
        protected virtual GroupRights GetGroupRightsForUser(User user)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");
            
			GroupRights rights = new GroupRights();
			rights.LoadByUserAndGroup(user, this);
            
			return rights;
		}

		/// <summary>
		/// Checks wether a user is a part of the Group object
		/// </summary>
		/// <param name="user">The user to check</param>
		/// <returns>True if the user is in the Group, otherwise false</returns>
		public virtual bool IsInGroup(User user)
		{
			if (user == null) throw new ArgumentNullException("user", "user is null.");

			return m_groupDAO.IsInGroup(user.ID);
		}

		public virtual bool IsInGroup(Int32 iUserID)
		{
			return m_groupDAO.IsInGroup(iUserID);
		}

		/// <summary>
		/// Display group name
		/// </summary>
		/// <returns>Group name</returns>
		public override string ToString()
		{
			return Name;
		}

	    /// <summary>
	    /// Members whose only group is this one are removed as users, so no user is left without a
	    /// group. All other members only lose this membership.
	    /// </summary>
	    public override void Remove()
	    {
	        m_nlog.Info("Removing Group = {0}", this);
            m_nlog.Info("Check for users going orphan");

            UserCollection uc = new UserCollection();
            uc.LoadByGroup(this);

            m_nlog.Info("{0} members loaded", uc.Count);

            foreach (User user in uc)
	        {
                GroupCollection groupsForUser = new GroupCollection();
	            groupsForUser.LoadByUser(user);
	            // The collection comes from this group's members, so a count of 1 means this group
	            // is the user's only one.
	            if(groupsForUser.Count==1)
	            {
                    m_nlog.Info("Removing orphan user = {0}", user);
                    User userToRemove = (User)user.CreateObjectAsBOType();
                    userToRemove.Remove();
                    userToRemove.Update();
                    // The membership is dropped straight through the DAO, so orphaned users are
                    // not queued for recomputation.
                    m_groupDAO.RemoveUserFromGroup(user.ID);
                    continue;
	            }

	          // These removals can queue users. Their OriginalApplicationID is recomputed only if
	          // Update is called after Remove.
	          this.RemoveUserFromGroup(user, user);
	        }

	        base.Remove();

	        m_nlog.Info("Group removed");
	    }

        public override void Update()
        {
            if( this.IsNew && !this.IsPublic )
            {
                this.IsPublic = false;
            }

            // The group is saved first, so recomputing a user's original application sees the
            // current memberships.
            base.Update();

            foreach (User user in m_usersWithInvalidOriginalApplicationID)
            {
                // The system user keeps its OriginalApplicationID untouched.
                if (user.Name != User.SYSTEM_USERNAME)
                {
                    user.OriginalApplicationID = user.ResolveOriginalApplicationID();
                    user.Update();
                }
            }

            // The list is cleared only after all users are saved. If one update throws, every
            // queued user is retried on the next Update.
            m_usersWithInvalidOriginalApplicationID.Clear();
        }

        #region Members... -------------------------------------
        
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Typed view of DaoBaseObject. The cast throws if the DAO set on this object is not a
        /// GroupDAOSQL.
        /// </summary>
        private GroupDAOSQL m_groupDAO
        {
            get
            {
                return (GroupDAOSQL)DaoBaseObject;
            }
        }
        /// <summary>
        /// The same user can be queued more than once, and each entry is recomputed and saved.
        /// </summary>
        private List<User> m_usersWithInvalidOriginalApplicationID = new List<User>();

        #endregion --------------------------------------------
    }

    /// <summary>
    /// GroupCollection contains a collection of <see cref="Group"/> objects.
    /// </summary>
    public class GroupCollection : BOList
    {

        #region Members... -------------------------------------
        
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private GroupCollectionDAOSQL m_groupCollectionDAO
        {
            get
            {
                return (GroupCollectionDAOSQL)DaoBaseObject;
            }
        }

        #endregion --------------------------------------------

        #region Constructors... --------------------------------
        
		/// <summary>
		/// Constructor for a new GroupCollection
		/// </summary>
		public GroupCollection()
		{
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetGroupCollectionDAO());
		}

        #endregion --------------------------------------------

        #region  Load... ---------------------------------------
        
		/// <summary>
        /// Load all groups that a user is a member of. 
        /// </summary>
		/// <param name="user">The user whose groups are loaded.</param>
        public virtual void LoadByUser(User user)
        {
            // user must not be null; only its ID is passed on.
            m_groupCollectionDAO.LoadByUser(user.ID);
        }

        public virtual void LoadByUser(Int32 iUserID)
        {
            m_groupCollectionDAO.LoadByUser(iUserID);
        }

        public virtual void LoadByUserAndApplication(User user, Application app)
        {
            // Neither user nor app may be null; only their IDs are passed on.
            m_groupCollectionDAO.LoadByUserAndApplication(user.ID, app.ID);
        }


        public virtual void LoadByUserAndApplication(Int32 iUser, Int32 iApp)
        {
            m_groupCollectionDAO.LoadByUserAndApplication(iUser, iApp);
        }
        
        /// <summary>
        /// Loads all groups in the database
        /// </summary>
        public virtual void LoadAll()
        {
            m_groupCollectionDAO.LoadAll();
        }

		public virtual void LoadByUserAndGroupRights(User user, GroupRights groupRights)
		{
			m_groupCollectionDAO.LoadByUserAndGroupRights(user.ID, groupRights.ID);
		}

        public virtual void LoadByUserAndRights(User user, Rights rights)
        {
            // rights must have both DataRights and AdminRights set.
            m_groupCollectionDAO.LoadByUserAndRights(user.ID, rights.DataRights.ID, rights.AdminRights.ID);
        }

        public virtual void LoadByUserAndRightsAndApplication(User user, Rights rights, Application app)
        {
            m_groupCollectionDAO.LoadByUserAndRightsAndApplication(user.ID, rights.DataRights.ID, rights.AdminRights.ID, app.ID);
        }

        /// <summary>
        /// Load a list of groups that are of a specifc BOType.
        /// </summary>
        /// <param name="strBOType">BOType of groups to load.</param>
        public virtual void LoadByBOType(string strBOType)
        {
            m_groupCollectionDAO.LoadByBOType(strBOType);
        }

        public virtual void LoadByBoTypeAndApplication(string strBoType, Int32 iApplicationID)
        {
            m_groupCollectionDAO.LoadByBOTypeAndApplication(strBoType, iApplicationID);
        }

        public virtual void LoadByApplication(Int32 iApplicationID)
        {
            m_groupCollectionDAO.LoadByApplication(iApplicationID);
        }

        public virtual void LoadEmptyGroupsByApplication(Int32 iApplicationID)
        {
            m_groupCollectionDAO.LoadEmptyGroupsByApplication(iApplicationID);
        }

        #endregion ---------------------------------------------

        #region Other ...--------------------------------------------
        /// <summary>
        /// Creates a copy of a daoList, setting it to a new GroupCollection
        /// </summary>
        /// <param name="daoList">The daolist to clone</param>
        /// <returns>A new GroupCollection instance</returns>
        protected override BOList CreateCopy(DAOList daoList)
        {
            // The DAO created by the constructor is replaced at once by the given list.
            GroupCollection groups = new GroupCollection();
            groups.SetDaoObject(daoList);

            return groups;
        }

        /// <summary>
        /// Returns the type of Group that is hold in the GroupCollection
        /// </summary>
        /// <returns>Type of Group</returns>
        protected override Type GetItemType()
        {
            return typeof(Group);
        }
        #endregion Other -----------------------------------
    }

    public class GroupReferrers : Referrers
    {
        #region Members... -------------------------------------
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private GroupReferrersDAOSQL m_DAO
        {
            get
            {
                return (GroupReferrersDAOSQL)DaoBaseObject;
            }
        }

        #endregion

        #region Constructors... --------------------------------

        public GroupReferrers()
            : base()
        {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetGroupReferrersDAO());
        }

        #endregion

        #region Load... ---------------------------------------
        public virtual void LoadByGroupId(Int32 iGroupId)
        {
            m_DAO.LoadGroupId(iGroupId);
        }

        public void LoadByGroupNameAndApplication(string strGroupName, Int32 iAppId)
        {
            m_DAO.LoadGroupNameAndApplication(strGroupName,iAppId);
        }
        #endregion

    }

    /// <summary>
    /// Used to log the root urls that drives traffic to the active directory.
    /// </summary>
    [Serialize]
    public class GroupReferrersLog : BOList
    {
        #region Members... -------------------------------------
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private GroupReferrersLogDAOSQL m_DAO
        {
            get
            {
                return (GroupReferrersLogDAOSQL)DaoBaseObject;
            }
        }

        public override object this[int index]
        {
            get
            {
                // Reads come straight from the DAO, while writes go through BOList.
                return m_DAO[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion

        #region Constructors... --------------------------------

        public GroupReferrersLog()
            : base()
        {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetGroupReferrersLogDAO());
        }

        #endregion

        #region Load... ---------------------------------------
        public virtual void LoadGroupId(Int32 iGroupId)
        {
            m_DAO.LoadGroupId(iGroupId);
        }

        public virtual void LoadByGroupNameAndAppId(String strGroupName, int iAppId)
        {
            m_DAO.LoadByGroupNameAndAppId(strGroupName, iAppId);
        }

        public virtual void LogUrl(Int32 iGroupID, Uri uri)
        {
            m_DAO.LogUrl(iGroupID, uri);
        }
        #endregion

        [Serialize]
        public virtual IEnumerable<ReferrerLogInfo> ReferrerInfo
        {
            get
            {
                return m_DAO.ReferrerInfo;
            }
        }

        protected override Type GetItemType()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
