/*
 * Installs and upgrades link data through the loadable interface; Load does nothing. Install and
 * Upgrade both pass a from/to version pair to ExecuteUpgrade. ExecuteUpgrade runs each migration
 * block whose threshold the old version has not passed, all inside one AutoTransaction that is
 * committed after the last block. The blocks create per-application link namespaces, two Boolean
 * message fields and linkable types, then rewrite link script template GUIDs.
 */
namespace WelmeRel.Online.Link
{
	using System;
	using System.Collections.Generic;
	using NLog;

	using Privitix.Reflection;
	using Privitix.DAO;
	using Privitix.Directory.DAO;
	using Privitix.Directory;
using Privitix.Message;
using Privitix.Link;
	
	/// <summary>
	/// LinkLoadable installs the link-related data, such as link namespaces, message fields and link types.
	/// </summary>
	[LoadableAttribute(Installable = true, Description = "Adds link-related data")]
	public class LinkLoadable : ILoadable
	{
		static Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public void Load(LoadableType loadableType)
		{ }

		public void Install(LoadableType loadableType)
		{
			ExecuteUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
		}

		public void Upgrade(LoadableType loadableType)
		{
			ExecuteUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
		}

		public List<Type> Dependencies
		{
			// A new empty list is returned on each call, so no other loadable is declared as a
			// prerequisite.
			get { return new List<Type>(); }
		}

		/// <summary>
		/// Only oldVersion selects blocks. For example, upgrading from 4.0.0.3000 skips the first
		/// block because 3000 &gt; 2570, but it still runs the GUID rewrite because 3000 &lt;=
		/// 3639.
		/// </summary>
		protected void ExecuteUpgrade(Version oldVersion, Version newVersion)
		{
            // Commit is reached only if every selected step returns without throwing.
            using (AutoTransaction autoTransaction = new AutoTransaction())
            {
                if (oldVersion <= new Version("4.0.0.2570"))
                {
                    InstallDefaultNamespaces();
                    InstallMsgFields();
                    InstallLinkTypes();
                }

				if (oldVersion <= new Version("4.0.0.3639"))
				{
					// Base GUIDs on (applicationID, templateName) instead of templateIDs
					BaseLinkScriptTemplateGuidsOnNames();
				}

                autoTransaction.Commit();
            }
        }

		/// <summary>
		/// Updates the template GUID of every link script, based on its application and the template class name.
		/// </summary>
		static void BaseLinkScriptTemplateGuidsOnNames()
		{
			// Combines the applications from GetAll(0, -1) with the templates of the
			// VehicleTracker application type, so template applications get their link scripts
			// rewritten too.
			ApplicationReader applicationReader = new ApplicationReader();
			List<ApplicationBag> applications = new List<ApplicationBag>(applicationReader.GetAll(0, -1));
			applications.AddRange(applicationReader.GetTemplates("WelmeRel.VehicleTracker.VehicleTrackerApplication"));

			foreach (ApplicationBag app in applications)
			{
				Link.Scripting.LinkScriptReader linkScriptReader = new Link.Scripting.LinkScriptReader();
				
				// Each script is reloaded by ID through a writer, so UpdateGuid receives the
				// writer's ID, ApplicationID and current Guid.
				foreach (Link.Scripting.LinkScriptBag linkScriptBag in linkScriptReader.GetByApplication(app.ID, false))
				{
					Link.Scripting.LinkScriptWriter linkScriptWriter = new Link.Scripting.LinkScriptWriter();
					linkScriptWriter.LoadByID(linkScriptBag.ID);

					Templating.TemplateManager tm = new Templating.TemplateManager();
					// The writer type's full name and the application type name are passed
					// alongside the IDs, so the new GUID follows application and names rather than
					// the template ID.
					tm.UpdateGuid(linkScriptWriter.ID, typeof(Link.Scripting.LinkScriptWriter).FullName, linkScriptWriter.ApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication", linkScriptWriter.Guid);
				}
			}
		}

        private void InstallLinkTypes()
        {
            LinkableTypeManager.Register(new GateUser());
            LinkableTypeManager.Register(new LinkItem());

            // Reload runs once, after both types are registered.
            LinkableTypeManager.Reload();
        }

		/// <summary>
		/// Installs the default message fields that are to be used by the built-in link classes
		/// </summary>
		protected void InstallMsgFields()
		{
			// Both fields go into the default namespace as Boolean with unit "none", and reuse the
			// field name in the later string arguments; the two blocks differ only in that name.
			MessageField msgField = new MessageField(0, MessageNamespace.GetDefaultNamespace().ID, "RFID_Attached", "", typeof(Boolean), "none", "RFID_Attached", null, "RFID_Attached");
			MessageFieldWriter msgFieldW = new MessageFieldWriter();
			msgFieldW.Add(msgField);
			msgFieldW.Update();

			// A new writer is built for the second field instead of reusing the first.
			msgField = new MessageField(0, MessageNamespace.GetDefaultNamespace().ID, "RFID_Detached", "", typeof(Boolean), "none", "RFID_Detached", null, "RFID_Detached");
			msgFieldW = new MessageFieldWriter();
			msgFieldW.Add(msgField);
			msgFieldW.Update();
		}

		public void InstallDefaultNamespaces ()
		{
			// Each application of the VehicleTracker type gets four auto-logout namespaces:
			// _Driver, _Passenger, _Cargo and _Test.
			foreach (ApplicationBag applicationBag in new ApplicationReader().GetByBOType("WelmeRel.VehicleTracker.VehicleTrackerApplication"))
			{
				WelmeRel.Online.Link.LinkNamespaceWriter linkNameSpaceW;
				
				// Every namespace uses its own writer and its own Update call.
				linkNameSpaceW = new WelmeRel.Online.Link.LinkNamespaceWriter();
				linkNameSpaceW.Name = "_Driver";
				linkNameSpaceW.AutoLogout = true;
				linkNameSpaceW.ApplicationID = applicationBag.ID;
				linkNameSpaceW.Update();
				
				linkNameSpaceW = new WelmeRel.Online.Link.LinkNamespaceWriter();
				linkNameSpaceW.Name = "_Passenger";
				linkNameSpaceW.AutoLogout = true;
				linkNameSpaceW.ApplicationID = applicationBag.ID;
				linkNameSpaceW.Update();

				linkNameSpaceW = new WelmeRel.Online.Link.LinkNamespaceWriter();
				linkNameSpaceW.Name = "_Cargo";
				linkNameSpaceW.AutoLogout = true;
				linkNameSpaceW.ApplicationID = applicationBag.ID;
				linkNameSpaceW.Update();

				linkNameSpaceW = new WelmeRel.Online.Link.LinkNamespaceWriter();
				linkNameSpaceW.Name = "_Test";
				linkNameSpaceW.AutoLogout = true;
				linkNameSpaceW.ApplicationID = applicationBag.ID;
				linkNameSpaceW.Update();
				
				// The cache is cleared inside the loop, once per application, after that
				// application's four writes.
				WelmeRel.Online.Link.LinkNamespaceCache.GetCache().Clear();
			}
		}
	}
}
