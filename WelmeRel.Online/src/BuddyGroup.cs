/*
 * Manages a private group of GateUsers with one owner and any number of pending or full members,
 * and lets the owner share GPS data with them. Group and rights data are read and written through
 * a BuddyGroupDAOSQL, and the owner is kept in a cache that is loaded on demand and cleared when
 * the groups table reloads. Membership is mirrored: adding a member or accepting an invite also
 * puts this owner into the member's own group in the same application, and removing a member takes
 * the owner out of that group again. A new group must have its owner set before Update saves it.
 * For NMEA traffic, the first accepted connection creates a router named after the owner. FRWDT
 * makes the owner's connection the router's only data source, and FRRDT adds readers as sinks.
 */
namespace WelmeRel.Online
{
	using System;
    using NLog;
	
    using WelmeRel.Online.Directory.Buddy.DAO;
    using Privitix;
    using Privitix.Directory;
    using Privitix.Directory.DAO;
    using Privitix.DAO;
    using Privitix.Nmea;
    using Privitix.Threading;
    using WelmeRel.Online.Net;
    using WelmeRel.Online.Directory;

	/// <summary>
	/// <p>WelmeRel.Online.BuddyGroup extends <see cref="WelmeRel.Online.Directory.GateGroup">WelmeRel.Online.Directory.GateGroup</see> to provide an interface that enables
	/// <see cref="WelmeRel.Online.GateUser">WelmeRel.Online.GateUser's</see> to share GPS data between them in a <i>BuddyGroup</i>.</p>
	/// <p>Each <i>BuddyGroup</i> has exactly one owner, who gets the owner rights when a new group is saved.</p>
	/// <p>Users are invited with <see cref="InviteMember">InviteMember</see> and then get pending rights. They can
	/// <see cref="AcceptMembership">accept</see> or <see cref="DeclineMembership">decline</see> the membership.
	/// Accepting also makes the owner a member of the new member's own <i>BuddyGroup</i>.</p>
	/// <p>Only the <i>owner</i> writes <i>GPS data</i> to the group; the owner and the members may read it.</p>
	/// </summary>
	public class BuddyGroup : GateGroup, IDisposable
	{					  
        /// <summary>
        /// Cached owner, where null means not known yet. The Owner getter fills it from the
        /// database, the owner constructor and SetGroupRightsToUser set it directly, and
        /// m_buddyGroupDAO_Loaded clears it.
        /// </summary>
        private GateUser m_gateUserOwner = null;

        private BuddyGroupDAOSQL m_buddyGroupDAO
        {
            get
            {
                // The base keeps the DAO untyped. The cast throws InvalidCastException if some
                // other DAO type was set.
                return (BuddyGroupDAOSQL)this.DaoBaseObject;
            }
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created lazily by DoAddNmeaConnection. DoFRRDT and DoFRWDT use it without a null check,
        /// so they rely on a connection having been added first.
        /// </summary>
        private WelmeRel.Online.Net.NmeaRouter m_nmeaRouter = null;

		/// <summary>
		/// Create the BuddyGroup instance
		/// </summary>
		public BuddyGroup() :
            base(null)
		{        
            // The base gets null, so the DAO from the factory is attached here before
            // m_CommonSetup subscribes to its Loaded event.
            SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetBuddyGroupDAO());
            m_CommonSetup();

		}

        /// <summary>
        /// Create a BuddyGroup instance from an already created BuddyGroupDAOSQL instance
        /// </summary>
        /// <param name="buddyGroupDAO"></param>
        public BuddyGroup(BuddyGroupDAOSQL buddyGroupDAO)
            : base(buddyGroupDAO)
        {
            SetDaoObject(buddyGroupDAO);
            m_CommonSetup();
        }

