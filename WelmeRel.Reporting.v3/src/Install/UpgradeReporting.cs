using System;
using System.Data.Common;
using System.Collections.Generic;
using NLog;
using Privitix;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Online.Templating;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;

namespace WelmeRel.Reporting.v3.Install
{
	[Loadable(Installable = true, Description = "Executes upgrade steps for reporting")]

	public class UpgradeReporting : ILoadable
	{
		/// <summary>
		/// Fixed GUID passed to PrivilegeManager.Save when creating the _UseFormat privilege.
		/// </summary>
		Guid guidUseFormat = new Guid("{0AB7E93B-06D9-4174-87D1-9ADB63A97D35}");
		/// <summary>
		/// Fixed GUID passed to PrivilegeManager.Save when creating the _PreventProcessDataOnDemand
		/// privilege.
		/// </summary>
		Guid guidAllowProcessUnpreparedReport = new Guid("{3D6FC5D0-46E4-47BF-ADC7-75CD5DD7327D}");

		public UpgradeReporting()
		{	
		}
		/// <summary>
		/// Kept in a field so m_ApplicationStarted can remove the exact delegate instance that was
		/// subscribed; a new lambda would not match and the handler would stay attached.
		/// </summary>
		EventHandler m_evtApplicationStarted = null;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		#region ILoadable Members

		public void Load(LoadableType loadableType)
		{
		}

		public void Install(LoadableType loadableType)
		{
			ExecuteUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
		}

		/// <summary>
		/// Both version strings are parsed here. For example, OldVersion 4.0.0.2000 runs the blocks
		/// for 4.0.0.4235, 4.0.0.2300, 4.0.0.2721, 4.0.0.2816 and 4.0.0.3508, and skips every block
		/// whose threshold is below it.
		/// </summary>
		public void Upgrade(LoadableType loadableType)
		{
			ExecuteUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
		}

		/// <summary>
		/// No dependencies; a new empty list is returned on each read.
		/// </summary>
		public List<Type> Dependencies
		{
			get
			{
				List<Type> result = new List<Type>();
				return result;
			}
		}

		#endregion

		#region Install, Upgrades (Use a SwitchUser when writing to the database)

