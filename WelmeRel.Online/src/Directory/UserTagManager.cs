/*
 * Manages user tags, which are named groups of users within one application, and pushes disconnect
 * commands to the server whenever membership changes. Each save or removal runs inside an
 * AutoTransaction and logs and rethrows any failure. The disconnect commands go out only after the
 * commit, and only for the affected tag and for users who lost membership. Failures while sending
 * those commands are swallowed, so a committed change is never reported as failed. Commands reach
 * the server either in-process when running as a service, or over a short-lived trusted client
 * connection.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Functional.Linq;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.DataAdapters;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using NLog;

namespace WelmeRel.Online.Directory
{
    public class UserTagManager : IUserTagManager
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger(); 

        private readonly IGateUserDataAdapter _gateUserDataAdapter;

        public UserTagManager(IGateUserDataAdapter gateUserDataAdapter)
        {
            _gateUserDataAdapter = gateUserDataAdapter;
        }

        /// <summary>
        /// Saves a tag and returns its stored state. A positive ID loads the existing record and
        /// throws if it is missing; a non-positive ID skips loading. Example: the application has
        /// users {1,2,3}, the tag held {1,2}, and {2,3,9} is requested. The tag ends up with {2,3},
        /// since 9 is dropped. User 1 is the only removed member.
        /// </summary>
        public UserTag SaveUserTag(UserTag userTag)
        {
            UserTagWriter userTagWriter = new UserTagWriter();
            var oldUserIDs = new List<Int32>();

            using (AutoTransaction trans = new AutoTransaction())
            {
                try
                {
                    if (userTag.ID > 0)
                    {
                        userTagWriter.LoadByID(userTag.ID);
                        m_AssertItemFound(userTagWriter);
                    }
                    userTagWriter.Name = userTag.Name;
                    userTagWriter.ApplicationID = userTag.ApplicationID;
                    userTagWriter.Description = userTag.Description;
                    oldUserIDs = new List<int>(userTagWriter.UserIDs);
                    // Only IDs of gate users that belong to the tag's application survive.
                    // Requested IDs from other applications, or unknown IDs, are silently dropped.
                    var listExistsNewUserIDs = _gateUserDataAdapter.GetGateUsersByApplication(userTag.ApplicationID).Select(gateUser => gateUser.Id);
                    var listFilteredNewUserIDs = listExistsNewUserIDs.Where(appUserID => userTag.UsersIDs.Contains(appUserID)).ToArray();
                    userTagWriter.UserIDs.Clear();
                    userTagWriter.UserIDs.AddRange(listFilteredNewUserIDs);
                    // After this step, oldUserIDs holds just the members taken off the tag, which
                    // are the only users disconnected individually below.
                    oldUserIDs.RemoveAll(userID => listFilteredNewUserIDs.Contains(userID));
                    userTagWriter.Update();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException(string.Format("Could not save UserTag: ApplicationID = {0}, ID = {1}, ",
                        userTag.ApplicationID, userTag.ID)
                        + string.Format("Name = {0}, Description = {1}", userTag.Name, userTag.Description), ex);
                    throw;
                }
            }
            // Both disconnects run outside the using block, after Commit. If any step threw, the
            // rethrow skips them entirely.
            m_disconnectDevicesOfTag(userTagWriter);
            m_disconnectUsersByIDs(oldUserIDs);

            return userTagWriter.ToTag();
        }

        /// <summary>
        /// Deletes a tag and disconnects its former members. Non-positive IDs return at once
        /// without touching the database.
        /// </summary>
        public void RemoveUserTag(Int32 iUserTagID)
        {
            UserTagWriter userTagWriter = new UserTagWriter();
            var oldUserIDs = new List<Int32>();
            if (iUserTagID <= 0)
                return;

            using (AutoTransaction trans = new AutoTransaction())
            {
                try
                {
                    userTagWriter.LoadByID(iUserTagID);
                    m_AssertItemFound (userTagWriter);
                    oldUserIDs = new List<int>(userTagWriter.UserIDs);
                    // Remove marks the record for deletion; the following Update is what writes it
                    // inside the transaction.
                    userTagWriter.Remove();
                    userTagWriter.Update();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException(string.Format("Could not remove UserTag: TagID = {0}", iUserTagID), ex);
                    throw;
                }
            }
            m_disconnectUsersByIDs(oldUserIDs);
        }

        /// <summary>
        /// A writer whose ID is still 0 after LoadByID is treated as not found. The resulting
        /// DirectoryException is caught by the caller's handler, logged, and rethrown.
        /// </summary>
        private void m_AssertItemFound(BOItem writer)
        {
            if (writer.ID == 0)
            {
                throw new DirectoryException("Item not found");
            }
        }

        /// <summary>
        /// An empty collection sends nothing. Any exception from sending is discarded so callers
        /// still return normally.
        /// </summary>
        private void m_disconnectUsersByIDs(ICollection<int> userIDsToDisconnect)
        {
            if (!userIDsToDisconnect.Any())
                return;
            try 
            {
                CmdToServer(new DisconnectDeviceCmdBuilder(userIDsToDisconnect.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Sends the tag's ID rather than user IDs, with the TagIDs selector. It is skipped
        /// when the tag has no members.
        /// </summary>
        private void m_disconnectDevicesOfTag(UserTagWriter userTagWriter)
        {
            if (!userTagWriter.UserIDs.Any())
                return;
            try
            {
                CmdToServer(new DisconnectDeviceCmdBuilder(new [] {userTagWriter.ID}, DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.TagIDs));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// As a service, the command executes directly in-process. Otherwise a new trusted
        /// connection is opened, used for this single command, and then closed. Callers here ignore
        /// the returned result.
        /// </summary>
        private GenericCmd CmdToServer(FRCMD cmd)
        {
            GenericCmd dataCmd;
            if (GateApplication.IsService)
            {
                WelmeRelClientDirect.Execute(cmd, out dataCmd);
            }
            else
            {
                WelmeRelClientTrust welmeRelClient = new WelmeRelClientTrust();
                welmeRelClient.ConnectTrusted();
                dataCmd = welmeRelClient.CmdToServer(cmd);
                welmeRelClient.Disconnect();
            }
            return dataCmd;
        }
    }
}