        /// <summary>
        /// Create a BuddyGroup based on the owner and application
        ///
        /// The owner's existing BuddyGroup is loaded; if there is none, a new one is set up.
        /// </summary>
        /// <param name="gateUserOwner"></param>
        /// <param name="application"></param>
        public BuddyGroup(GateUser gateUserOwner, Application application)
            : this()
        {
            // Locks on the owner object so that lookups or set-ups of groups for the same owner
            // instance run one at a time.
            using (TimedLock.Lock(gateUserOwner))
            {
                bool bCreateNew = false;
                if (application != null)
                {
                    try
                    {
                        // Throws GroupNotFoundException when the owner has no group in this
                        // application, which switches to building a new, unsaved group.
                        this.LoadByOwner(gateUserOwner, application);
                    }
                    catch (Privitix.Directory.DAO.GroupNotFoundException)
                    {
                        bCreateNew = true;
                    }
                }
                else
                {
                    // Without an application, no lookup is possible, so a new group is always set
                    // up and ApplicationID stays unset.
                    bCreateNew = true;
                }

                if (bCreateNew)
                {
                    // For example, a username of user1 gives the name "user1 buddy list".
                    this.Name = gateUserOwner.Credentials.Username + " buddy list";
                    this.Description = "Your buddies";
                    this.IsPublic = false;
                    if (application != null)
                    {
                        this.ApplicationID = application.ID;
                    }
                }
            }
            // The owner is cached only after any load. If the load raises Loaded for the groups
            // table, the handler would otherwise clear a value set earlier.
            m_gateUserOwner = gateUserOwner;
            m_CommonSetup();
        }

        private void m_CommonSetup()
        {
            // Makes every later reload of the groups table drop the cached owner, so the Owner
            // getter reads it again.
            m_buddyGroupDAO.Loaded += new DAOBase.LoadedHandler(m_buddyGroupDAO_Loaded);
        }

        /// <summary>
        /// Adds a GateUser as member of this BuddyGroup, without adding the owner
        /// to the user's own BuddyGroup.
        /// </summary>
        /// <param name="gateUserToAdd">A GateUser.</param>		
        public virtual void AddMemberOneWay(GateUser gateUserToAdd)
        {
            // Grants full member admin and data rights and saves at once. The member's own group
            // is not touched, which is why AddUser calls this once for each direction.
            Rights groupRights = new Rights();

            groupRights.AdminRights = AdminRights.GetRights(GateGroup.GateGroupNamespace, AdminRight.Member);
            groupRights.DataRights = GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightMember);
            m_AddUserWithRights(gateUserToAdd, groupRights, true);
        }

        public virtual void RemoveUserOneWay(GateUser gateUserToRemove)
        {
            // Calls the base removal directly, which skips the owner check and the reverse-group
            // cleanup of this class's override, and then saves.
            base.RemoveUserFromGroup(gateUserToRemove);
            base.Update();
        }

