/*
 * Loads, edits and saves script_app rows, and keeps each script app's run-as user and that user's
 * role memberships in step with the item. RoleIDs reads roles from the run-as user and caches them
 * in m_originalRoleIDs, while setting RoleIDs stores a pending list in m_modifiedRoleIDs. Update
 * then writes the row and, inside one AutoTransaction, creates a run-as user if there is none and
 * adds or removes that user on role tags to match the pending list. Remove only records the run-as
 * user, which Update then deletes. Referenced objects are rows in script_app_obj, added through
 * Update or deleted by direct SQL.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.IO;

using Privitix;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Scripting.DAO
{
    public class ScriptAppDAOSQL : DAOItem
    {
        /// <summary>
        /// Pending role list set through RoleIDs; null means no change was asked for, so Update
        /// skips the role sync.
        /// </summary>
        private List<int> m_modifiedRoleIDs = null;
        /// <summary>
        /// Cache of the run-as user's normal, non-hidden roles, filled lazily by GetOriginalRoleIDs
        /// and cleared on load and after a role sync.
        /// </summary>
        private List<int> m_originalRoleIDs = null;
        /// <summary>
        /// Run-as user ID recorded by Remove; zero means Update has no user to delete.
        /// </summary>
        private int m_iUserIDBeforeRemove = 0;
        private bool m_bMarkedAsRemoved = false;

        public ScriptAppDAOSQL()
            : base("script_app")
        {
            // Registers the derived table that AppendReferencedObject fills and writes through
            // this item.
            AddTable("script_app_obj");
        }

        public override void LoadByID(int iID)
        {
            // Both role lists are cleared so an instance reused for another script app does not
            // carry roles over from the previous one.
            m_modifiedRoleIDs = null;
            m_originalRoleIDs = null;

            String strSQL = String.Format("SELECT * FROM script_app WHERE script_app_id = {0}", iID);

            Fill(strSQL);

            if (IsBaseEmpty)
            {
                throw new NotFoundException(String.Format("Script App with ID = {0} not found", iID));
            }
        }

        public void LoadByName(int iApplicationID, string strName)
        {
            m_modifiedRoleIDs = null;
            m_originalRoleIDs = null;

            // A null name is searched as an empty string, and the name is escaped before it goes
            // into the SQL.
            string strSQL = String.Format("SELECT * FROM script_app WHERE application_id = {0} AND name = '{1}'", iApplicationID, DAOBase.EscapeString(strName ?? String.Empty));

            Fill(strSQL);

            if (IsBaseEmpty)
            {
                throw new NotFoundException(String.Format("Script App with name = {0} not found in application id = {1}", strName, iApplicationID));
            }
        }

        public String Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public String Description
        {
            get { return GetString("description"); }
            set { SetString("description", value); }
        }

        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        public String State
        {
            get { return GetString("state"); }
            set { SetString("state", value); }
        }

        public override string BOType
        {
            get
            {
                // Always null; the setter discards any value.
                return null;
            }
            set
            {
            }
        }

        private List<int> GetOriginalRoleIDs()
        {
            // Queried once; later calls return the same list until Update or a load clears it.
            if (m_originalRoleIDs == null)
            {
                RoleManager rm = new RoleManager(ApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                var roleTags = new List<RoleTag>(rm.GetRolesByUser(RunAsUserID));
                // Only Normal, non-hidden role tags are kept, so the run-as user's hidden or other
                // kinds of roles are never reported here or removed by the role sync.
                m_originalRoleIDs = roleTags.FindAll(rt => rt.Kind == RoleTagKind.Normal && !rt.IsHidden).ConvertAll(rt => rt.ID);
            }

            return m_originalRoleIDs;
        }

        /// <summary>
        /// List of RoleIDs to be associated with the script app, these are role tags with which users who
        /// are entitiled to work with (Create, edit, delete & trigger) online scriptapps.
        /// </summary>
        public IEnumerable<int> RoleIDs
        {
            get
            {
                // With no pending list, roles come from the run-as user; with neither a run-as
                // user nor a pending list the result is empty, so RunAsUserID 0 and no set yields
                // no IDs.
                if (RunAsUserID > 0 && m_modifiedRoleIDs == null)
                {
                    return GetOriginalRoleIDs();
                }
                else if (m_modifiedRoleIDs != null)
                {
                    return m_modifiedRoleIDs;
                }
                else
                    return Privitix.Collections.Enumerable.Empty<int>();
            }
            set
            {
                // The given IDs are copied into a new list, so later changes to the caller's
                // collection do not affect what Update saves.
                m_modifiedRoleIDs = new List<int>();
                m_modifiedRoleIDs.AddRange(value);
            }
        }

        /// <summary>
        /// ID for the user with which this script app should be executed as.
        /// </summary>
        public int RunAsUserID
        {
            get
            {
                return GetInteger("run_as_user_id");
            }
            // Private, so only Update assigns it, after creating the run-as user.
            private set
            {
                SetInteger("run_as_user_id", value);
            }
        }

        /// <summary>
        /// Marks the item to be removed from the system. The data will not be removed within the system until
        /// you call Update to commit the changes.
        /// </summary>
        public override void Remove()
        {
            // Read before base.Remove so that Update still knows which user to delete.
            m_iUserIDBeforeRemove = RunAsUserID;
            m_bMarkedAsRemoved = true;
            base.Remove();
        }

        /// <summary>
        /// Updates the information in the database.
        /// </summary>
        public override void Update()
        {
            using (AutoTransaction at = new AutoTransaction())
            {
                // The run-as user is deleted first; a user that cannot be found is ignored, so the
                // script app itself is still removed.
                if (m_bMarkedAsRemoved == true && m_iUserIDBeforeRemove > 0)
                {
                    try
                    {
                        var user = new User();
                        user.LoadByID(m_iUserIDBeforeRemove);
                        user.Remove();
                        user.Update();
                    }
                    catch (Privitix.Directory.DAO.UserNotFoundException)
                    {
                        // no user to clean up
                    }
                }

                // Writes the script app row before any role work, so ID is set by the time it is
                // used in the run-as user's name below.
                base.Update();
                if (m_bMarkedAsRemoved == false && m_modifiedRoleIDs != null)  // No need to check roleids if the object is removed
                {
                    // With no run-as user yet, an inactive user is created, added to the
                    // application's Operators group and to the _Master role tag, and then stored
                    // as RunAsUserID.
                    if (RunAsUserID <= 0)
                    {
                        var user = new WelmeRel.Online.GateUser();
                        user.IsActivated = false;

                        // Just username for the fake user, base will be update in order to receive an ID and then base again in order to save the username.
                        user.Username = "_SCRIPTAPP" + ID;
                        user.Update();

                        var app = (Privitix.Directory.Application)Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", ApplicationID);

                        var group = new Group();
                        group.LoadByNameAndApplication("Operators", ApplicationID);
                        group.AddUser(user);
                        group.Update();

                        var roleTag = new RoleTagWriter();
                        roleTag.LoadByName("_Master", ApplicationID);
                        roleTag.UserIDs.Add(user.ID);
                        roleTag.Update();

                        RunAsUserID = user.ID;
                        base.Update(); // Only update my own item to get the repopulated TAG-lines etc...
                    }

                    // The changes come from comparing against the cached original roles; for
                    // original {1, 2} and pending {2, 3}, role 3 gets the user added and role 1
                    // has it removed.
                    var addedRoleIDs = m_modifiedRoleIDs.FindAll(mid => !GetOriginalRoleIDs().Contains(mid));
                    var removedRoleIDs = GetOriginalRoleIDs().FindAll(oid => !m_modifiedRoleIDs.Contains(oid));

                    foreach (int iRoleID in addedRoleIDs)
                    {
                        RoleTagWriter roleTag = new RoleTagWriter();
                        roleTag.LoadByApplicationAndID(ApplicationID, iRoleID);

                        // Role tags that did not load are skipped, and the user is added only when
                        // it is not already a member.
                        if (roleTag.ID > 0)
                        {
                            if (roleTag.UserIDs.Contains(RunAsUserID) == false)
                            {
                                roleTag.UserIDs.Add(RunAsUserID);
                                roleTag.Update();
                            }
                        }
                    }

                    foreach (int iRoleID in removedRoleIDs)
                    {
                        RoleTagWriter roleTag = new RoleTagWriter();
                        roleTag.LoadByID(iRoleID);

                        if (roleTag.ID > 0)
                        {
                            roleTag.UserIDs.Remove(RunAsUserID);
                            roleTag.Update();
                        }
                    }
                    // Both lists are cleared so the next RoleIDs read queries the role tags as
                    // saved.
                    m_modifiedRoleIDs = null;
                    m_originalRoleIDs = null;
                }
                // Reached only when every step above finished without throwing.
                at.Commit();
            }
        }

        internal bool AppendReferencedObject(Privitix.Scripting.IScriptAppReferable item)
        {
            // Looks up an existing link for the item's runtime type name and ID before the three
            // link columns are written.
            String strSQL = "SELECT * FROM script_app_obj WHERE script_app_id =  " + ID + " AND obj_bo_type = '" + item.GetType().FullName + "' AND obj_id = " + item.ID;
            Fill(strSQL, "script_app_obj");
            bool bWasItInDatabasePreviously = IsDerivedTableEmpty("script_app_obj");
            SetInteger("script_app_obj", "script_app_id", this.ID);
            SetString("script_app_obj", "obj_bo_type", item.GetType().FullName);
            SetInteger("script_app_obj", "obj_id", item.ID);
            // This is the overriding Update, so any pending role changes are also saved inside its
            // transaction.
            Update();

            // The value tells whether the lookup found no row, read before the Set calls.
            return bWasItInDatabasePreviously;
        }

        internal void RemoveReferencedObject(Privitix.Scripting.IScriptAppReferable item)
        {
            // Deletes directly in the database, without waiting for Update and without touching
            // the loaded rows.
            String strSQL = "DELETE FROM script_app_obj WHERE script_app_id =  " + ID + " AND obj_bo_type = '" + item.GetType().FullName + "' AND obj_id = " + item.ID;
            this.ExecuteNonQuery(strSQL);
        }
    }
}
