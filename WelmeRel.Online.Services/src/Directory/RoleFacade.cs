/*
 * Handles role administration for one application: it lists roles, reads one role's privilege
 * tree, saves or deletes a role, and applies a privilege selection to many roles at once. Every
 * service method first gets the session for the application and asserts
 * "_EditApplicationPrivileges" before doing anything else. Writes run inside an AutoTransaction.
 * Only after the commit does the code send disconnect commands for the affected users, and any
 * failure of that send is swallowed. GetPrivileges builds a PrivilegeInfoBag template from the
 * master role; GetRoleState and UpdateRoles take that bag back, flatten it with m_GetPrivileges,
 * and then report or set each role's state for the checked entries.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.VehicleTracker;
using Privitix;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.License;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Web.Script.Plugin;
using Privitix.Web.Services;
using NLog;

namespace WelmeRel.Online.Services.Directory
{
    /// <summary>
    /// Bound to a single session ID for its whole lifetime; the ID reaches ServiceFacadeBase
    /// through the GetSessionID override.
    /// </summary>
    public class RoleFacade : ServiceFacadeBase
    {
        #region Construction

        /// <summary>
        /// Fixed at construction; every GetSession call in this class resolves against it.
        /// </summary>
        readonly private int _iSessionID;

        public RoleFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
        }

        #endregion

        /// <summary>
        /// Hands the constructor's session ID to the base class.
        /// </summary>
        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        #region Service Methodss

        /// <summary>
        /// Returns ID, name and description for each role of the application, in the order
        /// PrivilegeManager yields them. Only the hidden flag is tested here, so a Master-kind role
        /// that is not hidden is still listed, unlike in GetRoleByID.
        /// </summary>
        public List<RoleBag> GetRoles(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            List<RoleBag> listRoleBags = new List<RoleBag>();
            PrivilegeManager mgr = new PrivilegeManager();
            foreach (RoleTag role in mgr.GetRoles(iApplicationID))
            {
                // Hidden roles never reach the caller.
                if(!role.IsHidden)
                {
                    RoleBag bag = new RoleBag();
                    bag.ID = role.ID;
                    bag.Name = role.Name;
                    bag.Description = role.Description;
                    listRoleBags.Add(bag);
                }
            }

            return listRoleBags;
        }

        /// <summary>
        /// Does nothing when iRoleID is zero or negative. Master and hidden roles raise
        /// InvalidOperationException, and names starting with "_" raise a plain Exception, both
        /// before anything is removed. The role's user IDs are captured inside the transaction so
        /// those users can be disconnected once the delete has committed.
        /// </summary>
        public void DeleteRole(int iApplicationID, int iRoleID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            if (iRoleID > 0)
            {
                RoleTagWriter role = new RoleTagWriter();
                // Stays null when loading throws; the catch rethrows in that case, so the
                // disconnect block is not reached with a null list.
                List<int> iDisconnectAndTerminateUserIDs = null;

                try
                {
                    using (AutoTransaction transaction = new AutoTransaction())
                    {
                        role.LoadByApplicationAndID(iApplicationID, iRoleID);
                        // Master and hidden roles are protected from deletion; the "_" name check
                        // after it covers the default roles.
                        if (role.Kind == RoleTagKind.Master || role.Hidden)
                        {
                            throw new System.InvalidOperationException("Role cannot be deleted");
                        }
                        else if (role.Name.StartsWith("_"))
                            throw new Exception("Default roles cannot be deleted.");

                        // Copied into a new list before Remove so the IDs survive the role being
                        // removed.
                        iDisconnectAndTerminateUserIDs = new List<int>(role.UserIDs);
                        role.Remove();
                        role.Update();

                        // Any exception before this line skips the commit and goes to the catch,
                        // which logs and rethrows, so the disconnect step below runs only for a
                        // committed delete.
                        transaction.Commit();
                    }
                }
                catch (Exception exp)
                {
                    // Logs which application and role failed, then logs the exception itself, and
                    // rethrows so the caller still sees the failure.
                    m_nlog.Error("Could not delete Role: ApplicationID = {0}, RoleID = {1}", iApplicationID, iRoleID);
                    m_nlog.ErrorException(exp.Message, exp);

                    throw exp;
                }

                // Runs outside the transaction. The empty catch keeps a failed disconnect from
                // making an already committed delete look failed.
                try
                {
                    if (iDisconnectAndTerminateUserIDs != null && iDisconnectAndTerminateUserIDs.Count > 0)
                    {
                        CmdToServer(new DisconnectDeviceCmdBuilder(iDisconnectAndTerminateUserIDs.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates a role when rsBag.ID is not positive and updates one otherwise. A new role can
        /// start from a copy of another role's privileges. Users are synced against the
        /// application's gate users, and privileges are rebuilt into a FeatureCollection and saved.
        /// Max-user and license checks run before the commit. After commit, the role's remaining
        /// users are disconnected by role ID and removed users by user ID.
        /// </summary>
        public void SaveRole(int iApplicationID, RoleSaveBag rsBag)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            RoleTagWriter role = new RoleTagWriter();
            RoleManager mgr = new RoleManager(iApplicationID, typeof(VehicleTrackerApplication).FullName);
            FeatureCollection featureColl = new FeatureCollection();
            // Collects users that were in the role and are dropped by this save; they are
            // disconnected after commit.
            List<int> iDisconnectAndTerminateUserIDs = new List<int>();

            try
            {
                using (AutoTransaction transaction = new AutoTransaction())
                {
                    // A positive ID edits an existing role, which must be neither master nor
                    // hidden; otherwise a new role is built.
                    if (rsBag.ID > 0)
                    {
                        role.LoadByApplicationAndID(iApplicationID, rsBag.ID);
                        if (role.Kind == RoleTagKind.Master || role.Hidden)
                        {
                            throw new System.InvalidOperationException("Role cannot be modified");
                        }
                    }
                    else
                    {
                        // CloneSourceID is the value GetRoleByID fills when called with bCopy, so
                        // saving that bag creates a copy.
                        if (rsBag.CloneSourceID > 0)
                        {
                            RoleTagWriter sourceRole = new RoleTagWriter();
                            sourceRole.LoadByApplicationAndID(iApplicationID, rsBag.CloneSourceID);
                            if (sourceRole.Kind == RoleTagKind.Master || sourceRole.Hidden)
                            {
                                throw new System.InvalidOperationException("Role cannot be copied");
                            }
                            // Cloned privileges land on the writer before the plugin section, so a
                            // copied _UsePlugin lets the plugin selections below be applied.
                            foreach (Privilege priv in sourceRole.Privileges)
                            {
                                role.AddPrivilege(priv);
                            }
                        }
                    }

                    // Throws when the requested name starts with "_", unless an existing role
                    // already had a "_" name. For example, a new role (ID 0) named "_Ops" throws.
                    // An existing "Ops" renamed to "_Ops" throws. An existing "_Default" renamed
                    // "_Default2" is allowed.
                    if ((role.Name == null || !role.Name.StartsWith("_") || rsBag.ID == 0) && rsBag.Name.StartsWith("_"))
                        throw new Exception("Name cannot start with '_'.");

                    role.Name = rsBag.Name;
                    role.Description = rsBag.Description;
                    role.AutoAllowNewItems = rsBag.AutoAllowNewItems;
                    // Set for both new and existing roles, so the saved role is always tied to the
                    // application passed in.
                    role.ApplicationID = iApplicationID;

                    //Save users
                    GateUserReader usrReader = new GateUserReader();
                    // Only the application's own gate users are visited, so IDs in rsBag.UserIDs
                    // that are not among them are ignored.
                    System.Collections.Generic.IEnumerable<GateUserBag> enumGateUsers = usrReader.GetGateUserByApplication(iApplicationID, true);

                    foreach (GateUserBag userBag in enumGateUsers)
                    {
                        // The Contains test keeps a user from being added twice.
                        if (rsBag.UserIDs.Contains(userBag.Id))
                        {
                            if (!role.UserIDs.Contains(userBag.Id))
                                role.UserIDs.Add(userBag.Id);
                        }
                        else
                        {
                            // Remove returns true only for users who were members, so only real
                            // removals are queued for disconnect.
                            if (role.UserIDs.Remove(userBag.Id))
                                iDisconnectAndTerminateUserIDs.Add(userBag.Id);
                        }
                    }

                    //Save privileges
                    foreach (PrivilegeSaveBag categoryBag in rsBag.Privileges)
                    {
                        // Each top-level bag names a privilege and its checked flag. Its nested
                        // Objects are instance-level entries added to the Feature that
                        // featureColl.Add returns.
                        Privilege priv = mgr.GetPrivilegeByID(categoryBag.ID);
                        Feature feature = featureColl.Add(priv, categoryBag.Checked);

                        foreach (PrivilegeSaveBag objectBag in categoryBag.Objects)
                        {
                            IBORepresentation obj = mgr.GetObjectByID(objectBag.ID, priv);
                            feature.AddObject(obj, objectBag.Checked);
                        }
                    }


                    //Save plugin privileges

                    Privilege usePluginPriv = mgr.GetPrivilegeByName("_UsePlugin");

                    // Tested on the role as loaded or cloned, before mgr.Save applies this
                    // request. A role that does not already hold _UsePlugin therefore has all its
                    // rsBag.Plugins selections ignored.
                    if (role.Contains(usePluginPriv))
                    {
                        // _UsePlugin is added as enabled. Each plugin is an object under it,
                        // checked or not, and each plugin's nested bags are further privileges
                        // with their own objects.
                        Feature usePluginFeature = featureColl.Add(usePluginPriv, true);

                        foreach (PrivilegeSaveBag pluginBag in rsBag.Plugins)
                        {
                            IBORepresentation obj = mgr.GetObjectByID(pluginBag.ID, usePluginPriv);
                            usePluginFeature.AddObject(obj, pluginBag.Checked);

                            foreach (PrivilegeSaveBag categoryBag in pluginBag.Objects)
                            {
                                Privilege priv = mgr.GetPrivilegeByID(categoryBag.ID);
                                Feature pluginFeature = featureColl.Add(priv, categoryBag.Checked);

                                foreach (PrivilegeSaveBag objectBag in categoryBag.Objects)
                                {
                                    IBORepresentation plugin = mgr.GetObjectByID(objectBag.ID, priv);
                                    pluginFeature.AddObject(plugin, objectBag.Checked);
                                }
                            }
                        }
                    }

                    // Applies the collected features to the role within the open transaction.
                    mgr.Save(featureColl, role);

                    // Both checks run after the save but before the commit, so an exception from
                    // either leaves the changes uncommitted and ends in the logging catch.
                    session.Application.CheckMaxUsers();

                    LicenseManager licMgr = new LicenseManager();
                    licMgr.CheckValid();

                    transaction.Commit();
                }
            }
            catch (Exception exp)
            {
                // Logs the application and the requested role ID, then the exception, and
                // rethrows.
                m_nlog.Error("Could not save Role: ApplicationID = {0}, RoleID = {1}", iApplicationID, rsBag.ID);
                m_nlog.ErrorException(exp.Message, exp);

                throw exp;
            }

            try
            {
                // Users still in the role are disconnected through the role ID, because the role's
                // privileges may have changed. Removed users no longer match the role, so they are
                // sent separately by user ID.
                if (role.UserIDs.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(role.ID, DisconnectDeviceCmdBuilder.DisconnectType.RoleID));
                }

                if (iDisconnectAndTerminateUserIDs.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(iDisconnectAndTerminateUserIDs.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns null for a missing, master-kind or hidden role. With bCopy, ID is 0 and
        /// CloneSourceID holds the source, so saving the bag through SaveRole creates a new role.
        /// The result holds system privileges grouped into categories and, when the role uses
        /// plugins, a plugin list with each plugin's privileges. Both are limited to what the
        /// "_Master" role holds.
        /// </summary>
        public RoleDetailsBag GetRoleByID(int iApplicationID, int iRoleID, bool bCopy)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            RoleManager mgr = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);
            RoleTag role = mgr.GetRoleByID(iRoleID);

            // Master-kind and hidden roles are never exposed for editing or copying.
            if (role == null || role.Kind == RoleTagKind.Master || role.IsHidden)
                return null;

            RoleDetailsBag rdbag = new RoleDetailsBag();

            try
            {
                if (bCopy)
                {
                    rdbag.ID = 0;
                    rdbag.CloneSourceID = role.ID;
                    rdbag.Name = role.Name;
                    rdbag.Description = role.Description;
                }
                else
                {
                    rdbag.ID = role.ID;
                    rdbag.Name = role.Name;
                    rdbag.Description = role.Description;
                }

                rdbag.AutoAllowNewItems = role.AutoAllowNewItems;
                rdbag.UserIDs = new List<int>(role.UsersIDs);
                rdbag.Categories = new List<PrivilegeCategoryBag>();

                // The "_Master" role sets which privileges and objects are offered; the role being
                // read only decides what is checked.
                RoleTag rtMaster = mgr.GetRoleByName("_Master");

                List<Privilege> allPrivileges = mgr.GetPrivileges();

                // Privilege is a value type (it is used with "?"), so HasValue records whether
                // _UsePlugin was found in the application's privileges.
                Privilege? usePluginPriv = null;

                //Check plugin access
                foreach(Privilege priv in allPrivileges)
                {
                    if (priv.Name == "_UsePlugin")
                    {
                        usePluginPriv = priv;
                        break;
                    }
                }

                // True only when _UsePlugin exists and the role holds it.
                rdbag.UsePlugins = usePluginPriv.HasValue && role.Privileges.Contains(usePluginPriv.Value);

                // Keeps manageable privileges that the master holds. This runs after the
                // _UsePlugin search, so that privilege is found even when this filter would drop
                // it.
                allPrivileges.RemoveAll(delegate(Privilege priv)
                                            {
                                                return !priv.Managable || !rtMaster.Privileges.Contains(priv);
                                            });

                // Sorts by category, then name, case-insensitively, so each category's privileges
                // sit together. The category loop at 379 relies on this: categories A, B, A become
                // A, A, B and yield two bags instead of three.
                allPrivileges.Sort(delegate(Privilege a, Privilege b)
                                       {
                                           int result = String.Compare(a.Category, b.Category, StringComparison.InvariantCultureIgnoreCase);

                                           if (result != 0)
                                                return result;
                                                
                                           return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                                       });
                

                PluginManager plmgr = new PluginManager();
                // The plugin names are used only to split privileges by category below.
                ScriptPluginBag[] plugins = plmgr.GetPlugins(true);
                List<Privilege> lstOther = new List<Privilege>();
                List<Privilege> lstByPlugin = new List<Privilege>();

                //Separate privileges in two groups
                foreach (Privilege priv in allPrivileges)
                {
                    // A privilege belongs to a plugin when its Category equals a plugin Name
                    // exactly. Both lists keep the sorted order.
                    bool isPlug = false;
                    foreach (ScriptPluginBag plugin in plugins)
                    {
                        if (priv.Category == plugin.Name)
                        {
                            isPlug = true;
                            break;
                        }
                    }

                    if (!isPlug)
                        lstOther.Add(priv);
                    else
                        lstByPlugin.Add(priv);

                }

                //System privileges

                PrivilegeCategoryBag category = null;

                foreach (Privilege priv in lstOther)
                {
                    bool bChecked =  role.Privileges.Contains(priv);

                    // _UseReports is shown only when the role already has it; otherwise it is left
                    // out of the tree.
                    if (priv.Name == "_UseReports" && !bChecked)
                        continue;


                    PrivilegeBag privBag = new PrivilegeBag(priv.ID, priv.Name, priv.Description, priv.Kind, priv.SupportInstanceLevelAccess, bChecked);

                // Instance-level privileges carry a list of objects with a checked flag for each.
                if (priv.SupportInstanceLevelAccess)
                {
                    // For an Allow-kind privilege, an access-restriction entry grants the object.
                    // For any other kind, the absence of the entry does, so results are compared
                    // with this flag rather than with true.
                    bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

                    List<ObjectPrivilegeBag> objBags = mgr.GetObjects(priv).FindAll(delegate(IBORepresentation bor)
                    {
                        // Offers every object when the role is the "_Master" role or the objects
                        // are application-local. Otherwise an object is offered only if the master
                        // grants it under the same kind rule.
                        return rtMaster.ID == role.ID || priv.ApplicationLocalObjects || rtMaster.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
                    }).ConvertAll(delegate(IBORepresentation bor)
                    {
                        ObjectPrivilegeBag objBag = new ObjectPrivilegeBag();
                        objBag.ID = bor.ID;
                        objBag.Name = bor.Name;
                        // An unchecked privilege shows all of its objects unchecked, whatever
                        // restrictions the role stores.
                        objBag.Checked = bChecked && role.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
                        return objBag;
                    });

                    privBag.Objects.AddRange(objBags);
                }

                    // A new category bag starts whenever the category differs from the previous
                    // privilege's, which gives one bag per run of the sorted list.
                    if (category == null || category.Name != priv.Category)
                    {
                        category = new PrivilegeCategoryBag(priv.Category);
                        rdbag.Categories.Add(category);
                    }

                    category.Privileges.Add(privBag);
                }
                
                // When the role does not use plugins, rdbag.Plugins is not assigned here.
                if (rdbag.UsePlugins)
                {
                    rdbag.Plugins = new List<PrivilegePluginBag>();

                    // Plugins are read as the _UsePlugin privilege's objects for this application.
                    IBORepresentationReader objReader = usePluginPriv.Value.GetBORepresentationReader();
                    System.Collections.Generic.IEnumerable<IBORepresentation> reps = objReader.GetByApplication(iApplicationID);

                    //Fill plugins with privileges 
                    foreach (IBORepresentation plugin in reps)
                    {
                        // A plugin is listed when the role is the master or the master has a
                        // _UsePlugin restriction for it. Unlike the object filter, this test does
                        // not compare against the privilege kind.
                        if (rtMaster.ID == role.ID || rtMaster.ContainsAccessRestriction("_UsePlugin", plugin.ID))
                        {
                            // The plugin is checked when the role has its own _UsePlugin
                            // restriction for it.
                            bool bChecked = role.ContainsAccessRestriction("_UsePlugin", plugin.ID);                            

                            PrivilegePluginBag pluginBag = new PrivilegePluginBag(plugin.ID, plugin.Name, bChecked);

                            rdbag.Plugins.Add(pluginBag);

                            foreach (Privilege priv in lstByPlugin)
                            {

                                // Uses the same exact Category-equals-Name match as the split at
                                // 332.
                                if (priv.Category != plugin.Name)
                                    continue;

                                bool bChildChecked = role.Privileges.Contains(priv);

                                PrivilegeBag privBag = new PrivilegeBag(priv.ID, priv.Name, priv.Description, priv.Kind, priv.SupportInstanceLevelAccess, bChildChecked);

                                if (priv.SupportInstanceLevelAccess)
                                {
                                    bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

                                    List<ObjectPrivilegeBag> objBags = mgr.GetObjects(priv).FindAll(delegate(IBORepresentation bor)
                                    {
                                        return rtMaster.ID == role.ID || priv.ApplicationLocalObjects || rtMaster.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
                                    }).ConvertAll(delegate(IBORepresentation bor)
                                    {
                                        ObjectPrivilegeBag objBag = new ObjectPrivilegeBag();
                                        objBag.ID = bor.ID;
                                        objBag.Name = bor.Name;
                                        // As with system privileges, an unchecked plugin privilege
                                        // shows its objects unchecked.
                                        objBag.Checked = bChildChecked && role.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
                                        return objBag;
                                    });

                                    privBag.Objects.AddRange(objBags);
                                }

                                pluginBag.Privileges.Add(privBag);
                            }
                        }
                    }

                    // Plugins are ordered by name after filling; privileges inside each plugin
                    // keep the category-then-name order of lstByPlugin.
                    rdbag.Plugins.Sort(delegate(PrivilegePluginBag a, PrivilegePluginBag b) { return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });
                }
            }
            catch (Exception exp)
            {
                // Rethrows whatever was raised while building the bag.
                throw exp;
            }

            return rdbag;
        }

        /// <summary>
        /// Builds an unchecked template of everything the master role grants. Manageable privileges
        /// whose category is not a plugin are grouped into categories; privileges of a plugin
        /// category hang under that plugin. Plugins come from the objects the master allows for
        /// _UsePlugin. GetRoleState and UpdateRoles take this template back with Checked flags set.
        /// </summary>
        public PrivilegeInfoBag GetPrivileges(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            List<Privilege> privs = new List<Privilege>();
            Dictionary<Privilege, List<IBORepresentation>> groupedPrivs = new Dictionary<Privilege, List<IBORepresentation>>();

            RoleManager mgr = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);
            
            RoleTag masterRole = mgr.GetMasterRole();

            List<PrivilegeCategoryBag> categories = new List<PrivilegeCategoryBag>();
            List<PrivilegePluginBag> plugins = new List<PrivilegePluginBag>();

            PrivilegeCategoryBag curCategoryBag = null;

            //Get all privileges from Master
            foreach (Privilege priv in mgr.GetPrivileges())
            {
                // With no master role nothing is collected and both lists come back empty.
                // _UsePlugin is admitted even when not manageable so that its plugin objects can
                // be gathered.
                if(masterRole != null && (priv.Managable || priv.Name == "_UsePlugin"))
                {
                    if(masterRole.Privileges.Contains(priv))
                    {
                        privs.Add(priv);

                        // Only instance-level privileges get an entry in groupedPrivs. The objects
                        // kept are the application-local ones or those the master grants, compared
                        // with the privilege kind as in GetRoleByID.
                        if(priv.SupportInstanceLevelAccess)
                        {
                            List<IBORepresentation> objects = new List<IBORepresentation>();
                            groupedPrivs[priv] = objects;

                            bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

                            IBORepresentationReader objReader = priv.GetBORepresentationReader();

                            foreach (IBORepresentation obj in objReader.GetByApplication(iApplicationID))
                            {
                                if (priv.ApplicationLocalObjects || masterRole.ContainsAccessRestriction(priv.Name, obj.ID) == bPrivilegeKindAllow)
                                {
                                    //object had access
                                    objects.Add(obj);
                                }

                            }

                            // Object lists are sorted by name, so each privilege's objects appear
                            // alphabetically.
                            objects.Sort(delegate(IBORepresentation bor1, IBORepresentation bor2)
                            {
                                return String.Compare(bor1.Name, bor2.Name, StringComparison.InvariantCultureIgnoreCase);
                            });
                        }
                    }
                }
            }

            // Same category-then-name, case-insensitive order as GetRoleByID, so the category
            // grouping below meets each category as one run.
            privs.Sort(delegate(Privilege p1, Privilege p2)
                               {
                                   int result = String.Compare(p1.Category, p2.Category, StringComparison.InvariantCultureIgnoreCase);

                                   if (result == 0)
                                   {
                                       return String.Compare(p1.Name, p2.Name, StringComparison.InvariantCultureIgnoreCase);
                                   }
                                   else
                                       return result;
                               });

            // Plugin objects used below to decide whether a privilege's category belongs to a
            // plugin.
            List<IBORepresentation> pluginObjects = mgr.GetPlugins();

            Privilege priv1;

            // List.Find returns default(Privilege) when nothing matches. Privilege is a value
            // type, so comparing against new Privilege() tells whether _UsePlugin was collected
            // from the master.
            priv1 = privs.Find(delegate(Privilege p) { return p.Name == "_UsePlugin"; });

            bool bPluginsFirst = !priv1.Equals(new Privilege());

            if (bPluginsFirst)
            {
                foreach (IBORepresentation obj in groupedPrivs[priv1])
                {
                    // Plugins are de-duplicated by name, ignoring case, and the first object of a
                    // name wins. For example, objects "Fleet" (ID 4) and "fleet" (ID 9) give one
                    // entry with ID 4.
                    if (!plugins.Exists(delegate(PrivilegePluginBag plugin) { return String.Compare(plugin.Name, obj.Name, StringComparison.InvariantCultureIgnoreCase) == 0; }))
                    {
                        // Checked starts false because this is a template, not a role's state.
                        plugins.Add(new PrivilegePluginBag(obj.ID, obj.Name, false));
                    }
                }

                plugins.Sort(delegate(PrivilegePluginBag p1, PrivilegePluginBag p2) { return String.Compare(p1.Name, p2.Name, StringComparison.InvariantCultureIgnoreCase); });
            }

            PrivilegePluginBag pluginBag;

            foreach (Privilege priv in privs)
            {
                // Checked and Description are not set here; the caller fills Checked.
                PrivilegeBag privBag = new PrivilegeBag();
                privBag.ID = priv.ID;
                privBag.Name = priv.Name;
                privBag.Kind = priv.Kind;
                privBag.SupportInstanceLevelAccess = priv.SupportInstanceLevelAccess;

                if(groupedPrivs.ContainsKey(priv))
                {
                    privBag.Objects.AddRange(
                        groupedPrivs[priv].ConvertAll(delegate(IBORepresentation bor)
                                                          {
                        ObjectPrivilegeBag objBag = new ObjectPrivilegeBag();
                        objBag.ID = bor.ID;
                        objBag.Name = bor.Name;
                        return objBag;
                    }));
                }
				
                // Case-insensitive match against the plugin names. A manageable privilege whose
                // category names no plugin goes to the category list; one whose category does name
                // a plugin is handled by the next branch.
                if(priv.Managable && !pluginObjects.Exists(delegate(IBORepresentation plugin){return String.Compare(plugin.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) == 0;}))
                {
                    // Category bags are compared case-insensitively here, so "Map" and "map" share
                    // one bag.
                    if(curCategoryBag == null || String.Compare(curCategoryBag.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        curCategoryBag = new PrivilegeCategoryBag(priv.Category);
                        categories.Add(curCategoryBag);
                    }

                    curCategoryBag.Privileges.Add(privBag);
                }
                else if(priv.Managable && bPluginsFirst)
                {
                    // Attaches the privilege to its plugin. If the master does not allow that
                    // plugin, no bag is found and the privilege is dropped. Privileges that are
                    // not manageable fall through both branches and are left out.
                    pluginBag = plugins.Find(delegate(PrivilegePluginBag plugin) { return String.Compare(plugin.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) == 0; });

                    if(pluginBag != null)
                    {
                        pluginBag.Privileges.Add(privBag);
                    }
                }
            }

            PrivilegeInfoBag pib = new PrivilegeInfoBag(categories, plugins);

            return pib;
        }

        /// <summary>
        /// For each non-hidden role, checks the template's checked privileges and checked objects.
        /// The result is Unknown when nothing is checked, AllEnabled or AllDisabled when all agree,
        /// and Mixed otherwise. Results are sorted by role name.
        /// </summary>
        public List<RoleStateBag> GetRoleState(int iApplicationID, PrivilegeInfoBag pib)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            RoleManager mgr = new RoleManager(iApplicationID, typeof(VehicleTrackerApplication).FullName);
            List<RoleStateBag> roleStateBags = new List<RoleStateBag>();

            Privilege pluginPriv = mgr.GetPrivilegeByName("_UsePlugin");
            // Flattens plugins and categories into one list, with _UsePlugin's per-plugin objects
            // included.
            List<PrivilegeBag> privsToCheck = m_GetPrivileges(pib.Categories, pib.Plugins, pluginPriv);

            foreach (RoleTag role in mgr.GetRoles())
            {
                if(!role.IsHidden)
                {
                    // Remains Unknown when the template has no checked entries at all.
                    RoleStateBag.RoleState state = RoleStateBag.RoleState.Unknown;

                    foreach (PrivilegeBag privBag in privsToCheck)
                    {
                        Privilege priv = mgr.GetPrivilegeByID(privBag.ID);

                        // The privilege-level flag counts only when the privilege is checked, but
                        // its checked objects are examined either way.
                        if (privBag.Checked)
                        {
                            state = m_GetRoleState(mgr.IsPrivilegeEnabledInRole(role, priv), state);
                        }

                        // Once Mixed, the result cannot change, so the object loop is skipped.
                        if (state != RoleStateBag.RoleState.Mixed)
                        {
                            foreach (ObjectPrivilegeBag objBag in privBag.Objects)
                            {
                                if (objBag.Checked)
                                {
                                    // Example: privilege A checked and enabled gives AllEnabled.
                                    // Object 7 checked but denied turns it Mixed, and both loops
                                    // stop.
                                    state = m_GetRoleState(mgr.RoleHasAccess(role, priv, objBag.ID), state);

                                    if (state == RoleStateBag.RoleState.Mixed)
                                        break;
                                }
                            }
                        }

                        if (state == RoleStateBag.RoleState.Mixed)
                            break;
                    }

                    roleStateBags.Add(new RoleStateBag(role.ID, role.Name, state));
                }
            }

            roleStateBags.Sort(delegate(RoleStateBag a, RoleStateBag b) { return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });

            return roleStateBags;
        }

        /// <summary>
        /// Applies one outcome per submitted role: AllEnabled allows and AllDisabled denies every
        /// checked entry of the template. Any other state throws, and the whole transaction stays
        /// uncommitted. Each role is saved with only the features that have something checked.
        /// Users of all the updated roles are disconnected once after the commit.
        /// </summary>
        public void UpdateRoles(int iApplicationID, PrivilegeInfoBag pib, RoleStateBag[] arrRolesState)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditApplicationPrivileges");

            RoleManager mgr = new RoleManager(iApplicationID, typeof(VehicleTrackerApplication).FullName);

            Privilege pluginPriv = mgr.GetPrivilegeByName("_UsePlugin");
            List<PrivilegeBag> privsToCheck = m_GetPrivileges(pib.Categories, pib.Plugins, pluginPriv);

            // Gathers users across all updated roles without duplicates.
            List<int> iDisconnectAndTerminateUserIDs = new List<int>();

            using (AutoTransaction transaction = new AutoTransaction())
            {
                foreach (RoleStateBag roleStateBag in arrRolesState)
                {
                    bool bAllow;

                    // Only the two uniform states can be written; Unknown and Mixed throw below.
                    if (roleStateBag.State == RoleStateBag.RoleState.AllDisabled)
                        bAllow = false;
                    else if (roleStateBag.State == RoleStateBag.RoleState.AllEnabled)
                        bAllow = true;
                    else
                        throw new InvalidOperationException(String.Format("Not allowed role state. ID={0}, State={1}", roleStateBag.ID, roleStateBag.State));

                    RoleTagWriter role = new RoleTagWriter();
                    role.LoadByID(roleStateBag.ID);
                    // LoadByID takes no application ID, so the role is asserted to belong to the
                    // session's application before any change.
                    session.AssertApplicationID(role);

                    // As in SaveRole, master and hidden roles cannot be changed; one such role
                    // aborts the whole batch.
                    if (role.Kind == RoleTagKind.Master || role.Hidden)
                    {
                        throw new System.InvalidOperationException("Role cannot be modified");
                    }

                    FeatureCollection features = new FeatureCollection();

                    foreach (PrivilegeBag privBag in privsToCheck)
                    {
                        Privilege priv = mgr.GetPrivilegeByID(privBag.ID);

                        bool bSave = false;

                        // An unchecked privilege gets a null state, so only its checked objects
                        // are given a value.
                        bool? currentState = null;

                        if (privBag.Checked)
                        {
                            currentState = bAllow;
                            bSave = true;
                        }

                        Feature feaPriv = new Feature(priv, currentState);

                        foreach (ObjectPrivilegeBag objBag in privBag.Objects)
                        {
                            if (objBag.Checked)
                            {
                                IBORepresentation obj = mgr.GetObjectByID(objBag.ID, priv);
                                feaPriv.AddObject(obj, bAllow);
                                bSave = true;
                            }
                        }

                        // Privileges with neither the flag nor any object checked are left out of
                        // the collection entirely.
                        if (bSave)
                        {
                            features.Add(feaPriv);
                        }
                    }

                    mgr.Save(features, role);

                    // Every member of each updated role is queued, since its effective privileges
                    // may have changed.
                    foreach (int i in role.UserIDs)
                    {
                        if(!iDisconnectAndTerminateUserIDs.Contains(i))
                            iDisconnectAndTerminateUserIDs.Add(i);
                    }
                }

                // Run once after all roles are saved and before the commit; an exception from
                // either check leaves every role unchanged.
                session.Application.CheckMaxUsers();

                LicenseManager licMgr = new LicenseManager();
                licMgr.CheckValid();

                transaction.Commit();
            }

            // Disconnect failures are swallowed so they cannot undo or mask the committed update.
            try
            {
                if (iDisconnectAndTerminateUserIDs.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(iDisconnectAndTerminateUserIDs.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                }
            }
            catch { }
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Folds one access result into a running state. Unknown plus true gives AllEnabled.
        /// AllEnabled plus false gives Mixed. AllDisabled plus false stays AllDisabled. Mixed never
        /// equals either new state, so it stays Mixed.
        /// </summary>
        RoleStateBag.RoleState m_GetRoleState(bool bAccessAllowed, RoleStateBag.RoleState oldState)
        {
            RoleStateBag.RoleState newState;

            if (!bAccessAllowed)
                newState = RoleStateBag.RoleState.AllDisabled;
            else
                newState = RoleStateBag.RoleState.AllEnabled;

            if (oldState == RoleStateBag.RoleState.Unknown)
            {
                return newState;
            }
            else if (oldState != newState)
            {
                return RoleStateBag.RoleState.Mixed;
            }
            return oldState;
        }
        /// <summary>
        /// Flattens a PrivilegeInfoBag. The privileges of each plugin come first, followed, when
        /// pluginPriv has a positive ID, by a built _UsePlugin bag whose objects carry each
        /// plugin's checked flag. Category privileges come last. The built bag is never itself
        /// checked, so only its per-plugin objects count or get set.
        /// </summary>
        List<PrivilegeBag> m_GetPrivileges(List<PrivilegeCategoryBag> listCategoryBags, List<PrivilegePluginBag> listPluginBags, Privilege pluginPriv)
        {
            List<PrivilegeBag> listPrivBags = new List<PrivilegeBag>();

            if(pluginPriv.ID > 0)
            {
                PrivilegeBag privBag = new PrivilegeBag();
                privBag.ID = pluginPriv.ID;
                privBag.Checked = false;

                foreach(PrivilegePluginBag pluginBag in listPluginBags)
                {
                    ObjectPrivilegeBag objBag = new ObjectPrivilegeBag();
                    objBag.ID = pluginBag.ID;
                    objBag.Checked = pluginBag.Checked;
                    privBag.Objects.Add(objBag);
                    listPrivBags.AddRange(pluginBag.Privileges);
                }

                listPrivBags.Add(privBag);
            }

            foreach (PrivilegeCategoryBag category in listCategoryBags)
            {
                listPrivBags.AddRange(category.Privileges);
            }

            return listPrivBags;
        }
        #endregion

        #region Other stuff

        /// <summary>
        /// One logger shared by all instances of the class.
        /// </summary>
        static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sends the command through WelmeRelClientDirect.Execute and returns the acknowledgement
        /// it outputs; the callers in this class ignore the result.
        /// </summary>
        protected GenericCmd CmdToServer(FRCMD cmd)
        {
            GenericCmd ackCmd;

            WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute(cmd, out ackCmd);
            
            return ackCmd;
        }

        #endregion
    }
}