		/// <summary>
		/// Blocks run in the order written, not in threshold order; the 4.0.0.4235 block runs
		/// before the 4.0.0.2300 one, so a new step's position matters if it depends on earlier
		/// data changes.
		/// </summary>
		protected void ExecuteUpgrade(Version oldVersion, Version newVersion)  
		{
			Version vFirstVersion = new Version("0.0.0.0");
			// The closure captures both versions so the handler still has them when the event
			// fires later.
			m_evtApplicationStarted = delegate(object sender, EventArgs arg)
			{
				m_ApplicationStarted(sender, oldVersion, newVersion);
			};

			// Subscribed on every call, before any upgrade step runs, including fresh installs.
			WelmeRel.Online.NmeaServiceApplication.GetNmeaServiceApplicationSingleton().ApplicationStarted += m_evtApplicationStarted;
			
			// Also runs on fresh installs. Creates _ViewReport, then grants it to every non-user
			// role tag in every application that already has a _UsePlugin restriction on the
			// Reporting plugin.
			if (oldVersion < new Version("3.0.0.2940"))
			{
				Privilege p = new Privilege("_ViewReport", "View a report instance", "Reporting", true, 
					new string[] { "_Administrator", "_Operator" }, typeof(ReportReader), PrivilegeKind.Deny);

				// Save's return value replaces p, so AddPrivilege below receives the saved
				// privilege.
				p = new PrivilegeManager().Save(p, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
				var plugins = new Privitix.Web.Script.Plugin.PluginManager().GetPlugins(true);
				var reporting = new List<Privitix.Web.Script.Plugin.ScriptPluginBag>(plugins)
					.Find(sp => sp.Name == "Reporting");  // Plugin Name is defined in ReportingApp

				// If no plugin is named Reporting, the privilege is created but granted to no
				// role.
				if (reporting != null)
				{
					var apps = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
					foreach (ApplicationBag app in apps)
					{
						List<RoleTag> roletags = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(app.ID));
						foreach (RoleTag roletag in roletags)
						{
							if (roletag.ContainsAccessRestriction("_UsePlugin", reporting.ID))
							{
								// The reader's RoleTag is not written back; each tag is reloaded
								// by ID into a writer, changed and updated.
								RoleTagWriter writer = new RoleTagWriter();
								writer.LoadByID(roletag.ID);
								writer.AddPrivilege(p);
								writer.Update();
							}
						}
					}
				}
			}

			if ( (oldVersion > vFirstVersion) && (oldVersion <= new Version("3.0.0.3357")))
			{
				// Re-syncs the providers of each master role returned by GetMasterRoles.
				WelmeRel.Reporting.v3.CoreExtensions.RoleTagReaderExt mrReaderExt = new WelmeRel.Reporting.v3.CoreExtensions.RoleTagReaderExt();
				var mets = mrReaderExt.GetMasterRoles();

				foreach (RoleTag rt in mets)
				{
					ProviderSyncronizer.SyncProviders(rt, false);
				}
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("3.1.0.3861")))
			{
				PrivilegeManager pm = new PrivilegeManager();
				Privilege pvRecreate = pm.GetPrivilege("_ViewReport");

				// Runs only when the fetched _ViewReport has a positive ID. Each role tag holding
				// it is subscribed to "Update" operations of ReportWriter within that application.
				if (pvRecreate.ID > 0)
				{
					var apps = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
					foreach (ApplicationBag app in apps)
					{
						List<RoleTag> vRoleTags = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(app.ID));
						foreach (RoleTag vRoleTag in vRoleTags)
						{
							if (vRoleTag.Privileges.Contains(pvRecreate))
							{
								Privitix.ObjectEvent.ObjectEventManager evman = new Privitix.ObjectEvent.ObjectEventManager();

								evman.Subscribe(0, typeof(WelmeRel.Reporting.v3.ReportWriter), 
									vRoleTag.ID, vRoleTag.RepresentingBOType, "Update", app.ID);
							}
						}
					}
				}
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("3.1.0.3906")))
			{
				// Reschedules every report data provider on the default scheduler, then refreshes
				// it as described below.
				WelmeRel.Online.NmeaServiceApplication app = WelmeRel.Online.NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				IScheduler scheduler = app.GetSchedulerManager().GetDefaultScheduler();
				List<WelmeRel.Reporting.v3.Provider.ReportDataProvider> rdps = new List<WelmeRel.Reporting.v3.Provider.ReportDataProvider>(new WelmeRel.Reporting.v3.Provider.ReportDataProviderReader().GetAll());
				
				foreach(WelmeRel.Reporting.v3.Provider.ReportDataProvider rdp in rdps)
				{
					rdp.Reschedule(scheduler);
				}
				
				// We need to call refresh here since the timer on the default scheduler will be invoked
				// and try to acquire a lock that the Reschedule has not released. Refresh does the release:
				app.GetSchedulerManager().Refresh(SchedulerManager.DEFAULT_SCHEDULER_NAME);
			}

			// Rewrites each non-read-only definition's TableDefinition through a writer. A failure
			// on one definition is logged, and the loop goes on to the rest.
			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("3.1.0.4059")))
			{
				List<WelmeRel.Reporting.v3.ReportDefinition> rds = new List<WelmeRel.Reporting.v3.ReportDefinition>(new WelmeRel.Reporting.v3.ReportDefinitionReader().GetAll());
				
				foreach(WelmeRel.Reporting.v3.ReportDefinition rd in rds)
				{
					try
					{
						if (!rd.ReadOnly)
						{
							WelmeRel.Reporting.v3.ReportDefinitionWriter rdw = new WelmeRel.Reporting.v3.ReportDefinitionWriter();
							rdw.LoadByID(rd.ID);
							rdw.TableDefinition = rd.TableDefinition;
							rdw.Update();
						}
					}
					catch(Exception ex)
					{
						m_nlog.Error("Failed to update report definition (none critical)");
						m_nlog.ErrorException(ex.GetType().ToString(), ex);
					}
				}
			}

			// Also runs on fresh installs. Creates _UseFormat with its fixed GUID and adds it to
			// every role tag holding _ViewReport or _CreateReport.
			if (oldVersion < new Version("3.1.0.5389"))
			{
				Privilege p = new Privilege("_UseFormat", "Use report output format", "Reporting", true,
					new string[] { "_Administrator", "_Operator" }, typeof(WelmeRel.Reporting.v3.Rendering.ReportRendererReader), PrivilegeKind.Deny);
				p = new PrivilegeManager().Save(p, "WelmeRel.VehicleTracker.VehicleTrackerApplication", guidUseFormat);

				PrivilegeManager pm = new PrivilegeManager();

				Privilege pvRecreate = pm.GetPrivilege("_ViewReport"); 
				Privilege pvCreate = pm.GetPrivilege("_CreateReport"); 

				if (pvRecreate.ID > 0)
				{
					var apps = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
					foreach (ApplicationBag app in apps)
					{
						List<RoleTag> vRoleTags = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(app.ID));
						foreach (RoleTag vRoleTag in vRoleTags)
						{
							if (vRoleTag.Privileges.Contains(pvRecreate) || vRoleTag.Privileges.Contains(pvCreate))
							{
								RoleTagWriter writer = new RoleTagWriter();
								writer.LoadByID(vRoleTag.ID);
								writer.AddPrivilege(p);
								writer.Update();
							}
						}
					}
				}

				// This sits outside the ID check above, so it runs even when _ViewReport was not
				// found with a positive ID.
				pm.EnablePrivilegeForAllApplications(pvRecreate, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.0")))
			{
				// Every report data provider is updated without any field changes.
				List<WelmeRel.Reporting.v3.Provider.ReportDataProvider> rdps = new List<WelmeRel.Reporting.v3.Provider.ReportDataProvider>(new WelmeRel.Reporting.v3.Provider.ReportDataProviderReader().GetAll());
				
				foreach(WelmeRel.Reporting.v3.Provider.ReportDataProvider rdp in rdps)
				{
					rdp.Update();
				}
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.152")))
			{
				SQLExecutorDAO sqlexec = new SQLExecutorDAO();
				// Removes the subscriber rows linking ReportWriter "Update" operations to
				// RoleTagWriter where both the publisher ID and the application ID are 0.
				sqlexec.ExecuteScalar("DELETE FROM obj_publisher_subscriber WHERE pub_id = 0 AND pub_type_name = 'WelmeRel.Reporting.v3.ReportWriter' AND sub_type_name = 'Privitix.Directory.Security.RoleTagWriter' AND operation = 'Update' AND application_id = 0");
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.490")))
			{
				// Collects the definitions built on one fixed application template. Each
				// application with reports on them whose matching template is missing or deleted
				// gets the first such definition's template merged into its _Master role tag, when
				// that tag exists.
				List<WelmeRel.Reporting.v3.ReportDefinition> defns = new List<WelmeRel.Reporting.v3.ReportDefinition>();
				foreach (WelmeRel.Reporting.v3.ReportDefinition rd in new WelmeRel.Reporting.v3.ReportDefinitionReader().GetAll())
				{
					if (rd.AppTemplate == new Guid("e3f720fe-5d2d-40e5-a944-b4a4033ffe62"))
						defns.Add(rd);
				}

				List<WelmeRel.Reporting.v3.Report> listReports = new List<WelmeRel.Reporting.v3.Report>(new WelmeRel.Reporting.v3.ReportReader().GetAll());
				List<ApplicationBag> listApps = new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1));
				foreach (ApplicationBag appBag in listApps)
				{
					// Keeps the definitions that have at least one report in this application.
					// E.g. defns {A, B} with reports only for A in application 5 gives {A}.
					List<WelmeRel.Reporting.v3.ReportDefinition> list = defns.FindAll(delegate(WelmeRel.Reporting.v3.ReportDefinition def) { return listReports.Exists(delegate(WelmeRel.Reporting.v3.Report rep) { return rep.ReportDefinitionID == def.ID && rep.ApplicationID == appBag.ID; }); });
					if (list.Count > 0)
					{
						TemplateManager templateManager = new TemplateManager();
						var template = templateManager.GetTemplateByGuidAndParent(new Guid("efcb9b49-0a87-4067-9816-5547ba574007"), appBag.ID);
						if (template == null || template.Deleted)
						{
							RoleTagWriter master = new RoleTagWriter();
							master.LoadByName("_Master", appBag.ID);
							if (master.ID > 0)
							{
								WelmeRel.Reporting.v3.ReportDefinition def = list[0];
								ProviderSyncronizer.MergeApplicationTemplates(master, def.AppTemplate, def.ID);
							}
						}
					}
				}
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.4235")))
			{
				// For each task in the default scheduler's "Reports" group that has a ReportID,
				// writes a status row in the Scheduled state for that report.
				var scheduler = new SchedulerManager();
				var gps = scheduler.GetDefaultScheduler();

				foreach (var job in gps.GetTasks("Reports"))
				{
					if (job.GetParameter("ReportID") != null)
					{
						// The parameter must be a GenericParameter holding an int; any other type
						// throws here and stops the upgrade.
						var id = (int)((GenericParameter)job.GetParameter("ReportID")).Value;
						var swriter = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
						swriter.LoadAScheduledReportByReportID(id);
						swriter.ReportState = WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Scheduled;
						swriter.ReportID = id;
						// A job that has never run (LastExecuted is DateTime.MinValue) is stamped
						// with the current UTC time.
						swriter.ScheduledAt = job.LastExecuted == DateTime.MinValue ? DateTime.UtcNow : job.LastExecuted;
						swriter.ScheduledFor = job.NextExecution;

						// Assign new parameter values
						var report = new WelmeRel.Reporting.v3.ReportReader().GetById(id);
						// A report with no delivery transport is given Email.
						var defaultTransport = report.DeliveryTransport == WelmeRel.Reporting.v3.ReportDeliveryTransport.None ? WelmeRel.Reporting.v3.ReportDeliveryTransport.Email : report.DeliveryTransport;

						// Both period bounds default to now unless the report has a Period
						// parameter.
						var defaultperiodStart = DateTime.UtcNow;
						var defaultPeriodEnd = DateTime.UtcNow;
						if (report.ContainsParameter("Period"))
						{
							var peroidicalParameter = report.GetParameter("Period") as WelmeRel.Online.Reporting.PeroidicalParameter;
							defaultperiodStart = peroidicalParameter.PeriodStart;
							defaultPeriodEnd = peroidicalParameter.PeriodEnd;
						}

						swriter.PeriodStart = defaultperiodStart;
						swriter.PeriodEnd = defaultPeriodEnd;
						swriter.Transport = defaultTransport;
						swriter.Update();
					}
				}
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.2300")))
			{
				var sqlDao = new SQLExecutorDAO();
				// Order matters. The first statement flags ReportWriter templates whose object_id
				// no longer matches a report. The second then zeroes object_id on all deleted
				// ReportWriter templates.
				sqlDao.ExecuteNonQuery("UPDATE template SET deleted = 1 WHERE object_type = 'WelmeRel.Reporting.v3.ReportWriter' AND object_id NOT IN (SELECT report_id FROM reportv3_report)");
				sqlDao.ExecuteNonQuery("UPDATE template SET object_id = 0 WHERE deleted = 1 AND object_type = 'WelmeRel.Reporting.v3.ReportWriter'");
			}


			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.2721")))
			{
				SQLExecutorDAO sqlexec = new SQLExecutorDAO();

				// Convert Processing to Dispatched
				sqlexec.ExecuteNonQuery(string.Format("UPDATE reportv3_scheduled_report_status SET report_state = '{0}' WHERE report_state = '{1}'", WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Dispatched.ToString(), WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Processing.ToString()));
			}

			if ((oldVersion > vFirstVersion) && (oldVersion <= new Version("4.0.0.2816")))
			{
				SQLExecutorDAO sqlexec = new SQLExecutorDAO();

				// Convert Resending to Dispatched
				sqlexec.ExecuteNonQuery(string.Format("UPDATE reportv3_scheduled_report_status SET report_state = '{0}' WHERE report_state = '{1}'", WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Dispatched.ToString(), WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Resending.ToString()));
			}
			// Also runs on fresh installs. Creates _PreventProcessDataOnDemand with its fixed GUID
			// and an empty role list.
			if (oldVersion <= new Version("4.0.0.3508"))
			{
				var p = new Privilege("_PreventProcessDataOnDemand", "Prevent the user to trigger 'on demand' processing of unprepared report data", "Reporting", true, new string[0]);
				p = new PrivilegeManager().Save(p, "WelmeRel.VehicleTracker.VehicleTrackerApplication", guidAllowProcessUnpreparedReport);
			}
		}

		/// <summary>
		/// On upgrades only, switches to the system user and sends the _UpgradeReporting command
		/// with both versions through a direct client. The finally block removes the handler even
		/// if sending throws, so it runs at most once; the exception still propagates.
		/// </summary>
		private void m_ApplicationStarted(object sender, Version oldVersion, Version newVersion)
		{
			try
			{
				if (oldVersion > new Version("0.0.0.0"))
				{
					WelmeRel.Online.Directory.SystemUser systemUser = new WelmeRel.Online.Directory.SystemUser();

					using (AuthenticationManager.SwitchUser(systemUser))
					{
						WelmeRel.Online.Net.Direct.WelmeRelClientDirect client = new WelmeRel.Online.Net.Direct.WelmeRelClientDirect();
						client.Connect(systemUser);
						client.CmdToServer(new UpgradeReportingCmdBuilder(oldVersion.ToString(), newVersion.ToString()));
						client.Disconnect();
					}
				}
			}
			finally
			{
				if (m_evtApplicationStarted != null)
				{
					WelmeRel.Online.NmeaServiceApplication.GetNmeaServiceApplicationSingleton().ApplicationStarted -= m_evtApplicationStarted;
				}
			}
		}

		#endregion

		/// <summary>
		/// Bare DAOBase subclass used here to run raw SQL statements.
		/// </summary>
		private class SQLExecutorDAO : DAOBase
		{
			public SQLExecutorDAO()
				: base((string)null)
			{
			}
		}
	}
}
