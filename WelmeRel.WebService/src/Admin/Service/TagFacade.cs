/*
 * Reads, saves and removes the user tags of an application, together with the set of users each
 * tag covers. A write loads a UserTagWriter inside a transaction and checks the caller's tag-level
 * access, that the tag exists and that it belongs to the caller's application. It then commits and
 * clears the AuthenticationManager cache. Only after the commit are disconnect commands sent to
 * the server for affected devices and the NMEA session cache reset. These steps sit in a separate
 * try block whose exceptions are discarded, so they never undo or fail the saved change.
 */
namespace WelmeRel.Admin.Service
{
	using System;
	using Privitix;
    using Privitix.Localization;
    using Privitix.Web.Services;
    using Privitix.Serialization;
    using Privitix.Directory;
    using Privitix.DAO;
    using System.Collections.Generic;
    using WelmeRel.Admin.Service.ViewBags;
    using Privitix.Directory.Security;
    using Privitix.Nmea.Command;
    using WelmeRel.Online.Directory;
    using Privitix.Logging;
    using Privitix.Nmea;

    public abstract class TagFacade : AdministrationFacade
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();        

        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        ////                                                                                             /////////
        ////  Tags Operations                                                                            /////////
        ////                                                                                             /////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        public SerializationWrapper GetTags(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            UserTagReader reader = new UserTagReader();

            // Reads the tags by application ID and wraps them under the key result.
            return new SerializationWrapper(reader.GetByApplication(iApplicationID), "result");
        }

        public UserTag GetTagByName(int iApplicationID, string strName)
        {
            Session session = GetSession(iApplicationID);

            UserTagWriter writer = new UserTagWriter();
            writer.LoadByName(strName, iApplicationID);
            // An ID of zero or less after LoadByName means no tag with that name was found in this
            // application, and this is reported as null rather than as an exception.
            if (writer.ID > 0) return writer.ToTag();
            else return null;
        }

        public SerializationWrapper GetTagByID(int iApplicationID, int iTagID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditTags" });

            UserTagReader reader = new UserTagReader();
            // Filtering by application means a tag that exists in another application yields an
            // empty list and is reported below as not existing.
            List<UserTag> listTags = new List<UserTag>(
                session.FilterByApplication<UserTag>(reader.GetByIDs(new int[] { iTagID }), tag => tag.ApplicationID)
                                                                                             );
            if (listTags.Count == 0)
            {
                throw new Exception(string.Format("Tag with id: {0} does not exist", iTagID));
            }

            return new SerializationWrapper(listTags[0], "result");
        }

        public void SaveTag(int iApplicationID, TagBag tagBag)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditTags" });

            UserTagWriter writer = new UserTagWriter();

            Transaction t = Transaction.BeginTransaction();


            List<int> listUserIDsToDisconnect = new List<int>();

            try
            {
                // A positive ID edits an existing tag, which must pass the access, existence and
                // application checks. Otherwise the fresh writer is filled in and saved as a new
                // tag.
                if (tagBag.ID > 0)
                {
                    m_AssertReadDataTag(session, tagBag.ID);

                    //load from db
                    writer.LoadByID(tagBag.ID);

                    m_AssertItemFound(writer);

                    session.AssertApplicationID(writer);
                }

                //change
                writer.Name = tagBag.Name;
                writer.ApplicationID = iApplicationID;
                writer.Description = tagBag.Description;

                // Starts by assuming every previously tagged user loses the tag; users that are
                // re-added below are taken back off this list.
                listUserIDsToDisconnect.AddRange(writer.UserIDs);

                writer.UserIDs.Clear();

                GateUserReader readerGateUser = new GateUserReader();
                List<int> listSentUserIDs = new List<int>(tagBag.UserIDs);
               
                // Only IDs of gate users belonging to this application are kept, so sent IDs from
                // elsewhere are dropped. Example: previous users {1,2,3}, sent {2,4}, application
                // users 1 to 4: the tag ends with {2,4} and users {1,3} are queued for
                // disconnection.
                foreach (GateUserBag gubag in readerGateUser.GetGateUserByApplication(iApplicationID))
                {              
                    if (listSentUserIDs.Contains(gubag.Id))
                    {
                        writer.UserIDs.Add(gubag.Id);
                        //user is still tagged
                        listUserIDsToDisconnect.Remove(gubag.Id);
                    }
                }   
             
                writer.Update();

                t.Commit();

                // clear the authentication manager cache
			    AuthenticationManager.Clear();
            }
            catch (Exception ex)
            {
                t.Rollback();
                m_nlog.Error("Could not save Tag: ApplicationID = {0}, TagBag.ID = {1}, TagBag.Name = {2}, TagBag.Description = {3}", iApplicationID, tagBag.ID, tagBag.Name, tagBag.Description);
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }
            
            try
            {
                // Devices of all users still carrying the tag are disconnected by tag ID, and
                // users who lost the tag are disconnected by user ID.
                if (writer.UserIDs.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(new int[] { writer.ID }, DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.TagIDs));
                }
                if (listUserIDsToDisconnect.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(listUserIDsToDisconnect.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                }

                ResetNmeaSessionCache();

            }
            catch (Exception)
            {
            }
        }

        public void RemoveTag(int iApplicationID, int iTagID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges(new string[] { "_EditTags" });

            m_AssertReadDataTag(session, iTagID);

            UserTagWriter writer = new UserTagWriter();

            Transaction t = writer.BeginTransaction();

            // Collects the tag's users before Remove so their devices can be disconnected once the
            // deletion is committed.
            List<int> listUserIDsAll = new List<int>();

            try
            {
                // A non-positive ID skips loading and removal, leaving an empty transaction to
                // commit.
                if (iTagID > 0)
                {
                    writer.LoadByID(iTagID);
                    m_AssertItemFound(writer);
                    session.AssertApplicationID(writer);

                    listUserIDsAll.AddRange(writer.UserIDs);

                    writer.Remove();

                    writer.Update();
                }
                t.Commit();

                // clear the authentication manager cache
                AuthenticationManager.Clear();
            }
            catch (Exception ex)
            {
                t.Rollback();
                m_nlog.Error("Could not remove Tag: ApplicationID = {0}, TagID = {1}", iApplicationID, iTagID);
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }

            try
            {

                // The NMEA session cache is reset only when the removed tag had users; a tag
                // without users sends no command at all.
                if (listUserIDsAll.Count > 0)
                {
                    CmdToServer(new DisconnectDeviceCmdBuilder(listUserIDsAll.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                    ResetNmeaSessionCache();
                }
   

            }
            catch (Exception)
            {
            }
        }

        private void m_AssertItemFound(BOItem writer)
        {
            // An ID of zero after loading means no row matched the requested ID.
            if (writer.ID == 0)
            {
                throw new DirectoryException("Item not found");

            }
        }

        private void m_AssertReadDataTag(Session session, int iTagID)
        {
            // This checks access to the specific tag ID rather than application privileges, and
            // raises the localized insufficient-rights error when access is denied.
            if (!session.CheckTagLevelAccess(iTagID))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Missing _ReadData privilege", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
        }
    }
}
