/*
 * Sets up, upgrades and loads the site administration application and its role privileges.
 * SiteAdminApplicationDefinition saves privilege records under fixed Guids, gated by the version
 * being upgraded from. SiteAdminApplication then picks privileges by name and attaches them to the
 * _Administrator and _Master roles; for older data it also grants access per application tag. Each
 * migration step runs only when the old version is at or below its threshold. The application's
 * record id is looked up once by a database query, cached, and shared by Load and
 * CreateNewApplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using System.Data.Odbc;
using NLog;
using System.Web;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.SiteAdminApplication
{
    /// <summary>
    /// One application record of this type is used per database; its id comes from
    /// SiteAdminApplicationID, and Load either creates the record or loads it.
    /// </summary>
    public class SiteAdminApplication : Application, Privitix.Web.Application.IWebApplication
    {
        private const string APPNAME = "Site Administration application";
        private const string APPDESCRIPTION = "Site Administration application";
        /// <summary>
        /// Cached record id; 0 means not yet found, so the query runs again on the next access.
        /// </summary>
        int m_iSiteAdminDataBaseID = 0;

        public SiteAdminApplication()
        {
        }
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The base creation runs when no record exists, or when one exists but SetupOk is false;
        /// the admin user conversion runs in every case.
        /// </summary>
        protected override void CreateNewApplication()
        {
            m_nlog.Info("Site admin application exist = {0}", SiteAdminAppExist);
            if (false == SiteAdminAppExist)
            {
                base.CreateNewApplication();
            }
            else
            {
                bool bSetupOk = SetupOk;
                if (false == bSetupOk)
                {
                    base.CreateNewApplication();
                }
            }
            // Runs after either branch, so existing administrators are re-saved as gate users even
            // when no new record was created.
            m_ConvertAdminUser();
        }

        /// <summary>
        /// Runs the base upgrade first, then the version-gated steps in ascending order. Each gate
        /// uses &lt;=, so upgrading from exactly a threshold version repeats that step. Any
        /// exception outside the per-privilege loop is logged and rethrown.
        /// </summary>
        public override void Upgrade(ApplicationSetupContext context)
        {
            base.Upgrade(context);
            
            m_nlog.Info("Upgrade application {0} from {1} to {2}",this, context.OldVersion, context.NewVersion);
            Version OldVersion = context.OldVersion;
            try
            {
                // Adds the _UsePlugin privilege to every role (excluding user roles) that lacks
                // it.
                if (OldVersion <= new Version("4.0.0.84"))
                {
                    RoleManager rm = new RoleManager(this.ID, this.BOType);
                    Privilege plugpriv = rm.GetPrivilegeByName("_UsePlugin");
                    // A missing privilege only logs a warning; the loop below still runs with the
                    // returned object.
                    if (plugpriv.ID <= 0)
                        m_nlog.Warn("Could not find _UsePlugin privilege (not installed yet?)");
                    foreach (RoleTag rt in rm.GetRolesExcludingUsers())
                    {
                        if (!rt.Privileges.Contains(plugpriv))
                        {
                            // A writer is loaded by the role's ID so the added privilege can be
                            // saved with Update.
                            RoleTagWriter rtw = new RoleTagWriter();
                            rtw.LoadByID(rt.ID);
                            rtw.AddPrivilege(plugpriv);
                            rtw.Update();
                        }
                    }
                }
                // Clears mapped system variables on each device definition's mapper template,
                // saving only when ClearMappedSystemVariables returns true.
                if (OldVersion <= new Version("4.0.0.868"))
                {
                    WelmeRel.Online.Directory.DeviceDefinitionReader ddr = new WelmeRel.Online.Directory.DeviceDefinitionReader();
                    foreach (WelmeRel.Online.Directory.DeviceDefinition dd in ddr.LoadAll())
                    {
                        WelmeRel.Online.Directory.DeviceDefinitionMapperTemplate ddmt = dd.DeviceMessageMapperTemplate;
                        if (ddmt != null)
                            if (ddmt.ClearMappedSystemVariables())
                                ddmt.Update();
                    }
                }
                if (OldVersion <= new Version("4.0.0.894")) //create global mapper templates.
                {
                    WelmeRel.Online.Directory.DeviceDefinitionMapperTemplate.FixSharedDeviceMapperTemplates();
                }

                // Gives _Master every manageable privilege of this type; errors are caught per
                // privilege, so one failure is logged and the remaining privileges are still
                // processed.
                if (context.OldVersion <= new Version("4.0.0.1157"))//enabling existing privileges for master role 
                {
                    RoleTagWriter master = new RoleTagWriter();
                    master.LoadByName("_Master", this.ID);
                    foreach (Privilege p in new PrivilegeManager().GetManagablePrivileges(this.BOType))
                    {
                        try
                        {
							if (!master.Privileges.Contains(p))
								master.AddPrivilege(p);
						
							// For instance-level privileges, _Master also gets access to every
							// object the privilege's reader returns for this application.
							if (p.SupportInstanceLevelAccess)
							{
								IBORepresentationReader bor = p.GetBORepresentationReader();
								if (bor != null)
								{
									List<IBORepresentation> objects = new List<IBORepresentation>(bor.GetByApplication(this.ID));
									objects.ForEach((IBORepresentation r) => master.SetObjectAccess(p, r, true));
								}
							}
							
                            // Saved once per privilege, inside the try, so a failing privilege
                            // does not block saving the others.
                            master.Update();
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException(e.GetType().FullName, e);
                            m_nlog.Error("Error while enabling privilege {0} for _Master. Message: {1}", p.Name, e.Message);
                        }
                    }
                }
				if (context.OldVersion > new Version("0.0.0.0") && context.OldVersion <= new Version("4.0.0.3725"))
				{					
					RoleTagWriter admin = new RoleTagWriter();
			        admin.LoadByName("_Administrator", this.ID);
			        admin.UpdateTemplate();
				}
		
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().FullName, e);
                m_nlog.Error("Error while setup SiteAdmin application instance. Message: {0}", e.Message);
                // Rethrowing with a bare throw keeps the original stack trace for the caller.
                throw;
            }
		}
		
        /// <summary>
        /// Loads each user of AdminGroup again as a gate user with the same ID and saves it,
        /// without changing any field here.
        /// </summary>
        private void m_ConvertAdminUser()
        {
			UserCollection users = new UserCollection();
			users.LoadByGroup(AdminGroup);
			foreach (User admin in users)
			{
				var gateUser = new Online.GateUser();
				gateUser.LoadByID(admin.ID);
				gateUser.Update();
			}
        }
        
        /// <summary>
        /// Builds the _Administrator and _Master roles from the name list, and for old versions
        /// migrates administrators and application-tag access.
        /// </summary>
        public override void InstallPrivileges(ApplicationSetupContext context)
        {
            // Only privileges whose names appear here are added to either role; the list is
            // matched twice below.
            string[] adminPrivileges = {
            "_EditSmsProxy",
            "_ReadSmsProxy",
            "_EditMaps",
            "_ReadMaps",
            "_ReadSiteSetting",
            "_EditSiteSetting",
            "_ReadApplicationSetting",
            "_EditApplicationSetting",
            "_ReadUserSettingAll",
            "_EditUserSettingAll",
            "_SetSiteTimeZone",
            "_ExecuteCommandAll",
            "_ExecuteSpecialCommandAll",
            "_Terminal",
            "_ResetCommandQueue",
            "_SiteAdminUILogin",
            "_CreateApplication",
            "_EditApplication",
            "_DeleteApplication",
            "_UseImpersonatedLogin",
            "_ReadApplication",
           };
           
            PrivilegeManager pm = new PrivilegeManager();
            // Copied into a List so Find and FindAll can be used later.
            List<Privilege> privileges = new List<Privilege>(pm.GetPrivileges());
            
            RoleTagWriter admin = new Privitix.Directory.Security.RoleTagWriter();
            // The role is loaded by name and then its name, description and application are set,
            // so a role that was not found gets these values before Update.
            admin.LoadByName("_Administrator", this.ID);
            admin.Name = "_Administrator";
            admin.Description = "Privileges for administrators in SiteAdmin";
            admin.ApplicationID = this.ID;
            
            // Add generic privileges
            foreach (Privilege p in privileges)
            {
                // Exact, case-sensitive name comparison.
                if (Array.Exists(adminPrivileges, name => name == p.Name))
                {
                    admin.AddPrivilege(p);
                }
            }
            // End of generic privileges
            
            // Handle converting the webserver administrator back into admins...
            if (context.OldVersion <= new Version("3.0.0.2809"))
            {
				// After converting admins, each gate user in this application's "Administrators"
				// group is added to _Administrator; the Contains check keeps IDs from being added
				// twice.
				m_ConvertAdminUser();
                WelmeRel.Online.Directory.GateUserReader gur = new WelmeRel.Online.Directory.GateUserReader();
				foreach (WelmeRel.Online.Directory.GateUserBag gub in gur.GetUsersByApplicationAndGroup(this.ID, "Administrators", true))
				{
                    if (!admin.UserIDs.Contains(gub.Id))
                        admin.UserIDs.Add(gub.Id);
				}
            }
            // End of handle converting the webserver administrator back into admins...
            
            RoleTagWriter master = new RoleTagWriter();
            // _Master is set up the same way, but hidden and of kind Master.
            master.LoadByName("_Master", this.ID);
            master.Name = "_Master";
            master.Description = "Can only exclude access, never allow.";
            master.ApplicationID = this.ID;
            master.Kind = RoleTagKind.Master;
			master.Hidden = true;
			// m_AddApplicationTagPrivilegeToRole reads this flag to decide whether Normal
			// application tags are granted.
			master.AutoAllowNewItems = true;
			
            foreach (Privilege p in privileges)
            {
                if (Array.Exists(adminPrivileges, name => name == p.Name))
                {
					// For old versions, a privilege whose reader is ApplicationTagReader is
					// removed first and then added again by the AddPrivilege call below; reader
					// lookup failures are ignored and the privilege is just added.
					if (context.OldVersion <= new Version("4.0.0.2228"))
					{
						try
						{
							if (p.GetBORepresentationReader().GetType() == typeof(Privitix.Directory.ApplicationTagReader))
							{
								master.RemovePrivilege(p);
							}
						}
						catch
						{
							//Could not get BOR, ignore error...;
						}
					}
                    master.AddPrivilege(p);
                }
            }
            // Both roles are saved before the tag block below, which reloads roles by ID and would
            // otherwise start from the data stored before these changes.
            master.Update();
            
            admin.Update();
            // Grants application-tag access for upgrades from 4.0.0.2228 or earlier.
            if (context.OldVersion <= new Version("4.0.0.2228"))
            {
				//Add Every instance of application tags to each privilege and the administrator role;
				ApplicationTagReader atr = new ApplicationTagReader();

				//Create core applicationtags
				bool bSpecialTagsExist = false;
				// The loop only tests whether any special tag exists and stops at the first one.
				foreach (ApplicationTag at in atr.GetSpecialAppTagsByApplication(this.ID))
				{
					bSpecialTagsExist = true;
				    break;
				}
				if (false == bSpecialTagsExist)
				{
					// With no special tags present, the two core tags are created before the tag
					// list is read, so they are included in it.
					ApplicationTagManager atm = new ApplicationTagManager();
					atm.CreateApplicationTag(this.ID, "_AllVehicleTracker", ApplicationTagKind.AllVehicleTracker);
					atm.CreateApplicationTag(this.ID, "_SiteAdmin", ApplicationTagKind.SiteAdmin);
				}
			  
				// Materialised once because the list is enumerated again for every role and
				// privilege.
				IEnumerable<IBORepresentation> tags = new List<IBORepresentation>(atr.GetByApplication(this.ID));
				// Strictly less than, unlike the <= gates used elsewhere.
				bool bSchemaBefore1157 = (context.OldVersion < new Version("4.0.0.1157"));
		        RoleManager rm = new RoleManager(this.ID, this.GetType().FullName);
				// Selects privileges whose reader is ApplicationTagReader; a reader lookup that
				// throws counts as not matching.
				foreach (Privilege p in privileges.FindAll(x => {try{return x.GetBORepresentationReader().GetType() == typeof(ApplicationTagReader);}catch{return false;}}))
                {
					Privilege roleCheckPrivilege;
					// Chooses which privilege identifies the roles to update. For example, when
					// upgrading from 4.0.0.2000, _EditApplication selects roles already holding
					// _EditApplication, while _ReadApplication selects roles holding
					// _SiteAdminUILogin; from below 4.0.0.1157 every privilege uses
					// _SiteAdminUILogin.
					if (p.Name == "_ReadApplication" || bSchemaBefore1157)
						roleCheckPrivilege = privileges.Find(x => x.Name == "_SiteAdminUILogin");
					else
						roleCheckPrivilege = p;
					
					// The master role always receives the privilege, before the roles found by the
					// check privilege.
					m_AddApplicationTagPrivilegeToRole(tags, p, rm.GetMasterRole());
					foreach (RoleTag role in rm.GetRolesWithPrivilege(roleCheckPrivilege))
                    {
						m_AddApplicationTagPrivilegeToRole(tags, p, role);
                    }
                }
			}
        }
        
		/// <summary>
		/// Reloads the role by ID, removes and re-adds p, grants per-tag access, saves, and returns
		/// p unchanged; the callers shown ignore the return value.
		/// </summary>
		private static Privilege m_AddApplicationTagPrivilegeToRole(IEnumerable<IBORepresentation> existingTags, Privilege p, RoleTag rt)
		{
			RoleTagWriter rtw = new RoleTagWriter();
			rtw.LoadByID(rt.ID);
			rtw.RemovePrivilege(p);
			rtw.AddPrivilege(p);
			// Each element is cast to ApplicationTag. Because && binds tighter than ||, Normal
			// tags are granted only when the role auto-allows new items, AllVehicleTracker tags go
			// to every role, and SiteAdmin tags only to _Administrator or _Master.
			foreach (ApplicationTag tag in existingTags)
			{
				//All new applications will be added for roles that auto allow new items;
				if ((rtw.AutoAllowNewItems && tag.ApplicationTagKind == ApplicationTagKind.Normal) ||
					(tag.ApplicationTagKind == ApplicationTagKind.AllVehicleTracker) ||
					(tag.ApplicationTagKind == ApplicationTagKind.SiteAdmin) && (rtw.Name == "_Administrator" || rtw.Name == "_Master")) //Also user...;
					rtw.SetObjectAccess(p, tag, true);
			}
			rtw.Update();
			return p;
		}

        /// <summary>
        /// After the base handling, the user's ID is added to _Administrator and saved.
        /// </summary>
        public override void AddAdministrator(User administrator)
        {
            base.AddAdministrator(administrator);

            RoleTagWriter admin = new RoleTagWriter();
            admin.LoadByName("_Administrator", this.ID);

            admin.UserIDs.Add(administrator.ID);
            admin.Update();
        }
        /// <summary>
        /// Creates the application record under the fixed name and description when none exists,
        /// otherwise loads the existing record by its cached ID.
        /// </summary>
        public void Load()
        {
            if (false == SiteAdminAppExist)
            {
                try
                {
                    this.Name = APPNAME;
                    this.Description = APPDESCRIPTION;
                    this.Update();
                }
                catch (OdbcException e)
                {
                    // An ODBC failure while creating the record is reported as a missing database
                    // prerequisite, with the original exception kept as the inner exception.
                    throw new ApplicationPrerequirementsFaildException("Site admin application need database modules min version 1.0.0.20",e); 
                }
            }
            else
            {
                
                this.LoadByID(SiteAdminApplicationID);
            }
        }


        /// <summary>
        /// True only after the query has found a positive id.
        /// </summary>
        bool SiteAdminAppExist
        {
            get { return SiteAdminApplicationID > 0; }
        }

        int SiteAdminApplicationID
        {
            get
            {
                if (m_iSiteAdminDataBaseID == 0)
                {
                  // MIN chooses the lowest id when several records have this type; with none it
                  // yields NULL, so the cache stays 0.
                  object result=  this.DaoBaseObject.ExecuteScalar("SELECT MIN(application_id) FROM applications WHERE bo_type = '" + typeof(SiteAdminApplication).FullName + "'");
                  if ( (result!=null) && (false==result is DBNull))
                    {
                        m_iSiteAdminDataBaseID = Convert.ToInt32(result);
                    }

                }
                return m_iSiteAdminDataBaseID;
            }
        }

        #region IWebApplication Members



        /// <summary>
        /// Main and Mobile both resolve to the same "SiteAdmin" path.
        /// </summary>
        public string GetApplicationPath(Privitix.Web.Application.WebApplicationType type)
        {
            // Only Main and Mobile map to a path. Any other type returns null.
            string retVal=null;
            if (type == Privitix.Web.Application.WebApplicationType.Main)
                retVal = "SiteAdmin";
            else if (type == Privitix.Web.Application.WebApplicationType.Mobile)
                retVal = "SiteAdmin";
            
            return retVal;
        }

        #endregion


    }
    /// <summary>
    /// Supplies the name, description and application type, and saves this application's privilege
    /// records during setup.
    /// </summary>
    [Privitix.Reflection.Loadable(Installable = true)]
    public class SiteAdminApplicationDefinition : ApplicationDefinition
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        public override string Name
        {
            get { return "SiteAdmin"; }
        }
        public override string Description
        {
            get
            {
                return "Site administration";
            }
        }
        public override Type ApplicationType
        {
            get
            {
                return typeof(SiteAdminApplication);
            }
        }
        /// <summary>
        /// Each privilege always keeps the same Guid, so the 4.0.0.2197 block saves
        /// _EditApplication, _DeleteApplication and _UseImpersonatedLogin again under their
        /// 4.0.0.1157 Guids, this time with ApplicationTagReader as the reader type. Errors are
        /// logged and rethrown.
        /// </summary>
        protected override void SetupPrivileges(Version oldVersion, Version newVersion)
        {
            try
            {
                PrivilegeManager pm = new PrivilegeManager();
                if (oldVersion <= new Version("3.0.0.2669"))
                {
                    // Sixteen Core privileges are saved with no description and the boolean
                    // argument set to false.
                    pm.Save(new Privilege("_EditSmsProxy", null, "Core", false), this.ApplicationType.FullName, new Guid("{499BFC88-74FD-4513-B93F-BEF5FA7428D2}"));
                    pm.Save(new Privilege("_ReadSmsProxy", null, "Core", false), this.ApplicationType.FullName, new Guid("{C27538B8-A091-46ca-A55F-DF0718FB544B}"));
                    pm.Save(new Privilege("_EditMaps", null, "Core", false), this.ApplicationType.FullName, new Guid("{BCF53D6C-09AE-4a66-87BA-41970D5A2B42}"));
                    pm.Save(new Privilege("_ReadMaps", null, "Core", false), this.ApplicationType.FullName, new Guid("{6EAAFB7A-8835-457f-A470-6D48EBF5A22F}"));
                    pm.Save(new Privilege("_ReadSiteSetting", null, "Core", false), this.ApplicationType.FullName, new Guid("{8EA8CCC5-1A73-4b26-A826-C99DD90CED88}"));
                    pm.Save(new Privilege("_EditSiteSetting", null, "Core", false), this.ApplicationType.FullName, new Guid("{9B994D5E-0CDA-4e23-B589-916B2AB63B25}"));
                    pm.Save(new Privilege("_ReadApplicationSetting", null, "Core", false), this.ApplicationType.FullName, new Guid("{240C4FB3-E309-48c7-B838-844B3F1161F7}"));
                    pm.Save(new Privilege("_EditApplicationSetting", null, "Core", false), this.ApplicationType.FullName, new Guid("{AB25C224-2294-4c50-937C-D7F4AE20BAEB}"));
                    pm.Save(new Privilege("_ReadUserSettingAll", null, "Core", false), this.ApplicationType.FullName, new Guid("{6AA82823-99CC-40a5-8A06-A8ADA65B3D58}"));
                    pm.Save(new Privilege("_EditUserSettingAll", null, "Core", false), this.ApplicationType.FullName, new Guid("{A87AF281-B3C3-4cd8-BC21-44A9DDA5D630}"));
                    pm.Save(new Privilege("_SetSiteTimeZone", null, "Core", false), this.ApplicationType.FullName, new Guid("{6F9556AA-EFB6-4790-AF80-FC6B7E1D0431}"));
                    pm.Save(new Privilege("_ExecuteCommandAll", null, "Core", false), this.ApplicationType.FullName, new Guid("{44079173-1F23-48ea-942E-B40E94CCCB0F}"));
                    pm.Save(new Privilege("_ExecuteSpecialCommandAll", null, "Core", false), this.ApplicationType.FullName, new Guid("{2C7130E9-90E8-4edf-A229-F61D5A17F204}"));
                    pm.Save(new Privilege("_Terminal", null, "Core", false), this.ApplicationType.FullName, new Guid("{A2CB1B3F-DE0F-4482-BBF5-7C7744AE9B3B}"));
                    pm.Save(new Privilege("_ResetCommandQueue", null, "Core", false), this.ApplicationType.FullName, new Guid("{B19A5203-8D27-4ed3-9442-9DFEC1772804}"));
                    pm.Save(new Privilege("_SiteAdminUILogin", null, "Core", false), this.ApplicationType.FullName, new Guid("{42DA924B-88BE-4dd1-A824-343E16E7D7A7}"));
                }

                if (oldVersion <= new Version("4.0.0.822"))
                {
                    //Create plugin privilege
                    String[] admandop = { "_Administrator", "_Operator" };
                    // _UsePlugin names _Administrator and _Operator, and its reader type is
                    // ScriptPluginReader.
                    pm.Save(new Privilege("_UsePlugin", "Plugins", "Plugins", false, admandop, typeof(Privitix.Web.Script.Plugin.ScriptPluginReader), PrivilegeKind.Allow), this.ApplicationType.FullName, new Guid("{CEFFA85D-0F2B-42b4-97B6-12861B0684F9}"));
                    pm.Save(new Privilege("_UseSingleLogin", "Allow only one active session per user", "Login", true, new String[] { "_Administrator" }), this.ApplicationType.FullName, new Guid("{303CA934-D0BD-4C47-B05C-6161BA6ECB5A}"));
                }
				// These four privileges name only _Administrator and have no reader type in this
				// step.
				if (oldVersion <= new Version("4.0.0.1157"))
				{
					//Create applications tags privileges...
					Privilege applicationManagement = new Privilege("_CreateApplication", "Allow creating applications", "Application", true, new string[] { "_Administrator" }); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{BA4827E0-97DA-4272-A7C2-ED645E14DB58}"));
					applicationManagement = new Privilege("_EditApplication", "Allow editing applications", "Application", true, new string[] { "_Administrator" }); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{7B050507-F463-4BE4-BFCF-F9FDB72101FD}"));
					applicationManagement = new Privilege("_DeleteApplication", "Allow deleting applications", "Application", true, new string[] { "_Administrator" }); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{C0E3CAC8-2A2C-41C0-8C4D-583BC2B04DBE}"));
					applicationManagement = new Privilege("_UseImpersonatedLogin", "Allow use of impersonated login", "Application", true, new string[] { "_Administrator" }); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{F4D1C293-6548-4D2A-8C75-D46F44CEFBBA}"));
				}
				//Create set privileges with BOR ApplicationTagReader
				if (oldVersion <= new Version("4.0.0.2197"))
				{
					Privilege applicationManagement = new Privilege("_EditApplication", "Allow editing applications", "Application", true, new string[] { "_Administrator" }, typeof(ApplicationTagReader), PrivilegeKind.Allow); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{7B050507-F463-4BE4-BFCF-F9FDB72101FD}"));
					applicationManagement = new Privilege("_DeleteApplication", "Allow deleting applications", "Application", true, new string[] { "_Administrator" }, typeof(ApplicationTagReader), PrivilegeKind.Allow); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{C0E3CAC8-2A2C-41C0-8C4D-583BC2B04DBE}"));
					applicationManagement = new Privilege("_UseImpersonatedLogin", "Allow use of impersonated login", "Application", true, new string[] { "_Administrator" }, typeof(ApplicationTagReader), PrivilegeKind.Allow); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{F4D1C293-6548-4D2A-8C75-D46F44CEFBBA}"));
					// _ReadApplication is saved only in this step.
					applicationManagement = new Privilege("_ReadApplication", "Show application in application list", "Application", true, new string[] { "_Administrator" }, typeof(ApplicationTagReader), PrivilegeKind.Allow); ;
					applicationManagement = pm.Save(applicationManagement, this.ApplicationType.FullName, new Guid("{F4BEA15C-C0EA-4556-A3A6-D2A68EFEAAA9}"));
				}
				
            }
            catch (Exception e)
            {
                // The full exception is logged before the message line, then rethrown unchanged.
                m_nlog.ErrorException(e.GetType().FullName, e);
                m_nlog.Error("Error while installing privileges. Message: {0}", e.Message);
                throw;
            }
        }
    }
}
