/*
 * Executes _CleanupEventRule. It reads the RuleID from incoming sentences. On Commit it checks
 * privileges, deletes the rule's stored events and then deletes the rule row itself. It runs in
 * forced-asynchronous mode and requires no acknowledgement.
 */
using System;
using System.Collections.Generic;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Directory;

namespace WelmeRel.Online.Event.Command
{
	[Loadable(Installable = true, Description="Executes cleanup operations on data belonging to a event rule")]
	public class CleanupEventRuleCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingSystemCmd
	{
	    #region Log
	    private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	    #endregion
		
		#region Override Methods
		/// <summary>
		/// Stays 0 until a RuleID sentence arrives, and Commit treats 0 or a negative value as
		/// invalid.
		/// </summary>
		private int m_iRuleID;

		public override bool RequiresAck
		{
			get
			{
				return false;
			}
		}

		public override Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get
			{
				return Privitix.Message.QueueExecuteMode.ForceAsync;
			}
		}
		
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
					// Int32.Parse throws on a non-numeric value, so a malformed RuleID fails here
					// instead of leaving the ID at 0.
					m_iRuleID = Int32.Parse(val.Value);
				}
			}
		}

		public override void Commit()
		{
			if (m_iRuleID <= 0)
			{
				throw new ArgumentException("Invalid RuleID = " + m_iRuleID);
			}

			// System administrators are allowed to remove any event rule
			if (!Session.CurrentSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
				AssertApplicationPrivileges(new string[] { "_EditEventRule" });

			// Events are removed first, in repeated batches, and only then is the rule row removed
			// in a single transaction.
			RemoveEventData(m_iRuleID);
			RemoveEventRule(m_iRuleID);

			base.Commit();
		}

		protected virtual void RemoveEventData(int iRuleID)
		{
			GateEventWriter.RemoveEventsByRule(m_iRuleID);

			// remove events in Transaction-scoped batches
			int iResult = 0;
			// The loop ends when a call removes no rows. For example, 600 matching events are
			// removed in batches of 250, 250 and 100, then a call that returns 0, with a 10 ms
			// pause after each non-empty batch.
			while ((iResult = EventWriter.RemoveEventsByRule(m_iRuleID, COMMIT_SIZE)) > 0)
			{
				System.Threading.Thread.Sleep(COMMIT_SLEEP);
			}
			
		}

		readonly static int COMMIT_SIZE = 250;
		readonly static int COMMIT_SLEEP = 10;

		protected virtual void RemoveEventRule(int iRuleID)
		{
			using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
			{
				EventExpressionEvaluatorWriter evaluator = new EventExpressionEvaluatorWriter();
				evaluator.LoadByID(iRuleID);
				evaluator.Remove();
				evaluator.Update();
				transaction.Commit();
			}
		}
		#endregion

		#region Override Properties

		public override void Rollback()
		{	
		}
		#endregion

		#region Override Commands
		public override string Name { get { return "_CleanupEventRule"; } } 
		public override string Namespace { get { return "WelmeRel"; } }
		#endregion
	}
}
