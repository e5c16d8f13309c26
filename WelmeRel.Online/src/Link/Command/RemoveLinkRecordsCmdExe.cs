using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Link.DAO;

namespace WelmeRel.Online.Link.Command
{
	/// <summary> Executor for the _RemoveLinkRecords-command. </summary>
	[Loadable(Installable = true, Description = "_RemoveLinkRecords executor.")]
    public class RemoveLinkRecordsCmdExe : SystemCmd
	{
		/// <summary> The logger. </summary>
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary> The application identifier. </summary>
		private int m_iApplicationID = 0;

		/// <summary> The namespace identifier. </summary>
		private int m_iNamespaceID = 0;

		/// <summary> The time from. </summary>
		private DateTime m_dtFrom;
		
		/// <summary> End time. </summary>
		private DateTime m_dtTo;

        /// <summary> If ends should be updated. </summary>
        private bool m_bUpdateEnds;

		/// <summary> The user identifiers. </summary>
		private List<int> m_lstUserIDs = new List<int>();

        /// <summary> The link identifiers. </summary>
        private List<int> m_lstLinkIDs = new List<int>();

        /// <summary> The link-type identifier. </summary>
        private int m_iLinkTypeID = 0;

		/// <summary> Name of the command. </summary>
		/// <value> The name of the command. </value>
		public override string Name
		{
			get
			{
				return "_RemoveLinkRecords";
			}
		}

		public override string Namespace
		{
			get
			{
				return "WelmeRel";
			}
		}

		/// <summary> Processes a NMEA-sentence from a 'known source' (user, device). </summary>
		/// <param name="sentence"> The NMEA-sentence. </param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			// Sentences that are not FRVAL, and names that are not recognised, are ignored. Values
			// that fail to parse keep their defaults.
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
							// A From value that does not parse becomes DateTime.MinValue.
							m_dtFrom = long.TryParse(val.Value, out ticksFrom) ? new DateTime(ticksFrom, DateTimeKind.Utc) : DateTime.MinValue;
						}
						break;
					case "To":
						{
							long ticksTo = 0;
							// A To value that does not parse also becomes DateTime.MinValue, not
							// MaxValue.
							m_dtTo = long.TryParse(val.Value, out ticksTo) ? new DateTime(ticksTo, DateTimeKind.Utc) : DateTime.MinValue;
						}
						break;
                    case "UpdateEnds":
                        {
                            int iUpdateEnds = 0;
                            int.TryParse(val.Value, out iUpdateEnds);
                            // Only the exact value 1 enables UpdateEnds. A bool serialized
                            // differently, for example as "True", would not parse as an integer
                            // and would leave the flag false.
                            m_bUpdateEnds = (iUpdateEnds == 1) ? true : false;
                        }
                        break;
					case "UserID":
						int temp = 0;
						if (int.TryParse(val.Value, out temp))
						{
							// Duplicate IDs are dropped so the IN list holds each ID once.
							if (!m_lstUserIDs.Contains(temp))
							{
								m_lstUserIDs.Add(temp);
							}
						}
						break;
                    case "LinkID":
                        int tempLinkID = 0;
                        if (int.TryParse(val.Value, out tempLinkID))
                        {
                            if (!m_lstLinkIDs.Contains(tempLinkID))
                            {
                                m_lstLinkIDs.Add(tempLinkID);
                            }
                        }
                        break;
                    case "LinkTypeID":
                        int.TryParse(val.Value, out m_iLinkTypeID);
                        break;

				}
			}
		}

        /// <summary> Commit, remove the records. </summary>
		public override void Commit()
		{
			// update with a BG-operation
            QueuedLinkRecordWriter.RemoveRecords(m_iApplicationID, m_iNamespaceID, m_lstUserIDs, m_lstLinkIDs, m_iLinkTypeID, m_dtFrom, m_dtTo, m_bUpdateEnds);

            // The removal is queued before the base commit runs, so removal is only handed to the
            // background writer here.
            base.Commit();
		}

        /// <summary> Begin. </summary>
        public override void Begin()
        {
            // should be blank
        }

        /// <summary>
        /// The removal is queued rather than done in a transaction here, so there is nothing to
        /// roll back.
        /// </summary>
        public override void Rollback()
        {
            // should be blank
        }
	}
}
