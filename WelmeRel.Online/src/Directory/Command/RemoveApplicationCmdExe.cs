/*
 * Removes the application given by an ApplicationID FRVAL. Commit first checks the site admin
 * privilege and the tag-based _DeleteApplication privilege. It then removes the application from
 * its tags and drops its link namespaces together with their records. Finally it sends follow-up
 * commands through a direct client: a forced user removal for each user, a rule removal for each
 * event evaluator, and last an application cleanup routed to the _BACKGROUND device of the command
 * user.
 */
#region Using Directives

using System;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Link;
using NLog;

#endregion

namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Summary description for RemoveApplicationCmdExe.
	/// </summary>
	[Privitix.Reflection.Loadable(Installable=true, Description="Command to remove application")]
	public class RemoveApplicationCmdExe : SystemCmd
	{

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region Sentence Properties

        private int m_iApplicationId = 0;
 
		#endregion

		public override void Begin()
		{
		}

		/// <summary>
		/// Processes the FRVAL sentence containing the id of the application to remove.
		/// </summary>
		/// <param name="sentence">The sentence to be processed</param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if(FRVAL.IsFRVAL(sentence))
			{
				FRVAL frVal = new FRVAL(sentence);

                // Lower-casing the name makes the match case-insensitive.
                if (frVal.Name.ToLowerInvariant() == "applicationid")
                {
                    // On a parse failure the error is logged and TryParse leaves the id at 0.
                    if (!int.TryParse(frVal.Value, out m_iApplicationId))
                        m_nlog.Error("Failed to parse application id '{0}'", frVal.Value);
                }

            }
		}

		/// <summary>
		/// Commits the command triggers the removal of the app.
		/// </summary>
		public override void Commit()
		{

			AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

            try
            {
                Application app = new Application();
                app.LoadByID(m_iApplicationId);
                // Loading the application and checking the tag privilege are wrapped, so any
                // exception here is rethrown as QueueFatalError.
                ApplicationTagManager.AssertTaggedApplicationPrivilege(
                    "_DeleteApplication", 
                    this.m_iApplicationId, app.BOType);

            }
            catch (Exception e)
            {
                throw new QueueFatalError(e.Message, e);
            }
			
			// Tag links and link namespaces are removed directly here, before any follow-up
			// command is sent.
			RemoveApplicationFromApplicationTags(m_iApplicationId);

            RemoveLinkNamespaces(m_iApplicationId);
            
            // Send command to get all gate users within the application.
			GateUser gUser = new GateUser();
			gUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

			Device handleDataDev = new Device();
			// The background device of the command user is the route target for the cleanup
			// command that is sent last.
			handleDataDev.LoadByNameAndOwner("_BACKGROUND", gUser);

			// Should user be used or not?
			WelmeRelClientDirect cmdClient = new WelmeRelClientDirect();
			cmdClient.Connect(Session.CurrentSession.User as GateUser);        

			GateUserReader userFrom = new GateUserReader();
			var users = new System.Collections.Generic.List<GateUserBag>(userFrom.GetGateUserByApplication(m_iApplicationId));
			foreach (GateUserBag user in users)
			{
				// Each user gets a _RemoveUser command with Force set to true and SpecialUser set
				// to false.
				cmdClient.CmdToServer(new RemoveUserCmdBuilder(user.Id, m_iApplicationId, true));
			}

            var evaluators = new System.Collections.Generic.List<EventExpressionEvaluator>(
                new EventExpressionEvaluatorReader().GetByApplication(m_iApplicationId));
            foreach (EventExpressionEvaluator eval in evaluators)
            {
                cmdClient.CmdToServer(new Online.Event.Command.RemoveEventRuleCmdBuilder(eval.ID));
            }


			// Sent after all user and rule removal commands on the same client.
			cmdClient.CmdToServer( new CleanupApplicationCmdBuilder(m_iApplicationId, new Privitix.Nmea.ROUTE("device", handleDataDev.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID ) ) );
			
            // Disconnects the connection to GataManager.
			cmdClient.Disconnect();

			// Commits the command.
			base.Commit();
		}

		public override void Rollback()
		{
		}

		/// <summary>
		/// Command identifier.
		/// </summary>
		public override string Name
		{
			get{return "_RemoveApplication";}
		}

		public override string Namespace
		{
			get{return "WelmeRel";}
		}

        #region App removal helper methods

        private void RemoveApplicationFromApplicationTags(int iApplicationId)
        {
            var appTagManager = new ApplicationTagManager();
            appTagManager.RemoveTaggedApplication(iApplicationId);
        }

        /// <summary>
        /// Removes all linked data in the link directory that are linked to this application
        /// </summary>
        /// <param name="iApplicationId"></param>
        private void RemoveLinkNamespaces(int iApplicationId)
        {
            LinkNamespaceCache linkNamespaces = LinkNamespaceCache.GetCache();
            foreach (var linkNamespace in linkNamespaces.GetByApplication(iApplicationId))
            {
                // A separate client connects with system credentials for each namespace and sends
                // its RemoveLinkRecords command; the namespace row is deleted afterwards.
                var nmea = new WelmeRel.Client.WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
                nmea.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);
                nmea.CmdToServer(new Online.Link.Command.RemoveLinkRecordsCmdBuilder(iApplicationId, linkNamespace.ID, false));
                nmea.Disconnect();

                LinkNamespaceWriter writer = new LinkNamespaceWriter();
                writer.LoadByApplicationAndID(iApplicationId, linkNamespace.ID);
                writer.Remove();
                writer.Update();
            }

            // The cache is cleared once after the loop, so it no longer holds the removed
            // namespaces.
            LinkNamespaceCache.GetCache().Clear();
        }
		
		#endregion
	}
}
