using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Link.DAO;
using WelmeRel.Online.Link.Command;
using Privitix.Directory;
using WelmeRel.Online.Message;
using Privitix.Message;
using WelmeRel.Online.Link.Scripting;
using Privitix.DAO;

namespace WelmeRel.Online.Link.Command
{
    /// <summary> Executor for the _ReprocessLinks-command. </summary>
	[Loadable(Installable = true, Description = "_ReprocessLinks executor.")]
	public class ReprocessLinksCmdExe : OutgoingSystemCmd
	{

        /// <summary> The COMMIT SIZE. </summary>
        private static readonly int COMMIT_SIZE = 250;

        /// <summary> The COMMIT sleep. </summary>
        private static readonly int COMMIT_SLEEP = 10;

        /// <summary> The logger. </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary> The application identifier. </summary>
		private int m_iApplicationID = 0;

		/// <summary> The namespace identifier. </summary>
		private int m_iNamespaceID = 0;

		/// <summary> Time from. </summary>
		private DateTime m_dtFrom;
		
		/// <summary> Time end. </summary>
		private DateTime m_dtTo;

		/// <summary> The user identifiers. </summary>
		private List<int> m_lstUserIDs = new List<int>();

		/// <summary> Name of the command. </summary>
		/// <value> The name of the command. </value>
		public override string Name
		{
			get
			{
				return "_ReprocessLinks";
			}
		}

		/// <summary> Gets the namespace of the command. </summary>
		/// <value> The namespace of the command. </value>
		public override string Namespace
		{
			get
			{
				return "WelmeRel";
			}
		}

		/// <summary> Gets a value indicating whether the command requires an ACK. </summary>
		/// <value> true if the command requires an ACK; otherwise, false. </value>
		public override bool RequiresAck
		{
			get
			{
				return false;
			}
		}

		/// <summary> Gets the queue execute mode. </summary>
		/// <value> The queue execute mode. </value>
		public override QueueExecuteMode QueueExecuteMode
		{
			get
			{
				return QueueExecuteMode.ForceAsync;
			}
		}

		/// <summary> Processes a NMEA-sentence from a 'known source' (user, device). </summary>
		/// <param name="sentence"> The NMEA-sentence. </param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);

				switch (val.Name)
				{
					case "ApplicationID":
						int.TryParse(val.Value, out m_iApplicationID);
						break;
					case "NamespaceID":
						int.TryParse(val.Value, out m_iNamespaceID);
						break;
					case "From":
					{
						long ticksFrom = 0;
						m_dtFrom = long.TryParse(val.Value, out ticksFrom) ? new DateTime(ticksFrom, DateTimeKind.Utc) : DateTime.MinValue;
					}
					break;
					case "To":
					{
						long ticksTo = 0;
						m_dtTo = long.TryParse(val.Value, out ticksTo) ? new DateTime(ticksTo, DateTimeKind.Utc) : DateTime.MinValue;
					}
					break;
					case "UserID":
						int temp = 0;
						if (int.TryParse(val.Value, out temp))
						{
							if (!m_lstUserIDs.Contains(temp))
							{
								m_lstUserIDs.Add(temp);
							}
						}
						break;
				}
			}
		}

        /// <summary> Commit, re-process the link-scripts. </summary>
		public override void Commit()
		{
            // Without an application, the link scripts cannot be looked up, so the command fails
            // permanently.
            if (m_iApplicationID <= 0)
            {
                throw new QueueFatalError("Invalid value for ApplicationID. Value="+ m_iApplicationID);
            }

            // The day count is truncated toward zero. These counts are computed but not used
            // below.
            TimeSpan ts = m_dtTo.Subtract(m_dtFrom);
            int iCountDays = (int) ts.TotalDays;
            int iCountUsers = m_lstUserIDs.Count;

            UpdateProgress(0, 2, "Init", null);
            DoFlushProgress();

            int iCountRecords = 0;

            // first do the removal of the old records
            QueuedLinkRecordWriter.RemoveRecords(m_iApplicationID, m_iNamespaceID, m_lstUserIDs, new int[]{}, 0, m_dtFrom, m_dtTo, true);

            UpdateProgress(1, 2, "Old records removed. Re-evaluating link scripts.", null);
            DoFlushProgress();

            // start re-evaluating the link-scripts
            DateTime dtFrom = m_dtFrom;
            // The period is walked in one-day windows starting at m_dtFrom. A trailing part
            // shorter than a day forms a last, shorter window ending at m_dtTo.
            for (DateTime dtTo = m_dtFrom.AddDays(1); dtFrom < m_dtTo; dtTo = dtTo.AddDays(1))
            {
                foreach (int iUserID in m_lstUserIDs)
                {
                    LinkScriptReader read = new LinkScriptReader();
                    // Scripts are loaded again for every user on every day.
                    List<LinkScriptBag> lstScripts = read.GetByApplicationAndUserID(m_iApplicationID, iUserID, true);

                    if (lstScripts.Count > 0)
                    {
                        GateUser user = new GateUser();
                        ((BOItem)user).LoadByID(iUserID);

                        // set temporary authentication credentials
                        TemporaryCredentials credentials = new TemporaryCredentials(iUserID, m_iApplicationID, DateTime.UtcNow.AddHours(1));
                        // The scripts run under temporary credentials for this user that expire
                        // after one hour.
                        new AuthenticationManager().Authenticate(credentials, "");

                        // get all messages
                        GateMessageReader readerMsg = new GateMessageReader();
                        // Messages from the current one-day window are passed through
                        // EmulateMessageRecords before the scripts run.
                        List<GateMessage> msgs = new List<GateMessage>(GateMessageReader.EmulateMessageRecords(readerMsg.GetGateMessageByUser(iUserID, dtFrom, dtTo > m_dtTo ? m_dtTo : dtTo, false), new Dictionary<int, GateMessageRecord>(), true, true));

                        // evaluate linkscripts
                        LinkScriptEvaluator evaluator = new LinkScriptEvaluator();

                        foreach (GateMessage msg in msgs)
                        {
                            // Every script runs on each message in order, and the number of
                            // records each run creates is added to the total.
                            lstScripts.ForEach(
                                delegate(LinkScriptBag bag)
                                {
                                    iCountRecords += evaluator.Run(bag, user, msg, m_iNamespaceID);
                                }
                            );
                        }
                    }
                }

                // This keeps dtFrom exactly one day behind dtTo.
                dtFrom = dtFrom.AddDays(1);
            }

            UpdateProgress(2, 2, "Completed", "Completed");
            DoFlushProgress();

            base.Commit();
		}

		/// <summary> Begin. </summary>
		public override void Begin()
		{
			// should be blank
		}

		public override void Rollback()
		{
			// should be blank
		}
	}
}