        /// <summary>
        /// 'Invite' a new member to this BuddyGroup.
        /// The invited user will receive pending rights
        /// </summary>
        /// <param name="gateUserToInvite"></param>
        public virtual void InviteMember(GateUser gateUserToInvite)
        {
            // this owner checks are not optimal, but owner is only loaded from
            // DB if m_gateUserOwner is null (it is null after saving the object)
            if (this.Owner.ID == gateUserToInvite.ID)
            {
                // Owner may query the database here if no owner is cached yet.
                throw new InviteOwnerException("Error trying to invite the owner");
            }

            // The invitee is checked against full members first and then against pending members,
            // so a repeated invite fails with a different exception in each case.
            GateUserCollection members = this.GetByGroupRight(GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightMember));
            foreach (GateUser member in members)
            {
                if (member.ID == gateUserToInvite.ID)
                {
                    throw new InviteMemberException("User is already a member of this group");
                }
            }
            GateUserCollection pendingMembers = this.GetByGroupRight(GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightPending));
            foreach (GateUser pendingMember in pendingMembers)
            {
                if (pendingMember.ID == gateUserToInvite.ID)
                {
                    throw new InvitePendingException("User is already pending in group");
                }
            }

            // Pending rights act as the invitation. AcceptMembership later swaps them for member
            // rights.
            Rights rights = new Rights();
            rights.AdminRights = AdminRights.GetRights(GateGroup.GateGroupNamespace, AdminRight.Pending);
            rights.DataRights = GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightPending);

            m_AddUserWithRights(gateUserToInvite, rights, true);
        }

        /// <summary>
        /// Sets only data rights by ID. bUpdate decides whether the DAO is saved at once or left
        /// for a later Update.
        /// </summary>
        private void m_AddUserWithRights(User gateUserToAdd, GroupRights groupRights, bool bUpdate)
        {
            m_buddyGroupDAO.SetGroupRightsToUser(gateUserToAdd.ID, groupRights.ID);
            if (bUpdate)
            {
                m_buddyGroupDAO.Update();
            }
        }

        /// <summary>
        /// Sets the data and admin rights IDs together for the user.
        /// </summary>
        private void m_AddUserWithRights(User gateUserToAdd, Rights rights, bool bUpdate)
        {
            m_buddyGroupDAO.SetRightsToUser(gateUserToAdd.ID, rights.DataRights.ID, rights.AdminRights.ID);
            if (bUpdate)
            {
                m_buddyGroupDAO.Update();
            }
        }

        public virtual void AcceptMembership(GateUser gateUser)
        {
            Rights groupRights = new Rights();
            groupRights.AdminRights = AdminRights.GetRights(GateGroup.GateGroupNamespace, AdminRight.Member);
            groupRights.DataRights = GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightMember);

            GroupRights currentRights = new GroupRights();
            try
            {
                // Throws GroupRightsNotFoundException when the user has no rights in this group,
                // which is reported as UserNotFoundException.
                currentRights.LoadByUserAndGroup(gateUser, this);
            }
            catch (GroupRightsNotFoundException)
            {
                throw new UserNotFoundException("User does not exist in this BuddyGroup");
            }

            // Only a pending user is promoted. A user who is already a member, or the owner,
            // returns without any change.
            if (currentRights.Name == GroupRightPending)
            {
                // The promotion is saved before the reverse group is touched. An exception further
                // down therefore leaves this promotion in place.
                this.SetRightsToUser(gateUser, groupRights);
                this.Update();
                BuddyGroup reverseGroup = new BuddyGroup();
                // Loads the accepting user's own group in the same application. A
                // GroupNotFoundException is not caught here and reaches the caller.
                reverseGroup.m_LoadByOwner(gateUser.ID, this.ApplicationID);
                // The owner is first invited as pending and then, on the next line, given member
                // rights. InviteMember throws if the owner is already a member or pending there.
                reverseGroup.InviteMember(this.Owner);
                reverseGroup.SetRightsToUser(this.Owner, groupRights);
                reverseGroup.Update();
            }

        }

        public virtual void DeclineMembership(GateUser gateUser)
        {
            // Goes through this class's override, so a declining non-owner also loses the owner
            // from their own group, and a user not in the group causes no change.
            this.RemoveUserFromGroup(gateUser);
        }


        /// <summary>
        /// This method overrides <see cref="WelmeRel.Online.Directory.GateGroup.SetGroupRightsToUser">SetGroupRightsToUser( User user, GroupRights groupRights )</see>
        /// It checks that the groupRights don't use OWNER rights that already are set for another user. <p>A Group can <b>only</b> have 
        /// <b>one</b> owner, and the owner's rights can not be changed.</p>
        /// </summary>
        /// <param name="user"></param>
        /// <param name="groupRights"></param>
        public override void SetGroupRightsToUser(User user, GroupRights groupRights)
        {
            // The user type is checked by comparing the stored BOType string with GateUser's full
            // type name, not by a runtime type test.
            if (user.BOType.Equals(typeof(GateUser).FullName) == false )
            {
                throw new InvalidUserException("User must be of type GateUser");
            }
            // Rejects rights outside the three supported names. For owner rights, it also rejects
            // a second owner in this group and a user who already owns another buddy group.
            m_checkSetGroupRightsPreRequires(user, groupRights);

            // Owner rights are not written here; the user is only cached. Update writes the owner
            // rights when it saves a new group.
            if (groupRights.Name == GateGroup.GroupRightOwner)
            {

                if (!m_HasOwner)
                {
                    m_gateUserOwner = (GateUser)user;
                }
                else
                {
                    throw new InvalidOperationException(this.ToString() + " already has an owner");
                }
            }
            else
            {
                // m_IsOwner may query the database. This keeps the owner from being downgraded to
                // member or pending.
                if (m_IsOwner(user))
                {
                    throw new InvalidOperationException("Can not change owner group rights");
                }
                base.SetGroupRightsToUser(user, groupRights);
            }
        }



        private void m_validateGroupRights(GroupRights groupRights)
        {
            // Check what namespace and rights are allowed.
            bool bIsValidGroupRights = false;
            // Only the GateGroup namespace is allowed, with member, pending or owner rights. For
            // example, rights named "x" in namespace "ns" fail with "ns.x is not supported by this
            // group".
            if (groupRights.Namespace == GateGroup.GateGroupNamespace)
            {
                if (groupRights.Name == GateGroup.GroupRightMember ||
                    groupRights.Name == GateGroup.GroupRightPending ||
                    groupRights.Name == GateGroup.GroupRightOwner)
                {
                    bIsValidGroupRights = true;
                }
            }

            if (!bIsValidGroupRights)
            {
                throw new GroupRightsNotSupportedByGroup(groupRights.Namespace + "." + groupRights.Name + " is not supported by this group");
            }
        }

        public override void AddUser(User user, GroupRights rights)
        {
            if (user.BOType.Equals(typeof(GateUser).FullName) == false)
            {
                throw new InvalidUserException("User must be of type GateUser");
            }

            // Virtual dispatch runs this class's AddUser(User), which adds the user with member
            // rights in both directions. The next call then replaces those rights with the
            // requested ones.
            this.AddUser(user);
            try
            {
                this.SetGroupRightsToUser(user, rights);
            }
            catch (Exception ex)
            {
                // Undo
                try
                {
                    // If the rights cannot be set, the user is taken out again, which also removes
                    // the owner from the user's own group. Any failure during this undo is ignored
                    // and the first exception is rethrown.
                    this.RemoveUserFromGroup(user);
                }
                catch (Exception) { }
                throw ex;
            }
        }




        private void m_checkSetGroupRightsPreRequires(User user, GroupRights rights)
        {

            m_validateGroupRights(rights);
            // Prerequisites for owner rights: this group must not have an owner yet, and the user
            // must not already hold owner rights in any other buddy group.
            if (rights.Name == GateGroup.GroupRightOwner)
            {
                if (m_HasOwner)
                {
                    throw new BuddyGroupInvalidSetupException(this.Name + " already has an owner");
                }
                WelmeRel.Online.Directory.Buddy.BuddyGroupCollection buddyGroups = new WelmeRel.Online.Directory.Buddy.BuddyGroupCollection();
                buddyGroups.LoadByUserAndGroupRights(user, rights);
                // Any match is enough to refuse, and the message names the first group found.
                if (buddyGroups.Count > 0)
                {
                    throw new InvalidOperationException(user.ToString() + " already is owner in " + buddyGroups[0]);
                }
            }
        }





        /// <summary>
        /// This method overrides <see cref="WelmeRel.Online.Directory.GateGroup.AddUser">AddUser( User user)</see> and only accepts users of the type
        /// <see cref="WelmeRel.Online.GateUser">GateUser</see>. The owner of this group is also added to the user's own BuddyGroup.
        /// </summary>
        /// <param name="user"></param>
        public override void AddUser(User user)
        {
            if (user.BOType.Equals(typeof(GateUser).FullName) == false)
            {
                throw new InvalidUserException("User must be of type GateUser");
            }

            // A user already in the group, with any rights, is refused with InviteMemberException.
            if (!this.IsInGroup(user))
            {
                User gateUser = null;

                // Load the user's own buddy group
                BuddyGroup reverseGroup = new BuddyGroup();

                try
                {
                    // Turns the generic User into an object of its stored concrete type, which the
                    // casts below require.
                    gateUser = (User)user.CreateObjectAsBOType();
                    // The user must own a group in this application. Otherwise there is nowhere to
                    // add the owner, and the call fails before anything is written.
                    reverseGroup.m_LoadByOwner(gateUser.ID, this.ApplicationID);
                }
                catch (GroupNotFoundException)
                {
                    throw new InvalidOperationException(gateUser + " must be owner of a BuddyGroup");
                }

                // Each direction is saved by its own Update. If the second call fails, the first
                // addition stays.
                AddMemberOneWay((GateUser)gateUser);
                reverseGroup.AddMemberOneWay(this.Owner);
            }
            else
            {
                throw new InviteMemberException("User is already a member of this group");
            }
        }

        public virtual GateUserCollection GetByGroupRight(GroupRights right)
        {
            // Always builds and loads a new collection, so every call queries the database and
            // returns the current state.
            GateUserCollection members = new GateUserCollection();
            members.LoadByGroupAndGroupRight(this, right);
            return members;
        }

        /// <summary>
        /// Returns the current owner in this BuddyGroup.
        /// If it is not known yet, it is loaded from the database.
        /// Throws BuddyGroupInvalidSetupException if the group has no owner or more than one.
        /// </summary>
        public virtual GateUser Owner
        {
            get
            {
                // A successful load is cached. With zero or several owners nothing is cached, so
                // each call queries again and throws again.
                if (m_gateUserOwner == null)
                {
                    GateUserCollection owner = new GateUserCollection();
                    owner.LoadByGroupAndGroupRight(this, GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightOwner));
                    if (owner.Count == 1)
                    {
                        m_gateUserOwner = (GateUser)owner[0];
                    }
                    else if (owner.Count > 1)
                    {
                        throw new BuddyGroupInvalidSetupException("BuddyGroup has " + owner.Count + " owners.");
                    }
                    else
                    {
                        throw new BuddyGroupInvalidSetupException("BuddyGroup has no owner. " + this.Name);
                    }
                }

                return m_gateUserOwner;
            }

        }

        public override void RemoveUserFromGroup(User userToRemove, User userThatRemoves)
        {
            // No check is made when no remover is given or users remove themselves. Otherwise only
            // the owner or a member of the application's admin group may remove another user.
            if (userThatRemoves != null && userToRemove.ID != userThatRemoves.ID)
            {
                // Only the owner or an administrator of the application may remove other users.
                if (!m_IsOwner(userThatRemoves))
                {
                    Application app = new Application();
                    // The application is loaded by this group's ApplicationID so that its admin
                    // group can be checked.
                    app.LoadByID(this.ApplicationID);
                    if (!app.AdminGroup.IsInGroup(userThatRemoves))
                    {
                        throw new GroupAccessViolationException(string.Format("The user: {0} has insufficient rights to remove the user: {1} from group: {2}", userThatRemoves, userToRemove, this), GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
                    }
                }
            }

            this.RemoveUserFromGroup(userToRemove);
        }

        public override void RemoveUserFromGroup(User user)
        {
            if (user.BOType.Equals(typeof(GateUser).FullName) == false)
            {
                throw new InvalidUserException("User must be of type GateUser");
            }

            try
            {
                // A user who is not in the group is ignored without an error.
                if (this.IsInGroup(user))
                {

                    // Removing the owner removes the whole group. The flag makes any later request
                    // on this instance to remove the owner do nothing, because neither branch
                    // matches then.
                    if (this.Owner.ID == user.ID && !m_bOwnerFlagedRemoved)
                    {
                        m_bOwnerFlagedRemoved = true;
                        this.Remove();
                    }
                    else if (this.Owner.ID != user.ID)
                    {
                        // The member is removed and saved first. Then this owner is removed
                        // one-way from the member's own group, and a missing group there is
                        // ignored.
                        base.RemoveUserFromGroup(user);
                        base.Update();
                        try
                        {
                            // Also remove the owner from the removed user's own buddy group
                            BuddyGroup reverseGroup = new BuddyGroup();
                            reverseGroup.m_LoadByOwner(user.ID, this.ApplicationID);
                            reverseGroup.RemoveUserOneWay(this.Owner);
                        }
                        catch (GroupNotFoundException)
                        {
                        }
                    }
                }
            }
            catch (GroupNotFoundException)
            {
                // A GroupNotFoundException from the earlier steps is reported to the caller as
                // UserNotFoundException.
                throw new UserNotFoundException("User does not exist in this BuddyGroup");
            }
        }

        private void m_buddyGroupDAO_Loaded(DAOBase daoBase, string strTableName)
        {
            // Only a reload of the groups table clears the cache. Loads of other tables keep the
            // cached owner.
            if (strTableName == "groups")
            {
                m_gateUserOwner = null;
            }
        }

        public virtual void LoadByOwner(User gateUser, Application app)
        {
            // The application must not be null, since its ID is read directly.
            m_LoadByOwner(gateUser.ID, app.ID);
        }

        /// <summary>
        /// Takes raw IDs, so reverse groups can be loaded when only the user's ID and this group's
        /// ApplicationID are known.
        /// </summary>
        protected void m_LoadByOwner(int iUserId, int iAppId)
        {
            m_buddyGroupDAO.LoadByOwner(iUserId, iAppId);
        }

        /// <summary>
        /// Saves the BuddyGroup.
        /// 
        /// A new BuddyGroup must have an owner, who is saved if needed
        /// and then gets the owner rights in the group.
        /// </summary>
        public override void Update()
        {
            // A new group needs an owner from the owner constructor or from SetGroupRightsToUser.
            // Otherwise the save is refused before anything is written.
            if (this.IsNew == true)
            {
                if (m_gateUserOwner == null)
                {
                    throw new BuddyGroupInvalidSetupException("No Owner is set for this BuddyGroup");
                }
                // The group itself is saved first, then the owner rights are attached, and the
                // final Update saves them.
                base.Update();

                // Add the owner to the group.
                using (TimedLock.Lock(m_gateUserOwner))
                {
                    // An unsaved owner is stored before rights are given to it, under the same
                    // owner lock the constructor uses.
                    if (m_gateUserOwner.IsNew)
                    {
                        m_gateUserOwner.Update();
                    }
                }

                Rights groupRights;
                groupRights = new Rights();
                groupRights.DataRights = GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightOwner);
                groupRights.AdminRights = AdminRights.GetRights(GateGroup.GateGroupNamespace, AdminRight.Owner);
                // Calls the base directly, so the owner checks in this class's overrides do not
                // reject the first owner.
                base.SetRightsToUser(m_gateUserOwner, groupRights);
            }
            // For an existing group this is the only save. For a new group it saves the owner
            // rights added above.
            base.Update();
        }

        /// <summary>
        /// This method overrides GateGroup.Remove
        /// 
        /// Remove all the users that are members of this buddygroup.
        /// It will also remove the owner from this BuddyGroup
        /// </summary>
        public override void Remove()
        {
            UserCollection userCollection = new UserCollection();
            // Every user gets the rights cleanup before the group itself is removed.
            userCollection.LoadByGroup(this);
            foreach (User user in userCollection)
            {
                if (user.ID == this.Owner.ID)
                {
                    // The owner goes through the base removal, because this class's owner branch
                    // would call Remove again.
                    base.RemoveUserFromGroup(this.Owner);
                }
                else
                {
                    // Non-owners go through the override, which also removes this owner from each
                    // member's own group.
                    RemoveUserFromGroup(user);
                }
            }
            base.Remove();
        }



        /// <summary>
        /// Set once an owner removal has started Remove, so this instance does not start it a
        /// second time.
        /// </summary>
        private bool m_bOwnerFlagedRemoved = false;

        private bool m_HasOwner
        {
            get
            {
                UserCollection users = new UserCollection();
                // Always queries the database and ignores the cache. Any count of one or more
                // means an owner exists.
                users.LoadByGroupAndGroupRight(this, GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightOwner));
                bool result = false;
                if (users.Count > 0)
                {
                    result = true;
                }
                return result;
            }
        }

        private bool m_IsOwner(User user)
        {
            bool result = false;
            // A cached owner is compared by ID without a database query. Otherwise the owner
            // rights are loaded, and no owner gives false.
            if (m_gateUserOwner != null)
            {
                if (m_gateUserOwner.ID == user.ID)
                {
                    result = true;
                }
            }
            else
            {
                UserCollection users = new UserCollection();
                users.LoadByGroupAndGroupRight(this, GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightOwner));
                if (users.Count == 1)
                {
                    if (((User)users[0]).ID == user.ID)
                    {
                        result = true;
                    }
                }
                else if (users.Count > 1)
                {
                    // Several owners throw, as in the Owner getter, but unlike the getter this
                    // path never fills the cache.
                    throw new BuddyGroupInvalidSetupException("BuddyGroup has " + users.Count + " owners.");
                }
            }
            return result;
        }

        /// <summary>
        /// if owner is null, returns the base tostring 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses only the cache and never loads, so it does not touch the database. An owner
            // shown as x gives "x@BuddyGroup".
            if (m_gateUserOwner == null)
            {
                return base.ToString();
            }
            else
            {
                return m_gateUserOwner.ToString() + "@BuddyGroup";
            }
        }

        protected override bool DoAddNmeaConnection(NmeaConnection nmeaConn, GroupRights groupRights)
        {
            bool bResult = true;
            // The router is created once, on the first connection, and named after the owner's
            // username. If the owner cannot be resolved, the error is logged and the connection
            // refused, and a later connection tries again.
            if (m_nmeaRouter == null)
            {
                try
                {
                    using (TimedLock.Lock(this.Owner))
                    {
                        m_nmeaRouter = new NmeaRouter(this.Owner.Username);
                    }
                }
                catch (BuddyGroupInvalidSetupException ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    bResult = false;

                }
            }
            if (bResult == true)
            {
                // Only owner and member rights are accepted, so pending users cannot attach. The
                // router stays created even when this check refuses.
                if (groupRights.Namespace == GateGroup.GateGroupNamespace &&
                    (groupRights.Name == GateGroup.GroupRightOwner || groupRights.Name == GateGroup.GroupRightMember))
                {

                }
                else
                {

                    bResult = false;
                }
            }
            return bResult;
        }

        protected override bool DoFRRDT(NmeaConnection nmeaConn, FRRDT frrdt, GroupRights rights)
        {
            bool bResult = true;
            string strUsernameToSteer = frrdt.Username;
            double dblInterval = frrdt.Interval;
            string ownerUserName = null;

            try
            {
                // If the owner cannot be resolved, the error is logged and ownerUserName stays
                // null, so in practice only "_buddies" can match below.
                ownerUserName = this.Owner.Username;
            }
            catch (BuddyGroupInvalidSetupException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }

            // The comparison ignores case, so "OWNER1" matches an owner named owner1. A request
            // naming any other user is refused.
            if (string.Compare(strUsernameToSteer, ownerUserName, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                string.Compare(strUsernameToSteer, "_buddies", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                m_nlog.Info("NmeaConnection {0} will be added to READ from NmeaRouter {1}", nmeaConn, m_nmeaRouter);
                if (dblInterval == 0)
                {
                    // An interval of zero registers the connection as a raw sink.
                    m_nmeaRouter.AddRawSink(nmeaConn);
                }
                else
                {
                    if (string.Compare(strUsernameToSteer, "_buddies", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        m_nmeaRouter.AddNmeaSink(nmeaConn, dblInterval);
                    }
                    else
                    {
                        // A "_buddies" request with an interval gets only FRPOS route data, while
                        // a request for the owner gets NMEA data at that interval.
                        m_nmeaRouter.AddNmeaSink(nmeaConn, dblInterval, RouteDataType.FRPOS);
                    }
                }
            }
            else
            {
                // The FRRDT username is not the BuddyGroupOwners username.
                // never trust user input!
                bResult = false;
            }
            return bResult;
        }

        protected override bool DoFRWDT(NmeaConnection nmeaConn,  FRWDT frwdt, GroupRights rights)
        {
            bool bResult = true;

            GateUser gateUserOwner = null;
            try
            {
                gateUserOwner = this.Owner;
            }
            catch (BuddyGroupInvalidSetupException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
            // Only a connection belonging to the owner may write. Every other connection is
            // refused and the router source stays as it is.
            if (nmeaConn.GateUser.Equals(gateUserOwner))
            {
                m_nlog.Info("NmeaConnection {0} added to WRITE data to NmeaRouter {1}", nmeaConn, m_nmeaRouter);
                NmeaConnection oldSourceConnection = m_nmeaRouter.SourceConnection;
                m_nmeaRouter.SourceConnection = nmeaConn; // Set the data source!
                // Only one source is kept at a time. A different previous source is disposed,
                // while the same connection sending FRWDT again is kept.
                if (oldSourceConnection != null && !object.ReferenceEquals(oldSourceConnection, nmeaConn))
                {
                    m_nlog.Info("Replaces source in {0} with {1}. Disposes old connection", this, nmeaConn);
                    oldSourceConnection.Dispose();
                }
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }


	}
}
