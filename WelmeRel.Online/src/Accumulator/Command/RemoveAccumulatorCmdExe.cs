/*
 * Parses a _RemoveAccumulator command that carries either one accumulator ID or a comma-separated
 * batch of IDs. DoProcessSentence fills the fields that Commit later reads. Commit checks the
 * caller may edit each accumulator's user, soft-deletes the accumulator and disconnects that
 * user's connections. It then sends a cleanup command to the background device, so the recorded
 * data is deleted later rather than inside this command.
 */
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Accumulator.Command
{
	/// <summary>
	/// Removes the accumulator.
	/// </summary>
    //FRCMD _RemoveAccumulator ROUTE(user,-1,direct)
    //FRVAL AccumulatorID=34
    //FRCMD _RemoveAccumulator ROUTE(user,-1,direct)
    //FRVAL BatchAccIDs=34,35,36

    [Loadable(Installable = true, Description = "Remove Accumulator")]
    public class RemoveAccumulatorCmdExe : SystemCmd
    {
        /// <summary>
        /// Read only when m_bBatch is false.
        /// </summary>
        private int m_iAccumulatorID;
        private List<int> m_listAccumulatorIDs = new List<int>();
        private bool m_bBatch = false;

        #region Overridden SystemCmd methods

        public override void Begin()
        {
        }

        /// <summary>
        /// Checks each sentence of the command for a single accumulator id or a batch of accumulator ids.
        /// </summary>
        /// <param name="sentence"></param>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);
                if (frVal.IsName("AccumulatorID"))
                {
                    // The last ID sentence decides the mode, so a later AccumulatorID overrides an
                    // earlier batch.
                    m_iAccumulatorID = int.Parse(frVal.Value);
                    m_bBatch = false;
                }
                else if (frVal.IsName("BatchAccIDs"))
                {
                    // A new list replaces any earlier batch, so a second BatchAccIDs sentence does
                    // not add to the first. For example, "34,35,36" yields [34, 35, 36], while an
                    // empty entry such as "34,,35" makes int.Parse throw.
                    m_listAccumulatorIDs = new List<int>();
                    String[] intStrings = frVal.Value.Split(new char[] { ',' });
                    foreach (String intString in intStrings)
                    {
                        m_listAccumulatorIDs.Add(int.Parse(intString));
                    }
                    m_bBatch = true;
                }
			}
		}

		public override void Rollback()
		{
		}

		/// <summary>
		/// Removes the accumulators, disconnects their users and schedules cleanup of their data.
		/// </summary>
		public override void Commit()
		{
            if (m_bBatch)
            {
                // Cleanup commands are sent only after every listed accumulator has been
                // soft-deleted and its user disconnected. IDs that are not found are skipped and
                // get no cleanup.
                List<int> listFreedIDs = new List<int>();
                foreach (int accId in m_listAccumulatorIDs)
                {
                    Accumulator acc = new AccumulatorReader().GetID(accId);
                    if (acc == null)
                        continue;
                    // The permission check comes before any change to this accumulator.
                    AccumulatorCmdAuth.AssertMayEditUser(acc.UserID);
                    FreeAcc(acc);
                    listFreedIDs.Add(accId);
                    DisconnectUser(acc.UserID);
                }
                foreach (int accId in listFreedIDs)
                {
                    CleanUpAccData(accId);
                }
            }
            else
            {
                // If the ID is not found, nothing is removed and only base.Commit runs.
                Accumulator acc = new AccumulatorReader().GetID(m_iAccumulatorID);
                if (acc != null)
                {
                    AccumulatorCmdAuth.AssertMayEditUser(acc.UserID);
                    FreeAcc(acc);
                    DisconnectUser(acc.UserID);
                    CleanUpAccData(m_iAccumulatorID);
                }
            }

			base.Commit();
		}

        /// <summary>
        /// Free Account
        /// If not soft deleted then do so.
        /// </summary>
        /// <param name="acc">Accumulator</param>
        protected virtual void FreeAcc(Accumulator acc)
        {
            // An accumulator that is already deleted is not saved again, but Commit still
            // disconnects its user and schedules cleanup for it.
            if (acc != null && !acc.Deleted)
            {
                acc.Deleted = true;
                acc.Update();
            }
        }

        /// <summary>
        /// Disconnects all connections currently logged with this user account.
        /// Will cause Client Device to reconnect
        /// </summary>
        /// <param name="iUserID"></param>
        protected void DisconnectUser(int iUserID)
        {
            DisconnectDeviceCmdBuilder disconnectCmd = new DisconnectDeviceCmdBuilder(new int[] { iUserID }, DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs);
            WelmeRelClientDirect clientConnection = new WelmeRelClientDirect();
            // Connects as the session's current user, so Session.CurrentSession must be set when
            // Commit runs.
            clientConnection.Connect(Session.CurrentSession.User as GateUser);
            clientConnection.CmdToServer(disconnectCmd);
            clientConnection.Disconnect();
        }

        /// <summary>
        /// Sends the cleanup accumulator command to background to be executed later.
        /// </summary>
        /// <param name="iAccID"></param>
        protected virtual void CleanUpAccData(int iAccID)
        {
            // The background device is the one named "_BACKGROUND" owned by the command user. The
            // cleanup command is routed to it over tcp and tagged with the session's application
            // ID.
            GateUser sys = new GateUser();
            sys.LoadByUsername(User.CMD_USERNAME);
            Device dev = new Device();
            dev.LoadByNameAndOwner("_BACKGROUND", sys);
            WelmeRelClientDirect client = new WelmeRelClientDirect();
            client.Connect(Session.CurrentSession.User as GateUser);
            client.CmdToServer(new CleanupAccumulatorCmdBuilder(iAccID, new ROUTE("device", dev.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID)));
            client.Disconnect();
        }

        public override string Name
        {
            get { return "_RemoveAccumulator"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            get
            {
                return Privitix.Message.QueueExecuteMode.ForceSync;
            }
        }
		#endregion
	}
}
