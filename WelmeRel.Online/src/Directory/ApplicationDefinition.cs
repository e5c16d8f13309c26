using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Serialization;
using WelmeRel.Online.Directory.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.Directory
{
	#region ApplicationDefinition

	/// <summary>
	/// <para>Used by the TypeLoadSystem to install Applications found in assemblies</para>
	/// </summary>
	/// <remarks>
	/// <para>Super simplified class, use the TypeLoadSystem instead.</para>
	/// </remarks>
	[Serialize]
	[BaseType( Description = "Defines capabilities of a application type" )]
	public abstract class ApplicationDefinition : ILoadable, ILoadableExtras
	{
		/// <summary>
		/// m_oSync is not referenced by any member shown here.
		/// </summary>
		private Object m_oSync = new object();
		
		/// <summary>
		/// Zero until Load or Install copies LoadableType.ID into it.
		/// </summary>
		int m_iTypeId;
		Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The name of the application as displayed in tha WelmeRel Server Administration
		/// </summary>
		[Serialize]
		public abstract String Name { get; }

		/// <summary>
		/// Gets the description of the application.
		/// </summary>
		[Serialize]
		public abstract String Description { get; }

		/// <summary>
		/// The application type implemented from TApplication which is persisted.
		/// </summary>
		public abstract Type ApplicationType { get; }

		/// <summary>
		/// <para>Defines any of your own privileges actions.</para>
		/// </summary>
		/// <param name="oldVersion">Version installed before, current version if installing</param>
		/// <param name="newVersion">New version if upgrading, current version if installing</param>
		protected abstract void SetupPrivileges( Version oldVersion, Version newVersion );

		/// <summary>
		/// The id of the loaded application definition
		/// </summary>
		internal int TypeId
		{
			get { return this.m_iTypeId; }
		}

		/// <summary>
		/// Checks if this application definition is for the specified application type.
		/// </summary>
		/// <param name="strTypeName">Full name of the application type</param>
		/// <returns>True if the application type uses this application definition (this=appType) false otherwise</returns>
		public bool AppliesTo( String strTypeName )
		{
			return this.ApplicationType.FullName == strTypeName;
		}

		/// <summary>
		/// Checks if this application definition is for the specified application type.
		/// </summary>
		/// <param name="appType">Application type</param>
		/// <returns>True if the application type uses this application definition (this=appType) false otherwise</returns>
		public bool AppliesTo( Type appType )
		{
			return this.AppliesTo( appType.FullName );
		}

		/// <summary>
		/// Loads the application definition with the type information for this instance.
		/// </summary>
		/// <param name="args">Type information</param>
		public void Load( LoadableType args )
		{
			this.m_iTypeId = args.ID;
		}

		/// <summary>
		/// Saves the application definition to it's storage, when run for the first time.
		/// </summary>
		/// <param name="typeInfo">Assemble and file related data</param>
		/// <exception cref="Exception">Error occurred, installation aborted (automatically handled inside installation transaction)</exception>
		public virtual void Install( LoadableType typeInfo )
		{
			// call this to save the application definition of type GateApplicationDefinition into the database
			// so it will be visible in the installed template list in the management pages.

			this.m_iTypeId = typeInfo.ID;

			// The writer loads the stored definitions before adding this one. The definition is
			// saved before privileges and applications are set up, so a later failure here leaves
			// that rollback to the surrounding installation transaction.
			ApplicationDefinitionWriter writer = new ApplicationDefinitionWriter();
			writer.Load();
			writer.Add( this );
			writer.Update();
			
			// Set up application privileges (empty if there are no privileges)
			this.m_SetupPrivileges( typeInfo );

			// Set up the actual applications
			this.m_UpgradeApplications( typeInfo );
		}

		/// <summary>
		/// Called when the application is loaded the first time after an upgrade.
		/// </summary>
		/// <param name="typeInfo">Loadable type information, with NEW and OLD version of the plugin</param>
		public virtual void Upgrade( LoadableType typeInfo )
		{
			// Set up application privileges
			using (AutoTransaction setupPrivileges = new AutoTransaction())
			{
				// Privileges commit in their own transaction, so they stay in place even if a
				// later migration step or application upgrade throws.
				this.m_SetupPrivileges(typeInfo);
				setupPrivileges.Commit();
			}

			// Resolve the original application of all users when upgrading from a version before 3.1.0.4606
			if (new Version(typeInfo.OldVersion) < new Version("3.1.0.4606"))
			{
				// All users are migrated in one transaction, so one failing user rolls back the
				// whole migration. new Version throws if OldVersion cannot be parsed.
				using (AutoTransaction t = new AutoTransaction())
				{
					GateUserReader reader = new GateUserReader();
					foreach (GateUserBag bag in reader.GetAllUsers())
					{
						GateUser user = new GateUser();
						// Each user is reloaded by ID because the bag from GetAllUsers is not the
						// object that Update persists.
						user.LoadByID(bag.Id);
						user.OriginalApplicationID = user.ResolveOriginalApplicationID();
						user.Update();
					}
					t.Commit();
				}
			}

			// Added ability of templates
			if (new Version(typeInfo.OldVersion) < new Version("4.0.0.4391"))
			{
				using (AutoTransaction t = new AutoTransaction())
				{
					ApplicationReader reader = new ApplicationReader();
					// The VehicleTracker templates are added to the known IDs, so users whose
					// original application is one of those templates are not treated as pointing
					// at a missing application.
					List<ApplicationBag> bags = new List<ApplicationBag>(reader.GetAll(0, -1));
					bags.AddRange(reader.GetTemplates("WelmeRel.VehicleTracker.VehicleTrackerApplication"));
					List<int> appIDs = bags.ConvertAll<int>(delegate(ApplicationBag app) { return app.ID; });

					GateUserReader userReader = new GateUserReader();
					foreach (GateUserBag bag in userReader.GetAllUsers())
					{
						GateUser user = new GateUser();
						user.LoadByID(bag.Id);
						// A user is re-resolved only if the original application ID points at no
						// known application, or the user is activated with no original
						// application. Example: an ID of 12 that is missing from appIDs is
						// re-resolved, while an ID of 0 on an inactive user is left alone.
						if ((user.OriginalApplicationID > 0 && !appIDs.Contains(user.OriginalApplicationID)) ||
							(user.IsActivated && user.OriginalApplicationID == 0))
						{
							if (user.UserTemplateID > 0)
							{
								UserTemplate template = new UserTemplate();
								template.LoadByID(user.UserTemplateID);
								// The template is cleared only when it belongs to the application
								// being replaced. A template ID that no longer loads, giving ID 0,
								// is kept.
								if (template.ID > 0 && template.ApplicationID == user.OriginalApplicationID)
								{
									// We need to reset UserTemplateID if the OriginalApplicationID changed.
									user.UserTemplateID = 0;
								}
							}
							user.OriginalApplicationID = user.ResolveOriginalApplicationID();
							user.Update();
						}
					}
					t.Commit();
				}
			}

			// Set up the actual applications
			this.m_UpgradeApplications(typeInfo);
		}

		#region private helper methods

		private void m_SetupPrivileges( LoadableType typeInfo )
		{
			// On install both versions are the current version. A malformed version string throws
			// here.
			Version oldVersion = new Version(typeInfo.OldVersion);
			Version newVersion = new Version(typeInfo.Version);
			this.SetupPrivileges(oldVersion, newVersion);
		}

		/// <summary>
		/// Each application upgrades in its own transaction. A failure is logged and counted, the
		/// loop goes on with the rest, and one exception is thrown at the end.
		/// </summary>
		private void m_UpgradeApplications( LoadableType typeInfo )
		{
			Version oldVersion = new Version(typeInfo.OldVersion);
			Version newVersion = new Version(typeInfo.Version);

			int iFailedApplications = 0;

			Privitix.Directory.ApplicationReader reader = new Privitix.Directory.ApplicationReader();
			List<Privitix.Directory.ApplicationBag> bags = new List<Privitix.Directory.ApplicationBag>( reader.GetByBOType( this.ApplicationType.FullName ) );
			foreach (ApplicationBag bag in bags)
			{
				try
				{
					using (AutoTransaction upgrade = new AutoTransaction())
					{
						// Instance the application.
						Privitix.Directory.Application app = Privitix.DAO.BOItem.CreateBoItem( "applications", "application_id", bag.ID ) as Privitix.Directory.Application;
						
						// Only upgrade apps with older versions
						if ( app.Version < newVersion )
						{
							// Privileges are installed before Upgrade runs, with the same old and
							// new versions in the context.
							ApplicationSetupContext context = new ApplicationSetupContext( oldVersion, newVersion );
							app.InstallPrivileges( context );

							// Run the actual upgrade
							app.Upgrade( context );

							// The version is stored only after Upgrade succeeds. A failed
							// application keeps its older version and is picked up again on the
							// next run, while finished ones are skipped by the check above.
							app.Version = newVersion;
							app.Update();
						}

						upgrade.Commit();
					}
				}
				catch ( Exception ex )
				{
					iFailedApplications++;
					m_nlog.ErrorException( String.Format( "Upgrade: Application {0} error on Upgrade()", bag ), ex );
				}
			}

			if ( iFailedApplications > 0 )
			{
				// Example: two failures going from 3.1 to 4.0 give "2 application(s) failed to
				// upgrade from 3.1 -> 4.0".
				throw new PrivitixApplicationException( String.Format( "{0} application(s) failed to upgrade from {1} -> {2}", iFailedApplications, oldVersion, newVersion )  );
			}
		}

		#endregion


		/// <summary>
		/// Gets the dependend system extension types of this dll.
		/// </summary>
		public virtual List<Type> Dependencies { get { return null; } }

		/// <summary>
		/// Gets the <see cref="TransactionMode"/> of the upgrade operation.
		/// Default Implementation is to call <see cref="Upgrade"/> in
		/// a transaction.
		/// </summary>
		public TransactionMode UpgradeTransactionMode { get { return TransactionMode.Auto; } }

		/// <summary>
		/// IDs of the report viewers given by AddReportViewer; ApplicationDefinitionWriter stores
		/// them with the definition.
		/// </summary>
		private List<int> m_lstReportViewerIDs = new List<int>();

		/// <summary>
		/// Adds a report viewer this definition offers (called by ReportViewer.Install). Stored by
		/// ApplicationDefinitionWriter in application_def_report_viewer, where the report viewer
		/// reader finds the viewers of a definition.
		/// </summary>
		public void AddReportViewer( WelmeRel.Online.Reporting.ReportViewer viewer )
		{
			if ( !this.m_lstReportViewerIDs.Contains( viewer.ID ) )
				this.m_lstReportViewerIDs.Add( viewer.ID );
		}

		internal List<int> ReportViewerIDs
		{
			get { return this.m_lstReportViewerIDs; }
		}
	}

	#endregion
}
