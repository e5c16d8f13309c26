using System;
using System.Collections.Generic;

using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Functional.Linq;
using Privitix.Reflection;
using WelmeRel.Online.Command;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using System.Data;
using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Online.Event.Command
{
	[Loadable(Installable = true, Description="_CloseEvent executor.")]
	public class CloseEventCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingSystemCmd
	{
	    #region Log
	    static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    	#endregion
    	
		#region Override Methods
		private List<long> m_lstEventIDs = new List<long>();

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);

				if (val.IsName("EventID"))
				{
					long iEventID = 0;
					if (long.TryParse(val.Value, out iEventID))
					{
						m_lstEventIDs.Add(iEventID);
					}
					else
					{
						m_nlog.Error("Failed to parse event ID '{0}'", val.Value);
					}
				}
			}
		}

		public override void Commit()
		{
			// Events are closed in their own transaction, which commits before rule engines are
			// notified.
			AssertApplicationPrivileges(new string[] { "_EditGateEvent" });

			using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
			{
				EventWriter.Close(m_lstEventIDs, Privitix.Directory.Session.CurrentSession.UserID);
				transaction.Commit();
			}

			// need to notify Event Rule Engines that an event has been closed, so they can apply post-closing actions on rules

			// fetch user IDs of event rules whose events have been closed
			EventReader eventReader = new EventReader();
			// Owners are looked up after closing, from the same ID list. Sorting puts duplicates
			// next to each other.
			List<int> lstUserIDs = eventReader.GetEvents(m_lstEventIDs).ToList().ConvertAll<int>(delegate(EventBag b) { return b.UserID; });
			lstUserIDs.Sort();

			// remove duplicate IDs
			for (int i=1; i< lstUserIDs.Count; i++)
			{
				if (lstUserIDs[i-1] == lstUserIDs[i])
				{
					lstUserIDs.RemoveAt(i);
					i--;
				}
			}

			// tell relevant Event Rule Engines to clear their rule state lists
			Net.Direct.WelmeRelClientDirect.Execute(new ClearEventExpressionEvaluatorsCmdBuilder(lstUserIDs.ToArray()));
			
			base.Commit();
		}
		
		public override void CommitAsync()
		{
			// send reply
			if (this.NmeaConnection != null) // will be null if we got this command from event rule engine
			{
				FRRET ret = new FRRET(base.NmeaConnection.GateUser.Username, FRCMD.Command, new string[] { CmdQueueItemID.ToString() });
				base.NmeaConnection.WelmeRelToProtocol(ret);
			}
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
		public override string Name { get { return "_CloseEvent"; } } 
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
