/*
 * Runs a _FinishEvent command. DoProcessSentence collects one user ID and a list of event rule IDs
 * from FRVAL sentences. Commit then loads that user and passes it, with each collected rule ID, to
 * EventExpressionEvaluator.Finish before calling the base commit. The command runs asynchronously
 * and asks for no acknowledgement.
 */
using System;
using System.Collections.Generic;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Message;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Event.Command
{
	[Loadable(Installable = true, Description="_FinishEvent")]
	public class FinishEventCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingSystemCmd
	{
	    #region Log
	    static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    	#endregion
	    
		#region Override Methods
		/// <summary>
		/// Stays 0 if no UserID sentence arrives, and a failed int.TryParse also writes 0 here. If
		/// several UserID sentences arrive, the last one wins.
		/// </summary>
		private int m_iUserID;
		/// <summary>
		/// Keeps the order the rules arrived in and keeps duplicates, so a rule ID sent twice is
		/// finished twice.
		/// </summary>
		private List<int> m_lstEventRuleIDs = new List<int>();

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);

				if (val.IsName("UserID"))
				{
					// If UserID fails to parse, the error is logged and processing continues with
					// the field's value at that point.
					if (!int.TryParse(val.Value, out m_iUserID))
					{
						m_nlog.Error("Failed parsing UserID {0}", val.Value);
					}
				}
				else if (val.IsName("EventRuleID"))
				{
					int iEventRuleID;
					// A rule ID that fails to parse is logged and skipped. The other rules are
					// still finished.
					if (int.TryParse(val.Value, out iEventRuleID))
					{
						m_lstEventRuleIDs.Add(iEventRuleID);
					}
					else
					{
						m_nlog.Error("Failed parsing EventRuleID {0}", val.Value);
					}
				}
			}
		}

		/// <summary>
		/// The user is loaded once and shared by every rule. All rules finish with the same UtcNow
		/// moment.
		/// </summary>
		public override void Commit()
		{
			GateUser gateUser = new GateUser();
			gateUser.LoadByID(m_iUserID);
			// With an empty list no rule is finished, but the user is still loaded and base.Commit
			// still runs.
			foreach (int eventRuleID in m_lstEventRuleIDs)
			{
				EventExpressionEvaluator.Finish(eventRuleID, gateUser, DateTime.UtcNow, true);
			}
			base.Commit();
		}

		#endregion

		#region Override Properties
		public override void Begin()
		{
		}

		public override void Rollback()
		{	
		}
		#endregion

		#region Override Commands
		public override string Name { get { return "_FinishEvent"; } } 
		public override string Namespace { get { return "WelmeRel"; } }
		public override Privitix.Message.QueueExecuteMode QueueExecuteMode { get { return Privitix.Message.QueueExecuteMode.ForceAsync; } }
		#endregion

		#region Override Properties
		public override bool RequiresAck
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
}
