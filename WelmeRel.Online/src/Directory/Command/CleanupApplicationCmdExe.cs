/*
 * Removes an application and the data tied to it when the "_CleanupApplication" command is
 * committed. DoProcessSentence only picks up the application id. Commit checks the site-admin
 * privilege, clears queued link records and signals a DELETED event for the application. It then
 * removes the application's role tags with their privileges, its user templates, note categories
 * and script apps, and only then the application record itself. The command runs asynchronously
 * and needs no acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Directory.Security;
using Privitix.Nmea;
using WelmeRel.Notes;
using WelmeRel.Notes.Directory;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Link;
using WelmeRel.Online.Scripting;
using NLog;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.ObjectEvent;
using Privitix.Message;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.Command
{
	[LoadableAttribute( Installable=true, Description="Command to clean up data for an application" )]
	public class CleanupApplicationCmdExe : OutgoingSystemCmd
	{
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		private int m_iApplicationId;
		
		#region Overridables
		public override bool RequiresAck
		{
			get { return false; }
		}

		public override QueueExecuteMode QueueExecuteMode
		{
			get { return QueueExecuteMode.ForceAsync; }
		}

		public override void Begin()
		{
		}

		protected override void DoProcessSentence( Sentence sentence )
		{
			if( FRVAL.IsFRVAL( sentence ) )
			{
				FRVAL FRVAL = new FRVAL( sentence );

				// The name comparison ignores case, so "ApplicationID" and "applicationid" both
				// match.
				if( FRVAL.Name.ToLowerInvariant() == "applicationid" )
				{
					// On a non-numeric value, TryParse leaves the id at 0 and only an error is
					// logged; Commit then runs with id 0.
					if( !Int32.TryParse( FRVAL.Value, out m_iApplicationId ) )
						m_nlog.Error( "Failed to parse application id '{0}'", FRVAL.Value );
				}
			}
		}

		public override void Commit()
		{
			AssertApplicationPrivileges( "_SiteAdminUILogin" );

			// Passes DateTime.MinValue and DateTime.MaxValue as the time bounds, so the removal is
			// not narrowed by time.
			QueuedLinkRecordWriter.RemoveRecords( m_iApplicationId, 0, new int[] { }, new int[] { }, 0, DateTime.MinValue, DateTime.MaxValue, false );
			Privitix.Directory.Application app = (Privitix.Directory.Application)BOItem.CreateBoItem( "applications", "application_id", m_iApplicationId );
            
            // The DELETED event is signalled while the application and its dependent data still
            // exist, before any of them is removed.
            new ObjectEventManager().Signal( new GateApplicationEventPublisher( app.ID ), GateApplicationEventPublisher.DELETED, app );

			//delete all transmitter Plugins from this application
			m_UnregisterAllPlugins( app );

			m_RemoveUserTemplate( app );
			m_RemoveNotes( app );
			m_RemoveScriptApps( app );

			// The application row is removed last, after all the dependent data above.
			app.Remove();
			app.Update();

			base.Commit();
		}

		public override void Rollback()
		{
		}


		public override string Name
		{
			get { return "_CleanupApplication"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		#endregion Overridables

		#region private helpers
		private void m_UnregisterAllPlugins( Privitix.Directory.Application app )
		{
			// The roles, and each role's privileges below, are copied into new lists before
			// looping, so the loops run over copies while removals happen.
			foreach( RoleTag roleTag in new List<RoleTag>( new PrivilegeManager().GetRoles( m_iApplicationId ) ) )
			{
				RoleTagWriter roleTagWriter = new RoleTagWriter();
				roleTagWriter.LoadByID( roleTag.ID );

				foreach( Privilege privilege in new List<Privilege>( roleTagWriter.Privileges ) )
				{
					try
					{
						roleTagWriter.RemovePrivilege( privilege );
					}
					//We might have privs that referance deleted plugins, catch and ignore
					catch( Exception ex )
					{
						// A failed privilege removal is logged, and the loop goes on with the next
						// privilege.
						m_nlog.ErrorException( ex.GetType().ToString(), ex );
					}
				}

				//Might not have any privs
				try
				{
					// An IsNewException from this removal is swallowed and the next role is
					// processed; any other exception propagates.
					roleTagWriter.Remove();
					roleTagWriter.Update();
				}
				catch( Privitix.DAO.IsNewException )
				{
				}
			}
		}

		private void m_RemoveUserTemplate( Privitix.Directory.Application app )
		{
			foreach( UserTemplateBag userTemplateBag in new List<UserTemplateBag>(new UserTemplateReader().GetUserTemplates( m_iApplicationId )) )
			{
				UserTemplate userTemplate = new UserTemplate();
				userTemplate.LoadByID( userTemplateBag.ID );
				userTemplate.Remove();
				userTemplate.Update();
			}
		}

		private void m_RemoveNotes( Privitix.Directory.Application app )
		{
			foreach( NoteCategory noteCategory in new List<NoteCategory>(new NoteCategoryReader().GetNoteCategoriesForApplication( m_iApplicationId )) )
			{
				NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
				noteCategoryWriter.LoadByID( noteCategory.ID );
				noteCategoryWriter.Remove();
				noteCategoryWriter.Update();
			}
		}

		private void m_RemoveScriptApps( Privitix.Directory.Application app )
		{
			foreach( ScriptAppBag scriptAppBag in new List<ScriptAppBag>(new AppScriptReader().GetScriptAppsByApplication( app.ID )) )
			{
				ScriptApp scriptApp = new ScriptApp();
				scriptApp.LoadByID( scriptAppBag.ID );
				// Script apps are removed through SyncRemove rather than through Remove and
				// Update.
				scriptApp.SyncRemove();
			}
		}
		#endregion private helpers
	}
}
