/*
 * Executes _RemoveEventRule in two stages. Commit first marks the rule as deleted in its own
 * transaction. It then asks the server to run _CleanupEventRule for that rule in the background.
 * The cleanup command goes through a direct client connection opened as the current user and is
 * routed to the _BACKGROUND device owned by the command user. Any exception from either stage or
 * from the base commit is rethrown wrapped in a GateCmdException.
 */
using System;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Directory;
using WelmeRel.Online.Net.Direct;
using System.Security.AccessControl;
using System.Security.Principal;
using WelmeRel.Online.Directory;
using WelmeRel.Online.DAO;
using Privitix.Message;
using Privitix.DAO;

namespace WelmeRel.Online.Event.Command
{
	[Loadable(Installable = true, Description="Removes an EventRule.")]
	public class RemoveEventRuleCmdExe : WelmeRel.Online.Command.SystemCmd
	{
	    #region Log
    	private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    	#endregion

		/// <summary>
		/// Set from the RuleID sentence, and Int32.Parse throws when that value is not numeric.
		/// </summary>
		private int m_iRuleID;

		#region Override Methods
		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);

				if (val.IsName("RuleID"))
				{
					m_iRuleID = Int32.Parse(val.Value);
				}
			}
		}

		public override void Commit()
		{
			// System administrators are allowed to remove any event rule
			if (!Session.CurrentSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
				AssertApplicationPrivileges(new string[] { "_EditEventRule" });

			try
			{
				FreeRule(m_iRuleID);
				CleanUpEvents(m_iRuleID);
				base.Commit();
			}
			catch (Exception ex)
			{
				throw new GateCmdException("Error executing _RemoveEventRule", ex);
			}
		}

		protected virtual void FreeRule(int iRuleID)
		{
			using (AutoTransaction transaction = new AutoTransaction())
			{
				EventExpressionEvaluatorWriter evaluator = new EventExpressionEvaluatorWriter();
				evaluator.LoadByID(iRuleID);
				// Flags the rule as deleted instead of removing the row, and the row itself is
				// removed later by the cleanup command.
				evaluator.Deleted = true;
				evaluator.Update();
				transaction.Commit();
			}
		}
		
		protected virtual void CleanUpEvents(int iRuleID)
		{
			// remove events and history
			
			GateUser currentUser = new GateUser();
			// Reloads the session user as a GateUser so the direct connection is opened under the
			// same identity.
			currentUser.LoadByUsername(Session.CurrentSession.User.Username);
			
			GateUser gateUser = new GateUser();
			gateUser.LoadByUsername(User.CMD_USERNAME);
			
			WelmeRel.Online.Directory.Device deviceCmdDevice = new WelmeRel.Online.Directory.Device();
			deviceCmdDevice.LoadByNameAndOwner("_BACKGROUND", gateUser);

			WelmeRelClientDirect welmeRelClientDirect = new WelmeRelClientDirect();
			welmeRelClientDirect.Connect(currentUser);
			
			// The route carries the session's application ID together with the background device's
			// ID.
			welmeRelClientDirect.CmdToServer(new CleanupEventRuleCmdBuilder(iRuleID, new ROUTE("device", deviceCmdDevice.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID)));
			
			welmeRelClientDirect.Disconnect();
		}
		#endregion

		#region Override Properties
		public override void Rollback()
		{	
		}
		#endregion

		#region Override Commands
		public override string Name { get { return "_RemoveEventRule"; } } 
		public override string Namespace { get { return "WelmeRel"; } }
		public override bool Outgoing { get { return false; } }
		#endregion
	}
}
