/*
 * Implements the BuddyTracker application on top of the Privitix Application base. Most query
 * methods pass this application's ID to one of two search objects, one for users and one for
 * groups, which are created on first use. Community-group queries also pass the full name of
 * VehicleGroup. Register checks the username, saves the user and the application if they are new,
 * gives the user a private BTBuddyGroup, and adds them to the _Master and _Buddy role tags;
 * AddAdministrator runs Register before making the user an administrator. InstallPrivileges
 * attaches privileges to three role tags and, when upgrading from older versions, copies existing
 * users into them.
 */
#region

using System;
using System.Data;
using System.Diagnostics;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web.Application;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Tracks;

#endregion

namespace WelmeRel.BuddyTracker
{
    [SerializeAttribute()]
    public class BuddyTrackerApplication : Application, IWebApplication
    {
        #region members

         /// <summary>
         /// Shared by every instance. It logs entry and exit traces, and logs errors just before
         /// they are rethrown.
         /// </summary>
         private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing field for m_gateUserSearchObject; it stays null until that property is first
        /// read.
        /// </summary>
        private GateUserSearch m_guSearch = null;
        /// <summary>
        /// Backing field for m_groupSearchObject. Several methods read it directly right after a
        /// fetch made through the property, which has already created it by then.
        /// </summary>
        private GroupSearch m_groupSearch = null;

        #endregion members

        #region methods

        #region public methods

