using System;

using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Threading;
using Privitix.Nmea;

using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online {
  /// <summary>
  /// Group whose members share vehicle positions; admin rights decide who may manage membership,
  /// data rights decide who may read or write positions through the routers held here.
  /// </summary>
  public class VehicleGroup : GateGroup {

    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Connections that read every member at once (the "_buddies" or group-name reads); each new
    /// router gets a sink for each of them.
    /// </summary>
    private System.Collections.ArrayList m_listBuddiesReaders = new System.Collections.ArrayList();

    /// <summary>
    /// One router per writing username; lock this list with TimedLock whenever it is read or
    /// changed, since reads and writes arrive on different connections.
    /// </summary>
    private NmeaRouterList m_listRouters = new NmeaRouterList();

    /// <summary>
    /// Define whether this group is flaged for physical delete on the DB when save.
    /// </summary>
    private bool bFlagedForDeleteGroup = false;

    /// <summary>
    /// Define whether this group has been removed from the DB
    /// </summary>
    private bool bIsRemoved = false;

    public VehicleGroup() : base(null) {
      SetDaoObject(GateDAOFactory.GetDAOFactory().GetVehicleGroupDAO());
    }

    public VehicleGroup(WelmeRel.Online.Directory.Vehicle.DAO.VehicleGroupDAOSQL vehicleGroupDAO)
      : base(vehicleGroupDAO) {
      SetDaoObject(vehicleGroupDAO);
    }
       
    /// <inheritdoc/>
    public override void SetGroupRightsToUser(User user, GroupRights groupRights) {
      // Rejects data rights outside reader, writer and reader-writer of this namespace before
      // anything is stored.
      m_ValidateGroupRights(groupRights);

      base.SetGroupRightsToUser(user, groupRights);
    }

    /// <inheritdoc/>
    protected override bool DoAddNmeaConnection(NmeaConnection nmeaConn, GroupRights rights) {
      // Accepts a connection only with reader, writer or reader-writer rights in this group's
      // namespace; any other rights return false.
      bool bRet = true;

      // Check right if any of reader/writer/readerWriter
      if ((rights.Namespace == GateGroupNamespace)
        && ((rights.Name == GroupRightReader)
        || (rights.Name == GroupRightWriter)
        || (rights.Name == GroupRightReaderWriter))) {
      } else {
        bRet = false;
      }
      return bRet;
    }

    /// <inheritdoc/>
    protected override bool DoFRRDT(NmeaConnection nmeaConn, FRRDT frrdt, GroupRights rights) {
      bool bRet = true;
      // Reads need reader or reader-writer rights; null rights or writer-only rights return false.
      if ((rights != null) && (rights.Name == GroupRightReader || rights.Name == GroupRightReaderWriter)) {

        string username = frrdt.Username;
        double interval = frrdt.Interval;

        // Reading "_buddies" or the group's own name, compared ignoring case, subscribes to all
        // members instead of one user.
        if (String.Compare(username, "_buddies", StringComparison.InvariantCultureIgnoreCase) == 0
          || String.Compare(username, Name, StringComparison.InvariantCultureIgnoreCase) == 0) {
          // An interval of zero would mean raw data from every member, which is refused further
          // down; only timed FRPOS reads are allowed for the whole group.
          if (interval != 0) {
            // We are reading from all users
            using (TimedLock tl = TimedLock.Lock(m_listBuddiesReaders)) {
              // Registered first so that a router created by a writer from this point on also gets
              // this reader through m_addBuddiesReaders.
              m_listBuddiesReaders.Add(nmeaConn);
            }

            // Add a route from all current users to this connection
            using (TimedLock tl = TimedLock.Lock(m_listRouters)) {
              foreach (NmeaRouter nmeaRouter in m_listRouters) {
                nmeaRouter.AddNmeaSink(nmeaConn, interval, RouteDataType.FRPOS);
                m_nlog.Info("NmeaConnection {0} added to READ from NmeaRouter {1}", nmeaConn, nmeaRouter);
              }
            }

            // Add the last FRPOS for all users in the group
            string[] rightNames = new string[2] { GroupRightReaderWriter, GroupRightWriter };
            GateUserSearch userSearch = new GateUserSearch();
            userSearch.LoadGroupUsers(ID, rightNames);
            FRPOS[] frposses = userSearch.ToFRPOS();

            // Seeds the new reader with stored last positions of members who may write, so it sees
            // something before live data arrives.
            foreach (FRPOS frpos in frposses) {
              if (frpos != null) {
                //Check if some alive user has filled the router. We must do this directly.
                //Old data will be ignored in the PublishRunnable.
                bool bAlreadyExist = false;
                // A live router for the user means fresh data will come from it, so the stored
                // position is skipped; stale data from a race is dropped by the publisher.
                using (TimedLock tl = TimedLock.Lock(m_listRouters)) {
                  bAlreadyExist = m_listRouters.IsUsernameInList(frpos.Username);
                }
                if (!bAlreadyExist) {
                  nmeaConn.WelmeRelToProtocol(frpos.ToSentence());
                }
              } else {
                m_nlog.Warn("Unexpected error FRPOS fetched from DB is NULL");
              }
            }
          } else {
            m_nlog.Warn("Trying to read ALL from _buddies");
            bRet = false;
          }
        } else {
          // Only follow users with READ or READWRITE access rights

          bool bUserHasWriteRights = false;
          // Any failure to load the user or its rights, such as an unknown username, leaves
          // bUserHasWriteRights false, and the read is refused instead of throwing.
          try {
            // Attemp to load user with username to get the target users right in this group.
            User user = new User();
            user.LoadByUsername(username);
            GroupRights groupRights = GetGroupRightsForUser(user);
            // Following a single user is only allowed if that user may write in this group;
            // otherwise there would be no source to route from.
            if (groupRights.Name == GroupRightReaderWriter || groupRights.Name == GroupRightWriter) {
              bUserHasWriteRights = true;
            }
          } catch (Exception e) { 
            // We could not load user
          }

          if (bUserHasWriteRights) {
            NmeaRouter nr = null;
            bool bNew = false;

            using (TimedLock tl = TimedLock.Lock(m_listRouters)) {
              // CreateByUsername returns the existing router or adds one; a change in Count tells
              // whether it was newly created.
              int iLengthOld = m_listRouters.Count;
              nr = m_listRouters.CreateByUsername(username);
              bNew = (iLengthOld != m_listRouters.Count) ? true : false;
            }
            m_nlog.Info("NmeaConnection {0} added to READ from NmeaRouter {1}", nmeaConn, nr);

            if (bNew) {
              // Called outside the router lock; it takes the readers lock, so the two locks are
              // never held together here.
              m_addBuddiesReaders(nr);
            }

            // Interval zero asks for every sentence as it arrives; any other value gives timed
            // NMEA output.
            if (interval == 0) {
              nr.AddRawSink(nmeaConn);
            } else {
              nr.AddNmeaSink(nmeaConn, interval);
            }
          } else {
            bRet = false;
          }
        }
      } else {
        bRet = false;
      }

      return bRet;
    }

    /// <inheritdoc/>
    protected override bool DoFRWDT(NmeaConnection nmeaConn, FRWDT frwdt, GroupRights rights) {
      bool bRet = true;
      // Writing needs writer or reader-writer rights; anything else, including null, returns
      // false.
      if ((rights != null) && (rights.Name == GroupRightWriter || rights.Name == GroupRightReaderWriter)) {
        
        string sourceUsername = nmeaConn.GateUser.Username;
        NmeaRouter nmeaRouter;
        bool bCreated = false;

        using (TimedLock tl = TimedLock.Lock(m_listRouters)) {
          // Same create-or-get check on Count as in DoFRRDT; only a new router needs the
          // group-wide readers attached.
          int iLengthOld = m_listRouters.Count;
          nmeaRouter = m_listRouters.CreateByUsername(sourceUsername);
          bCreated = (m_listRouters.Count == iLengthOld) ? false : true;
        }

        if (bCreated) {
          m_addBuddiesReaders(nmeaRouter);
        }

        m_nlog.Info("NmeaConnection {0} added to WRITE data to NmeaRouter {1} in VehicleGroup {2}", nmeaConn, nmeaRouter, this);
        NmeaConnection ncOld = nmeaRouter.SourceConnection;
        // Only one source per username: a second writing connection for the same user takes over
        // the router, and the old one stops feeding it.
        nmeaRouter.SourceConnection = nmeaConn;
        if (ncOld != null) {
          m_nlog.Info("Replaces source in {0} with {1}", this, nmeaConn);
        }
      } else {
        bRet = false;
      }

      return bRet;
    }

    /// <summary>
    /// Attaches every group-wide reader to a router; a reader whose config is missing or not an
    /// FRRDT is logged and skipped, and the rest still get added.
    /// </summary>
    private void m_addBuddiesReaders(NmeaRouter nmeaRouter) {
      using (TimedLock tl = TimedLock.Lock(m_listBuddiesReaders)) {
        foreach (NmeaConnection nmeaConn in m_listBuddiesReaders) {
          try {
            FRRDT frrdt = (FRRDT)this.ConnectionConfig(nmeaConn);
            nmeaRouter.AddNmeaSink(nmeaConn, frrdt.Interval, RouteDataType.FRPOS);
          } catch (Exception e) {
            m_nlog.WarnException(e.GetType().ToString(), e);
          }
        }
      }
    }

    /// <inheritdoc/>
    protected override void DoDisconnect(NmeaConnection nmeaConn) {
      // Only the group-wide reader list is cleaned here; sinks on routers are left as they are.
      using (TimedLock tl = TimedLock.Lock(m_listBuddiesReaders)) {
        m_listBuddiesReaders.Remove(nmeaConn);
      }
    }

    /// <summary>
    /// Direct owner assignment is only for a group with no owner yet; once an owner exists, owners
    /// must go through ApplyToGroup and AcceptAsOwner.
    /// </summary>
    public void AddOwner(User owner) {
      if (!owner.BOType.Equals(typeof(GateUser).FullName)) {
        throw new InvalidUserException("User must be of type GateUser");
      } else if (!HasOwner) {
        Rights rights = new Rights();
        rights.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Owner);
        rights.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);
        base.AddUser(owner, rights);
        // Saved at once so that HasOwner, which reads from storage, sees the new owner.
        this.Update();
      } else {
        throw new InvalidGroupOperationException("Group already has an owner. You should use the standard procedure to add owner. First ApplyToGroup And the AcceptAsOwner");
      }
    }
    
    /// <summary>
    /// Adds a user to the group according to the rights
    /// </summary>
    /// <param name="user">
    /// The User to add
    /// </param>
    /// <param name="rights">
    /// The rights that the user should be given in the group
    /// </param>
    public override void AddUser(User user, GroupRights rights) {
      // Always added as Member with the given data rights; the rights are checked in AddUser(User,
      // Rights).
      Rights r = new Rights();
      r.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Member);
      r.DataRights = rights;

      AddUser(user, r);
    }
    
    /// <summary>
    /// Adds a user to the group with default rights and admin rights
    /// </summary>
    /// <param name="user">The Users to add</param>
    public override void AddUser(User user) {
      Rights rights = new Rights();
      rights.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Member);
      rights.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);

      AddUser(user, rights);
    }

    /// <summary>
    /// Adds a user to the group according to rights
    /// </summary>
    /// <param name="user">The User to add</param>
    /// <param name="rights">
    /// The Rights to add the User with.
    /// Default rights are AdminRight.Member and GroupRights.ReaderWriter
    /// for this group.
    /// </param>
    /// <exception cref="InvalidUserException">
    /// Thrown if user is not of type GateUser
    /// </exception>
    /// <exception cref="Privitix.Directory.AdminRightsNotSupportedByGroup">
    /// Thrown if the AdminRight used is not supported by this subclass of Group
    /// </exception>
    public override void AddUser(User user, Rights rights) {
      // Every failure is logged and rethrown; "throw e" resets the stack trace to this method.
      try {
        // The group must already be saved, since membership rows refer to its ID.
        if (!this.IsNew) {
          if (!user.BOType.Equals(typeof(GateUser).FullName)) {
            throw new InvalidUserException(
              "User must be of type GateUser",
              InvalidUserException.PredefinedLangKeys.EX_INVALIDUSEREXCEPTION_ALREADYOWNER);
          }
          // Throws for admin or data rights that this group does not allow, before anything is
          // written.
          m_ValidateRights(rights);
          base.AddUser(user, rights);
          this.Update();
        } else {
          throw new Privitix.DAO.IsNewException("Call Update() before add an user");
        }
      } catch (Exception e) {
        m_nlog.ErrorException(e.Message, e);
        throw e;
      }
    }

    /// <summary>
    /// Applies to the group. This method is for normal users to apply for membership in a group.
    /// </summary>
    /// <param name="user">
    /// The user to apply o the group.
    /// </param>
    public void ApplyToGroup(User user) {
      // If the user is already in the group as Owner, Member, Moderator or Prospect, this throws; a
      // user already Pending falls through and is added as Pending again.
      if (!user.BOType.Equals(typeof(GateUser).FullName)) {
        throw new InvalidUserException("User must be of type GateUser",
          InvalidUserException.PredefinedLangKeys.EX_INVALIDUSEREXCEPTION_ALREADYOWNER);
      } else if (IsInGroup(user)) {
        //Check what type of user already is set to and 
        //adjust the exception message accordingly
        Rights rights = new Rights();
        rights.LoadByUserAndGroup(user, this);
        if (rights != null) {
          if (rights.AdminRights.AdminRight == AdminRight.Owner) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Owner of group: {1}", user, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER);
          } else if (rights.AdminRights.AdminRight == AdminRight.Member) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Member of group: {1}", user, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMEMBER);
          } else if (rights.AdminRights.AdminRight == AdminRight.Moderator) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Moderator of group: {1}", user, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMODERATOR);
          } else if (rights.AdminRights.AdminRight == AdminRight.Prospect) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already pending of group: {1}", user, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYPENDING);
          }
        }
      }

      Rights r = new Rights();
      // Applicants get Pending admin rights and no data rights, so they cannot read or write
      // positions until accepted.
      r.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Pending);
      r.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightNoDataRights);

      // Goes straight to base.AddUser, skipping m_ValidateRights, which would reject the
      // no-data-rights value.
      base.AddUser(user, r);

      this.Update();
    }

    /// <summary>
    /// Accept as Member. This method is used by an administrator to accept a user as member or to add the user to the group as a member
    /// </summary>
    /// <param name="userToAccept">
    /// The user to accept
    /// </param>
    /// <param name="userThatAdds">
    /// The user that adds the user because he/she is administrator
    /// </param>
    public void AcceptAsMember(User userToAccept, User userThatAdds) {
      if (!userToAccept.BOType.Equals(typeof(GateUser).FullName)) {
        throw new InvalidUserException("User must be of type GateUser", InvalidUserException.PredefinedLangKeys.EX_INVALIDUSEREXCEPTION_ALREADYOWNER);
      } else {
        AdminRights ar = new AdminRights();
        try {
          ar.LoadByUserAndGroup(userThatAdds, this);
          // Owners and moderators may accept members; having no rights row in the group counts as
          // no access.
          if (ar.AdminRight != AdminRight.Owner
            && ar.AdminRight != AdminRight.Moderator) {
            throw new GroupAccessViolationException(
              string.Format("User {0} has not access to perform this operation", userThatAdds),
              GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
          }
        } catch (Privitix.Directory.DAO.AdminRightsNotFoundException) {
          throw new GroupAccessViolationException(
            string.Format("User {0} has not access to perform this operation", userThatAdds),
            GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
        }

        // The user must already be in the group as Pending or Prospect; being Owner, Member or
        // Moderator already throws.
        m_preAcceptValidation(userToAccept);

        Rights rights = new Rights();
        rights.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Member);
        rights.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);
        base.SetRightsToUser(userToAccept, rights);

        this.Update();
        m_nlog.Info("Accept Member User = {0} Group = {1}", userToAccept, this);
      }
    }

    /// <summary>
    /// Accept as Moderator. Promotes a user to Moderator in this group. 
    /// </summary>
    /// <param name="userToAccept">
    /// The user to accept as Moderator.
    /// </param>
    /// <param name="userThatAdds">
    /// The User that makes the operation and must be Owner of this group.
    /// </param>
    public void AcceptAsModerator(User userToAccept, User userThatAdds) {
      if (!userToAccept.BOType.Equals(typeof(GateUser).FullName)) {
        throw new InvalidUserException(
          "User must be of type GateUser", 
          InvalidUserException.PredefinedLangKeys.EX_INVALIDUSEREXCEPTION_ALREADYOWNER);
      } else {
        AdminRights ar = new AdminRights();
        try {
          ar.LoadByUserAndGroup(userThatAdds, this);
          // Only an owner may make moderators.
          if (ar.AdminRight != AdminRight.Owner) {
            throw new GroupAccessViolationException(
              string.Format("User {0} has not access to perform this operation", userThatAdds),
              GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
          }
        } catch (Privitix.Directory.DAO.AdminRightsNotFoundException) {
          throw new GroupAccessViolationException(
            string.Format("User {0} has not access to perform this operation", userThatAdds),
            GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
        }

        m_preAcceptValidation(userToAccept);

        Rights rights = new Rights();
        rights.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Moderator);
        rights.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);
        base.SetRightsToUser(userToAccept, rights);
        
        m_nlog.Info("Accept Moderator User = {0} Group = {1}", userToAccept, this);
        this.Update();
      }
    }

    /// <summary>
    /// Accept as Owner. Promotes a user to Owner in this group. 
    /// </summary>
    /// <param name="userToAccept">
    /// The user to accept as owner.
    /// </param>
    /// <param name="userThatAdds">
    /// The User that calls this function and must be Owner of this group.
    /// </param>
    public void AcceptAsOwner(User userToAccept, User userThatAdds) {
      if (!userToAccept.BOType.Equals(typeof(GateUser).FullName)) {
        throw new InvalidUserException("User must be of type GateUser", InvalidUserException.PredefinedLangKeys.EX_INVALIDUSEREXCEPTION_ALREADYOWNER);
      } else {
        AdminRights ar = new AdminRights();
        try {
          ar.LoadByUserAndGroup(userThatAdds, this);
          // Only an owner may make another owner.
          if (ar.AdminRight != AdminRight.Owner) {
            throw new GroupAccessViolationException(
              string.Format("User {0} has not access to perform this operation", userThatAdds),
              GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
          }
        } catch (Privitix.Directory.DAO.AdminRightsNotFoundException) {
          throw new GroupAccessViolationException(
            string.Format("User {0} has not access to perform this operation", userThatAdds),
            GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
        }

        m_preAcceptValidation(userToAccept);

        Rights rights = new Rights();
        rights.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Owner);
        rights.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);
        base.SetRightsToUser(userToAccept, rights);

        this.Update();
        m_nlog.Info("Accept Owner User = {0} Group = {1}", userToAccept, this);
      }
    }

    /// <summary>
    /// Throws unless the user is in the group with an admin right other than Owner, Member or
    /// Moderator, which in practice means Pending or Prospect.
    /// </summary>
    private void m_preAcceptValidation(User userToAccept) {
      // Check that user is part of the group
      if (IsInGroup(userToAccept)) {
        Rights rights = new Rights();
        rights.LoadByUserAndGroup(userToAccept, this);
        if (rights != null) {
          if (rights.AdminRights.AdminRight == AdminRight.Owner) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Owner of group: {1}", userToAccept, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYOWNER);
          } else if (rights.AdminRights.AdminRight == AdminRight.Member) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Member of group: {1}", userToAccept, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMEMBER);
          } else if (rights.AdminRights.AdminRight == AdminRight.Moderator) {
            throw new InvalidGroupOperationException(
              string.Format("The user: {0} is already Moderator of group: {1}", userToAccept, this),
              InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_ALREADYMODERATOR);
          }
        }
      } else {
        throw new UserNotInGroupException(
          string.Format("User must be in group as {0} or {1}", AdminRight.Pending, AdminRight.Prospect),
          UserNotInGroupException.PredefinedLangKeys.EX_USERNOTINGROUPEXCPTION_NOTINGROUP);
      }
    }

    /// <summary>
    /// Deny Membership. Fails if the userToRemove are not member or fails if userThatRemoves does not have access to remove the user.
    /// </summary>
    /// <param name="userToRemove">
    /// The user that is denied as membership.
    /// </param>
    /// <param name="userThatRemoves">
    /// The user that tries to remove the userToRemove
    /// </param>
    public void DenyMembership(User userToRemove, User userThatRemoves) {
      RemoveUserFromGroup(userToRemove, userThatRemoves);
      m_nlog.Info("Deny membership User = {0} Group = {1}", userToRemove, this);
    }

    /// <summary>
    /// Removing a user always needs the acting user, so that rights can be checked.
    /// </summary>
    public override void RemoveUserFromGroup(User user) {
      throw new InvalidGroupOperationException("This method is not allowed for vehicle group, User RemoveUserFromGroup(User userToRemove, User userThatRemoves) instead");
    }

    public override void RemoveUserFromGroup(User userToRemove, User userThatRemoves) {
      AdminRights arToRemove = new AdminRights();
      AdminRights arThatRemoves = new AdminRights();

      // False when the user has no rights row in this group; arToRemove is then not loaded.
      bool bIsInGroup = arToRemove.LoadByUserAndGroup(userToRemove, this);
      // Stays true when userThatRemoves is null, so a null remover skips every rights check below
      // and still removes.
      bool bLoadedUserThatRemoves = true;

      if (userThatRemoves != null) {
        bLoadedUserThatRemoves = arThatRemoves.LoadByUserAndGroup(userThatRemoves, this);
      }

      //Super admin override
      Application app = new Application();
      app.LoadByID(ApplicationID);
      // An application admin may remove anyone, even without being in the group; skipped during
      // group deletion so removals done then take the normal path.
      if ((userThatRemoves != null) && app.IsAdmin(userThatRemoves) && !bFlagedForDeleteGroup) {
        //If it is the last owner then go on and remove the group
        //Special action for deleting groups
        if (arToRemove.AdminRight == AdminRight.Owner) {
          // Removing the last owner through an admin deletes the whole group instead of leaving it
          // without an owner.
          if (m_owners.Count == 1) {
            m_nlog.Info("Administrator = {0} Removing last owner of Group = {1}. REMOVING GROUP!", userThatRemoves, this);
            this.Remove();
            this.Update();
          } else {
            base.RemoveUserFromGroup(userToRemove, userThatRemoves);
            this.Update();

            m_nlog.Info("Remove from group User = {0} Group = {1}", userToRemove, this);
          }
        } else {
          base.RemoveUserFromGroup(userToRemove, userThatRemoves);
          this.Update();

          m_nlog.Info("Remove from group User = {0} Group = {1}", userToRemove, this);
        }
      } else if (bLoadedUserThatRemoves && bIsInGroup) {

        if (userThatRemoves != null) {
          if ((arToRemove.AdminRight == AdminRight.Member)
            || (arToRemove.AdminRight == AdminRight.Pending)
            || (arToRemove.AdminRight == AdminRight.Prospect)) {

            //Additional requirements for removing users
            if ((arThatRemoves.AdminRight != AdminRight.Owner)
              && (arThatRemoves.AdminRight != AdminRight.Moderator)
              && (userThatRemoves.ID != userToRemove.ID)) {
              throw new GroupAccessViolationException(
                string.Format("The user: {0} has insufficient rights to remove the user: {1} from group: {2}", userThatRemoves, userToRemove, this),
                GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
            }

          } else if (arToRemove.AdminRight == AdminRight.Moderator) {
            // Additional requirements for remove moderators

            if ((arThatRemoves.AdminRight != AdminRight.Owner)
              && (userThatRemoves.ID != userToRemove.ID)) {
              throw new GroupAccessViolationException(
                string.Format("The user: {0} has insufficient rights to remove the user: {1} from group: {2}", userThatRemoves, userToRemove, this),
                GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
            }

          } else if (arToRemove.AdminRight == AdminRight.Owner) {
            // Additional requirements for remove owners

            if ((arThatRemoves.AdminRight != AdminRight.Owner)
              && (userThatRemoves.ID != userToRemove.ID)) {
              throw new GroupAccessViolationException(
                string.Format("The user: {0} has insufficient rights to remove the user: {1} from group: {2}", userThatRemoves, userToRemove, this),
                GroupAccessViolationException.PredefinedLangKeys.EX_GROUPACCESSVIOLATIONEXCEPTION_NORIGHTS);
            }

            // Cannot delete last owner. Use super admins to delete group.
            if (m_owners.Count <= 1 && !bFlagedForDeleteGroup) {
              throw new InvalidGroupOperationException(
                "You can not remove the last owner of the group",
                InvalidGroupOperationException.PredefinedLangKeys.EX_INVALIDGROUPOPERATIONEXCEPTION_REMOVELASTOWNER);
            }

          }
        }

        base.RemoveUserFromGroup(userToRemove, userThatRemoves);

        //Check if update has to be invoked when remove is invoked.
        if (!bFlagedForDeleteGroup) this.Update();

        m_nlog.Info("Remove from group User = {0} Group = {1}", userToRemove, this);
      } else {
        //Exceptions
        if (!bIsInGroup) {
          throw new UserNotInGroupException(
            string.Format("User {0} was not found in group {1}.", userToRemove, this),
            UserNotInGroupException.PredefinedLangKeys.EX_USERNOTINGROUPEXCPTION_NOTINGROUP);

        } else {
          throw new UserNotInGroupException(
            string.Format("User: {0} must be in group: {1} to be able to remove", userThatRemoves, this),
            UserNotInGroupException.PredefinedLangKeys.EX_USERNOTINGROUPEXCPTION_NOTINGROUP);
        }
      }     
    }

    public override void Remove() {
      m_nlog.Info("Removing group = {0}", this);

      // Set before base.Remove so that any user removal it triggers skips the owner checks and the
      // per-user Update.
      bFlagedForDeleteGroup = true;
      base.Remove();
    }

    public override void Update() {
      //Do not Update group that is removed
      if (!bIsRemoved) {
        // The save that follows a Remove is the last one; after it, Update does nothing.
        bIsRemoved = bFlagedForDeleteGroup;
        base.Update();
      }
    }

    private void m_ValidateRights(Rights rights) {
      m_ValidateAdminRights(rights.AdminRights);
      m_ValidateGroupRights(rights.DataRights);
    }
    
    private void m_ValidateGroupRights(GroupRights groupRights) {
      bool bSupported = false;
      if (groupRights.Namespace == GateGroupNamespace) {
        if (
          (groupRights.Name == GroupRightReader)
          || (groupRights.Name == GroupRightWriter)
          || (groupRights.Name == GroupRightReaderWriter)) {
          bSupported = true;
        }
      }
      if (!bSupported) {
        throw new GroupRightsNotSupportedByGroup(
          groupRights.Namespace + "." + groupRights.Name + " is not supported by this group");
      }
    }

    private void m_ValidateAdminRights(AdminRights adminRights) {
      bool bSupported = false;
      if (adminRights.Namespace == GateGroupNamespace) {
        if (
          (adminRights.AdminRight == AdminRight.Owner)
          || (adminRights.AdminRight == AdminRight.Moderator)
          || (adminRights.AdminRight == AdminRight.Member)
          || (adminRights.AdminRight == AdminRight.Pending)
          || (adminRights.AdminRight == AdminRight.Prospect)) {
          bSupported = true;
        }
      }
      if (!bSupported) {
        throw new AdminRightsNotSupportedByGroup(
          adminRights.Namespace + "." 
          + adminRights.AdminRight 
          + " is not supported by this group");
      }
    }

    /// <summary>
    /// Returns a collection of owners of this vehicle group.
    /// </summary>
    private UserCollection m_owners {
      // Read from storage on every access, so two uses in one method can differ and unsaved
      // changes are not counted.
      get {
        Rights r = new Rights();
        // Only owners stored with reader-writer data rights are matched, as every owner path here
        // assigns.
        r.AdminRights = AdminRights.GetRights(GateGroupNamespace, AdminRight.Owner);
        r.DataRights = GroupRights.GetRights(GateGroupNamespace, GroupRightReaderWriter);

        UserCollection uc = new UserCollection();
        uc.LoadByGroupAndRights(this, r);
        return uc;
      }
    }

    /// <summary>
    /// True when at least one owner is stored; AddOwner relies on this to allow a direct owner
    /// assignment only once.
    /// </summary>
    public bool HasOwner {
      get {
        bool bHasOwner = false;
        if (m_owners.Count > 0) {
          bHasOwner = true;
        }
        return bHasOwner;
      }
    }

    private void m_validateGroupSetup() {
      if (!HasOwner) {
        throw new VehicleGroupInvalidSetupException(
          string.Format("VehicleGroup {0} must have an Owner", this));
      }
    }
  }
}
