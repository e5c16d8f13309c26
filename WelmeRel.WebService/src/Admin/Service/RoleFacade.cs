/*
 * Serves the web page's requests for editing an application's roles: listing them, loading one
 * (optionally as a copy), saving, deleting, and enabling or disabling a set of privileges and
 * per-object access across many roles at once. Every public method first gets the session for the
 * application and asserts the _EditApplicationPrivileges privilege before reading or writing
 * anything. The read methods build bags from RoleTag and Privilege data and show only what the
 * _Master role itself holds. The write methods commit in a transaction and then call
 * AuthenticationManager.Clear. Only after that, and outside the transaction, do they ask the
 * server to disconnect affected users, ignoring any failure there. GetPrivileges, GetRoleState and
 * UpdateRoles work as a set: the page gets the privilege tree, ticks items, asks how each role
 * stands on them, and sends back the wanted states.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using Privitix;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.License;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Serialization;
using Privitix.Web.Script.Plugin;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Directory;
using WelmeRel.VehicleTracker;
using NLog;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// Administration of roles and their privileges for an application.
	/// </summary>
	public abstract class RoleFacade : AdministrationFacade
	{
		/// <summary>
		/// Logger shared by all instances; DeleteRole and SaveRole write the failing application
		/// and role IDs here before rethrowing.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns all roles to the web page. IsHidden roles will be excluded.
		/// </summary>
		/// <param name="iApplicationID"> Application Id</param>
		/// <returns>List of RoleBags</returns>
		public SerializationWrapper GetRoles(int iApplicationID)
		{
			// The privilege assertion comes before any lookup, so a caller without
			// _EditApplicationPrivileges learns nothing about the roles.
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			List<RoleBag> result = new List<RoleBag>();

			PrivilegeManager pm = new PrivilegeManager();
			foreach (RoleTag role in pm.GetRoles(iApplicationID))
			{
				// Hidden roles are left out here, and GetRoleByID, DeleteRole and SaveRole refuse
				// them as well, so they cannot be reached from the page.
				if (role.IsHidden)
					continue;

				// Only ID, Name and Description are sent; privileges and users are fetched per
				// role through GetRoleByID.
				RoleBag role2 = new RoleBag();
                role2.ID = role.ID;
                role2.Name = role.Name;
                role2.Description = role.Description;
                result.Add(role2);
			}

			return new SerializationWrapper(result, "result");
		}

		/// <summary>
		/// Deletes a role by ID.
		/// </summary>
		/// <param name="iApplicationID">ApplicationID of the role to delete</param>
		/// <param name="iRoleID">RoleID of the role to delete.</param>
		public void DeleteRole(int iApplicationID, int iRoleID)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			// A role ID of zero or below returns without error and without opening a transaction.
			if (iRoleID > 0)
			{
				RoleTagWriter writer = new RoleTagWriter();

				// Start transaction
				Transaction transaction = writer.BeginTransaction();
				// Holds the role's user IDs past the try block, so that the disconnect step after
				// the commit can still use them.
				List<int> lstConnToDisconnect = null;

				try
				{
					writer.LoadByApplicationAndID(iApplicationID, iRoleID);

					// Master and hidden roles are refused before anything changes; the catch below
					// rolls back, logs and rethrows.
					if (writer.Kind == RoleTagKind.Master ||
						writer.Hidden)
					{
						throw new InvalidOperationException("Role cannot be deleted");
					}

					// Check for internal, predefined roles
					if (writer.Name.StartsWith(@"_"))
					{
						throw new Exception("Default roles cannot be deleted.");
					}

					// The user IDs are copied into a new list before Remove, so the list to
					// disconnect does not depend on the writer's state after the removal.
					lstConnToDisconnect = new List<int>(writer.UserIDs);
					writer.Remove();
					writer.Update();
					transaction.Commit();

					// Runs only after a successful commit; a rollback skips it.
					AuthenticationManager.Clear();
				}
				catch (Exception ex)
				{
					transaction.Rollback();

					m_nlog.Error("Could not delete Role: ApplicationID = {0}, RoleID = {1}",
						iApplicationID, iRoleID);
					m_nlog.ErrorException(ex.Message, ex);

					throw ex;
				}

				try
				{
					// Disconnecting happens only after the commit, and any exception in it is
					// swallowed, so a failed notice never undoes the deletion.
					if (lstConnToDisconnect != null && lstConnToDisconnect.Count > 0)
					{
						CmdToServer(new DisconnectDeviceCmdBuilder(lstConnToDisconnect.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
						ResetNmeaSessionCache();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Saves a role
		/// </summary>
		/// <param name="iApplicationID">ApplicationID of the role.</param>
		/// <param name="rsBag">RoleSaveBag containing the role index.</param>
		public void SaveRole(int iApplicationID, RoleSaveBag rsBag)
        {
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			// One transaction covers loading, validation, the save and the licence checks, so a
			// failure in any of them rolls back the whole save.
			Transaction transaction = Transaction.BeginTransaction();
			RoleTagWriter writerRole = new RoleTagWriter();
			RoleManager rm = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);
			FeatureCollection fc = new FeatureCollection();
			// Collects users taken out of the role by this save; they are disconnected separately
			// because a disconnect by role ID would no longer reach them.
			List<int> lstDisconnect = new List<int>();

			try
			{
				// Load object from the database
				if (rsBag.ID > 0)
				{
					writerRole.LoadByApplicationAndID(iApplicationID, rsBag.ID);

					if (writerRole.Kind == RoleTagKind.Master ||
						writerRole.Hidden)
					{
						throw new InvalidOperationException("Role cannot be modified");
					}
				}
				else if (rsBag.CloneSourceID > 0)
				{
					// Create a new role based on an existing one.
					RoleTagWriter writer = new RoleTagWriter();
					// The clone source must also be a normal, visible role; only its privileges
					// are copied, while name, description and users come from the bag.
					writer.LoadByApplicationAndID(iApplicationID, rsBag.CloneSourceID);
					if (writer.Kind == RoleTagKind.Master || writer.Hidden)
					{
						throw new InvalidOperationException("Role cannot be copied");
					}

					foreach (Privilege priv in writer.Privileges)
					{
						writerRole.AddPrivilege(priv);
					}
				}

				// Name cannot start with '_'. These are reserved for predefined roles.
				if ((writerRole.Name == null || !writerRole.Name.StartsWith(@"_") || rsBag.ID == 0) &&
					 rsBag.Name.StartsWith(@"_"))
				{
					throw new Exception("Name cannot start with '_'.");
				}

				writerRole.Name = rsBag.Name;
				writerRole.Description = rsBag.Description;
				writerRole.AutoAllowNewItems = rsBag.AutoAllowNewItems;
				writerRole.ApplicationID = iApplicationID;

				GateUserReader userReader = new GateUserReader();
				// Only users of this application are looked at, so user IDs in the bag that do not
				// belong to it are ignored.
				IEnumerable<GateUserBag> users = userReader.GetGateUserByApplication(iApplicationID, true);

				// Assign users to this role.
				foreach (GateUserBag user in users)
				{
					// Users ticked in the bag are added once; users not ticked are removed, and
					// only those actually removed go to the disconnect list.
					if (rsBag.UserIDs.Contains(user.Id))
					{
						if (!writerRole.UserIDs.Contains(user.Id))
							writerRole.UserIDs.Add(user.Id);
					}
					else
					{
						if (writerRole.UserIDs.Remove(user.Id))
						{
							lstDisconnect.Add(user.Id);
						}
					}
				}

				// Add privileges and instances
				foreach (PrivilegeSaveBag privBag in rsBag.Privileges)
				{
					// Each privilege from the page goes into the FeatureCollection with its own
					// checked flag, and each of its objects with its own flag; rm.Save applies the
					// collection to the role later.
					Privilege priv = rm.GetPrivilegeByID(privBag.ID);
					Feature feat = fc.Add(priv, privBag.Checked);

					foreach (PrivilegeSaveBag privBag2 in privBag.Objects)
					{
						IBORepresentation obj = rm.GetObjectByID(privBag2.ID, priv);
						feat.AddObject(obj, privBag2.Checked);
					}
				}

				Privilege privUsePlugin = rm.GetPrivilegeByName(@"_UsePlugin");

				// Plugin settings are applied only if the writer as it stands now, loaded from the
				// database or filled from the clone source, already holds _UsePlugin; the page's
				// plugin list is ignored otherwise.
				if (writerRole.Contains(privUsePlugin))
				{
					// The _UsePlugin feature is added as enabled; each plugin becomes one of its
					// objects with the plugin's checked flag, and the plugin's own privileges are
					// added like ordinary ones.
					Feature feaPlugin = fc.Add(privUsePlugin, true);
					foreach (PrivilegeSaveBag privBagPlugin in rsBag.Plugins)
					{
						IBORepresentation objPlugin = rm.GetObjectByID(privBagPlugin.ID, privUsePlugin);
						feaPlugin.AddObject(objPlugin, privBagPlugin.Checked);

						// Add privileges and instances
						foreach (PrivilegeSaveBag privBag in privBagPlugin.Objects)
						{
							Privilege priv = rm.GetPrivilegeByID(privBag.ID);
							Feature feat = fc.Add(priv, privBag.Checked);

							foreach (PrivilegeSaveBag privBag2 in privBag.Objects)
							{
								IBORepresentation obj = rm.GetObjectByID(privBag2.ID, priv);
								feat.AddObject(obj, privBag2.Checked);
							}
						}
					}
				}

				// Save role.
				rm.Save(fc, writerRole);

				// The user-count and licence checks run before the commit, so if either throws,
				// the catch rolls the saved role back.
				session.Application.CheckMaxUsers();

				LicenseManager lm = new LicenseManager();
				lm.CheckValid();

				transaction.Commit();
				AuthenticationManager.Clear();
			}
			catch (Exception ex)
			{
				transaction.Rollback();

				m_nlog.Error("Could not save Role: ApplicationID = {0}, RoleID = {1}",
							 iApplicationID, rsBag.ID);
				m_nlog.ErrorException(ex.Message, ex);

				throw ex;
			}

			try
			{
				// Disconnect devices assigned to this role, since they may lost access to some objects.
				if (writerRole.UserIDs.Count > 0)
				{
					CmdToServer(new DisconnectDeviceCmdBuilder(writerRole.ID, DisconnectDeviceCmdBuilder.DisconnectType.RoleID));
				}

				if (lstDisconnect.Count > 0)
				{
					CmdToServer(new DisconnectDeviceCmdBuilder(lstDisconnect.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
				}

				// Called after the disconnect commands; any exception from this block is ignored,
				// so the role stays saved.
				ResetNmeaSessionCache();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns RoleBag based on RoleID
		/// </summary>
		/// <param name="iApplicationID">ApplicaitonID of the role to return</param>
		/// <param name="iRoleID">RoleID of the role to return.</param>
		/// <param name="bCopy">Return info to the web page to perform copy.</param>
		/// <returns>RoleBag</returns>
		public SerializationWrapper GetRoleByID(int iApplicationID, int iRoleID, bool bCopy)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			RoleManager rm = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);
			RoleTag role = rm.GetRoleByID(iRoleID);

			// A missing, master or hidden role gives null rather than an error, so the page gets
			// no details for it.
			if (role == null || role.Kind == RoleTagKind.Master || role.IsHidden)
			{
				return null;
			}
			else
			{
				RoleDetailsBag result = new RoleDetailsBag();

				try
				{
					// In copy mode the ID is 0 and CloneSourceID names the source, which sends a
					// later SaveRole down its clone branch instead of overwriting the source.
					if (bCopy)
					{
						result.ID = 0;
					    result.CloneSourceID = role.ID;
					    result.Name = role.Name;
                        result.Description = role.Description;
					}
					else
					{
                        result.ID = role.ID;
					    result.Name = role.Name;
                        result.Description = role.Description;
					}

					result.AutoAllowNewItems = role.AutoAllowNewItems;
				    result.UserIDs = new List<int>(role.UsersIDs);

					result.Categories = new List<PrivilegeCategoryBag>();

					// The _Master role limits what is offered: a privilege is listed only if
					// _Master holds it, and an object only if _Master's restrictions allow it.
					RoleTag rtMaster = rm.GetRoleByName(@"_Master");
					List<Privilege> listPrivileges = rm.GetPrivileges();
					// Privilege is a value type, so a nullable is used to tell "no _UsePlugin
					// privilege exists" apart from a default value.
					Privilege? privUsePlugin = null;

					foreach (Privilege priv2 in listPrivileges)
					{
						Privilege priv = priv2;

						if (priv.Name == @"_UsePlugin")
						{
							privUsePlugin = priv;
							break;
						}
					}

					// UsePlugins is true only when _UsePlugin exists and this role holds it; it
					// decides whether the plugin section is built further down.
					result.UsePlugins = privUsePlugin != null && role.Privileges.Contains(privUsePlugin.Value);

					// Keeps only privileges marked Managable that _Master holds, then sorts by
					// category and then name, ignoring case, so that each category's privileges
					// end up next to each other.
					listPrivileges.RemoveAll(delegate(Privilege priv)
					                         	{
					                         		return !(priv.Managable && rtMaster.Privileges.Contains(priv));
					                         	});
					listPrivileges.Sort(
						delegate(Privilege a, Privilege b)
						{
							int iResult = String.Compare(a.Category, b.Category, StringComparison.InvariantCultureIgnoreCase);
							if (iResult != 0)
								return iResult;

							return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
						}
						);

					PluginManager pluginManager = new PluginManager();
					ScriptPluginBag[] plugins = pluginManager.GetPlugins(true);

					List<Privilege> listPrivilegesPrivilege = new List<Privilege>();
					List<Privilege> listPrivilegesPlugin = new List<Privilege>();

					// A privilege whose Category equals the name of a plugin from GetPlugins(true)
					// belongs to that plugin and is shown under it; all others are shown in
					// ordinary categories.
					foreach (Privilege priv in listPrivileges)
					{
						bool isPlugin = false;

						foreach (ScriptPluginBag pluginBag in plugins)
						{
							if (priv.Category == pluginBag.Name)
							{
								isPlugin = true;
								break;
							}
						}

						if (!isPlugin)
							listPrivilegesPrivilege.Add(priv);
						else
							listPrivilegesPlugin.Add(priv);
					}

					PrivilegeCategoryBag categoryBag = null;

					foreach (Privilege priv in listPrivilegesPrivilege)
					{
						bool bChecked = role.Privileges.Contains(priv);

						// An unticked _UseReports is left out of the list; when the role holds it,
						// it is shown as checked.
						if (priv.Name == @"_UseReports" && !bChecked)
						{
							// Special privilege, it cannot be changed by the role.
							continue;
						}

						PrivilegeBag privBag = new PrivilegeBag(priv.ID, priv.Name, priv.Description, priv.Kind,
														   priv.SupportInstanceLevelAccess, bChecked);

						if (priv.SupportInstanceLevelAccess)
						{
							bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

							// Objects are listed if the role is _Master, if the privilege uses
							// application-local objects, or if _Master's restriction on the object
							// matches the privilege kind. An object is checked only if the role
							// holds the privilege and its own restriction matches too. Example:
							// for an Allow privilege, object 7 restricted in both _Master and the
							// role is listed and checked.
							List<ObjectPrivilegeBag> objBag = rm.GetObjects(priv).FindAll(
								delegate (IBORepresentation bor)
								{
								    return rtMaster.ID == role.ID || priv.ApplicationLocalObjects ||
								           rtMaster.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
								}
								).ConvertAll<ObjectPrivilegeBag>(
									delegate (IBORepresentation bor)
										{
											ObjectPrivilegeBag obp = new ObjectPrivilegeBag();
											obp.ID = bor.ID;
											obp.Name = bor.Name;
											obp.Checked = bChecked && role.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
											return obp;
										}
									);

							privBag.Objects.AddRange(objBag);
						}

						// A new category bag starts whenever the category changes from the
						// previous privilege; this grouping depends on the sort done above.
						if (categoryBag == null || categoryBag.Name != priv.Category)
						{
							categoryBag = new PrivilegeCategoryBag(priv.Category);
							result.Categories.Add(categoryBag);
						}

						categoryBag.Privileges.Add(privBag);
					}

					if (result.UsePlugins)
					{
						result.Plugins = new List<PrivilegePluginBag>();

						// Plugins come from the _UsePlugin object reader; a plugin is shown if the
						// role is _Master or _Master has a restriction entry for it, and it is
						// ticked if this role has one.
						foreach (IBORepresentation plugin in privUsePlugin.Value.GetBORepresentationReader().GetByApplication(iApplicationID))
						{
							if (rtMaster.ID == role.ID ||
								rtMaster.ContainsAccessRestriction(@"_UsePlugin", plugin.ID))
							{
							    bool bPluginChecked = role.ContainsAccessRestriction(@"_UsePlugin", plugin.ID);
							    PrivilegePluginBag pluginBag = new PrivilegePluginBag(plugin.ID, plugin.Name, bPluginChecked);

								result.Plugins.Add(pluginBag);

								// Under each plugin go the plugin privileges whose Category equals
								// its name, with objects filtered and checked by the same rule as
								// ordinary privileges.
								foreach (Privilege priv in listPrivilegesPlugin)
								{
								    if (priv.Category != plugin.Name)
								        continue;

									bool bChecked = role.Privileges.Contains(priv);

									PrivilegeBag privBag = new PrivilegeBag(priv.ID, priv.Name, priv.Description, priv.Kind,
																	   priv.SupportInstanceLevelAccess, bChecked);

									if (priv.SupportInstanceLevelAccess)
									{
										bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

										List<ObjectPrivilegeBag> objBag = rm.GetObjects(priv).FindAll(
											delegate(IBORepresentation bor)
											{
                                                return rtMaster.ID == role.ID || priv.ApplicationLocalObjects ||
                                                    rtMaster.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
											}
											).ConvertAll<ObjectPrivilegeBag>(
											delegate(IBORepresentation bor)
												{
													ObjectPrivilegeBag obp = new ObjectPrivilegeBag();
													obp.ID = bor.ID;
													obp.Name = bor.Name;
													obp.Checked = bChecked && role.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow;
													return obp;
												}
											);

										privBag.Objects.AddRange(objBag);
									}

									pluginBag.Privileges.Add(privBag);
								}
							}
						}

						// Plugins are sorted by name ignoring case, since the reader's order is
						// kept up to this point.
						result.Plugins.Sort(delegate(PrivilegePluginBag a, PrivilegePluginBag b)
						                    	{
						                    		return String.Compare(a.Name, b.Name,
						                    		                      StringComparison.InvariantCultureIgnoreCase);
						                    	});
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}

				return new SerializationWrapper(result, "result");
			}
		}

		/// <summary>
		/// Returns all PrivilegeCategoryBags and PrivilegePluginBags via a PrivilegeInfoBag.
		/// </summary>
		/// <param name="iApplicationID">ApplicationID.</param>
		/// <returns>PrivilegeInfoBag</returns>
		public PrivilegeInfoBag GetPrivileges(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

            // Privileges that use instance-level access map to the objects _Master allows for
            // them; this map feeds both the plugin list and each privilege's objects below.
            List<Privilege> listPrivileges = new List<Privilege>();
            Dictionary<Privilege, List<IBORepresentation>> mapPrivilegeToRepresentations =
                new Dictionary<Privilege, List<IBORepresentation>>();

            RoleManager rm = new RoleManager(iApplicationID, typeof(VehicleTrackerApplication).FullName);
            RoleTag roleMaster = rm.GetMasterRole();

            foreach (Privilege priv in rm.GetPrivileges())
            {
                // With no master role nothing is added, so the result is empty. _UsePlugin is let
                // through even if not Managable, because its objects give the plugin list.
                if (roleMaster != null &&
                    (priv.Managable || priv.Name == @"_UsePlugin") &&
                    roleMaster.Privileges.Contains(priv))
                {
                    listPrivileges.Add(priv);

                    if (priv.SupportInstanceLevelAccess)
                    {
                        List<IBORepresentation> listReps = new List<IBORepresentation>();
                        mapPrivilegeToRepresentations[priv] = listReps;

                        bool bPrivilegeKindAllow = priv.Kind == PrivilegeKind.Allow;

                        foreach (IBORepresentation bor in priv.GetBORepresentationReader().GetByApplication(iApplicationID))
                        {
                            // An object is kept if the privilege uses application-local objects or
                            // if _Master's restriction on it matches the privilege kind. Example:
                            // for a Deny privilege, only objects with no _Master restriction are
                            // kept.
                            if (priv.ApplicationLocalObjects || roleMaster.ContainsAccessRestriction(priv.Name, bor.ID) == bPrivilegeKindAllow)
                            {
                                listReps.Add(bor);
                            }
                        }

                        listReps.Sort(
                            delegate (IBORepresentation bor1, IBORepresentation bor2)
                            {
                                return String.Compare(bor1.Name, bor2.Name, StringComparison.InvariantCultureIgnoreCase);
                            }
                            );
                    }
                }
            }

            // Sorting by category and then name, ignoring case, keeps each category's privileges
            // next to each other for the grouping loop below.
            listPrivileges.Sort(
                delegate (Privilege p1, Privilege p2)
                {
                    int iResult = String.Compare(p1.Category, p2.Category, StringComparison.InvariantCultureIgnoreCase);

                    if (iResult == 0)
                    {
                        return String.Compare(p1.Name, p2.Name, StringComparison.InvariantCultureIgnoreCase);
                    }

                    return iResult;
                }
                );

            List<PrivilegeCategoryBag> listCategoryBags = new List<PrivilegeCategoryBag>();
            List<PrivilegePluginBag> listPluginBags = new List<PrivilegePluginBag>();
            PrivilegeCategoryBag categoryBag = null;

            List<IBORepresentation> listPlugins = rm.GetPlugins();

            // List for obtaining all plugins connected to _UsePlugin privilege.
            Privilege privUsePlugin = listPrivileges.Find(
                delegate (Privilege p)
                {
                    return p.Name == @"_UsePlugin";
                }
                );

            // Find returns the default Privilege when nothing matches, so comparing with default
            // tells whether _UsePlugin was found.
            bool bExistPluginPriv = !privUsePlugin.Equals(default(Privilege));

            if (bExistPluginPriv)
            {
                // One plugin bag per _UsePlugin object; objects whose names match an existing bag,
                // ignoring case, are skipped, so each plugin name appears once. All bags start
                // unchecked.
                foreach (IBORepresentation plugin in mapPrivilegeToRepresentations[privUsePlugin])
                {
                    if (listPluginBags.Exists(
                        delegate(PrivilegePluginBag plugin2)
                        {
                            return String.Compare(plugin2.Name, plugin.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
                        }
                        ) == false)
                    {
                        listPluginBags.Add(new PrivilegePluginBag(plugin.ID, plugin.Name, false));
                    }
                }

                listPluginBags.Sort(
                    delegate (PrivilegePluginBag p1, PrivilegePluginBag p2)
                    {
                        return String.Compare(p1.Name, p2.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                    );
            }

            foreach (Privilege priv in listPrivileges)
            {
                PrivilegeBag privBag = new PrivilegeBag();

                privBag.ID = priv.ID;
                privBag.Name = priv.Name;
                privBag.Kind = priv.Kind;
                privBag.SupportInstanceLevelAccess = priv.SupportInstanceLevelAccess;

                // Only privileges with instance-level access are in the map; the others get no
                // objects.
                if (mapPrivilegeToRepresentations.ContainsKey(priv))
                {
                    privBag.Objects.AddRange(mapPrivilegeToRepresentations[priv].ConvertAll<ObjectPrivilegeBag>(
                        delegate (IBORepresentation bor)
                        {
                            return new ObjectPrivilegeBag {ID = bor.ID, Name = bor.Name};
                        }
                        ));
                }

                // A Managable privilege whose category is not a plugin name goes into a category
                // bag. A new bag starts when the category changes, ignoring case.
                if (priv.Managable &&
                    listPlugins.Exists(
                        delegate(IBORepresentation plugin)
                        {
                            return String.Compare(plugin.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) == 0;
                        }
                        ) == false)
                {
                    if (categoryBag == null ||
                        String.Compare(categoryBag.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        categoryBag = new PrivilegeCategoryBag(priv.Category);
                        listCategoryBags.Add(categoryBag);
                    }

                    categoryBag.Privileges.Add(privBag);
                }
                else if (priv.Managable && bExistPluginPriv)
                {
                    PrivilegePluginBag PPBag = listPluginBags.Find(
                        delegate(PrivilegePluginBag plugin)
                        {
                            return String.Compare(plugin.Name, priv.Category, StringComparison.InvariantCultureIgnoreCase) == 0;
                        }
                        );

                    if (PPBag != null)
                    {
                        PPBag.Privileges.Add(privBag);
                    }
                }
            }

			PrivilegeInfoBag pib = new PrivilegeInfoBag(listCategoryBags, listPluginBags);
			return pib;
		}

		/// <summary>
		/// Returns RoleState for all roles in the application.
		/// </summary>
		/// <param name="iApplicationID">ApplicationID.</param>
		/// <param name="pib">PrivilegeInfoBag containing the current setting in the web page.</param>
		/// <returns>RoleStateBags.</returns>
		public List<RoleStateBag> GetRoleState(int iApplicationID, PrivilegeInfoBag pib)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			RoleManager rm = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);

			List<RoleStateBag> roleStateBags = new List<RoleStateBag>();
			Privilege privUsePlugin = rm.GetPrivilegeByName(@"_UsePlugin");
			// Flattens the page's category and plugin selections into one list; m_GetPrivileges
			// also adds a _UsePlugin entry whose objects are the plugins.
			List<PrivilegeBag> privBags = m_GetPrivileges(pib.Categories, pib.Plugins, privUsePlugin);

			foreach (RoleTag role in rm.GetRoles())
			{
				if (role.IsHidden)
					continue;

				// Begins as Unknown and stays that way if nothing is ticked. Each ticked privilege
				// and each ticked object adds the role's access to the state through
				// m_GetRoleState.
				RoleStateBag.RoleState state = RoleStateBag.RoleState.Unknown;

				// Loop through all selected privileges in the webpage.
				foreach (PrivilegeBag privBag in privBags)
				{
                    Privilege priv = rm.GetPrivilegeByID(privBag.ID);

					if (privBag.Checked)
					{
						state = m_GetRoleState(
							rm.IsPrivilegeEnabledInRole(role, priv), state);
					}

					// Objects are checked only while the state is not already Mixed; object access
					// is looked at even when the privilege itself is not ticked.
					if (state != RoleStateBag.RoleState.Mixed)
					{
						foreach (ObjectPrivilegeBag objBag in privBag.Objects)
						{
							if (objBag.Checked)
							{
								state = m_GetRoleState(
									rm.RoleHasAccess(role, priv, objBag.ID),
									state);

								if (state == RoleStateBag.RoleState.Mixed)
								{
									break;
								}
							}
						}


					}

					// Once a role is Mixed no further check can change it, so its remaining
					// privileges are skipped.
					if (state == RoleStateBag.RoleState.Mixed)
					{
						// No need to loop more, mixed is already returned for this role.
						break;
					}
				}

				roleStateBags.Add(
					new RoleStateBag(role.ID, role.Name, state));
			}

			// Roles are returned sorted by name, ignoring case, whatever order GetRoles gives.
			roleStateBags.Sort(
				delegate(RoleStateBag a, RoleStateBag b)
					{
						return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
					}
				);

			return roleStateBags;
		}

		/// <summary>
		/// Updates roles based on PrivilegeInfoBag and RoleStateBag received from the web page.
		/// </summary>
		/// <param name="iApplicationID">ApplicationID.</param>
		/// <param name="pib">PrivilegeInfoBag.</param>
		/// <param name="arrRolesState">Array of RoleStateBags</param>
		public void UpdateRoles(int iApplicationID, PrivilegeInfoBag pib, RoleStateBag[] arrRolesState)
		{
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges(new string[] { @"_EditApplicationPrivileges" });

			RoleManager rm = new RoleManager(iApplicationID, typeof (VehicleTrackerApplication).FullName);
			Privilege privUsePlugin = rm.GetPrivilegeByName(@"_UsePlugin");
			// Built in the same way as in GetRoleState, so both methods act on the same privileges
			// and objects.
			List<PrivilegeBag> privBags = m_GetPrivileges(pib.Categories, pib.Plugins, privUsePlugin);
			List<int> lstUsersToDisconnect = new List<int>();

			// Every role in the request is saved in this one transaction, and the commit is
			// reached only if every role and both checks below succeed.
			using (AutoTransaction at = new AutoTransaction())
			{
				// Loop through all selected roles.				
				foreach (RoleStateBag rsBag in arrRolesState)
				{
					bool bAccess;

					// Only AllEnabled or AllDisabled can be applied; Unknown or Mixed throws,
					// stopping the whole update before the commit.
					if (rsBag.State == RoleStateBag.RoleState.AllDisabled)
					{
						bAccess = false;
					}
					else if (rsBag.State == RoleStateBag.RoleState.AllEnabled)
					{
						bAccess = true;
					}
					else
					{
						// This can occur if someone updates the HTML to enable mixed state
						throw new InvalidOperationException(
							string.Format("Not allowed role state. ID={0}, State={1}", rsBag.ID, rsBag.State));
					}
                    

					// Load role to update
					RoleTagWriter role = new RoleTagWriter();
					role.LoadByID(rsBag.ID);
					// Loaded by ID alone, so the role must be confirmed to belong to the session's
					// application before it is changed.
					session.AssertApplicationID(role);

					if (role.Kind == RoleTagKind.Master ||
						role.Hidden)
					{
						throw new InvalidOperationException("Role cannot be modified");
					}

					FeatureCollection fc = new FeatureCollection();

					// Add selected privileges and instance to the collection.
					foreach (PrivilegeBag privBag in privBags)
					{
                        Privilege priv = rm.GetPrivilegeByID(privBag.ID);

						// An unticked privilege gets a Feature whose own flag is null, so only its
						// ticked objects are set; it is added to the collection only if the
						// privilege or at least one object is ticked.
						bool bAdd = false;
                        bool? bPrivChecked = null;

						if (privBag.Checked)
						{
                            bPrivChecked = bAccess;
							bAdd = true;
						}

						Feature fea = new Feature(priv, bPrivChecked);

						foreach (ObjectPrivilegeBag objBag in privBag.Objects)
						{
							if (objBag.Checked)
							{
								IBORepresentation obj = rm.GetObjectByID(objBag.ID, priv);
								// Each ticked object is set to the same access as the requested
								// role state.
								fea.AddObject(obj, bAccess);
								bAdd = true;
							}
						}

						if (bAdd)
						{
							fc.Add(fea);
						}
					}

					// Store role in the database.
					rm.Save(fc, role);

					// Collects every user of each updated role once, for the disconnect after the
					// commit.
					foreach (int connID in role.UserIDs)
					{
						if (!lstUsersToDisconnect.Contains(connID))
						{
							lstUsersToDisconnect.Add(connID);
						}
					}
				}

				// The user-count and licence checks run inside the transaction, so a failure stops
				// the commit and nothing reaches AuthenticationManager.Clear.
				session.Application.CheckMaxUsers();

				LicenseManager lm = new LicenseManager();
				lm.CheckValid();

				at.Commit();
				AuthenticationManager.Clear();
			}

			// Disconnecting follows the commit and any exception is swallowed, so the updated
			// roles stay saved.
			try
			{
				// Disconnect devices that are assigned to the role.
				if (lstUsersToDisconnect.Count > 0)
				{
					CmdToServer(
						new DisconnectDeviceCmdBuilder(lstUsersToDisconnect.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));

					ResetNmeaSessionCache();
				}
			}
			catch (Exception)
			{
				// Do nothing
			}
		}

		/// <summary>
		/// Merges one access result into the running state. Example: Unknown with true gives
		/// AllEnabled; AllEnabled with true stays AllEnabled; AllEnabled with false gives Mixed;
		/// Mixed stays Mixed with any input.
		/// </summary>
		private RoleStateBag.RoleState m_GetRoleState(bool bAccessAllowed, RoleStateBag.RoleState oldState)
		{
			RoleStateBag.RoleState stateRead;

			if (bAccessAllowed)
			{
				stateRead = RoleStateBag.RoleState.AllEnabled;
			}
			else
			{
				stateRead = RoleStateBag.RoleState.AllDisabled;
			}

			if (oldState == RoleStateBag.RoleState.Unknown)
			{
				return stateRead;
			}
			else if(oldState != stateRead)
			{
				// Mixed
				return RoleStateBag.RoleState.Mixed;
			}

			return oldState;
		}

		/// <summary>
		/// Flattens the page's tree into one list: each plugin's privileges first, then one
		/// _UsePlugin entry, then the privileges of every category. The _UsePlugin entry is
		/// unticked itself and holds one object per plugin with that plugin's checked flag, so
		/// callers check only per-plugin access for it.
		/// </summary>
		private List<PrivilegeBag> m_GetPrivileges(List<PrivilegeCategoryBag> listCategoryBags,
			List<PrivilegePluginBag> listPluginBags, Privilege pluginPriv)
		{
			List<PrivilegeBag> retPrivs = new List<PrivilegeBag>();

			// With no _UsePlugin privilege found, its ID is not above zero and the plugin part is
			// skipped, including the plugins' own privileges.
			if (pluginPriv.ID > 0)
			{
				PrivilegeBag privBag = new PrivilegeBag();
				privBag.ID = pluginPriv.ID;
				privBag.Checked = false;

				foreach (PrivilegePluginBag pluginBag in listPluginBags)
				{
					privBag.Objects.Add(new ObjectPrivilegeBag()
					                    	{
					                    		ID = pluginBag.ID,
					                    		Checked = pluginBag.Checked
					                    	});

					retPrivs.AddRange(pluginBag.Privileges);
				}

				retPrivs.Add(privBag);
			}

			foreach (PrivilegeCategoryBag categoryBag in listCategoryBags)
			{
				retPrivs.AddRange(categoryBag.Privileges);
			}

			return retPrivs;
		}
	}
}