        /// <summary>
        /// gateUser.ID is read before any query runs, so a null user throws. The DataSet comes
        /// straight from the fetch's return value.
        /// </summary>
        public System.Data.DataSet GetGroupsWithRightsRelationsByUser(User gateUser)
        {
            m_nlog.Trace("Enter user = {0}", gateUser);
            DataSet dsResult = m_groupSearchObject.FetchGroupsWithRightsRelationsByUserAndApplication(gateUser.ID, this.ID);
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        public System.Data.DataSet GetGroups()
        {
            m_nlog.Trace("Enter");
            DataSet dsResult = m_groupSearchObject.FetchGroupsByApplication(this.ID);
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        /// <summary>
        /// Community groups are the groups in this application whose type name equals the full name
        /// of VehicleGroup.
        /// </summary>
        public DataSet GetCommunityGroups()
        {
            m_nlog.Trace("Enter");
            DataSet dsResult = m_groupSearchObject.FetchGroupsByApplicationAndType(this.ID, typeof(VehicleGroup).FullName);
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        public DataSet GetCommunityGroupsWithRelationTables()
        {
            m_nlog.Trace("Enter");
            DataSet dsResult = m_groupSearchObject.FetchGroupsByApplicationAndTypeWithRelationTables(this.ID, typeof(VehicleGroup).FullName);
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        /// <summary>
        /// The result is read back from m_groupSearch with ToDataSet, so it holds whatever the
        /// fetch on the line above loaded into the shared search object.
        /// </summary>
        public DataSet GetCommunityGroupWithRelationTables(int iGroupId)
        {
            m_nlog.Trace("Enter");
            m_groupSearchObject.FetchGroupByApplicationAndTypeWithRelationTables(this.ID, typeof(VehicleGroup).FullName, iGroupId);
            return m_groupSearch.ToDataSet();
        }

        /// <summary>
        /// Same fetch-then-read pattern as above: the fetch fills the shared group search and
        /// ToDataSet returns that load. iCount is passed through unchanged.
        /// </summary>
        public DataSet GetTopMemberGroups(int iCount)
        {
            m_nlog.Trace("Enter");
            m_groupSearchObject.FetchGroupsTopMemberByApplicationAndType(this.ID, typeof(VehicleGroup).FullName, iCount);
            m_nlog.Trace("Exit");
            return m_groupSearch.ToDataSet();
        }

        public DataSet GetLatestCreatedGroups(int iCount)
        {
            m_nlog.Trace("Enter"); 
            m_groupSearchObject.FetchGroupsLatestCreatedByApplicationAndType(this.ID,typeof(VehicleGroup).FullName, iCount);
            m_nlog.Trace("Exit");     
            return m_groupSearch.ToDataSet();
        }

        /// <summary>
        /// This overload only passes group.ID to the same fetch as the int overload, so both return
        /// the same result for the same group.
        /// </summary>
        public DataSet GetGateUsersByGroup(Group group)
        {
            m_nlog.Trace("Enter Group = {0}", group);
            m_gateUserSearchObject.FetchGateUsersByGroup(group.ID);
            DataSet dsResult = m_gateUserSearchObject.ToDataSet();
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        public DataSet GetGateUsersByGroup(int iGroupId)
        {
            m_nlog.Trace("Enter iGroupId = {0}", iGroupId);
            m_gateUserSearchObject.FetchGateUsersByGroup(iGroupId);
            DataSet dsResult = m_gateUserSearchObject.ToDataSet();
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        /// <summary>
        /// iStart, iStop and iGroupID go to the user search unchanged. ToGateUserStruct then
        /// converts the fetch just made into GateUserBag entries.
        /// </summary>
        public GateUserBag[] GetGateUsersByRangeAndGroup(int iStart, int iStop, int iGroupID)
        {
            m_nlog.Trace("Enter iStart = {0} iStop = {1} iGroupId = {2}",iStart,iStop,iGroupID);
            m_gateUserSearchObject.FetchGateUsersByRangeAndGroup(iStart, iStop, iGroupID);
            GateUserBag[] gsResult = m_gateUserSearchObject.ToGateUserStruct();
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        /// <summary>
        /// Same as the range query, with iTimeSpan passed through as well.
        /// </summary>
        public GateUserBag[] GetGateUsersByRangeTimeAndGroup(int iStart, int iStop, int iTimeSpan, int iGroupID)
        {
            m_nlog.Trace("Enter iStart = {0} iStop = {1} iTimsSpanh = {2} iGroupID = {3}",iStart,iStop,iTimeSpan,iGroupID);
            m_gateUserSearchObject.FetchGateUsersByRangeTimeSpanAndGroup(iStart, iStop, iTimeSpan, iGroupID);
            GateUserBag[] gsResult = m_gateUserSearchObject.ToGateUserStruct();
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        /// <summary>
        /// Unlike the user queries, the group search returns the bags from the fetch call itself,
        /// so no read-back step is needed.
        /// </summary>
        public GroupSearchBag[] GetGroupsWithAdminRightsByUser(User gateUser)
        {
            m_nlog.Trace("Enter user = {0}", gateUser);
            GroupSearchBag[] gsResult = m_groupSearchObject.FetchGroupsWithAdminRightsByUserAndApplication(gateUser.ID, this.ID);
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        public GroupSearchBag[] GetGroupWithAdminRightsByIdUserAndGroupId(User gateUser, int iGroupID)
        {
            m_nlog.Trace("Enter user = {0}", gateUser);
            GroupSearchBag[] gsResult = m_groupSearchObject.FetchGroupWithAdminRightsByUserAndGroupIdAndApplication(gateUser.ID, iGroupID, this.ID);
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        /// <summary>
        /// This method and GetGateUsersByGroupGS differ only in which fetch they call on the user
        /// search; both are scoped by this application's ID.
        /// </summary>
        public GateUserBag[] GetPublicGateUsersByGroup(int iGroupId)
        {
            m_nlog.Trace("Enter iGroupIs = {0}",iGroupId);
            m_gateUserSearchObject.FetchGateUserByPublicGroupAndApplication(iGroupId, this.ID);
            GateUserBag[] gsResult = m_gateUserSearchObject.ToGateUserStruct();
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        public GateUserBag[] GetGateUsersByGroupGS(int iGroupId)
        {
            m_nlog.Trace("Enter iGroupIs = {0}", iGroupId);
            m_gateUserSearchObject.FetchGateUserByGroupAndApplication(iGroupId, this.ID);            
            GateUserBag[] gsResult = m_gateUserSearchObject.ToGateUserStruct();
            m_nlog.Trace("Exit gsResult = {0}", gsResult);
            return gsResult;
        }

        /// <summary>
        /// The three user searches share one pattern: search for this application on the shared
        /// user search, then convert that result with ToDataSet. They differ only in the search
        /// used: username or email, the exact-match form, or username only.
        /// </summary>
        public DataSet SearchUser(string strSearchString)
        {
            m_nlog.Trace("Enter strSearchString = {0}",strSearchString);
            m_gateUserSearchObject.SearchGateUsersByUsernameOrEmailAndApplication(strSearchString, this.ID);
            DataSet dsResult = m_gateUserSearchObject.ToDataSet();
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        public DataSet SearchUserExactMatch(string strSearchString)
        {
            m_nlog.Trace("Enter strSearchString = {0}",strSearchString);
            m_gateUserSearchObject.SearchGateUserByUsernameOrEmailAndApplicationExactMatch(strSearchString, this.ID);
            DataSet dsResult = m_gateUserSearchObject.ToDataSet();
            m_nlog.Trace("Exit dsResult = {0}",dsResult);
            return dsResult;
        }

        public DataSet SearchUserByUsername(string strSearchString)
        {
            m_nlog.Trace("Enter strSearchString = {0}", strSearchString);
            m_gateUserSearchObject.SearchGateUsersByUsernameAndApplication(strSearchString, this.ID);
            DataSet dsResult = m_gateUserSearchObject.ToDataSet();
            m_nlog.Trace("Exit dsResult = {0}", dsResult);
            return dsResult;
        }

        /// <summary>
        /// Returns a view over the "groups" table of the search result, or null when the result has
        /// no such table.
        /// </summary>
        public DataView SearchGroups(string strSearchString, bool bPublicOnly)
        {
            m_nlog.Trace("Enter strSearchString = {0}, bPublicvOnly = {1}", strSearchString, bPublicOnly);
            DataView dvResult = null;
            try
            {
                DataSet dsGroupResult = m_groupSearchObject.SearchGroupByNameOrDescrAndApplication(strSearchString, this.ID);
                // Looking up a DataTable by a name it does not have returns null, which is why the
                // check is needed; callers must then handle a null view.
                if (dsGroupResult.Tables["groups"] != null)
                {
                    dvResult = new DataView(dsGroupResult.Tables["groups"]);

                    if (bPublicOnly)
                    {
                        // The filter changes only the view, not the table. Example: of three
                        // groups with one marked public true, the view shows one row.
                        dvResult.RowFilter = "public = true";
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so callers still receive it. The other
                // methods here follow the same pattern.
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
            m_nlog.Trace("Exit dvResult = {0}", dvResult);
            return dvResult;
        }

        public override void Remove()
        {
            base.Remove();
        }

        /// <summary>
        /// Only a user whose BOType is the GateUser type name is accepted; any other type throws
        /// before anything is saved.
        /// </summary>
        public override void AddAdministrator(User administrator)
        {
            if(administrator.BOType.Equals(typeof(GateUser).FullName)==false)
            {
                throw new InvalidUserException("User must be of type GateUser");
            }

            // Register takes a GateUser, so the user is first turned into its GateUser form.
            GateUser gateUserAdmin = (GateUser)administrator.CreateObjectAsBOType();

            // Register runs first: it validates the username, saves the user and the application
            // if new, creates the buddy list and adds the _Master and _Buddy tags. If it throws,
            // base.AddAdministrator is never reached.
            this.Register(gateUserAdmin);
            
            base.AddAdministrator(gateUserAdmin);

            // The _Administrator tag is loaded by name for this application, then the user's ID is
            // appended and the tag saved.
            RoleTagWriter roleTagWriter = new RoleTagWriter();
            roleTagWriter.LoadByName("_Administrator", this.ID);
            roleTagWriter.UserIDs.Add(administrator.ID);
            roleTagWriter.Update();
        }

        protected override void CreateNewApplication()
        {
            m_nlog.Trace("Enter");

            try
            {
                // Failures in the base creation are logged and rethrown.
                base.CreateNewApplication();
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }

            m_nlog.Info("Adding administrator group for application GroupId = {0}", this.ID);

            m_nlog.Trace("Exit");
        }

        public override void RemoveUserFromApplication(User userToRemove, User userRemoving, bool bSuppressIsAdminCheck)
        {
            base.RemoveUserFromApplication(userToRemove, userRemoving, bSuppressIsAdminCheck);

           // After the base removal, each group returned for this whole application, not just the
           // removed user's groups, is removed and then saved with Update.
           GroupCollection groups = new GroupCollection();
            groups.LoadEmptyGroupsByApplication(this.ID);
            
            foreach (Group group in groups)
            {
                group.Remove();
                group.Update();
            }
        }

        #endregion public methods

        #region public register/activate methods

        public void Register(GateUser gateUser)
        {
            try
            {                                                   
                // The steps run in a fixed order: validation first, then saving, then the buddy
                // list and role tags, which need the saved IDs.
                this.CheckAddUserPreRequirements(gateUser);

                // A null username is rejected before the length check, which would otherwise
                // dereference it.
                if (gateUser.Username == null)
                {
                    throw new RegistrationException("Missing username value");
                }

                // At most 15 characters: a 15-character name passes and a 16-character name throws
                // RegistrationException.
                if (gateUser.Username.Length>15)
                {
                    throw new RegistrationException("The username can not be more then 15 characters");
                }

                m_nlog.Info("Register new user = {0}", gateUser);

                // The user and then the application are saved first, so gateUser.ID and this.ID
                // are set before the buddy list and role tags use them.
                if (gateUser.IsNew)
                {
                    m_nlog.Trace("user is new... update()");
                    gateUser.Update();
                }

                if (this.IsNew)
                {
                    this.Update();
                }

                //create a buddylist
                BTBuddyGroup buddyList = new BTBuddyGroup(gateUser, this);
                // Each registered user gets their own non-public buddy group tied to this
                // application.
                buddyList.IsPublic = false;
                buddyList.ApplicationID = this.ID;             
                buddyList.Update();

                // The user is added first to the _Master tag and then to the _Buddy tag. Each tag
                // is loaded by name, extended and saved on its own.
                RoleTagWriter roleTagMaster = new RoleTagWriter();
                roleTagMaster.LoadByName("_Master", this.ID);
                roleTagMaster.UserIDs.Add(gateUser.ID);
                roleTagMaster.Update();

                RoleTagWriter roleTagBuddy = new RoleTagWriter();
                roleTagBuddy.LoadByName("_Buddy", this.ID);
                roleTagBuddy.UserIDs.Add(gateUser.ID);
                roleTagBuddy.Update();
                
                m_nlog.Info("Creating buddy list ID = {0}", buddyList.ID);
            }
            catch (Exception e)
            {
                // Any failure is logged and rethrown, including the RegistrationExceptions above;
                // steps before it have already called Update.
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }

            m_nlog.Trace("Exit registered user = {0} OK", gateUser.Username);
        }

        public DataView GetBuddyListInvitesByUser(User user)
        {
           m_nlog.Trace("Enter user = {0}",user);
           GroupCollection groups = null;
           DataView dvBuddyLists = null;

           try
           {
                // Finds groups in this application where the user holds the Pending admin right
                // and the pending group data right in the GateGroup namespace.
                Rights buddyRights = new Rights();

                //add admin rights to the gategroup
                buddyRights.AdminRights = AdminRights.GetRights(GateGroup.GateGroupNamespace, AdminRight.Pending);
                buddyRights.DataRights = GroupRights.GetRights(GateGroup.GateGroupNamespace, GateGroup.GroupRightPending);

                groups = new GroupCollection();
                groups.LoadByUserAndRightsAndApplication(user, buddyRights, this);

                dvBuddyLists = new DataView(groups.DAOList.DataSet.Tables["groups"]);
                // Only rows whose bo_type equals BTBuddyGroup's full name stay visible, so other
                // group types in the same table are hidden.
                dvBuddyLists.RowFilter = string.Format("bo_type = '{0}'", typeof(BTBuddyGroup).FullName);
           }
           catch (Exception e)
           {
                m_nlog.ErrorException(e.Message,e);
                throw e;
           }
            m_nlog.Trace("Exit");
            return dvBuddyLists;
        }

        public DataSet GetCommunityGroupsWithProspectsByOwnerOrModerator(User user)
        {
            m_nlog.Trace("Enter User = {0}", user);

            DataSet dsProspectGroups = null;

            try
            {
                // The DataSet comes directly from the fetch, with this application's ID and
                // user.ID passed in that order.
                dsProspectGroups = m_groupSearchObject.FetchGroupsContainingProspectsByApplicationAndOwnerOrOperator(this.ID, user.ID);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }

            m_nlog.Trace("Exit dsResult = {0}", dsProspectGroups);
            return dsProspectGroups;
        }

        public void ActivateUser(GateUser gateUser)
        {

            m_nlog.Trace("Enter user = {0}", gateUser);

            try
            {
                // Activation happens once only. An already active user throws ActivationException,
                // which is logged at info here and again at error by the catch below, and the user
                // is not saved.
                if (gateUser.IsActivated)
                {
                    ActivationException ae = new ActivationException("Account was already activated");
                    m_nlog.InfoException("Error in ActivateUser", ae);
                    throw ae;
                }

                gateUser.IsActivated = true;
                gateUser.Update();

                m_nlog.Info("User = {0} Activated OK", gateUser);

            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }
        }

        public TrackRecorder GetLifeTrackRecorderByUser(User userRequesting, GateUser user)
        {
            TrackRecorder trackRecorder = null;

            // Users are compared by ID, so two objects for the same user match. Only the owner or
            // a member of the admin group may get the recorder; anyone else gets
            // InvalidOperationException.
            if (userRequesting.ID == user.ID)
            {
                trackRecorder = user.LifeTrackRecorder;
            }
            else if (IsInAdmin(userRequesting))
            {
                trackRecorder = user.LifeTrackRecorder;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Access denied for User = {0} to get TrackRecorder for User = {1}", userRequesting, user));
            }

            return trackRecorder;
        }

        /// <summary>
        /// A missing admin group counts as not admin: GroupNotFoundException is logged at info and
        /// false is returned. Any other error is rethrown.
        /// </summary>
        public bool IsInAdmin(User user)
        {
            m_nlog.Trace("Enter User = {0}", user);

            bool bIsAdmin = false;

            try
            {
                bIsAdmin = AdminGroup.IsInGroup(user);
            }
            catch (GroupNotFoundException ge)
            {
                m_nlog.InfoException(ge.Message, ge);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.Message, e);
                throw e;
            }

            m_nlog.Trace("Exit bIsAdmin = {0}", bIsAdmin);
            return bIsAdmin;
        }

        #endregion

        #endregion methods

        #region properties

        /// <summary>
        /// Created on first read and kept for the life of this object. Each user query fetches into
        /// it and then reads back, so another fetch must not run between a fetch and its ToDataSet
        /// or ToGateUserStruct.
        /// </summary>
        private GateUserSearch m_gateUserSearchObject
        {
            get 
            {
                if (m_guSearch == null)
                {
                    m_guSearch = new GateUserSearch();
                }
                return m_guSearch;
            }
        }

        /// <summary>
        /// Same create-on-first-read rule as above, for the shared group search.
        /// </summary>
        private GroupSearch m_groupSearchObject
        {
            get
            {
                if (m_groupSearch == null)
                {
                    m_groupSearch = new GroupSearch();
                }
                return m_groupSearch;
            }
        }

        #endregion properties

        #region private methods

        private GateUserBag m_CreateGateUserStruct(GateUser gateUser)
        {
            // Every bag built here is given Member rights whatever the user's real rights are.
            return new GateUserBag(gateUser.ID, gateUser.Username, gateUser.Name, gateUser.Surname, gateUser.Description, gateUser.LastTransport, gateUser.Email, gateUser.DeviceActivity, gateUser.TrackPoint, AdminRight.Member, null);
        }

        #endregion private methods

        #region Implementation of IWebApplication

        public string GetApplicationPath(WebApplicationType type)
        {
            string writeUrl = null;

            // Main and Mobile both resolve to the same path. Any other type returns null.
            if (type == WebApplicationType.Main)
            {
                writeUrl = "BuddyTracker";
            }
            else if (type == WebApplicationType.Mobile)
            {
                writeUrl = "BuddyTracker";
            }

            return writeUrl;
        }

        #endregion

        /// <summary>
        /// Sets up the _Buddy, _Administrator and _Master role tags for this application and, on
        /// upgrade, fills them with users. All three are saved only at the end.
        /// </summary>
        public override void InstallPrivileges(ApplicationSetupContext context)
        {
            m_nlog.Info("Start Setup privileges");

            // Buddies and administrators get the same four privilege names, and the _Master tag
            // below uses adminPrivileges as well. A name with no matching privilege in the manager
            // is skipped without error.
            string[] buddyPrivileges = { "_WebLogin", "_DeviceLogin", "_ReadTrackOwner", "_EditTrackOwner" };
            string[] adminPrivileges = { "_WebLogin", "_DeviceLogin", "_ReadTrackOwner", "_EditTrackOwner" };

            var pManager = new PrivilegeManager();
            var privileges = new System.Collections.Generic.List<Privilege>(pManager.GetPrivileges());

            var roleWriter = new RoleTagWriter();
            roleWriter.LoadByName("_Buddy", ID);
            // Name, Description and ApplicationID are set after LoadByName, so they replace
            // whatever the load filled in.
            roleWriter.Name = "_Buddy";
            roleWriter.Description = "Privileges for Buddies";
            roleWriter.ApplicationID = ID;

            foreach (var proj in privileges)
            {
                if (Array.Exists(buddyPrivileges, str => str == proj.Name))
                {
                    roleWriter.AddPrivilege(proj);
                }
            }

            var administratorRoleWriter = new RoleTagWriter();
            administratorRoleWriter.LoadByName("_Administrator", ID);
            administratorRoleWriter.Name = "_Administrator";
            administratorRoleWriter.Description = "Privileges for administrators";
            administratorRoleWriter.ApplicationID = ID;

            foreach (var proj in privileges)
            {
                if (Array.Exists(adminPrivileges, str => str == proj.Name))
                {
                    administratorRoleWriter.AddPrivilege(proj);
                }
            }

            var masterRoleWriter = new RoleTagWriter();
            masterRoleWriter.LoadByName("_Master", ID);
            masterRoleWriter.Name = "_Master";
            masterRoleWriter.Description = "Can only exclude access, never allow.";
            // Unlike the other two, the master tag is hidden and has kind Master.
            masterRoleWriter.Hidden = true;
            masterRoleWriter.Kind = RoleTagKind.Master;
            masterRoleWriter.ApplicationID = ID;

           
            foreach (var proj in privileges)
            {
                if (Array.Exists(adminPrivileges, str => str == proj.Name))
                {
                    masterRoleWriter.AddPrivilege(proj);
                }
            }

            var oldVersion = context.OldVersion;
            if (oldVersion <= new Version("2.3.1.0"))
            {
                var gateUserReader = new GateUserReader();
                var lstGateUsers = new System.Collections.Generic.List<GateUserBag>(gateUserReader.GetGateUserByApplication(ID));
                var lstBuddies = new System.Collections.Generic.List<GateUserBag>(gateUserReader.GetUsersByApplicationAndGroupBOType(ID, "WelmeRel.BuddyTracker.BTBuddyGroup"));
                var lstAdministratorsUsers = new System.Collections.Generic.List<GateUserBag>(gateUserReader.GetUsersByApplicationAndGroupBOType(ID, "Privitix.Directory.AdministratorGroup"));
                // A user found in both lists is dropped from the buddies, using GateUserBag's
                // equality, so they go into _Administrator but not _Buddy.
                lstBuddies.RemoveAll(u => lstAdministratorsUsers.Contains(u));

                foreach (var user in lstGateUsers)
                {
                    masterRoleWriter.UserIDs.Add(user.Id);
                }

                foreach (var user in lstBuddies)
                {
                    GateUserBag buddy = user;
                    roleWriter.UserIDs.Add(buddy.Id);
                }

                foreach (var user in lstAdministratorsUsers)
                {
                    GateUserBag administrator = user;
                    administratorRoleWriter.UserIDs.Add(administrator.Id);
                }
            }

            else if (oldVersion <= new Version("3.0.0.2800"))
            {
                var gateUserReader = new GateUserReader();
                var lstBuddies = new System.Collections.Generic.List<GateUserBag>(gateUserReader.GetUsersByApplicationAndGroupBOType(ID, "WelmeRel.BuddyTracker.BTBuddyGroup"));
                var lstAdministratorsUsers = new System.Collections.Generic.List<GateUserBag>(gateUserReader.GetUsersByApplicationAndGroupBOType(ID, "Privitix.Directory.AdministratorGroup"));
                lstBuddies.RemoveAll(u => lstAdministratorsUsers.Contains(u));

                foreach (var user in lstBuddies)
                {
                    GateUserBag buddy = user;
                    roleWriter.UserIDs.Add(buddy.Id);
                }

                foreach (var user in lstAdministratorsUsers)
                {
                    GateUserBag administrator = user;
                    administratorRoleWriter.UserIDs.Add(administrator.Id);
                }
            }

            // These are the only saves in this method; if an exception is thrown earlier, none of
            // the three tags is saved here.
            masterRoleWriter.Update();
            roleWriter.Update();
            administratorRoleWriter.Update();

        }
    }

    public struct Buddy
    {
        // Fields
        public int UserID;
        public string Username;
        public string GroupRights;
        public double Lat;
        public double Lon;
        public string DataStatus;
        public string LastSeen;
    }
}
