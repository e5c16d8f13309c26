/*
 * Adapts the tag facade for scripts and adds UpdateUsers, which rewrites one tag's member list.
 * UpdateUsers validates IDs, checks privilege and ownership, computes the new members, saves them
 * in a transaction and then sends a disconnect command for every user whose membership changed.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Services.Directory;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Scripting.WebServiceScript;
using NLog;
using Privitix.Nmea.Command;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    public class TagScriptFacade : TagFacade
    {
        #region attributes
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion

        #region ctor
        public TagScriptFacade() : base(0)
        { }
        #endregion

        protected override void DoAuthenticate(int iApplicationID)
        {
            WebServiceScriptFacadeHelper.GetCurrentSession(iApplicationID);
        }

        protected override int GetSessionID
        {
            get { throw new NotSupportedException(); }
        }

        #region methods
        public UserTag UpdateUsers(int iApplicationID, int iTagID, List<int> listUsersToAdd, List<int> listUsersToRemove)
        {
            if (iApplicationID <= 0) throw new ArgumentException("iApplicationID must be greater than 0.");
            if (iTagID <= 0) throw new ArgumentException("iTagID must be greater than 0.");

            Session session = this.GetSession(iApplicationID);
            // The session must hold the _EditTags application privilege before the tag is loaded.
            session.AssertApplicationPrivileges("_EditTags");

            UserTagWriter tag = new UserTagWriter();
            tag.LoadByID(iTagID);
            // An ID of 0 or less after loading means no tag was found, which returns null; a found
            // tag must belong to the session's application.
            if (tag.ID > 0)
                session.AssertApplicationID(tag);
            else
                return null;

            // Only users of this application may be added; IDs in the remove list are not checked
            // against it.
            List<int> usersInApp = UsersInAppStore.GetSingleton().Get(iApplicationID);

            List<int> removedUsers = new List<int>();
            List<int> newUserList = new List<int>();

            foreach (int userID in tag.UserIDs)
            {
                if (listUsersToRemove.Contains(userID))
                    removedUsers.Add(userID);
                else
                    newUserList.Add(userID);
            }

            // Users already in the tag, or listed twice, are added only once; duplicates within
            // listUsersToAdd are filtered against the new member list.
            foreach (int userID in listUsersToAdd)
                if (!tag.UserIDs.Contains(userID) && !newUserList.Contains(userID) && usersInApp.Contains(userID))
                {
                    newUserList.Add(userID);
                    // Added users also join the disconnect list, so it holds every changed user; a
                    // current member listed in both lists ends up removed, since the add loop
                    // skips existing members.
                    removedUsers.Add(userID);
                }

            if (removedUsers.Count > 0)
            {
                using(AutoTransaction transaction = new AutoTransaction())
                {                    
                    tag.UserIDs.Clear();
                    tag.UserIDs.AddRange(newUserList);
                    tag.Update();
                    transaction.Commit();
                }
                // The disconnect is sent only after the transaction commits, so it follows a saved
                // change and is skipped when nothing changed.
                CmdToServer(new DisconnectDeviceCmdBuilder(removedUsers.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
            }

            return tag.ToTag();
        }
        #endregion
    }
}
