/*
 * Serves tag operations for one session. Tags are listed and looked up from UserTagStore, and are
 * saved or removed through an IUserTagManager once privilege, tag-level access and ownership
 * checks pass. Updates and removals first load the stored tag with UserTagWriter, so a tag ID from
 * another application is rejected before the manager is called.
 */
using System;
using System.Collections.Generic;
using Privitix.Web.Services;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.DAO;
using Nmea = Privitix.Nmea;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Services.Directory
{
    using Tag = Privitix.Directory.Tag;
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
    public class TagFacade : ServiceFacadeBase
    {
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private readonly int _iSessionID;
        private readonly IUserTagManager _userTagManager;

        public TagFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
            // The tag manager is built once per facade with a new GateUserDataAdapter and serves
            // both SaveTag and RemoveTag.
            _userTagManager = new UserTagManager(new Online.DataAdapters.GateUserDataAdapter());
        }

        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        public List<UserTag> GetTags(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            // The store's array is copied into a new list, so sorting never reorders the array
            // held by UserTagStore.
            List<UserTag> result = new List<UserTag>(UserTagStore.GetInstance().Get(iApplicationID));
            result.Sort(delegate(UserTag left, UserTag right) {
                // Ordering ignores case under the invariant culture, so "beta", "Alpha" sorts to
                // "Alpha", "beta".
                return String.Compare(left.Name, right.Name, StringComparison.InvariantCultureIgnoreCase);
            });
            return result;
        }

        public UserTag GetTagByName(int iApplicationID, string strName)
        {
            Session session = GetSession(iApplicationID);

            // The name match ignores case. The first matching tag in store order is returned, or
            // null when none matches.
            return Array.Find<UserTag>(UserTagStore.GetInstance().Get(iApplicationID),
                delegate(UserTag _tag) {
                    return String.Compare(_tag.Name, strName, StringComparison.InvariantCultureIgnoreCase) == 0;
                });       
        }

        public UserTag GetTagByID(int iApplicationID, int iTagID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditTags" });

            UserTag result = Array.Find<UserTag>(UserTagStore.GetInstance().Get(iApplicationID),
                delegate(UserTag _tag) {
                    return _tag.ID == iTagID;
                });

            // A missing ID throws a plain Exception, where GetTagByName returns null instead.
            if (result == null)
                throw new Exception(String.Format("Tag with id: {0} does not exist", iTagID));

            return result;
        }

        public int SaveTag(int iApplicationID, Online.Directory.ViewBags.TagBag tagBag)
        {
            Session session = GetSession(iApplicationID);
            
            // Check for rights
            session.AssertApplicationPrivileges(new string[] { "_EditTags" });
            
            // If this is an update, make sure we have the correct application id (that the tag belongs to the current appId)
            if (tagBag.ID > 0)
            {
                // An update (ID above zero) must pass tag-level access, and the stored tag must
                // exist and belong to this application, before anything is written. IDs of zero or
                // below go straight to creation.
                m_AssertReadDataTag(session, tagBag.ID);

                UserTagWriter writer = new UserTagWriter();
                writer.LoadByID(tagBag.ID);

                m_AssertItemFound(writer);
                session.AssertApplicationID(writer);
            }

            // The tag is saved as UserTagKind.Normal under the requested application, whatever the
            // bag holds.
            UserTag tag = new UserTag(
                tagBag.ID,
                tagBag.Name,
                tagBag.Description,
                iApplicationID,
                UserTagKind.Normal,
                tagBag.UserIDs);
            Tag savedTag = _userTagManager.SaveUserTag(tag);
            // Yields 0 when the manager returns no tag, otherwise the saved tag's ID.
            return savedTag == null ? 0 : savedTag.ID;
        }

        public void RemoveTag(int iApplicationID, int iTagID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditTags" });
            // Tag-level access is checked for every ID, while the existence and application check
            // below runs only for IDs above zero.
            m_AssertReadDataTag(session, iTagID);

            // Make sure the tag belongs to the current appId
            if (iTagID > 0)
            {
                UserTagWriter writer = new UserTagWriter();
                writer.LoadByID(iTagID);

                m_AssertItemFound(writer);
                session.AssertApplicationID(writer);
            }

            _userTagManager.RemoveUserTag(iTagID);
        }

        private void m_AssertItemFound(BOItem writer)
        {
            // A writer whose LoadByID matched no row is recognised by its ID still being 0.
            if (writer.ID == 0)
            {
                throw new DirectoryException("Item not found");
            }
        }

        // Make sure you have read data access rights on the tag you are about to edit
        private void m_AssertReadDataTag(Session session, int iTagID)
        {
            if (!session.CheckTagLevelAccess(iTagID))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. Missing _ReadData privilege",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
        }

        protected new Nmea.Command.GenericCmd CmdToServer(Nmea.FRCMD cmd)
        {
            Nmea.Command.GenericCmd res;
            // Inside the service host the command runs directly. Elsewhere a trusted TCP client is
            // connected for this one command and then disconnected.
            if (GateApplication.IsService)
            {
                Net.Direct.WelmeRelClientDirect.Execute(cmd, out res);
            }
            else
            {
                Net.Tcp.WelmeRelClientTrust client = new Net.Tcp.WelmeRelClientTrust();
                client.ConnectTrusted();
                res = client.CmdToServer(cmd);
                client.Disconnect();
            }
            return res;
        }
    }
}
