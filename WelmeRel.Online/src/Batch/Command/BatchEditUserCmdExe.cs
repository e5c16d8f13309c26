using System;
using System.Collections.Generic;
using System.Globalization;
using NLog;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Direct;

namespace WelmeRel.Online.Batch.Command
{
	/// <summary>
	/// Executes "_BatchEditUser" (see BatchEditUserCmdBuilder): applies the edits to every listed
	/// user of the application and replies with the number of users changed. Edits:
	/// Accumulator=add:typeID gives each user an accumulator of the type (started at 0 now),
	/// Accumulator=remove:typeID removes it. The changed users are disconnected so their
	/// connections pick the change up.
	/// </summary>
	[Loadable(Description = "Batch edit users", Installable = true)]
	public class BatchEditUserCmdExe : SystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private int m_iApplicationID = 0;
		private List<int> m_lstUserIDs = new List<int>();
		private List<KeyValuePair<string, string>> m_lstEdits = new List<KeyValuePair<string, string>>();

		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("ApplicationID"))
				{
					m_iApplicationID = Privitix.Nmea.Parser.ParseNmeaInt(frval.Value);
				}
				else if (frval.IsName("UserIDs"))
				{
					// A later UserIDs sentence replaces the list, and an empty value leaves no
					// users.
					m_lstUserIDs = new List<int>();
					if (!string.IsNullOrEmpty(frval.Value))
					{
						foreach (string strID in frval.Value.Split(','))
							m_lstUserIDs.Add(int.Parse(strID, CultureInfo.InvariantCulture));
					}
				}
				else
				{
					// Every other FRVAL is kept as an edit and validated only in Commit.
					m_lstEdits.Add(new KeyValuePair<string, string>(frval.Name, frval.Value));
				}
			}
		}

		public override void Rollback()
		{
		}

		public override void Commit()
		{
			Session session = Session.CurrentSession;
			// The command may only target the session's own application.
			if (session.ApplicationID != m_iApplicationID)
				throw new AuthorizationException(string.Format("{0} is not allowed in application {1}", Name, m_iApplicationID));
			AssertApplicationPrivileges("_BatchEditUsers");

			// All users are checked before any edit, so an unauthorized user aborts the command
			// with nothing changed.
			foreach (int iUserID in m_lstUserIDs)
			{
				if (!session.Application.IsInApplication(iUserID))
					throw new AuthorizationException(string.Format("User {0} does not belong to application {1}", iUserID, m_iApplicationID));
				AccumulatorCmdAuth.AssertMayEditUser(iUserID);
			}

			HashSet<int> setChangedUserIDs = new HashSet<int>();
			foreach (KeyValuePair<string, string> edit in m_lstEdits)
			{
				// The value is split at the first ':', so "add:7" gives action "add" and value
				// "7". A bare "add" gives an empty value, which int.Parse rejects.
				int iSeparator = edit.Value.IndexOf(':');
				string strAction = iSeparator < 0 ? edit.Value : edit.Value.Substring(0, iSeparator);
				string strValue = iSeparator < 0 ? string.Empty : edit.Value.Substring(iSeparator + 1);

				if (edit.Key == "Accumulator" && (strAction == "add" || strAction == "remove"))
				{
					// Edits run in order. A later failure leaves the earlier edits applied.
					m_EditAccumulators(strAction == "add", int.Parse(strValue, CultureInfo.InvariantCulture), setChangedUserIDs);
				}
				else
				{
					throw new ArgumentException(string.Format("{0}: unknown edit {1}={2}", Name, edit.Key, edit.Value));
				}
			}

			// One disconnect covers all changed users, and the HashSet removes duplicates across
			// edits.
			if (setChangedUserIDs.Count > 0)
			{
				WelmeRelClientDirect.Execute(new DisconnectDeviceCmdBuilder(new List<int>(setChangedUserIDs).ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
			}

			// The reply is the number of distinct users changed by all edits together.
			SendReply(setChangedUserIDs.Count.ToString(CultureInfo.InvariantCulture));
			base.Commit();
		}

		/// <summary>
		/// Adds an accumulator of the type to the users that have none, or removes the one they have.
		/// </summary>
		private void m_EditAccumulators(bool bAdd, int iAccumulatorTypeID, HashSet<int> setChangedUserIDs)
		{
			AccumulatorType type = new AccumulatorType();
			type.LoadByID(iAccumulatorTypeID);
			// A type with ApplicationID 0 may be used in any application.
			if (type.ApplicationID != 0 && type.ApplicationID != m_iApplicationID)
				throw new AuthorizationException(string.Format("Accumulator type {0} ({1}) belongs to another application", type.ID, type.Name));

			List<int> lstRemovedAccumulatorIDs = new List<int>();
			foreach (int iUserID in m_lstUserIDs)
			{
				AccumulatorManager accManager = new AccumulatorManager();
				accManager.LoadByUserID(iUserID);
				Accumulator.Accumulator acc = accManager.GetAccumulator(type.ID);

				// Add skips users that already have the type, and remove skips users without it,
				// so a repeated edit changes nothing.
				if (bAdd && acc == null)
				{
					acc = type.CreateAccumulatorForUser(iUserID);
					// A new accumulator starts at 0 at the current UTC time.
					WelmeRelClientDirect.Execute(new InitiateAccumulatorCmdBuilder(acc.ID, 0, DateTime.UtcNow));
					setChangedUserIDs.Add(iUserID);
				}
				else if (!bAdd && acc != null)
				{
					lstRemovedAccumulatorIDs.Add(acc.ID);
					setChangedUserIDs.Add(iUserID);
				}
			}

			if (lstRemovedAccumulatorIDs.Count > 0)
			{
				// _RemoveAccumulator marks them deleted, disconnects their users and cleans their data up.
				WelmeRelClientDirect.Execute(new RemoveAccumulatorCmdBuilder(string.Join(",", lstRemovedAccumulatorIDs.ConvertAll(i => i.ToString(CultureInfo.InvariantCulture)).ToArray())));
			}
			m_nlog.Info("{0}: accumulator type {1} {2}", Name, type.ID, bAdd ? "added" : "removed");
		}

		public override string Name
		{
			get { return "_BatchEditUser"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		public override Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get { return Privitix.Message.QueueExecuteMode.ForceSync; }
		}
	}
}
