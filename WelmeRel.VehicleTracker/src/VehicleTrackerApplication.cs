/*
 * Manages one vehicle-tracking web application on top of the shared Application base: its users,
 * default groups and roles, versioned data upgrades, template variables and web paths. Users join
 * through AddUser, which puts them in the hidden _Master role, their named roles and the Operators
 * and Vehicles groups. Users leave through RemoveUserFromApplication, which also moves their
 * devices off this application's message mappers. Upgrade and InstallPrivileges run version-gated
 * steps that rewrite role privileges, access restrictions, subscriptions and template GUIDs. The
 * instance caches its two groups, the admin group's mapper collection and a per-role writer
 * dictionary. Domain events go out after commits, and the in-memory users-per-application store is
 * updated last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix;
using Privitix.Directory;
using NLog;
using Privitix.Text;
using Privitix.Web.Application;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Email;
using Privitix.Directory.Security;
using Privitix.ObjectEvent;
using Privitix.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Scripting;
using Privitix.Templating;
using Privitix.Templating.DAO;
using WelmeRel.Online.Event;
using Privitix.Message;
using System.Collections;
using WelmeRel.Online.Templating;
using Privitix.Web.UI.Workspace;
using Privitix.Directory.DAO;
using Privitix.Geo;
using WelmeRel.Online.Notification;
using Privitix.Web.DAO;
using Privitix.DomainEvent;

namespace WelmeRel.VehicleTracker
{
	/// <summary>
	/// Serializable application type that also acts as a web application and an object-event
	/// publisher. LoadByID refuses rows stored under another BOType, so one instance always wraps a
	/// row of its own type.
	/// </summary>
	[Privitix.Serialization.Serialize]
	public class VehicleTrackerApplication : Application, IWebApplication, Privitix.ObjectEvent.IPublisher
	{
        #region Events

        /// <summary>
        /// One logger shared by all instances. The catch blocks below log the failure here first
        /// and then, in most methods, rethrow it.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Domain event raised at the end of AddUser, once the user has joined the _Master role,
        /// the requested roles and both groups. It carries only the user ID, which the private
        /// setter keeps fixed after construction.
        /// </summary>
        public sealed class UserAddedDomainEvent 
                : DomainEventBase
        {
            public int UserID
            {
                get;
                private set;
            }

            public UserAddedDomainEvent(int iUserID)
            {
                UserID = iUserID;
            }
        }

        /// <summary>
        /// Domain event raised by RemoveUserFromApplication right after its transaction commits.
        /// Subscribers therefore see it only for removals that were saved, and the event carries
        /// only the ID captured before the removal began.
        /// </summary>
        public sealed class UserRemovedDomainEvent 
                : DomainEventBase
        {
            public int UserID
            {
                get;
                private set;
            }

            public UserRemovedDomainEvent(int iUserID)
            {
                UserID = iUserID;
            }
        }

        #endregion Events

        #region Public management

        /// <summary>
        /// The base class loads the row first. Its stored BOType is then compared with the full
        /// name of this object's runtime type, so loading the ID of another application type throws
        /// InvalidOperationException instead of returning a wrongly typed object.
        /// </summary>
        public override void LoadByID(int iID)
        {
            base.LoadByID(iID);
            if (BOType != this.GetType().FullName)
            {
                // Not of same type
                throw new InvalidOperationException(String.Format("ApplicationId = {0} is of type = {1} Must be of type VehicleTrackerApplication",
                                               iID,
                                               BOType));

            }            
        }

        /// <summary>
        /// Both domain events are signalled before base.Remove runs, so handlers are notified while
        /// the item has not yet been removed by the base class.
        /// </summary>
        public override void Remove()
        {
            // Signal local event
            DomainEventManager.Instance.Signal<VehicleTrackerApplication, Privitix.DAO.BOItem.BOItemRemovingDomainEvent>(this, new Privitix.DAO.BOItem.BOItemRemovingDomainEvent());
            DomainEventManager.Instance.Signal<VehicleTrackerApplication, Privitix.DAO.BOItem.BOItemCascadeRemovingDomainEvent>(this, new Privitix.DAO.BOItem.BOItemCascadeRemovingDomainEvent());

            base.Remove();
        }
        /// <summary>
        /// The ID and the removing state are read before base.Update. The completion callback
        /// closes over these copies rather than reading the object again when the transaction
        /// finishes.
        /// </summary>
        public override void Update()
        {
            int iVtApp = this.ID;
            bool bIsRemoving = IsRemoved || IsMarkedForRemoval;

            base.Update();

            // The callback runs when the surrounding transaction ends. It signals
            // BOItemRemoveDomainEvent only when the transaction succeeded and the object was
            // removed or marked for removal at the time Update was called. A failed or rolled-back
            // transaction signals nothing.
            TransactionDoneHelper.OnTransactionDone((_transactoin, _success) =>
                {
                    if (!_success)
                        return;

                    if (bIsRemoving)
                        DomainEventManager.Instance.Signal<VehicleTrackerApplication, Privitix.DAO.BOItem.BOItemRemoveDomainEvent>(this, new Privitix.DAO.BOItem.BOItemRemoveDomainEvent(iVtApp)); 
                });
        }


        /// <summary>
        /// Convenience overload that passes true for bSuppressIsAdminCheck to the full overload.
        /// </summary>
        public override void RemoveUserFromApplication(User user, User userRemoving)
        {
            RemoveUserFromApplication(user, userRemoving, true);
        }

        /// <summary>
        /// Runs all database steps in one AutoTransaction. It detaches a user template owned by
        /// this application, then clears this application's mappers from the user's devices. Next
        /// it lets the base class remove the membership, and for users with an original application
        /// it remaps the cleared devices there. Only after the commit does it signal
        /// UserRemovedDomainEvent and drop the user from the in-memory store. Any exception is
        /// logged with user, application and remover and rethrown, so the store and event are
        /// skipped on failure.
        /// </summary>
        public override void RemoveUserFromApplication(User user, User userRemoving, bool bSuppressIsAdminCheck)
        {
            try
            {
                // The ID is captured up front for the event and the store update, which happen
                // after the transaction block has been left.
                int iUserId = user.ID;
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    // A UserTemplateID of 0 or less means no template. A positive ID that fails to
                    // load leaves userTemplate.ID at 0 or below, and the user is then left
                    // untouched.
                    if (user.UserTemplateID > 0)
                    {
                        // The users has a template. Unattach the template
                        UserTemplate userTemplate = new UserTemplate();
                        userTemplate.LoadByID(user.UserTemplateID);
                        if (userTemplate.ID > 0)
                        {
                            // Only a template that belongs to this application is detached. A
                            // template from another application stays on the user.
                            if (userTemplate.ApplicationID == this.ID)
                            {
                                user.UserTemplateID = 0;
                                user.Update();
                            }
                        }
                    }

                    // Get all devices
                    DeviceReader deviceReader = new DeviceReader();

                    // The owner's devices are copied into a list first, and lstDevicesToUpdate
                    // collects each device whose mapper gets cleared so it can be remapped after
                    // the base removal.
                    var lstDevices = new List<DeviceBag>(deviceReader.GetByOwnerID(user.ID));
                    var lstDevicesToUpdate = new List<Device>();
                    foreach (DeviceBag bag in lstDevices)
                    {
                        // Each device bag's MsgFieldDictionaryID names its message mapper. A fresh
                        // mapper object is loaded per device, and a device whose mapper does not
                        // load (ID not positive) is skipped.
                        DeviceDefinitionMapper mapper = new DeviceDefinitionMapper();
                        mapper.LoadByID(bag.MsgFieldDictionaryID);
                        if (mapper.ID > 0)
                        {

                            // The device is touched only when its mapper's group belongs to this
                            // application. Requiring a positive group ApplicationID keeps mappers
                            // whose group has no application from ever matching.
                            if (mapper.GroupId > 0
                                 && mapper.Group.ApplicationID > 0
                                 && mapper.Group.ApplicationID == this.ID)
                            {
                                // Clear the mapper
                                Device device = new Device();
                                // The device is reloaded as a full Device by ID, its mapper set to
                                // 0 and saved at once. The same object is kept so the remapping
                                // step below can update it again.
                                device.LoadByID(bag.ID);
                                device.DeviceMessageMapperID = 0;
                                device.Update();

                                lstDevicesToUpdate.Add(device);
                            }
                        }
                    }


                    // The base removal runs after the device mappers are cleared and before any
                    // remapping, all inside the same transaction.
                    base.RemoveUserFromApplication(user, userRemoving, bSuppressIsAdminCheck);

                    // Os Server v2 VT. When removing a device. Follow original mapping
                    // to other major application
                    if (user.OriginalApplicationID > 0)
                    {
                        // Only devices cleared above are candidates. A device with a positive
                        // DeviceDefinitionID is looked up against the user's original application,
                        // and a device with no matching mapper there keeps mapper 0.
                        DeviceDefinitionMapperReader defMapperReader = new DeviceDefinitionMapperReader();
                        foreach (Device device in lstDevicesToUpdate)
                        {
                            if (device.DeviceDefinitionID > 0)
                            {
                                var lstNewMappers = new List<DeviceDefinitionMapperBag>(defMapperReader.GetByDeviceDefinitionAndApplication(device.DeviceDefinitionID, user.OriginalApplicationID));
                                if (lstNewMappers.Count > 0)
                                {
                                    // When several mappers match the definition in the original
                                    // application, the first one the reader returns is used.
                                    DeviceDefinitionMapperBag newMapper = lstNewMappers[0];
                                    // We found one. Use it
                                    device.DeviceMessageMapperID = newMapper.MessageFieldDictID;
                                    device.Update();
                                }
                            }

                        }
                    }
                    // The commit happens before the signal, so UserRemovedDomainEvent is only
                    // raised for a committed removal.
                    transaction.Commit();
                    DomainEventManager.Instance.Signal<VehicleTrackerApplication, UserRemovedDomainEvent>(this, new UserRemovedDomainEvent(iUserId));

                }

                // The (application ID, user ID) pair is removed from the users-in-application
                // store. This line is reached only after the transaction block finished without an
                // exception.
                m_updateStores(iUserId, false);

            }
            catch (Exception exc)
            {
                // The error is logged and rethrown with "throw;", so the caller still sees the
                // original exception.
                m_nlog.ErrorException(String.Format("Error when removing User = {0} From Application = {1} By User = {2}", user, this, userRemoving), exc);
                throw;
            }
        }

        #endregion


        #region Public constants


        /// <summary>
        /// Group names used to find or create this application's groups and, in InstallPrivileges,
        /// to read the old group members when moving them into roles.
        /// </summary>
        private const String m_strOperatorGroupName = "Operators";
        private const String m_strAdministratorsGroupName = "Administrators";
        private const String m_strVehiclesGroupName = "Vehicles";

        #endregion

        #region Public Fields

        /// <summary>
        /// Cache for OperatorGroup, filled on the first read of that property and kept for the
        /// lifetime of the instance.
        /// </summary>
        private Group m_operators =null;
        /// <summary>
        /// Cache for VehicleGroup, filled on the first read of that property.
        /// </summary>
        private VehicleGroup m_vehicles =null;
        
        /// <summary>
        /// Cache for FieldDictionaries: the admin group's mapper collection, built once and topped
        /// up with default mappers for missing device definitions.
        /// </summary>
        private DeviceDefinitionMapperCollection m_fieldDictColl = null;

        private int m_iUserID = 0;
        private IEnumerable<int> m_arrRoleIDs = null;
        private IEnumerable<int> m_arrTagIDs = null;
        /// <summary>
        /// Role tag writers keyed by role ID, filled by GetRoleTagWriter. Repeated requests for one
        /// role during this instance's lifetime return the same writer, so privileges added in
        /// separate steps accumulate on one object.
        /// </summary>
        private Dictionary<int, RoleTagWriter> m_diRoleTagWriters = new Dictionary<int, RoleTagWriter>();

        #endregion

        #region Privates

        /// <summary>
        /// Runs inside one transaction. It creates the base application, finds or creates the
        /// Vehicles and Operators groups, adds the _Me and _All tags unless importing, and adds
        /// email devices for operators before committing. A failure in any step is logged and
        /// rethrown, and the commit is not reached.
        /// </summary>
        protected override void CreateNewApplication()
        {
            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    m_nlog.Info("Creating new VehicleTracker Application Instance");
                    base.CreateNewApplication();

                    // Add the groups
                    VehicleGroup vehicles = new VehicleGroup();
                    try
                    {
                        // LoadByNameAndApplication throws GroupNotFoundException when no such
                        // group exists, which is swallowed. The same code path then either updates
                        // the existing group in place or saves a new one, so running creation
                        // again does not duplicate the group.
                        vehicles.LoadByNameAndApplication(m_strVehiclesGroupName, this.ID);
                    }
                    catch (GroupNotFoundException)
                    {
                        // Not in the database.
                        // Ok. create new group
                    }
                    vehicles.Name = m_strVehiclesGroupName;
                    vehicles.Description = m_strVehiclesGroupName;
                    vehicles.ApplicationID = this.ID;
                    vehicles.Update();
                    m_nlog.Info("Vehicle group added: {0}", vehicles);

                    // Same find-or-create pattern as the Vehicles group, using the Operators name.
                    Group operators = new Group();
                    try
                    {
                        operators.LoadByNameAndApplication(m_strOperatorGroupName, this.ID);
                    }
                    catch (GroupNotFoundException)
                    {
                        // Not in the database.
                        // Ok. create new group
                    }
                    operators.Name = m_strOperatorGroupName;
                    operators.Description = m_strOperatorGroupName;
                    operators.ApplicationID = this.ID;
                    operators.Update();
                    m_nlog.Info("Operator group added: {0}", operators);

                    // The default _Me and _All tags are skipped while importing.
                    if (!Importing)
                    {
                        m_SetupDefaultTags();
                    }

                    // Runs inside this transaction, so a failure other than a duplicate email
                    // device aborts the whole creation.
                    m_createEmailDeviceForOperators();

                    transaction.Commit();
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException("Error Creating New VehicleTracker Application", exc);
                throw;
            }
        }

        /// <summary>
        /// Each step runs only when the installation's old version is at or below the step's
        /// threshold, and the steps run in order. For example, with an old version of 3.1.0.4000,
        /// every block with a threshold of 3.1.0.3855 or lower is skipped. The blocks for
        /// 3.1.0.4324, 3.1.0.4884 and all 4.0.0.x thresholds run in sequence. base.Upgrade runs
        /// first.
        /// </summary>
        public override void Upgrade(ApplicationSetupContext context)
        {
            
            base.Upgrade(context);

            m_nlog.Info("Upgrade application {0} from {1} to {2}", this, context.OldVersion, context.NewVersion);

            Version version = context.OldVersion;

            try
            {
                // Only the first step is wrapped in this transaction. Its exception is logged but
                // not rethrown, so a failure here does not stop the later steps.
                using (AutoTransaction transaction = new AutoTransaction())
                {                    

                    if (version <= new Version("2.3.0.1869"))
                    {
                        // Add Email devices for all operators and administrators
                        m_createEmailDeviceForOperators();
                    }


                    transaction.Commit();
                }
                m_nlog.Info("End Setup Default Application Entities");
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException("Error creating default entities for VehicleTracker application", exc);
            }

            // The remaining steps run outside that transaction. Each helper opens its own
            // transaction or none, and most rethrow. m_MigratePlugins logs and swallows its own
            // errors.
            if (version <= new Version("2.3.2.0"))
            {
                m_MigratePlugins();
            }
            if (version <= new Version("3.0.0.2669"))
            {
                m_UpdateTemplates();
            }
            if (version <= new Version("3.0.0.3276"))
            {
                m_UpdateGeofenceTemplates();
            }
            if (version <= new Version("3.0.0.3368"))
            {
                m_UpdateMapLibTemplates();
            }
            // These four steps run in this order. Subscriptions are fixed first, then the default
            // tags, the _ReadData grants and the built-in role template GUIDs.
            if (version <= new Version("3.1.0.3791"))
            {
                m_FixRoleItemSubscriptions();
                m_SetupDefaultTags();
                m_SetupReadDataForLegacyRoles();
                m_UpdateRoleTagTemplates();
            }
            if (version <= new Version("3.1.0.3807"))
            {
                m_FixMasterRoleTag();
            }
            if (version <= new Version("3.1.0.3855"))
            {
                m_SetupReadUserOverviewPrivilege();
            }
            // m_SetupDefaultTags only recreates a tag whose template is missing or marked deleted,
            // so calling it again here after the earlier call leaves existing tags alone.
            if (version <= new Version("3.1.0.4324"))
            {
                m_SetupDefaultTags();
            }
            if (version <= new Version("3.1.0.4884"))
            {
                // Every role except user roles that lacks _UsePlugin gets it. A fresh writer is
                // loaded per role and saved only when the privilege was added.
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                Privilege pUsePlugin = roleManager.GetPrivilegeByName("_UsePlugin");

                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    if (!role.Privileges.Contains(pUsePlugin))
                    {
                        RoleTagWriter roleWriter = new RoleTagWriter();
                        roleWriter.LoadByID(role.ID);

                        roleWriter.AddPrivilege(pUsePlugin);
                        roleWriter.Update();
                    }
                }
            }
            

            // Each mapper in the admin group is saved only when ClearMappedSystemVariables reports
            // that it changed something.
            if (version <= new Version("4.0.0.868"))
            {
                DeviceDefinitionMapperCollection mappers = new DeviceDefinitionMapperCollection();
                mappers.LoadByGroup(AdminGroup);
                foreach (MessageFieldDictionary mapper in mappers)
                {
                    if (mapper.ClearMappedSystemVariables())
                    {
                        mapper.Update();
                    }
                }
            }

            if (version <= new Version("4.0.0.1107"))
            {
                m_UpdateContactRoleTagTemplates();
            }

            if (version <= new Version("4.0.0.1126"))
            {
                m_UpdatePublishRoleTagTemplates();
            }

            // Creates update subscriptions for every role holding _ReadEventRule with
            // instance-level access.
            if (version <= new Version("4.0.0.2736"))
            {
               m_RegisterRoleTypeSubscription("_ReadEventRule"); 
            }

            if (version <= new Version("4.0.0.3107"))
            {
                // Add new privileges: _EditGeofenceTags, _ReadGeofencesInTag. Only to roles with privilege _EditGeofence or _ReadGeofence
                GeofenceTagReader geofenceTagReader = new GeofenceTagReader();
                List<GeofenceTag> geofenceTags = new List<GeofenceTag>(geofenceTagReader.GetByApplication(this.ID));
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                PrivilegeManager privilegeManager = new PrivilegeManager();
                Privilege pEditGeofence = privilegeManager.GetPrivilege("_EditGeofence");
                Privilege pEditGeofenceTags = privilegeManager.GetPrivilege("_EditGeofenceTags");
                Privilege pReadGeofencesInTag = privilegeManager.GetPrivilege("_ReadGeofencesInTag");
                Privilege pReadGeofence = privilegeManager.GetPrivilege("_ReadGeofence");

                RoleTagWriter tagWriter = new RoleTagWriter();
                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    ReadOnlyCollection<Privilege> privileges = role.Privileges;
                    tagWriter.LoadByID(role.ID);

                    if (privileges.Contains(pReadGeofence))
                    {
                        // Grant _ReadGeofencesInTag privilege. Restrict it with all geofence tags
                        // of the application.
                        tagWriter.AddPrivilege(pReadGeofencesInTag);

                        // When the application has no geofence tags, _ReadGeofencesInTag is still
                        // granted but no access restrictions are added.
                        if (geofenceTags.Count > 0)
                        {
                            foreach (GeofenceTag geofenceTag in geofenceTags)
                            {
                                tagWriter.AddAccessRestriction(pReadGeofencesInTag, geofenceTag);
                            }
                        }
                    }
                    tagWriter.Update();


                    // A second writer is loaded after tagWriter.Update. It starts from the saved
                    // state, including any _ReadGeofencesInTag grant just written.
                    if (privileges.Contains(pEditGeofence))
                    {
                        // The role has _EditGeofence privilege. Grant _EditGeofenceTags as well
                        RoleTagWriter tagWriter2 = new RoleTagWriter();
                        tagWriter2.LoadByID(role.ID);

                        tagWriter2.AddPrivilege(pEditGeofenceTags);
                        tagWriter2.Update();
                    }

                }

            }

            // Every role except user roles gains _UseClickScript. Roles that hold
            // _EditClickScriptGeofence also gain _EditClickScript.
            if (version <= new Version("4.0.0.3330"))
            {
                // Add new privileges: _UseClickScript, _EditClickScript
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                PrivilegeManager privilegeManager = new PrivilegeManager();
                Privilege pEditClickScriptGeofence = privilegeManager.GetPrivilege("_EditClickScriptGeofence");
                Privilege pEditClickScript = privilegeManager.GetPrivilege("_EditClickScript");
                Privilege pUseClickScript = privilegeManager.GetPrivilege("_UseClickScript");

                RoleTagWriter tagWriter = new RoleTagWriter();
                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    ReadOnlyCollection<Privilege> privileges = role.Privileges;
                    tagWriter.LoadByID(role.ID);

                    if (privileges.Contains(pEditClickScriptGeofence))
                    {
                        tagWriter.AddPrivilege(pEditClickScript);
                    }

                    // Grant _UseClickScript to everyone
                    tagWriter.AddPrivilege(pUseClickScript);
                    tagWriter.Update();
                }

            }

            // This block follows the previous one, so an upgrade from below both thresholds first
            // grants _UseClickScript to all roles and then takes it back from roles with neither
            // _WebLogin nor _EditGeofence. A role with _WebLogin only keeps it, and so does a role
            // with _EditGeofence only.
            if (version <= new Version("4.0.0.3488"))
            {
                // Remove privilege _UseClickScript from users that don't have _WebLogin or _EditGeofence.
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                PrivilegeManager privilegeManager = new PrivilegeManager();
                Privilege pUseClickScript = privilegeManager.GetPrivilege("_UseClickScript");
                Privilege pWebLogin = privilegeManager.GetPrivilege("_WebLogin");
                Privilege pEditGeofence = privilegeManager.GetPrivilege("_EditGeofence");

                RoleTagWriter tagWriter = new RoleTagWriter();
                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    ReadOnlyCollection<Privilege> privileges = role.Privileges;
                    tagWriter.LoadByID(role.ID);

                    if (!privileges.Contains(pWebLogin) && !privileges.Contains(pEditGeofence))
                    {
                        tagWriter.RemovePrivilege(pUseClickScript);

                    }
                    tagWriter.Update();
                }

            }

            // Every role except user roles, _Unit and _Driver gains _EditMarkerAttributes.
            if (version <= new Version("4.0.0.3581"))
            {
                // Add new privileges _EditMarkerAttributes
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                PrivilegeManager privilegeManager = new PrivilegeManager();
                Privilege pEditMarkerAttributes = privilegeManager.GetPrivilege("_EditMarkerAttributes");

                RoleTagWriter roleTagWriter = new RoleTagWriter();
                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    if (role.Name == "_Unit" || role.Name == "_Driver")
                        continue;

                    ReadOnlyCollection<Privilege> privileges = role.Privileges;
                    roleTagWriter.LoadByID(role.ID);

                    // Grant _EditMarkerAttributes to everyone by default
                    roleTagWriter.AddPrivilege(pEditMarkerAttributes);
                    roleTagWriter.Update();
                }

            }

            if (version <= new Version("4.0.0.3760"))
            {
                // Removal is delegated to PolygonGeofence and limited to this application's ID.
                PolygonGeofence.RemoveCorruptedGeofences(this.ID);
            }

            // Roles holding either _EditWebServiceScript or _EditClickScript gain _EditScriptApp.
            // The two old privileges are left on the role here.
            if (version <= new Version("4.0.0.3812"))
            {
                // Merge _EditClickScript, _EditWebServiceScript -> _EditScriptApp
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                PrivilegeManager privilegeManager = new PrivilegeManager();
                Privilege pEditScriptApp = privilegeManager.GetPrivilege("_EditScriptApp");
                Privilege pEditWebServiceScript = privilegeManager.GetPrivilege("_EditWebServiceScript");
                Privilege pEditClickScript = privilegeManager.GetPrivilege("_EditClickScript");

                RoleTagWriter roleTagWriter = new RoleTagWriter();
                foreach (RoleTag role in roleManager.GetRolesExcludingUsers())
                {
                    ReadOnlyCollection<Privilege> privileges = role.Privileges;
                    roleTagWriter.LoadByID(role.ID);

                    if (privileges.Contains(pEditWebServiceScript) || privileges.Contains(pEditClickScript))
                    {
                        roleTagWriter.AddPrivilege(pEditScriptApp);
                    }

                    roleTagWriter.Update();
                }

            }

            // Two direct SQL updates rename the stored type name from ClickScript's full type name
            // to ClickScriptBag's, in the privilege-object table and the publisher-subscriber
            // table. The access restrictions of every role holding _UseClickScript are then
            // rewritten against the objects RoleManager now returns for that privilege.
            if (version <= new Version("4.0.0.5030"))
            {
                // Update tag_privileges_obj, obj_publisher_subscriber tables to use new ClickScriptBag.
                string sql;

                sql = String.Format("UPDATE tag_privileges_obj SET obj_bo_type = '{0}' WHERE obj_bo_type = '{1}'", typeof(ClickScriptBag).FullName, typeof(ClickScript).FullName);

                this.DaoBaseObject.ExecuteNonQuery(sql); // Execute sql directly

                sql = String.Format("UPDATE obj_publisher_subscriber SET pub_type_name = '{0}' WHERE pub_type_name = '{1}'", typeof(ClickScriptBag).FullName, typeof(ClickScript).FullName);

                this.DaoBaseObject.ExecuteNonQuery(sql); // Execute sql directly

                PrivilegeManager privilegeManager = new PrivilegeManager();
                RoleManager roleManager = new RoleManager(this.ID, this.BOType);
                Privilege pUse = privilegeManager.GetPrivilege("_UseClickScript");

                // The object list is read once, after the renames, and shared by every role
                // processed below.
                List<IBORepresentation> objs = roleManager.GetObjects(pUse); // The new ListItems
                // GetRoles is used here rather than GetRolesExcludingUsers, so user roles are
                // processed too.
                foreach (RoleTag role in roleManager.GetRoles())
                {
                    if (role.Privileges.Contains(pUse))
                    {
                        List<IBORepresentation> grantedItems = new List<IBORepresentation>(); // The ListItems that should remain subscribed
                        List<IBORepresentation> restrictedItems = new List<IBORepresentation>(); // The ListItems that were restricted before but will no longer exist

                        foreach (IBORepresentation obj in objs)
                        {
                            // Each object goes into exactly one of the two lists, depending on
                            // whether the role has a restriction for _UseClickScript on that
                            // object's ID.
                            if (role.ContainsAccessRestriction(pUse.Name, obj.ID))
                            {
                                restrictedItems.Add(obj);
                            }
                            else
                            {
                                grantedItems.Add(obj);
                            }
                        }

                        // No need to write the role if we don't need to do anything
                        if (grantedItems.Count > 0 || restrictedItems.Count > 0)
                        {
                            RoleTagWriter rtw = new RoleTagWriter();
                            rtw.LoadByID(role.ID);

                            // Master can't remove global access
                            if (role.Name != "_Master")
                            {
                                // Unsubscribe restricted items
                                restrictedItems.ForEach(obj => rtw.RemoveAccessRestriction(pUse, obj));
                            }

                            // Restrict the items that were granted access before and will be removed
                            // This is to prevent everyone from getting global access.
                            grantedItems.ForEach(obj => rtw.AddAccessRestriction(pUse, obj));

                            rtw.Update();
                        }
                    }
                }

                // Runs after all roles are rewritten, so subscriptions are registered against the
                // final _UseClickScript grants.
                m_RegisterRoleTypeSubscription("_UseClickScript");
            }
        }

        /// <summary>
        /// Every role of the application that has _WebLogin but not _ReadUserOverview gains
        /// _ReadUserOverview. The change goes through the cached writer from GetRoleTagWriter and
        /// is saved immediately. A failure is logged with the exception type and rethrown.
        /// </summary>
        private void m_SetupReadUserOverviewPrivilege()
        {
            try
            {
                PrivilegeManager pm = new PrivilegeManager();

                Privilege pReadOverview = pm.GetPrivilege("_ReadUserOverview");
                List<RoleTag> roles = new List<RoleTag>(pm.GetRoles(this.ID));

                foreach (RoleTag role in roles)
                {
                    if (role.Privileges.Contains(new Privilege("_WebLogin")))
                    {
                        RoleTagWriter roleWriter = null;
                        //Add the privilege
                        if (!role.Privileges.Contains(pReadOverview))
                        {
                            //The role does not contain the privilege, add it
                            roleWriter = GetRoleTagWriter(role.ID);
                            // GetRoleTagWriter can return null when the created item is not a
                            // RoleTagWriter. Such roles are skipped.
                            if (roleWriter != null)
                            {
                                roleWriter.AddPrivilege(pReadOverview);
                                roleWriter.Update();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to setup _ReadUserOverview for roles which have _WebLogin");
                throw e;
            }
        }

        /// <summary>
        /// Every gate user of the application is added to the _Master role's user list. The role is
        /// saved only when at least one user was missing, so a second run writes nothing.
        /// </summary>
        private void m_FixMasterRoleTag()
        {
            try
            {
                RoleTagWriter masterWriter = new RoleTagWriter();
                masterWriter.LoadByName("_Master", ID);
                GateUserReader gsReader = new GateUserReader();
                bool bUpdate = false;
                foreach (GateUserBag gateUser in gsReader.GetGateUserByApplication(ID))
                {
                    if (!masterWriter.UserIDs.Contains(gateUser.Id))
                    {
                        masterWriter.UserIDs.Add(gateUser.Id);
                        bUpdate = true;
                    }
                }
                if (bUpdate)
                {
                    masterWriter.Update();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to fix _Master role");
                throw e;
            }
        }

        /// <summary>
        /// Every role other than _Unit and _Driver that lacks _ReadData gains it, with an access
        /// restriction for each of the application's user tags. Roles that already hold _ReadData
        /// keep their existing restrictions unchanged.
        /// </summary>
        private void m_SetupReadDataForLegacyRoles()
        {
            try
            {
                PrivilegeManager pm = new PrivilegeManager();
                List<UserTag> lsTags = new List<UserTag>(new UserTagReader().GetByApplication(ID, true));
                Privilege pReadData = pm.GetPrivilege("_ReadData");
                foreach (RoleTag role in pm.GetRoles(ID))
                {
                    if (role.Name != "_Unit" &&
                        role.Name != "_Driver")
                    {
                        if (!role.Privileges.Contains(pReadData))
                        {
                            RoleTagWriter writer = new RoleTagWriter();
                            writer.LoadByID(role.ID);
                            writer.AddPrivilege(pReadData);
                            foreach (UserTag tag in lsTags)
                            {
                                writer.AddAccessRestriction(pReadData, tag);
                            }
                            writer.Update();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to setup _ReadData for legacy roles");
                throw e;
            }
        }

        /// <summary>
        /// For each non-user role and each of its privileges that supports instance-level access,
        /// the role subscribes to "Update" events of the object type its reader represents.
        /// </summary>
        private void m_FixRoleItemSubscriptions()
        {
            try
            {
                List<RoleTag> roleTags = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(ID));
                foreach (RoleTag tag in roleTags)
                {
                    foreach (Privilege privilege in tag.Privileges)
                    {
                        if (privilege.SupportInstanceLevelAccess)
                        {
                            IBORepresentationReaderTypeProvider borepT = null;
                            try
                            {
                                // A reader that fails to be created, or that does not implement
                                // IBORepresentationReaderTypeProvider, leaves borepT null, and the
                                // privilege is skipped.
                                borepT = privilege.GetBORepresentationReader() as IBORepresentationReaderTypeProvider;
                            }
                            catch
                            {
                                // Does not implement IBORepresentationTypeProvider
                            }
                            if (borepT != null)
                            {
                                ObjectEventManager mgr = new ObjectEventManager();
                                mgr.Subscribe(0, borepT.RepresentingBOType, tag.ID, tag.RepresentingBOType, "Update", ID);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to setup role item subscriptions");
                throw e;
            }
        }

        /// <summary>
        /// Ensures the application has the virtual _Me and _All user tags. Each is found by its
        /// configuration GUID through the template manager. A new tag is created only when no
        /// template exists or the template is marked deleted, so repeated calls do nothing once
        /// both exist.
        /// </summary>
        private void m_SetupDefaultTags()
        {
            try
            {
                WelmeRel.Online.Templating.TemplateManager tm = new WelmeRel.Online.Templating.TemplateManager();
                // Special _Me (UserTag)
                TemplateBag bagMe = tm.GetTemplateByGuidAndParent(UserTagWriter.Configuration.Me, this.ID);
                TemplateBag bagMeOld = bagMe;
                // Missing or deleted template: a new _Me tag is saved first, so meWriter.ID is
                // available when the template is registered below.
                if (bagMe == null || bagMe.Deleted)
                {
                    UserTagWriter meWriter = new UserTagWriter(UserTagKind.Me);
                    meWriter.Name = "_Me";
                    meWriter.Description = "Virtual tag acting as placeholder for the logged in user";
                    meWriter.ApplicationID = this.ID;
                    meWriter.Update();

                    // The old deleted template row is removed before tm.Update registers the new
                    // tag under the same GUID and parent application.
                    if (bagMeOld != null && bagMeOld.Deleted)
                    {
                        TemplateWriterDAO templateDAO = new TemplateWriterDAO();
                        templateDAO.Remove(bagMeOld.ID);
                        templateDAO.Update();
                    }
                    // Registers the new tag's ID as a binary template owned by this application
                    // under the _Me configuration GUID. This lets later calls find it and skip
                    // creation.
                    tm.Update(meWriter.ID, typeof(UserTagWriter).FullName, this.ID, typeof(VehicleTrackerApplication).FullName, UserTagWriter.Configuration.Me, (int)TemplateDataType.Binary, false, false);
                }

                // Special _All (UserTag)
                TemplateBag bagAll = tm.GetTemplateByGuidAndParent(UserTagWriter.Configuration.All, this.ID);
                TemplateBag bagAllOld = bagAll;
                // Same sequence as for _Me, using the _All kind and GUID.
                if (bagAll == null || bagAll.Deleted)
                {
                    UserTagWriter allWriter = new UserTagWriter(UserTagKind.All);
                    allWriter.Name = "_All";
                    allWriter.Description = "Virtual tag acting as placeholder for all users";
                    allWriter.ApplicationID = this.ID;
                    allWriter.Update();

                    if (bagAllOld != null && bagAllOld.Deleted)
                    {
                        TemplateWriterDAO templateDAO = new TemplateWriterDAO();
                        templateDAO.Remove(bagAllOld.ID);
                        templateDAO.Update();
                    }
                    tm.Update(allWriter.ID, typeof(UserTagWriter).FullName, this.ID, typeof(VehicleTrackerApplication).FullName, UserTagWriter.Configuration.All, (int) TemplateDataType.Binary, false, false);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to setup '_Me' and '_All' tag");
                throw e;
            }
        }

        /// <summary>
        /// Refreshes template GUIDs for the five built-in roles inside one transaction. A role that
        /// does not exist loads with an ID of 0 or less and is skipped, so a missing role does not
        /// fail the step.
        /// </summary>
        private void m_UpdateRoleTagTemplates()
        {
            m_nlog.Info("Begin update template GUIDs for roles");

            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    RoleTagWriter roleTagWriter = null;
                    // _Master
                    roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Master", ID);
                    if (roleTagWriter.ID > 0)
                        roleTagWriter.UpdateTemplate(true);
                    // _Administrator
                    roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Administrator", ID);
                    if (roleTagWriter.ID > 0)
                        roleTagWriter.UpdateTemplate(true);
                    // _Operator
                    roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Operator", ID);
                    if (roleTagWriter.ID > 0)
                        roleTagWriter.UpdateTemplate(true);
                    // _Unit
                    roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Unit", ID);
                    if (roleTagWriter.ID > 0)
                        roleTagWriter.UpdateTemplate(true);
                    // _Driver
                    roleTagWriter = new RoleTagWriter();
                    roleTagWriter.LoadByName("_Driver", ID);
                    if (roleTagWriter.ID > 0)
                        roleTagWriter.UpdateTemplate(true);

                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error updating template GUIDs for roles", e);
                throw;
            }

            m_nlog.Info("End update template GUIDs for roles");
        }

        /// <summary>
        /// Single-role variant for _Publish. It opens no transaction of its own and does nothing
        /// when the role is absent.
        /// </summary>
        private void m_UpdatePublishRoleTagTemplates()
        {
            try
            {
                RoleTagWriter roleTagWriter = new RoleTagWriter();
                roleTagWriter.LoadByName("_Publish", ID);
                if (roleTagWriter.ID > 0)
                    roleTagWriter.UpdateTemplate(true);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error updating template GUIDs for roles", e);
                throw;
            }
        }

        /// <summary>
        /// Single-role variant for _Contact, following the same rules as the _Publish variant.
        /// </summary>
        private void m_UpdateContactRoleTagTemplates()
        {
            try
            {
                RoleTagWriter roleTagWriter = new RoleTagWriter();
                roleTagWriter.LoadByName("_Contact", ID);
                if (roleTagWriter.ID > 0)
                    roleTagWriter.UpdateTemplate(true);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error updating template GUIDs for roles", e);
                throw;
            }
        }

        /// <summary>
        /// Every map library returned by MapSearch.LoadAll is refreshed, with no filter by this
        /// application in this call. The commit is reached only if every library updates without
        /// throwing.
        /// </summary>
        private void m_UpdateMapLibTemplates()
        {
            m_nlog.Info("Begin update template GUIDs for custom maps");
            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    Privitix.Map.MapSearch ms = new Privitix.Map.MapSearch();
                    ms.LoadAll();
                    foreach (Privitix.Map.MapLib ml in ms.MapLibs)
                    {
                        ml.UpdateTemplate();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error updating template GUIDs for custom maps", e);
                throw;
            }
            m_nlog.Info("End update template GUIDs for custom maps");
        }

        /// <summary>
        /// Refreshes the template of each geofence of this application inside one transaction.
        /// </summary>
        private void m_UpdateGeofenceTemplates()
        {
            m_nlog.Info("Begin update template GUIDs for geofences");
            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    GeofenceCollection gc = new GeofenceCollection();
                    foreach (Geofence g in gc.GetByApplication(ID))
                    {
                        g.UpdateTemplate();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error updating template GUIDs for geofences", e);
                throw;
            }
            m_nlog.Info("End update template GUIDs for geofences");
        }

        // Update the templates in old objects
        private void m_UpdateTemplates()
        {
            m_nlog.Info("Begin update template GUIDs for old objects");

            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    // Update ApplicationSettings
                    this.UpdateTemplate();

                    // Update workspaces
                    WorkspaceReader wsReader = new WorkspaceReader();
                    // GetByApplication is reached through the IBORepresentationReader interface.
                    // Each item is cast back to Workspace only for its ID, and a writer is loaded
                    // to do the update.
                    foreach (IBORepresentation uw in ((IBORepresentationReader)wsReader).GetByApplication(ID))
                    {
                        Workspace ws = (Workspace)uw;
                        WorkspaceWriter wsWriter = new WorkspaceWriter();
                        wsWriter.LoadByID(ws.ID);
                        wsWriter.UpdateTemplate();
                    }

                    // Update user tags
                    UserTagReader utReader = new UserTagReader();
                    foreach (UserTag ut in utReader.GetByApplication(ID))
                    {
                        UserTagWriter utWriter = new UserTagWriter();
                        utWriter.LoadByID(ut.ID);
                        utWriter.UpdateTemplate();
                    }

                    // Update geofence tags
                    GeofenceTagReader gtReader = new GeofenceTagReader();
                    foreach (GeofenceTag gt in gtReader.GetByApplication(ID))
                    {
                        GeofenceTagWriter gtWriter = new GeofenceTagWriter();
                        gtWriter.LoadByID(gt.ID);
                        gtWriter.UpdateTemplate();
                    }

                    // Update role tags
                    PrivilegeManager pm = new PrivilegeManager();
                    foreach (RoleTag rt in pm.GetRoles(ID))
                    {
                        RoleTagWriter rtWriter = new RoleTagWriter();
                        rtWriter.LoadByID(rt.ID);
                        rtWriter.UpdateTemplate();
                    }

                    // Update views
                    ViewReader vReader = new ViewReader();
                    foreach (WelmeRel.Online.Directory.View v in vReader.GetByApplication(ID))
                    {
                        ViewWriter vWriter = new ViewWriter();
                        vWriter.LoadByID(v.ID);
                        vWriter.UpdateTemplate();
                    }

                    // Update expression evaluators
                    EventExpressionEvaluatorReader eeReader = new EventExpressionEvaluatorReader();
                    foreach (EventExpressionEvaluator ee in eeReader.GetByApplication(ID))
                    {
                        EventExpressionEvaluatorWriter eeWriter = new EventExpressionEvaluatorWriter();
                        eeWriter.LoadByID(ee.ID);
                        eeWriter.UpdateTemplate();
                        // Expressions, notifiers and conditions are taken from the reader's
                        // evaluator, not from eeWriter. Each child updates its own template.
                        foreach (EventExpression e in ee.Expressions)
                        {
                            e.UpdateTemplate();
                        }
                        foreach (Notifier n in ee.Notifiers)
                        {
                            n.UpdateTemplate();
                        }
                        foreach (EvaluatorPostCondition epc in ee.PostConditions)
                        {
                            epc.UpdateTemplate();
                        }
                        foreach (EvaluatorPreCondition epc in ee.PreConditions)
                        {
                            epc.UpdateTemplate();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException("Error updating template GUIDs for old objects", exc);
                throw;
            }

            m_nlog.Info("End update template GUIDs for old objects");
        }

        // Migrate plugins and maps
        private void m_MigratePlugins()
        {
            m_nlog.Info("Begin migrate plugins and maps");

            try
            {
                PrivilegeManager pm = new PrivilegeManager();
                List<Privilege> lsPrivileges = new List<Privilege>(pm.GetPrivileges());
                
                Privilege pUsePlugin = lsPrivileges.Find(p => p.Name == "_UsePlugin");
                Privilege pUseMapPlugin = lsPrivileges.Find(p => p.Name == "_UseMapPlugin");
                Privilege pUseMapCustom = lsPrivileges.Find(p => p.Name == "_UseMapCustom");
                // The three checks run in order, and only the first missing privilege is reported.
                if (pUsePlugin.ID <= 0)
                {
                    m_nlog.Warn("Could not find _UsePlugin privilege (not installed yet?)");
                }
                else if (pUseMapPlugin.ID <= 0)
                {
                    m_nlog.Warn("Could not find _UseMapPlugin privilege (not installed yet?)");
                }
                else if (pUseMapCustom.ID <= 0)
                {
                    m_nlog.Warn("Could not find _UseMapCustom privilege (not installed yet?)");
                }
                else
                {
                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        // Copies the default tag names of _UsePlugin and adds _Master, so _Master
                        // receives the same restrictions as each default role.
                        List<String> lsTags = new List<string>(pUsePlugin.Tags); // Get all the original default tags
                        lsTags.Add("_Master");

                        Privitix.Web.Script.Plugin.ScriptPluginReader pluginReader = new Privitix.Web.Script.Plugin.ScriptPluginReader();
                        IEnumerable<Privitix.Web.Script.Plugin.ScriptPluginBag> lsPlugins = pluginReader.GetByApplicationOld(this.ID);

                        Privitix.Map.MapSearch maps = new Privitix.Map.MapSearch();
                        maps.LoadByApplication(this.ID);
                        IEnumerable<Privitix.Map.MapLib> lsMaps = maps.MapLibs;

                        foreach (string tag in lsTags)
                        {
                            RoleTagWriter writer = new RoleTagWriter();
                            writer.LoadByName(tag, this.ID);
                            // A tag name that does not resolve to a role aborts the whole
                            // migration through the exception. It is caught below, so nothing in
                            // this transaction is committed.
                            if (writer.ID <= 0)
                                throw new Exception("Could not find " + tag + " tag. Privileges were probably not setup correctly.");

                            //Grant access to the plugin and map privileges
                            foreach (Privitix.Web.Script.Plugin.ScriptPluginBag plugin in lsPlugins)
                            {
                                // HACK ALERT, hard-coded for the plugin library
                                if (String.Compare(plugin.Category, "Map", StringComparison.InvariantCultureIgnoreCase) == 0 || String.Compare(plugin.Category, "Map provider", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Plugins whose category is "Map" or "Map provider", compared
                                    // ignoring case, are restricted under _UseMapPlugin. All other
                                    // plugins go under _UsePlugin.
                                    writer.AddAccessRestriction(pUseMapPlugin, plugin);
                                    m_nlog.Info("Added map plugin {0} to tag {1}", plugin.Name, tag);
                                }
                                else
                                {
                                    writer.AddAccessRestriction(pUsePlugin, plugin);
                                    m_nlog.Info("Added plugin {0} to tag {1}", plugin.Name, tag);
                                }
                            }
                            foreach (Privitix.Map.MapLib ml in lsMaps)
                            {
                                // A MapLibBag is built from the library's ID and name to serve as
                                // the restricted object for _UseMapCustom.
                                Privitix.Map.MapLibBag mlb = new Privitix.Map.MapLibBag(ml.ID, ml.Name);
                                writer.AddAccessRestriction(pUseMapCustom, mlb);
                                m_nlog.Info("Added custom map {0} to tag {1}", mlb.Name, tag);
                            }

                            writer.Update();
                        }

                        // Runs after all tags are written. Every plugin from GetPluginsOld with
                        // category "Map provider" has its stored category set to "Map".
                        foreach (Privitix.Web.Script.Plugin.ScriptPluginBag plugin in pluginReader.GetPluginsOld())
                        {
                            if (String.Compare(plugin.Category, "Map provider", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                Privitix.Web.Script.Plugin.DAO.ScriptPluginWriterDAO dao = new Privitix.Web.Script.Plugin.DAO.ScriptPluginWriterDAO();
                                dao.SetPluginCategory(plugin.ID, "Map");
                                m_nlog.Info("Updated category for map plugin {0}", plugin.Name);
                            }
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException("Error migrating plugins and maps", exc);
            }

            m_nlog.Info("End migrate plugins and maps");
        }

        /// <summary>
        /// Gives each member of the "operators" group who has a non-empty email an email device for
        /// that address. The device uses the built-in email definition, the Plain protocol and no
        /// IMEI. A duplicate address raises DeviceEmailAlreadyExistsException, which is logged at
        /// info level, and that user is skipped. Any other exception reaches the caller.
        /// </summary>
        private void m_createEmailDeviceForOperators()
        {
            m_nlog.Info("Creating Email devices for User.Email field");
            // Get the builtin email device
            EmailDeviceDefinition emailDeviceDef = new EmailDeviceDefinition();
            emailDeviceDef.Load();

            GateUserReader userReader = new GateUserReader();
            // The group name is passed in lower case here.
            var lstUsers = new List<GateUserBag>(userReader.GetUsersByApplicationAndGroup(this.ID, "operators", false));

            foreach (GateUserBag bag in lstUsers)
            {
                if (!String.IsNullOrEmpty(bag.Email))
                {
                    try
                    {
                        Device device = new Device();
                        device.DeviceName = "Email";
                        device.IMEI = null;
                        device.DeviceOwnerID = bag.Id;
                        device.ProtocolID = "Plain";
                        device.Email = bag.Email;
                        device.DeviceDefinitionID = emailDeviceDef.ID;

                        device.Update();
                    }
                    catch (DeviceEmailAlreadyExistsException emailExc)
                    {
                        m_nlog.InfoException(String.Format("Could not create email device for user ID {0} with email {1}, email device already exists in database. Skipping this user.", bag.Id, bag.Email), emailExc);
                    }
                }
            }
        }

        /// <summary>
        /// Same subscription logic as m_FixRoleItemSubscriptions, limited to the privilege with the
        /// given name. The break stops scanning a role's privileges at the first name match,
        /// whether or not a subscription was made.
        /// </summary>
        private void m_RegisterRoleTypeSubscription(String strPrivilege)
        {
            try
            {
                var roleTags = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(this.ID));

                foreach (RoleTag roleTag in roleTags)
                {
                    foreach (Privilege privilege in roleTag.Privileges)
                    {
                        if (privilege.Name == strPrivilege)
                        {
                            if (privilege.SupportInstanceLevelAccess)
                            {
                                IBORepresentationReaderTypeProvider provider = null;
                                try
                                {
                                    provider = privilege.GetBORepresentationReader() as IBORepresentationReaderTypeProvider;
                                }
                                catch
                                {
                                    // Does not implement IBORepresentationTypeProvider
                                }

                                if (provider != null)
                                {
                                    ObjectEventManager mgr = new ObjectEventManager();
                                    mgr.Subscribe(0, provider.RepresentingBOType, roleTag.ID, roleTag.RepresentingBOType, "Update", this.ID);
                                }
                            }
                            break;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Failed to setup role item subscriptions");
                throw e;
            }
        }

        /// <summary>
        /// Loads or creates the five built-in roles and adjusts their settings. Unless merging, it
        /// applies version-gated privilege grants to them and to other roles. The five built-in
        /// writers collect their changes in memory and are saved together at the end. Other roles
        /// are written immediately through their own writers.
        /// </summary>
        public override void InstallPrivileges(ApplicationSetupContext context)
        {
            m_nlog.Info("Start Setup privileges");

            // Units only get the device login privilege
            string[] arrUnitPrivileges = new string[]
                {
                    "_DeviceLogin"
                };

            // Privilege names granted to _Operator when the old version is below the first
            // threshold. The names are matched exactly against the installed privileges.
            List<String> lstOperatorPrivileges = new List<String>(new String[]
            {   
                "_ReadUsers",
                "_ReadGateMessageAll",
                "_ReadTrackAll",
                "_ReadViews",
                "_ReadTrackRecorderAll",
                "_ReadDeviceAll",
                "_ReadDeviceMapper",
                "_ReadGateEvent",
                "_EditGateEvent",
                "_ReadSmsProxy",
                "_ReadMaps",
                "_ReadGeofence",
                "_ReadUserSettingOwner",
                "_EditUserSettingOwner",
                "_ReadApplicationSetting",
                "_ReadSiteSetting",
                "_Export",
                "_ReadGroupMember",
                "_ExecuteCommandAll",
                "_ResetCommandQueue",
                "_UseSharedWorkspace",
                "_EditPrivateWorkspace",
                "_WebLogin",
                "_DeviceLogin",
                "_UseMapNative",
                "_UseMapPlugin",
                "_UseMapCustom",
                "_UsePlugin",
                "_Terminal",
                "_UseTrackExport",
                "_UseTrackGraph",
                "_LiveAddress",
                "_UseUserAccessMask"
            });


            // Array form used by the Array.Exists checks below.
            string[] arrOperatorPrivileges = lstOperatorPrivileges.ToArray();

            // Administrators got all privileges
            List<String> lstAdminPrivileges = new List<string>(new string[]
                {                                 
                    // Read/Write rule for message types and device stuff
                    "_EditUsers",
                    "_ReadUsers",
                    "_ReadGateMessageAll", // Can see all messages of users that can be seen
                    "_ReadTrackAll", // Can see all tracks of users that can be seen
                    "_ReadViews", // Can see all views
                    "_ReadTrackRecorderAll", // Can see recorders of all users tha tcan be seen
                    "_ReadDeviceAll",
                    "_ReadDeviceMapper",
                    "_ReadGateEvent",
                    "_EditGateEvent",
                    "_ReadSmsProxy",
                    "_ReadMaps",
                    "_ReadGeofence",
                    "_ReadUserSettingOwner",
                    "_EditUserSettingOwner",
                    "_ReadApplicationSetting",
                    "_ReadSiteSetting",
                    "_Export",
                    "_ReadGroupMember",
                    "_EditPrivateWorkspace",
                    "_ExecuteCommandAll",
                    "_ResetCommandQueue",
                    "_EditTrackAll",
                    "_EditGateMessageAll",
                    "_EditViews",
                    "_EditTrackRecorderAll",
                    "_EditDeviceAll",
                    "_EditDeviceMapper",
                    "_EditGeofence",
                    "_ReadUserSettingAll",
                    "_EditUserSettingAll",
                    "_EditApplicationSetting",
                    "_ReadGroupAll",
                    "_SetApplicationTimeZone",
                    "_EditEventRule",
                    "_ExecuteSpecialCommandAll",
                    "_EditSharedWorkspace",
                    "_EditPrivateWorkspace",
                    "_UseSharedWorkspace",
                    "_EditTags",
                    "_EditApplicationPrivileges",
                    "_WebLogin",
                    "_DeviceLogin",
                    "_UseMapNative",
                    "_UseMapPlugin",
                    "_UseMapCustom",
                    "_UsePlugin", // Set tags for all maps and plugins
                    "_Terminal",
                    "_EditDialogs",
                    "_UseTrackExport",
                    "_UseTrackGraph",
                    "_LiveAddress",
                    "_EditUserAccessMask",
                    "_DeleteUser",
                    "_CreateUser",
                    "_DeleteSharedWorkspace"
                });
            // Array form of the administrator names. The same array is used for _Master, so
            // _Master starts with the administrator privileges.
            string[] arrAdminPrivileges = lstAdminPrivileges.ToArray();

            string[] arrMasterPrivileges = new string[] { };

            //
            // Setup Default roles
            RoleTagWriter roleUnit = new RoleTagWriter();
            // LoadByName leaves a new writer when the role does not exist. The settings below are
            // then applied to either the existing or the new role, and they are rewritten on every
            // run.
            roleUnit.LoadByName("_Unit", ID);
            roleUnit.Name = "_Unit";
            roleUnit.Description = "Privileges for units";
            roleUnit.AutoAllowNewItems = false;
            roleUnit.ApplicationID = this.ID;

            RoleTagWriter roleOperators = new RoleTagWriter();
            roleOperators.LoadByName("_Operator", ID);
            roleOperators.AutoAllowNewItems = true;
            roleOperators.Name = "_Operator";
            roleOperators.Description = "Privileges for operators";
            roleOperators.ApplicationID = this.ID;

            RoleTagWriter roleAdmins = new RoleTagWriter();
            roleAdmins.LoadByName("_Administrator", ID);
            roleAdmins.Name = "_Administrator";
            roleAdmins.AutoAllowNewItems = true;
            roleAdmins.Description = "Privileges for administrators";
            roleAdmins.ApplicationID = this.ID;

            // _Master is hidden, of kind Master, and allows new items automatically, like
            // _Operator and _Administrator. _Unit and _Driver do not.
            RoleTagWriter roleMaster = new RoleTagWriter();
            roleMaster.LoadByName("_Master", ID);
            roleMaster.Name = "_Master";
            roleMaster.Description = "Can only exclude access, never allow.";
            roleMaster.AutoAllowNewItems = true;
            roleMaster.Hidden = true;
            roleMaster.Kind = RoleTagKind.Master;
            roleMaster.ApplicationID = this.ID;

            RoleTagWriter roleDriver = new RoleTagWriter();
            roleDriver.LoadByName("_Driver", ID);
            roleDriver.Name = "_Driver";
            roleDriver.Description = "Privileges for drivers";
            roleDriver.AutoAllowNewItems = false;
            roleDriver.ApplicationID = this.ID;        

            // Add the role tags

            if (!IsMerging)
            {
                // The installed privileges are read once. Every Find below searches this list, and
                // each step adds privileges to the in-memory built-in writers.
                PrivilegeManager pm = new PrivilegeManager();

                List<Privilege> lsPrivileges = new List<Privilege>(pm.GetPrivileges());

                // Setup tags
                if (context.OldVersion < new Version("3.0.0.2854"))
                {
                    #region Unit

                    foreach (Privilege privilege in lsPrivileges)
                    {
                        // Add only the privilege defined by the client
                        if (Array.Exists(arrUnitPrivileges, delegate(string name) { return name == privilege.Name; }))
                        {
                            roleUnit.AddPrivilege(privilege);
                        }
                    }
                    #endregion

                    #region Operators

                    foreach (Privilege privilege in lsPrivileges)
                    {
                        // Add all privileges defined by the client
                        if (Array.Exists(arrOperatorPrivileges, delegate(string name) { return name == privilege.Name; }))
                        {
                            roleOperators.AddPrivilege(privilege);
                        }

                    }
                    #endregion

                    #region Admins

                    foreach (Privilege privilege in lsPrivileges)
                    {
                        // Add all privileges defined by the client
                        if (Array.Exists(arrAdminPrivileges, delegate(string name) { return name == privilege.Name; }))
                        {
                            roleAdmins.AddPrivilege(privilege);
                        }
                    }

                    #endregion

                    #region RoleMaster
                    // Same privs as admins

                    foreach (Privilege privilege in lsPrivileges)
                    {
                        // Add all privileges defined by the client
                        if (Array.Exists(arrAdminPrivileges, delegate(string name) { return name == privilege.Name; }))
                        {
                            roleMaster.AddPrivilege(privilege);
                        }
                    }

                    #endregion
                }


                if (context.OldVersion <= new Version("3.0.0.2934"))
                {
                    // Allow plugins for drivers and units
                    Privilege pUsePlugin = lsPrivileges.Find(delegate(Privilege p) { return String.Compare(p.Name, "_UsePlugin", StringComparison.InvariantCultureIgnoreCase) == 0; });
                    roleUnit.AddPrivilege(pUsePlugin);
                    roleDriver.AddPrivilege(pUsePlugin);

                    // Hide contact role
                    RoleTagWriter contactWriter = new RoleTagWriter();
                    contactWriter.LoadByName("_Contact", ID);
                    // _Contact is hidden only if it already exists. A missing role is not created.
                    if (!contactWriter.IsNew)
                    {
                        contactWriter.Hidden = true;
                        contactWriter.Update();
                    }
                }
                // The four personal-setting privileges go to _Operator, _Administrator and
                // _Master. They also go to every role whose name does not start with "_" and that
                // has _WebLogin, for each privilege the role lacks.
                if (context.OldVersion <= new Version("3.0.0.3333"))
                {
                    // Add new privileges: _ChangePassword, _ChangeTrackVisualization, _ChangeLocalization, _ChangeAppearance
                    List<Privilege> lstNewPrivs = lsPrivileges.FindAll(
                        delegate(Privilege p)
                        {
                            return p.Name == "_ChangePassword" || p.Name == "_ChangeTrackVisualization"
                                || p.Name == "_ChangeLocalization" || p.Name == "_ChangeAppearance";
                        }
                    );
                    foreach (Privilege priv in lstNewPrivs)
                    {
                        roleOperators.AddPrivilege(priv);
                        roleAdmins.AddPrivilege(priv);
                        roleMaster.AddPrivilege(priv);
                    }

                    // Allow new private priviliges for roles with _WebLogin also (except _Unit and _Driver)
                    foreach (RoleTag role in pm.GetRoles(ID))
                    {
                        if (!role.Name.StartsWith("_")) // Do not update hidden private roles
                        {
                            if (role.Privileges.Contains(new Privilege("_WebLogin")))
                            {
                                RoleTagWriter roleWriter = null;
                                foreach (Privilege priv in lstNewPrivs)
                                {
                                    if (!role.Privileges.Contains(priv))
                                    {
                                        roleWriter = GetRoleTagWriter(role.ID);
                                        if (roleWriter != null)
                                        {
                                            roleWriter.AddPrivilege(priv);
                                        }
                                    }
                                }
                                // roleWriter stays null unless at least one privilege was missing,
                                // so a role that already had all four is not written.
                                if (roleWriter != null)
                                {
                                    roleWriter.Update();
                                }
                            }
                        }
                    }
                }

                if (context.OldVersion <= new Version("3.0.0.3430"))
                {
                    // If _Master does not hold _UseReports, the privilege is removed from every
                    // role that has it. If _Master holds it, nothing changes.
                    Privilege pUseReports = new Privilege("_UseReports");
                    if (!roleMaster.Contains(pUseReports))
                    {
                        foreach (RoleTag role in pm.GetRoles(ID))
                        {
                            if (role.Privileges.Contains(pUseReports))
                            {
                                RoleTagWriter writer = GetRoleTagWriter(role.ID);
                                if (writer != null)
                                {
                                    writer.RemovePrivilege(pUseReports);
                                    writer.Update();
                                }
                            }
                        }
                    }
                }

                // Adds _ReadData to _Master, _Administrator and _Operator, restricted to each of
                // the application's user tags. The next block uses the same threshold and runs
                // right after this one.
                if (context.OldVersion <= new Version("3.1.0.3600"))
                {
                    Privilege priv = lsPrivileges.Find(p => p.Name == "_ReadData");
                    List<UserTag> users = new List<UserTag>(new UserTagReader().GetByApplication(ID));

                    roleMaster.AddPrivilege(priv);
                    roleAdmins.AddPrivilege(priv);
                    roleOperators.AddPrivilege(priv);
                    foreach (UserTag user in users)
                    {
                        roleMaster.AddAccessRestriction(priv, user);
                        roleAdmins.AddAccessRestriction(priv, user);
                        roleOperators.AddAccessRestriction(priv, user);
                    }
                }

                if (context.OldVersion <= new Version("3.1.0.3600"))
                {
                    // Add new privileges: _EditUserTemplates
                    Privilege priv = lsPrivileges.Find(p => p.Name == "_EditUserTemplates");
                    roleMaster.AddPrivilege(priv);
                    roleAdmins.AddPrivilege(priv);
                }

                if (context.OldVersion <= new Version("3.1.0.5249"))
                {
                    // Add new privilege: _ReadMessageFields
                    Privilege pReadMessageFields = lsPrivileges.Find(p => p.Name == "_ReadMessageFields");
                    // These grants happen only when _ReadMessageFields is installed (positive ID).
                    if (pReadMessageFields.ID > 0)
                    {
                        // Master, Admins, Operators
                        roleMaster.AddPrivilege(pReadMessageFields);
                        roleAdmins.AddPrivilege(pReadMessageFields);
                        roleOperators.AddPrivilege(pReadMessageFields);

                        // Other roles that have _WebLogin (except _Unit and _Driver)
                        foreach (RoleTag role in pm.GetRoles(ID))
                        {
                            // Other roles qualify only if their name does not start with "_" and
                            // they have _WebLogin. Those already holding the privilege are not
                            // written.
                            if (!role.Name.StartsWith("_") && role.Privileges.Contains(new Privilege("_WebLogin")))
                            {
                                if (!role.Privileges.Contains(pReadMessageFields))
                                {
                                    RoleTagWriter writer = GetRoleTagWriter(role.ID);
                                    if (writer != null)
                                    {
                                        writer.AddPrivilege(pReadMessageFields);
                                        writer.Update();
                                    }
                                }
                            }
                        }
                    }
                }

                // Each of the two privileges is granted only if installed, independently of the
                // other.
                if (context.OldVersion <= new Version("4.0.0.28"))
                {
                    // Add new privileges: _ReadEventRule, _ReadEventHistory
                    Privilege priv = lsPrivileges.Find(p => p.Name == "_ReadEventRule");
                    if (priv.ID > 0)
                    {
                        roleMaster.AddPrivilege(priv);
                        roleAdmins.AddPrivilege(priv);
                        roleOperators.AddPrivilege(priv);
                    }
                    priv = lsPrivileges.Find(p => p.Name == "_ReadEventHistory");
                    if (priv.ID > 0)
                    {
                        roleMaster.AddPrivilege(priv);
                        roleAdmins.AddPrivilege(priv);
                        roleOperators.AddPrivilege(priv);
                    }
                }

                if (context.OldVersion <= new Version("4.0.0.373"))
                {
                    // Add new privilege: _UseTrackGraph
                    Privilege priv = lsPrivileges.Find(p => p.Name == "_UseTrackGraph");
                    if (priv.ID > 0)
                    {
                        roleMaster.AddPrivilege(priv);
                        roleAdmins.AddPrivilege(priv);
                        roleOperators.AddPrivilege(priv);
                    }
                }

                if (context.OldVersion <= new Version("4.0.0.1854"))
                {
                    // Add new privilege: _DeleteSharedWorkspace
                    Privilege pDeleteSharedWs = lsPrivileges.Find(p => p.Name == "_DeleteSharedWorkspace");
                    Privilege pEditSharedWs = lsPrivileges.Find(p => p.Name == "_EditSharedWorkspace");
                    // Runs only when both privileges are installed. Every role of the application
                    // holding _EditSharedWorkspace, including built-in ones, gains
                    // _DeleteSharedWorkspace and is saved at once.
                    if (pDeleteSharedWs.ID > 0 && pEditSharedWs.ID > 0)
                    {
                        // Add _DeleteSharedWorkspace if _EditSharedWorkspace exists (Master included)
                        foreach (RoleTag role in pm.GetRoles(ID))
                        {
                            if (role.Privileges.Contains(pEditSharedWs))
                            {
                                RoleTagWriter writer = GetRoleTagWriter(role.ID);
                                if (writer != null)
                                {
                                    writer.AddPrivilege(pDeleteSharedWs);
                                    writer.Update();
                                }
                            }
                        }
                    }
                }

                // _ManageColumns goes to the three main roles only when it is installed.
                if (context.OldVersion <= new Version("4.0.0.3022"))
                {
                    // Add new privilege: _ManageColumns to Master, Administrators, Operators
                    Privilege priv = lsPrivileges.Find(p => p.Name == "_ManageColumns");
                    if (priv.ID > 0)
                    {
                        roleMaster.AddPrivilege(priv);
                        roleAdmins.AddPrivilege(priv);
                        roleOperators.AddPrivilege(priv);
                    }
                }

                if (context.OldVersion <= new Version("3.1.0.4471"))
                {
                    // The Google Maps plugin is looked up by name. When it is not found, no role
                    // gains _UseMapPlugin in this step.
                    IBORepresentation google = Privitix.Web.Script.Plugin.MapPluginReader.GetMapByName("Google Maps");

                    // Add privilege: _UseMapPlugin,
                    // Restrict _UseMapPlugin to plugin: Google Maps
                    if (google != null)
                    {
                        #region Master

                        {
                            // Each role gains _UseMapPlugin with an access restriction on that
                            // single plugin.
                            Privilege priv = lsPrivileges.Find(p => p.Name == "_UseMapPlugin");
                            roleMaster.AddPrivilege(priv);
                            roleMaster.AddAccessRestriction(priv, google);
                        }
                        #endregion

                        #region Adminsitrator

                        {
                            Privilege priv = lsPrivileges.Find(p => p.Name == "_UseMapPlugin");
                            roleAdmins.AddPrivilege(priv);
                            roleAdmins.AddAccessRestriction(priv, google);
                        }
                        #endregion

                        #region Operator

                        {
                            Privilege priv = lsPrivileges.Find(p => p.Name == "_UseMapPlugin");
                            roleOperators.AddPrivilege(priv);
                            roleOperators.AddAccessRestriction(priv, google);
                        }
                        #endregion
                    }
                }

                // Moves users from the old groups into roles. Every application user joins
                // _Master. Vehicles users not in Operators join _Unit, Operators users not in
                // Administrators join _Operator, and Administrators join _Administrator. Vehicles
                // is trimmed against the full Operators list before that list is trimmed. So a
                // user in all three groups ends up in _Administrator only, while a user in
                // Vehicles and Administrators but not Operators joins both _Unit and
                // _Administrator.
                if (context.OldVersion <= new Version("2.3.2.0"))
                {
                    // All roles and groups are gone. Add the user to it instead.
                    GateUserReader userReader = new GateUserReader();
                    List<GateUserBag> lstMasters = new List<GateUserBag>(userReader.GetGateUserByApplication(this.ID));
                    List<GateUserBag> lstVehicleUsers = new List<GateUserBag>(userReader.GetUsersByApplicationAndGroup(this.ID, m_strVehiclesGroupName, true));
                    List<GateUserBag> lstOperatorsUsers = new List<GateUserBag>(userReader.GetUsersByApplicationAndGroup(this.ID, m_strOperatorGroupName, true));
                    List<GateUserBag> lstAdministratorsUsers = new List<GateUserBag>(userReader.GetUsersByApplicationAndGroup(this.ID, m_strAdministratorsGroupName, true));

                    lstVehicleUsers.RemoveAll(u => lstOperatorsUsers.Contains(u));
                    lstOperatorsUsers.RemoveAll(u => lstAdministratorsUsers.Contains(u));

                    foreach (GateUserBag user in lstMasters)
                    {
                        roleMaster.UserIDs.Add(user.Id);
                    }

                    foreach (GateUserBag user in lstVehicleUsers)
                    {
                        roleUnit.UserIDs.Add(user.Id);
                    }

                    foreach (GateUserBag user in lstOperatorsUsers)
                    {
                        roleOperators.UserIDs.Add(user.Id);
                    }

                    foreach (GateUserBag user in lstAdministratorsUsers)
                    {
                        roleAdmins.UserIDs.Add(user.Id);
                    }
                }

                // _Master and _Administrator gain the user-management privileges. Any other role
                // holding _EditUsers gains _DeleteUser and _CreateUser and is saved at once. Only
                // _Master gains _UseUserAccessMask here.
                if (context.OldVersion <= new Version("4.0.0.905"))
                {
                    Privilege pEditUserAccessMask = lsPrivileges.Find(p => p.Name == "_EditUserAccessMask");
                    roleMaster.AddPrivilege(pEditUserAccessMask);
                    roleAdmins.AddPrivilege(pEditUserAccessMask);

                    Privilege pDeleteUser = lsPrivileges.Find(p => p.Name == "_DeleteUser");
                    roleMaster.AddPrivilege(pDeleteUser);
                    roleAdmins.AddPrivilege(pDeleteUser);

                    Privilege pCreateUser = lsPrivileges.Find(p => p.Name == "_CreateUser");
                    roleMaster.AddPrivilege(pCreateUser);
                    roleAdmins.AddPrivilege(pCreateUser);

                    Privilege pEditUsers = lsPrivileges.Find(p => p.Name == "_EditUsers");
                    RoleManager roleManager = new RoleManager(ID, BOType);
                    foreach (RoleTag role in roleManager.GetRolesWithPrivilege(pEditUsers))
                    {
                        if (role.Name != "_Administrator")
                        {
                            // Exclude administrator. The _Administrator role already have required privileges
                            RoleTagWriter resRoleWriter = new RoleTagWriter();
                            resRoleWriter.LoadByID(role.ID);

                            resRoleWriter.AddPrivilege(pDeleteUser);
                            resRoleWriter.AddPrivilege(pCreateUser);

                            resRoleWriter.Update();
                        }
                    }

                    Privilege pUseUserAccessMask = lsPrivileges.Find(p => p.Name == "_UseUserAccessMask");
                    roleMaster.AddPrivilege(pUseUserAccessMask);
                }
                if (context.OldVersion <= new Version("4.0.0.9999"))
                {
                    // _ChangeLiveData goes to the three main roles only when it is installed.
                    Privilege pChangeLiveData = lsPrivileges.Find(p => p.Name == "_ChangeLiveData");
                    if (pChangeLiveData.ID > 0)
                    {
                        // Operators, Admins and Master
                        roleMaster.AddPrivilege(pChangeLiveData);
                        roleAdmins.AddPrivilege(pChangeLiveData);
                        roleOperators.AddPrivilege(pChangeLiveData);
                    }
                }

            }

            // All five built-in roles are saved here, also when merging, so their names,
            // descriptions and flags are written on every call.
            roleMaster.Update();
            roleUnit.Update();
            roleOperators.Update();
            roleAdmins.Update();
            roleDriver.Update();
            m_nlog.Info("End Setup privileges ok");
        }

        /// <summary>
        /// Returns the cached writer for a role ID, or creates it from the "tag" table keyed by
        /// "tag_id" and caches it. A result that is not a RoleTagWriter becomes null, and that null
        /// is cached too. Callers check for null before use.
        /// </summary>
        RoleTagWriter GetRoleTagWriter(int iID)
        {
            RoleTagWriter writer = null;
            if (!m_diRoleTagWriters.TryGetValue(iID, out writer))
            {
                writer = BOItem.CreateBoItem("tag", "tag_id", iID) as RoleTagWriter;
                m_diRoleTagWriters[iID] = writer;
            }
            return writer;
        }

        /// <summary>
        /// An empty or null role name gives a null role list. The user then joins only _Master and
        /// the two groups. A name is resolved to its role's ID through GetRoleTag.
        /// </summary>
        public virtual void AddUser(GateUser user, string strRole)
        {
            //We create an array and add the role id in there
            int[] lst = null;
            if (!String.IsNullOrEmpty(strRole))
            {
                RoleTagWriter roleTag = GetRoleTag(strRole);
                lst = new int[] { roleTag.ID };
            }
            AddUser(user, lst);
        }

        /// <summary>
        /// Adds the user to _Master, to each given role and to both the Operators and Vehicles
        /// groups. It then configures the email entities, checks the user limit and updates the
        /// store for activated users. It signals UserAddedDomainEvent last. No transaction is
        /// opened here. A failure is logged with the user and application and rethrown, so later
        /// steps, including the event, are skipped.
        /// </summary>
        public virtual void AddUser(GateUser user, IEnumerable<int> roleIDs)
        {
            // Try to insert the users into the database.
            //Add the user to the roles given
            try
            {
                // Every user joins _Master, whatever roles are passed.
                RoleTagWriter roleMaster = new RoleTagWriter();
                roleMaster.LoadByName("_Master", this.ID);
                roleMaster.UserIDs.Add(user.ID);
                roleMaster.Update();

                if (roleIDs != null)
                {
                    foreach (int id in roleIDs)
                    {
                        RoleTagWriter role = new RoleTagWriter();
                        role.LoadByID(id);
                        role.UserIDs.Add(user.ID);
                        role.Update();
                    }
                }

                // A group not yet saved is saved first, so it has an ID before the user is added.
                // The group is saved again afterwards to store the membership.
                if (OperatorGroup.IsNew)
                {
                    OperatorGroup.Update();
                }
                OperatorGroup.AddUser(user);
                OperatorGroup.Update();

                if (VehicleGroup.IsNew)
                {
                    VehicleGroup.Update();
                }
                VehicleGroup.AddUser(user);
                VehicleGroup.Update();
                
                // For email and cellular number
                if (!String.IsNullOrEmpty(user.Email))
                {
                    // There is an email. Possibly there is a cell phone device aswell.
                    Device phoneDevice = new Device();
                    // Defaults to MSISDN.Empty when the user has no device named "Cell Phone". An
                    // existing phone number is passed along with the email into ConfigureEntities.
                    MSISDN msisdn = MSISDN.Empty;
                    try
                    {
                        phoneDevice.LoadByNameAndOwner("Cell Phone", user);
                        msisdn = phoneDevice.MSISDN;
                    }
                    catch (DeviceNotFoundException)
                    {
                        // Does not have phone. No problem
                    }

                    // Setup the email on the user. The email device will also be created
                    user.ConfigureEntities(new GateUser.UserConfiguration(null, msisdn, user.Email, null));
                }

                CheckMaxUsers();

                // Update client's stores if the user is activated
                if (user.IsActivated)
                    m_updateStores(user.ID, true);

                // Signalled only after every step above has succeeded.
                DomainEventManager.Instance.Signal<VehicleTrackerApplication, UserAddedDomainEvent>(this, new UserAddedDomainEvent(user.ID));
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.GetType().FullName, exc);
                m_nlog.Error("Error Adding User = {0} to Application = {1}", user, this);
                throw exc;
            }
        }

        /// <summary>
        /// Operators are ordinary users given the _Operator role.
        /// </summary>
        public virtual void AddOperator(GateUser opUser)
        {
            m_nlog.Info("Adding new Operator = {0} to Application = {1}", opUser, this);
            AddUser(opUser, "_Operator");
        }
        /// <summary>
        /// Requires the user's BOType to be GateUser, and creates the application first if it is
        /// still new. A user in the Vehicles group must also be in Operators. For example, Vehicles
        /// only throws InvalidGroupOperationException, while Vehicles and Operators, or neither, is
        /// allowed. The user is added with the _Administrator role before the base class records
        /// the administrator.
        /// </summary>
        public override void AddAdministrator(User administrator)
        {
            try
            {
                m_nlog.Info("Adding new Administrator = {0} to Application = {1}", administrator, this);
                if (!typeof(GateUser).FullName.Equals(administrator.BOType))
                {
                    throw new InvalidUserException("User must be of type GateUser");
                }

                if (IsNew)
                {
                    CreateNewApplication();
                }
                if (VehicleGroup.IsInGroup(administrator))
                {
                    // Make sure that the user are in both the vehicle and operation group, we only adds
                    // roles to the user not groups, so the user will get roles in the groups vehicles and operators
                    if (!OperatorGroup.IsInGroup(administrator))
                    {
                        throw new InvalidGroupOperationException("A Vehicle can not be an administrator");
                    }
                }
                // The user is turned into a GateUser object of its stored BOType, which AddUser
                // requires.
                GateUser user = (GateUser)administrator.CreateObjectAsBOType();
                AddUser(user, "_Administrator");

                base.AddAdministrator(user);
                m_nlog.Info("Adding new Administrator = {0} to Application = {1} OK", administrator, this);
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(String.Format("Error Adding Administrator = {0} to Application = {1}", administrator, this), exc);
                throw;
            }
        }

        /// <summary>
        /// Adds the user with the _Unit role through AddUser.
        /// </summary>
        [Obsolete("Use AddUser()")]
        public virtual void AddVehicle(GateUser vehicleUser)
        {
            m_nlog.Info("Adding new Vehicle = {0} to Application = {1} OK", vehicleUser, this);
            AddUser(vehicleUser, "_Unit");
            m_nlog.Info("Adding new Vehicle = {0} to Application = {1} OK", vehicleUser, this);
        }

        /// <summary>
        /// Keeps the shared in-memory users-in-application store in step with membership, keyed by
        /// this application's ID and the user ID.
        /// </summary>
        void m_updateStores(int iUserID, bool bAdd)
        {
            UsersInAppStore store = UsersInAppStore.GetSingleton();
            if (bAdd)
            {
                store.Add(this.ID, iUserID);
            }
            else
            {
                store.Remove(this.ID, iUserID);
            }
        }
        

        /// <summary>
        /// Loaded once by name and application on first read and cached. AddUser saves the group
        /// first if it is still new.
        /// </summary>
        public Group OperatorGroup
        {
            get
            {
                if (m_operators == null)
                {
                    m_operators = new Group();
                    m_operators.LoadByNameAndApplication(m_strOperatorGroupName, this.ID);
                }
                return m_operators;
            }
        }
        /// <summary>
        /// Same lazy load and cache as OperatorGroup, for the Vehicles group.
        /// </summary>
        public VehicleGroup VehicleGroup
        {
            get 
            {
                if (m_vehicles == null)
                {
                    m_vehicles = new VehicleGroup();
                    m_vehicles.LoadByNameAndApplication(m_strVehiclesGroupName, this.ID);
                }
                return m_vehicles;
            }
        }
        
        /// <summary>
        /// On first read, loads the admin group's mappers. For each device definition that has a
        /// mapper template, it creates a default mapper when no mapper in the collection has that
        /// definition's ID. For example, with definitions A, B and C and only A mapped, mappers for
        /// B and C are created and the collection is reloaded. Later reads return the cached
        /// collection without checking again.
        /// </summary>
        public DeviceDefinitionMapperCollection FieldDictionaries
        {
            get
            {
                try
                {
                    if (m_fieldDictColl == null)
                    {
                        bool bNeedsReload = false;

                        // Load the admin single tag maualy
                        m_fieldDictColl = new DeviceDefinitionMapperCollection();
                        m_fieldDictColl.LoadByGroup(AdminGroup);
                        // Check that this tag contains a dictionary for all message field types
                        DeviceDefinitionReader defReader = new DeviceDefinitionReader();
                        foreach (DeviceDefinition def in defReader.LoadAll())
                        {
                            try
                            {
                                // Each definition gets its own transaction. A failure is logged
                                // and the loop moves on to the next definition.
                                using (AutoTransaction transaction = new AutoTransaction()) 
                                {
                                    DeviceDefinitionMapperTemplate currentTemplate = def.DeviceMessageMapperTemplate;
                                    if (currentTemplate != null)
                                    {
                                        // Check the template list.
                                        bool bExists = false;
                                        foreach (DeviceDefinitionMapper dictionary in m_fieldDictColl)
                                        {
                                            if (dictionary.DeviceDefinitionId == currentTemplate.DeviceDefinitionId)
                                            {
                                                // We found it
                                                bExists = true;
                                                break;
                                            }
                                        }
                                        if (!bExists)
                                        {
                                            // The dictionary does not exist for this type of message. Add a default one.
                                            DeviceDefinitionMapper mapper = currentTemplate.Create(AdminGroup);
                                                
                                            bNeedsReload = true;
                                        }
                                    }
                                    transaction.Commit();
                                }

                            }
                            catch (Exception exc)
                            {
                                m_nlog.ErrorException(String.Format("Error creating default mapper for DeviceDefinition = {0} in Application = {1}", def, this), exc);
                            }
                        }
                        // Reloads only when at least one default mapper was created.
                        if (bNeedsReload)
                        {
                            m_fieldDictColl = new DeviceDefinitionMapperCollection();
                            m_fieldDictColl.LoadByGroup(AdminGroup);
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(String.Format("Exception getting DeviceMappers for Application = {0}", this), exc);
                    throw;
                }
                return m_fieldDictColl;
            }

        }

        /// <summary>
        /// Assigns the dictionary to the admin group by setting its GroupId. Nothing is saved here,
        /// and the cached FieldDictionaries collection is not refreshed.
        /// </summary>
        public void AddMessageFieldDictionaryToApplication(MessageFieldDictionary fieldDictionary)
        {
            m_nlog.Info("Adding MessageFieldDictinary = {0} to Application = {1}", fieldDictionary, this);

            fieldDictionary.GroupId = AdminGroup.ID;
        }

        #endregion

        #region IWebAppliaction Members

        /// <summary>
        /// A new list is built on each read. MOBILE_ALARM_PAGE comes first, followed by the base
        /// class's variables when it has any.
        /// </summary>
        public override List<TemplateVariable> SupportedVariables
        {
            get
            {
                var vals = new List<TemplateVariable>();

                vals.Add(new TemplateVariable("MOBILE_ALARM_PAGE", "", typeof(string)));
                if (base.SupportedVariables != null && base.SupportedVariables.Count > 0)
                {
                    vals.AddRange(base.SupportedVariables);
                }

                return vals;
            }
        }

        /// <summary>
        /// MOBILE_ALARM_PAGE is matched ignoring case and always resolves to "summary.aspx". Any
        /// other name is passed to the base class. An exception, including one from a null name, is
        /// logged, and the method then returns null.
        /// </summary>
        public override TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            TemplateVariable tplReturn = null;

            try
            {
                if (strVariable.Equals("MOBILE_ALARM_PAGE", StringComparison.InvariantCultureIgnoreCase))
                {
                    tplReturn = new TemplateVariable("MOBILE_ALARM_PAGE", "summary.aspx", typeof(string));
                }
                else
                {
                    // Call without a target template / property.
                    tplReturn = base.Resolve(p, strVariable);
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(String.Format("Exception while parsing template variable = {0}", strVariable), exc);
            }
            return tplReturn;
        }

        /// <summary>
        /// Only Main and Mobile have a path. Any other type returns null.
        /// </summary>
        public string GetApplicationPath(WebApplicationType type)
        {
            string strRet = null;

            if (type == WebApplicationType.Main)
            {
                strRet = "VehicleTracker";
            }
            else if (type == WebApplicationType.Mobile)
            {
                strRet = "vt";
            }

            return strRet;
        }

        #endregion

        
    }
}
