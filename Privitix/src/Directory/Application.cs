/*
 * Business object for one application record; its stored properties read and write straight
 * through to the application DAO that the constructor installs. Update saves the record, and only
 * for a record that was new it then runs CreateNewApplication, which creates the Administrators
 * group, optionally runs the InstallPrivileges hook and attaches the default geocoder. Remove and
 * RemoveUserFromApplication each run their cleanup inside an AutoTransaction and call Commit only
 * as their last step, so an exception thrown earlier skips it. The Administrators group is cached
 * in m_adminGroup and shared by IsAdmin, AdminGroup, SetupOk and CreateNewApplication, while
 * m_bKeepUser and m_bForce are only true for the length of a DetachUserFromApplication call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;

using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Directory.Security;
using Privitix.Directory.DAO;
using Privitix.Logging;
using Privitix.Text;
using Privitix.Templating;
using Privitix.Geo.Geocoding;
using Privitix.Geo;
using Privitix.Archiving;
using Privitix.ObjectEvent;

namespace Privitix.Directory
{
	/// <summary>
	/// Application object
	/// </summary>
    [Serialize()]
	public class Application: BOItem, ITemplateResolver, ITemplate, IPublisher
	{
		/// <summary>
		/// Typed view of the DAO that the constructor passes to SetDaoObject; every stored property
		/// below reads and writes through it.
		/// </summary>
		ApplicationDAOSQL m_appDaoObject{get {return (ApplicationDAOSQL)DaoBaseObject;}}
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Cached Administrators group, null until first needed; filled lazily by IsAdmin and
		/// AdminGroup, set by CreateNewApplication, and replaced or cleared by SetupOk.
		/// </summary>
		AdministratorGroup m_adminGroup = null;
        UserCollection m_usersInApplication = null;
        /// <summary>
        /// Cleared by ImportObjectDataXML when the imported template already holds role tags or the
        /// import is partial, so CreateNewApplication then skips InstallPrivileges.
        /// </summary>
        private bool m_bInstallPrivileges = true;


        // Set when removeing user from system
        // Means we want to detach him from current application but keep
        // him in the system
        bool m_bKeepUser = false;
        /// <summary>
        /// Passed to AdministratorGroup.RemoveUserFromGroup during removal; like m_bKeepUser it is
        /// set only inside DetachUserFromApplication, which resets both in a finally block.
        /// </summary>
        bool m_bForce = false;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public Application()
		{	
			// The factory supplies the concrete DAO; m_appDaoObject later casts it to
			// ApplicationDAOSQL.
			DirDAOFactory fact = DirDAOFactory.GetDAOFactory();
			SetDaoObject( fact.GetApplicationDAO());
		}

        [Serialize]
		public virtual string Name
		{
			get
			{
				return m_appDaoObject.Name; 
			}
			set
			{
                // Names longer than 255 characters are rejected before the DAO is touched; a null
                // value fails on the Length read.
                if (value.Length > 255) {
                    throw new PrivitixApplicationException("The application name is too long. Max 255char");
                }
				m_appDaoObject.Name = value;

			}
		}

        [Serialize]
		public virtual string Description
		{
			get
			{
				return m_appDaoObject.Description;
			}
			set
			{
				m_appDaoObject.Description = value;

			}
		}

        /// <summary>
        /// Overridden only to give the ID the serialized name "id"; the value is the base object's.
        /// </summary>
        [Serialize("id")]
        public override int ID {
            get {
                return base.ID;
            }
        }

        /// <summary>
        /// Overridden only to mark BOType for serialization; the value is unchanged from the base.
        /// </summary>
        [Serialize]
        public override string BOType {
            get {
                return base.BOType;
            }
        }

        public int ApplicationTemplateID {
            get { return m_appDaoObject.ApplicationTemplateID; }
            set { m_appDaoObject.ApplicationTemplateID = value; }
        }

		public virtual int MaxUsers
		{
			get
			{
				return m_appDaoObject.MaxUsers;
				
			}
			set
			{
				m_appDaoObject.MaxUsers = value;
			}

		}

		public virtual DateTime Expire
		{
			get
			{
				return m_appDaoObject.Expire;
				
			}
			set
			{
				m_appDaoObject.Expire = value;
			}
		}

        public virtual int PasswordExpireDays
		{
			get
			{
				return m_appDaoObject.PasswordExpireDays;
				
			}
			set
			{
				m_appDaoObject.PasswordExpireDays = value;
			}
		}

	    public virtual Version Version
		{
			get
			{
				return m_appDaoObject.Version;
				
			}
			set
			{
				m_appDaoObject.Version = value;
			}

		}
	    
	    public DateTime Created
		{
			get
			{
				return m_appDaoObject.Created;		
			}
		}

		public virtual bool IsExpired
		{
			get
			{
				// DateTime.MinValue means no expiry date. Example: an Expire one day before
				// DateTime.UtcNow gives true, while an unset Expire gives false whatever the clock
				// says.
				return Expire != DateTime.MinValue && Expire < DateTime.UtcNow;
			}
		}

		public virtual long UserCount
		{
			get
			{
				return m_appDaoObject.UserCount;
			}
		}

		public virtual bool Deleted
		{
			get
			{
				return  m_appDaoObject.Deleted;
				
			}
			set
			{
				m_appDaoObject.Deleted = value;
			}
		}

		public virtual bool IsInApplication(User user)
		{
			return IsInApplication(user.ID);
		}

		public virtual bool IsInApplication(int iUserID)
		{
			return m_appDaoObject.IsInApplication(iUserID);
		}

        public virtual bool IsInApplication(IEnumerable<int> arrUserIDs, bool bAll)
		{
			return m_appDaoObject.IsInApplication(arrUserIDs, bAll);
		}

		/// <summary>
		/// Runs after Update has saved a new record. If the object is still new it is saved first,
		/// so the ID exists before the admin group and geocoder refer to it.
		/// </summary>
		protected virtual void CreateNewApplication()
		{			
            m_nlog.Info("Creating new application type = {0}", this.GetType().FullName);

            if (IsNew)
            {
                // Make sure its not a deleted application
                this.Deleted = false;
                base.Update();
            }

			// m_createAdminGroup loads an existing Administrators group before creating one, so
			// running this again does not add a second group.
			m_adminGroup = m_createAdminGroup();

            if (m_bInstallPrivileges) {
                InstallPrivileges(new ApplicationSetupContext(new Version("0.0.0.0"), new Version("0.0.0.0")));
            }

            // Geocoder errors are logged and swallowed, so a missing or failing default geocoder
            // does not abort application creation.
            try
            {
                GeocoderWriter geocoder = new GeocoderWriter(); 
                geocoder.LoadDefault();

                // An ID of 0 is treated as no default geocoder, and nothing is attached.
                if (geocoder.ID != 0)
                {
                    geocoder.ApplicationIds.Add(ID);
                    geocoder.Update();
                }
            }
            catch (Exception ex)
            {
                m_nlog.Error("Failed to set default geocoder for {0}", this);
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }

		}

        /// <summary>
        /// Called on login to upgrade 
        /// Use context to know what version is upgraded from
        /// </summary>
        /// <param name="context"></param>
        public virtual void Upgrade(ApplicationSetupContext context)
        {
        }

		/// <summary>
		/// Called when a new application is created
		/// </summary>
		/// <param name="context"></param>
		public virtual void InstallPrivileges(ApplicationSetupContext context)
		{
		}

		public RoleTagWriter GetRoleTag(string strName)
		{
			return GetRoleTag(strName, false);
		}

		/// <summary>
		/// Gets or creates a role tag. It loads the tag by name within this application, and if
		/// none exists it saves a new tag with this name and hidden flag. bHidden only applies on
		/// creation; an existing tag is returned with its stored flag.
		/// </summary>
		public RoleTagWriter GetRoleTag(string strName, bool bHidden)
		{
		       
			RoleTagWriter privTag = new RoleTagWriter();
					
			privTag.LoadByName(strName, ID);
					
			if(privTag.IsNew) 
			{
				privTag.ApplicationID = ID;
				privTag.Name = strName;
                privTag.Hidden = bHidden;
                privTag.Update();
							
			}	
		
			return privTag;
		}



		/// <summary>
		/// Deletes the application and its dependants in one transaction, in this order: settings
		/// in the server namespace, the settings cache entry, every group of the application, the
		/// event evaluator rows, and last the application row itself.
		/// </summary>
		public override void Remove()
		{
            m_nlog.Info("Removing Application = {0}", this);

            using (AutoTransaction trans = new AutoTransaction()) {

                ApplicationSettings appsetting = new ApplicationSettings();

                m_nlog.Info("Start clear application settings");

                appsetting.LoadByNamespaceAndAppID( Settings.WelmeRelServerNamespace, ID);
                foreach(SettingsItem item in appsetting) { 
                    appsetting.RemoveValue(item.key);
                }
                // Persists all the key removals from the loop in a single write.
                appsetting.Update();

                m_nlog.Info("Finish clear application settings");

                // Remove application setting from cache ! 
                SettingsManager.ResetApplicationCache(ID);

                // Remove all groups from this application
                m_nlog.Info("Start removing application groups");
                GroupCollection groups = new GroupCollection();
                groups.LoadByApplication(ID);

                m_nlog.Info("{0} Groups Loaded", groups.Count);

                // Each group is removed and then updated, so its removal is written before the
                // next group is handled.
                foreach (Group group in groups) {
                    group.Remove();
                    group.Update();
                }

                m_nlog.Info("Finish removing groups");

                m_nlog.Info("Remove Event Rules");

                // Event rules are deleted with a direct SQL statement keyed on the integer ID.
                this.DaoBaseObject.ExecuteNonQuery("DELETE FROM gate_event_expression_evaluator WHERE application_id = " + this.ID);

                m_nlog.Info("Finish remove Event Rules");
              
                // Now we can kill the application
                base.Remove();

                // Reached only if no step above threw.
                trans.Commit();
                m_nlog.Info("Removing Application OK");
            }
		}

		/// <summary>
		/// Removes user membership of a user 
		/// Removes all from all groups for the selected application
		/// </summary>
		/// <param name="userToRemove">user to remove</param>
		/// <param name="userRemoving">optional, set null to suppress rights check</param>
        public virtual void RemoveUserFromApplication(User userToRemove, User userRemoving)
        {
            RemoveUserFromApplication(userToRemove, userRemoving, false);
        }

		/// <summary>
		/// Checks run before any change. With an acting user and no suppression, removing a member
		/// of the admin group throws; the acting user must also be an admin unless userRemoving is
		/// null. The user then loses this application's roles, user tags and group memberships.
		/// Unless m_bKeepUser is set, a user left in no group anywhere is removed from the system.
		/// Example: a user in two groups here and none elsewhere ends with zero groups and is
		/// deleted; a user who keeps a group in another application stays.
		/// </summary>
		public virtual void RemoveUserFromApplication(User userToRemove, User userRemoving, bool bSuppressIsAdminCheck)
		{ 
            using (AutoTransaction trans = new AutoTransaction()) {

                // This check needs both a non-null userRemoving and no suppression;
                // DetachUserFromApplication passes null and true, so it skips both this check and
                // the admin requirement below.
                if (userRemoving != null && !bSuppressIsAdminCheck && AdminGroup.IsInGroup(userToRemove)) {
                    throw new PrivitixApplicationException(
                                                        "Can not remove application administrator", 
                                                        PrivitixApplicationException.PredefinedLangKeys.EX_PRIVITIXAPPLICATIONEXCEPTION_REMOVE_ADMIN
                                                        );
                }

                //only admins can remove users
                if (userRemoving == null || IsAdmin(userRemoving)) {

                    // Remove roles
                    PrivilegeManager pm = new PrivilegeManager();
                    pm.RemoveUserFromApplicationRoles(ID, userToRemove.ID);

                    // Remove from all tags
                    foreach (Tag tag in new UserTagReader().GetByUserAndApplication(userToRemove.ID, ID)) {

                        UserTagWriter usertag = new UserTagWriter();
                        // The reader yields read-only tags, so each one is reloaded as a writer
                        // before its user list is edited.
                        usertag.LoadByID(tag.ID);

                        usertag.UserIDs.Remove(userToRemove.ID);
                        usertag.Update();
              
                    }

                    // Find all users groups and remove him
                    GroupCollection groups = new GroupCollection();
                    groups.LoadByUserAndApplication(userToRemove, this);

                    foreach (Group g in groups) {
                        // Turns the group into its concrete BO type so that administrator groups
                        // use the overload that takes the force flag.
                        Group formobj = (Group)g.CreateObjectAsBOType();

                        if (formobj is AdministratorGroup) {
                            AdministratorGroup admin = (AdministratorGroup)formobj;
                            admin.RemoveUserFromGroup(userToRemove, userRemoving, m_bForce);
                            admin.Update();
                            
                        } else {
                            // Simple, just remove from group
                            formobj.RemoveUserFromGroup(userToRemove, userRemoving);
                            formobj.Update();
                        }
                    }

                  
                    // m_bKeepUser is true only during DetachUserFromApplication; in that case the
                    // account is kept even when it has no groups left.
                    if (!m_bKeepUser) {

                        GroupCollection userGroups = new GroupCollection();
                        userGroups.LoadByUser(userToRemove);

                        if (userGroups.Count == 0) {
                            // Detach from last app and remove him completly
                            userToRemove.Remove();
                            userToRemove.Update();

                        }
                    }

                } else {
                    throw new PrivitixApplicationException("Only administrators can remove users", "EX_APPLICATION_UNAUTHORIZED_OPERATION");
                }

                // Clear cache
                UsersInAppStore.GetSingleton().Remove(ID, userToRemove.ID);

                trans.Commit();
            }
	
		}

        public bool DetachUserFromApplication(User usrToRemove)
        {
            return DetachUserFromApplication(usrToRemove, false);
        }

        /// <summary>
        /// Removes the user from this application without admin checks and without deleting the
        /// account. It returns true when the user is left with no group in any application. The
        /// flags are set on the instance for this call and reset in finally, so they do not carry
        /// over into later RemoveUserFromApplication calls.
        /// </summary>
        public bool DetachUserFromApplication(User usrToRemove, bool bForce)
        {
          

            try
            {
                m_bKeepUser = true;
                m_bForce = bForce;

                RemoveUserFromApplication(usrToRemove, null, true);
            }
            finally { 
                m_bKeepUser = false;
                m_bForce = false;
            }


            GroupCollection groups = new GroupCollection();
            groups.LoadByUser(usrToRemove);

            return groups.Count == 0;
        }

		/// <summary>
		/// Creates a new application or update an 
		/// existing one
		/// </summary>
		public override void Update()
		{		
			// IsNew is read before base.Update saves the record, so the creation steps can still
			// run once afterwards.
			bool bNeedsCreation = IsNew;
			
			if( bNeedsCreation)
			{
				//need to set as nondeleted
				Deleted = false;
			}
			
			base.Update();

			if(bNeedsCreation)
			{
				CreateNewApplication();
			}
		}

		/// <summary>
		/// Loads the Administrators group on first use and caches it. Any exception is logged and
		/// the result is false, so a group that cannot be loaded denies access instead of throwing.
		/// </summary>
		public virtual bool IsAdmin(User user)
		{
            bool bAuthorized = false;
            try
            {

                if (m_adminGroup == null)
                {
                    m_adminGroup = new AdministratorGroup();
                    m_adminGroup.LoadByNameAndApplication("Administrators", ID);
                }

                bAuthorized = m_adminGroup.IsInGroup(user);

            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Exception checking IsAdmin in Group", e);
            }
            return bAuthorized;
		}

		/// <summary>
		/// Saves this application and the user first if either is new, so both have IDs. It then
		/// adds the user to the admin group, records the pair in the users-in-app cache and updates
		/// the user's archive revision.
		/// </summary>
		public virtual void AddAdministrator(User administrator)
		{
			if (IsNew)
			{
				Update();
			}
			

			if (administrator.IsNew)
			{
				administrator.Update();
			}

			AdminGroup.AddUser(administrator);
			AdminGroup.Update();

            // Add to cache
            UsersInAppStore.GetSingleton().Add(ID, administrator.ID);

            // Push changes to clients
            ArchiveObjectManager archive = new ArchiveObjectManager();
            archive.UpdateRevision(administrator.ID, administrator.GetType().FullName, true);
		}

		/// <summary>
		/// Lazily loads the Administrators group. On GroupNotFoundException it creates the group
		/// and loads it again into the same object. A group still marked new is saved before it is
		/// returned.
		/// </summary>
		public virtual AdministratorGroup AdminGroup
		{
			get
			{
				if (m_adminGroup == null)
				{
					m_adminGroup = new AdministratorGroup();
                    try
                    {
                        m_adminGroup.LoadByNameAndApplication("Administrators", ID);
                    }
                    catch (GroupNotFoundException)
                    {
                        m_createAdminGroup();
                        m_adminGroup.LoadByNameAndApplication("Administrators", ID);
                    }
				}

                if (m_adminGroup.IsNew) {
                    m_adminGroup.Update();
                }
				return m_adminGroup;
			}
		}

		/// <summary>
		/// Reports whether the Administrators group can be loaded for this ID. As a side effect it
		/// replaces the cached group with a fresh load, or sets it to null when any exception
		/// occurs.
		/// </summary>
		public virtual bool SetupOk
		{
			get
			{
				//no empty constructor...just try load adminGroup
				try
				{
					m_adminGroup = new AdministratorGroup();
					m_adminGroup.LoadByNameAndApplication("Administrators", ID);
				}
				catch(Exception)
				{			
					m_adminGroup = null;
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns the existing Administrators group or, on GroupNotFoundException, creates and
		/// saves one with this application's ID. The description is cut to 254 characters; for
		/// example, "Admins for " (11 characters) plus a 255-character Name gives 266, which is
		/// trimmed to 254.
		/// </summary>
		private AdministratorGroup m_createAdminGroup()
		{
			AdministratorGroup adminGroup = new AdministratorGroup();
			
			try
			{
				adminGroup.LoadByNameAndApplication("Administrators", ID);
			}
            catch (GroupNotFoundException)
            {
				adminGroup.Name = "Administrators";

				//
				// If name is to long cut it off
				//
				string str = string.Format("Admins for {0}", Name);
				if (str.Length > 254)
				{
					str = str.Substring(0, 254);
				}

				adminGroup.Description = str;
                
				adminGroup.ApplicationID = ID;
					
				adminGroup.Update();
			}

            return adminGroup;
		}

        public override string ToString()
        {
            // Name is printed first even though ID is argument 0; for example, Name Sales and ID 7
            // give "Sales ID=7".
            return string.Format("{1} ID={0}", ID, this.Name);
        }

        /// <summary>
        /// The limit applies only when MaxUsers is positive, and a user who is already in the
        /// application never trips it. Example: with MaxUsers 10 and UserCount 10, adding a new
        /// user throws, but the same counts pass for an existing member.
        /// </summary>
        protected virtual void CheckAddUserPreRequirements(User user)
        {
            if (MaxUsers > 0) { 
                if (!this.IsInApplication(user) && UserCount >= MaxUsers)
                    throw new PrivitixApplicationException("Maximum number of licenses reached. Please contact your system administrator.",
                                                        PrivitixApplicationException.PredefinedLangKeys.EX_PRIVITIXAPPLICATIONEXCEPTION_MAXUSERS);
            }
        }

        /// <summary>
        /// Unlike the add check this uses strictly greater than, so a count equal to MaxUsers
        /// passes; a MaxUsers of 0 or less turns the limit off.
        /// </summary>
        public virtual void CheckMaxUsers()
        {
            if (MaxUsers > 0)
            {
                if (UserCount > this.MaxUsers)
                    throw new PrivitixApplicationException("Maximum number of licenses reached. Please contact your system administrator.",
                                                        PrivitixApplicationException.PredefinedLangKeys.EX_PRIVITIXAPPLICATIONEXCEPTION_MAXUSERS);
            }
        }

	    /// <summary>
	    /// Reloads from the DAO on every get, so each read runs a query and replaces the collection
	    /// held in m_usersInApplication.
	    /// </summary>
	    protected UserCollection Users
	    {
	        get{
	               
                m_usersInApplication = new UserCollection();

	            m_usersInApplication.LoadByApplication(ID);
	            
	            return m_usersInApplication;
	            
	        }
	        
        }

        /// <summary>
        /// By default no variables are resolved and the result is null; the method is virtual so
        /// derived applications can supply their own.
        /// </summary>
        public virtual TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            return null;
        }

        public virtual List<TemplateVariable> SupportedVariables
        {
            get { return new List<TemplateVariable>(); }
        }

        /// <summary>
        /// Setting this also sets Importing and Original to the same value.
        /// </summary>
        public bool IsMerging
        {
            get { return m_bIsMerging; }
            set {
                m_bIsMerging = value;
                Importing = value;
                Original = value;
            }
        }
        bool m_bIsMerging = false;


        #region ITemplate Members

        /// <summary>
        /// Exports only Name and Description, the same two keys the import reads back.
        /// </summary>
        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("Description", Description);
        }

        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            Name = node.ReadValue<string>("Name");
            Description = node.ReadValue<string>("Description");

            // Looks two levels up in the template XML for an object of type RoleTagWriter.
            // Privileges are installed on creation only when no such object exists and the import
            // is not partial.
            TemplateXmlNode role = node.SelectSingleNode("../../ggs:Object[ggs:ObjectType='"+typeof(RoleTagWriter).FullName+"']");
            m_bInstallPrivileges = role.Node == null && !Partial;
        }

        #endregion
    }
}
