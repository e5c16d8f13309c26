using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.ObjectEvent;
using Privitix.Directory.Security;
using Privitix.Scripting;
using Jayrock.Json;
using Privitix.Web.Script;
using Privitix.Web.Script.Plugin;
using Privitix.Nmea;
using Privitix.Serialization;

using WelmeRel.Online.Directory;
using WelmeRel.CustomFields;
using WelmeRel.Online.Scripting;
using WelmeRel.Online;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Command;

namespace WelmeRel.PointsOfInterest.Install
{
	[Loadable(Installable = true)]
	public class UpgradePointsOfInterest : ILoadable
	{
		public void Install(LoadableType loadableType)
		{
			m_DoUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
		}
		public void Upgrade(LoadableType loadableType)
		{
			m_DoUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
		}

        /// <summary>
        /// Keeps the started-event delegate so m_ApplicationStarted can detach that same instance;
        /// each m_DoUpgrade call replaces it.
        /// </summary>
        EventHandler m_evtApplicationStarted = null;
		private void m_DoUpgrade(Version oldVersion, Version newVersion)
		{
			// The closure captures both versions because the started event only delivers sender
			// and arguments.
			m_evtApplicationStarted = delegate(object sender, EventArgs arg) { m_ApplicationStarted(sender, oldVersion, newVersion); };
			((GateApplication)NmeaServiceApplication.GetNmeaServiceApplicationSingleton()).ApplicationStarted += m_evtApplicationStarted; 
            
			// Assign all categories to the correct application
			if (oldVersion == new Version("0.0.0.0"))
			{
				// A category with ApplicationID 0 goes to the one application that uses it,
				// otherwise to the site admin application. For example, a category used only by 7
				// goes to 7, and one used by 7 and 9 gets the site admin ID, which may be 0.
				int iSiteAdminID = m_GetSiteAdminID();
				LocationCategoryReader reader1 = new LocationCategoryReader();
				LocationCategoryReader reader2 = new LocationCategoryReader();
				foreach (LocationCategoryBag category in reader1.GetCategories())
				{
					if (category.ApplicationID == 0)
					{
						int[] arrAppIDs = reader2.GetApplicationIDsByCategory(category.ID);
						int iAppID = (arrAppIDs.Length == 1) ? arrAppIDs[0] : iSiteAdminID;
						// Update the category
						LocationCategoryWriter writer = new LocationCategoryWriter();
						writer.LoadByID(category.ID);
						writer.ApplicationID = iAppID;
						writer.Update();
					}
				}
			}
			
			if (oldVersion > new Version("0.0.0.0") && oldVersion <= new Version("4.0.0.3425"))
			{
				ScriptPluginBag bag = (new ScriptPluginReader()).LoadByName("PointsOfInterest");
				if (bag != null && bag.ID > 0)
				{
					PrivilegeManager privMgr = new PrivilegeManager();
					// Only applications granted _UsePlugin on the PointsOfInterest plugin record
					// are considered; if that record is missing, nothing is subscribed.
					List<int> listAppIDsUsePlugin = new List<int>(privMgr.GetApplicationsByAccessRestrictedPrivilegeObject("_UsePlugin", bag.ID));
					foreach (int iAppID in listAppIDsUsePlugin)
					{
						List<RoleTag> listRoles = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(iAppID));
						foreach (RoleTag role in listRoles)
						{
							// Holding any one of the three location privileges is enough for the
							// role to be subscribed to Update on LocationCategoryWriter for that
							// application.
							if (role.Privileges.Contains(new Privilege("_EditLocation")) ||
							    role.Privileges.Contains(new Privilege("_EditLocationCategory")) ||
							    role.Privileges.Contains(new Privilege("_ReadLocationCategory")))
							{
								// Subscribe for changes of category bag
								ObjectEventManager oev = new ObjectEventManager();
								oev.Subscribe(0, 
								              typeof(LocationCategoryWriter), 
								              role.ID, 
								              role.RepresentingBOType,
								              "Update",
								              iAppID);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// For upgrades from versions up to 4.0.0.4091, sends the POI upgrade command with both
        /// version strings, connected as the system user.
        /// </summary>
        private void m_ApplicationStarted(object sender, Version oldVersion, Version newVersion)
        {
            try
            {
                if (oldVersion > new Version("0.0.0.0") && oldVersion <= new Version("4.0.0.4091"))
                {                    
                    // Change POIs associated with the default categories.
                    SystemUser user = new SystemUser();
                    // The using block restores the previous user even if connecting or sending the
                    // command throws.
                    using (AuthenticationManager.SwitchUser(user))
                    {                        
                        WelmeRelClientDirect client = new WelmeRelClientDirect();
                        client.Connect(user);
                        client.CmdToServer(new WelmeRel.PointsOfInterest.Command.UpgradePOICmdBuilder(oldVersion.ToString(), newVersion.ToString()));
                        client.Disconnect();
                    }
                }
            }
            finally
            {
                // Detaching in finally removes the handler even when the command fails, so a later
                // raise of the event does not repeat the work.
                if (m_evtApplicationStarted != null)
                {
                    ((GateApplication)NmeaServiceApplication.GetNmeaServiceApplicationSingleton()).ApplicationStarted -= m_evtApplicationStarted;
                }                
                
            }			
        }
        
		/// <summary>
		/// Returns the ID of the first application whose BOType names the site admin application,
		/// or 0 when none matches.
		/// </summary>
		private int m_GetSiteAdminID()
		{
			int iAppID = 0;
			ApplicationReader reader = new ApplicationReader();
			foreach (ApplicationBag appBag in reader.GetAll(0, -1))
			{
				if (appBag.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication")
				{
					iAppID = appBag.ID;
					break;
				}
			}
			return iAppID;
		}
		

		#region ILoadable Members

		/// <summary>
		/// Loading does nothing and no dependencies are declared; all work happens in Install and
		/// Upgrade.
		/// </summary>
		public void Load(LoadableType loadableType)
		{}

		public List<Type> Dependencies
		{
			get { return new List<Type>(); }
		}

		#endregion
	}
}
