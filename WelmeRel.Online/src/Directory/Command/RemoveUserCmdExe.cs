/*
 * Command that removes a user from an application and, when the user is freed, tears down the
 * user's login, devices, sessions and data. DoProcessSentence collects the UserID, AppID, Force
 * and SpecialUser parameters from FRVAL sentences, so it must see every parameter before Commit
 * runs. Commit checks privileges unless the session holds _SiteAdminUILogin. Then, inside one
 * AutoTransaction, it either detaches the user from the application or, when AppID is 0 and
 * SpecialUser is set, frees the user directly. A cleanup command is sent through the command
 * user's _BACKGROUND device only after that transaction commits.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using Privitix.Directory;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Scripting;

namespace WelmeRel.Online.Directory.Command
{
    [Privitix.Reflection.Loadable(Installable = true, Description = "Removes a user from an application.")]
    public class RemoveUserCmdExe : SystemCmd
    {
        private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parameters filled by DoProcessSentence; any that never arrive keep their defaults of 0
        /// and false.
        /// </summary>
        private int _iUserID;
        /// <summary>
        /// Set by FreeUser from the loaded user and later passed to the cleanup command.
        /// </summary>
        private string _strUsername;
        private int _iAppID;
        private bool _bForce;
        private bool _bIsSpecialUser;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);

                // Int32.Parse throws on a non-numeric UserID or AppID. Force and SpecialUser
                // become true for any value other than "0". Unrecognised names are ignored.
                if (val.IsName("UserID")) _iUserID = Int32.Parse(val.Value);
                else if (val.IsName("AppID")) _iAppID = Int32.Parse(val.Value);
                else if (val.IsName("Force")) _bForce = val.Value == "0" ? false : true;
                else if (val.IsName("SpecialUser")) _bIsSpecialUser = val.Value == "0" ? false : true;
            }
        }

        public override void Commit()
        {
            // Holders of _SiteAdminUILogin skip every check below and can remove a user from any
            // application.
            if (Session.CurrentSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                //This can be done by admin
            }
            else
            {
                // A non-admin must pass four checks: be logged into the same application, be
                // allowed to edit this user, hold _DeleteUser, and find the user in the current
                // application. Each failed check throws AuthorizationException.
                if (Session.CurrentSession.ApplicationID != this._iAppID)
                        throw new Privitix.Directory.Security.AuthorizationException("Admin not logged into application user should be removed from.");
                
                this.AssertEditUsers(this._iUserID);
                this.AssertApplicationPrivileges("_DeleteUser");
               
                if (!Session.CurrentSession.Application.IsInApplication(_iUserID))
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                                        "User does not belong to this application",
                                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }
            }

            // The user is loaded before the transaction so that FreeUser and the cleanup can read
            // its ID and Username.
            GateUser gUser = new GateUser();
            gUser.LoadByID(_iUserID);
            // Records whether the user was freed; the cleanup runs only in that case and only
            // after the transaction commits.
            bool bDirectoryDeleted = false;
            using (Privitix.DAO.AutoTransaction tran = new Privitix.DAO.AutoTransaction())
            {
                // Positive AppID: the delete is first published to the edit-user script, then the
                // user is detached. FreeUser runs only if DetachUserFromApplication returns true,
                // but the user's tags for this application are removed from UserTagStore either
                // way.
                if (this._iAppID > 0)
                {
                    Privitix.Directory.Application app = Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", this._iAppID) as Privitix.Directory.Application;
                    EditUserClickScript.CreatePublisher(gUser).TriggerDelete();
                    if (app.DetachUserFromApplication(gUser, _bForce))
                    {
                        FreeUser(gUser);
                        bDirectoryDeleted = true;
                    }
                    UserTagStore.GetInstance().RemoveUser(_iAppID, _iUserID);
                }
                else if (this._iAppID == 0 && _bIsSpecialUser) //get username for the special user to delete the special directory structure if any.
                {
                    // AppID 0 with SpecialUser set frees the user with no application detach. Any
                    // other AppID that is not positive changes nothing here but still reaches
                    // base.Commit.
                    FreeUser(gUser);
                    bDirectoryDeleted = true;
                }

                // The cleanup below runs outside this transaction, only once the detach and free
                // steps have committed.
                tran.Commit();
            }
            if (bDirectoryDeleted)
            {
                _CleanupUser(gUser);
            }

            base.Commit();
        }
        
        /// <summary>
        /// The steps run in this order: the username is captured first, then devices of the user
        /// found by default driver are disconnected. After that the login is freed, owned devices
        /// are removed, sessions are closed, and clients get a push with the removed user's ID.
        /// </summary>
        private void FreeUser(GateUser gUser)
        {
            _strUsername = gUser.Username;

            _DisconnectDriver();
            // Remove login, etc..
            gUser.FreeUser();
            _RemoveDevices(gUser);
            _CloseSessions(gUser);
            
            //Notify clients that a user was removed
            var publisher = MessagePublisherRepository.GetPublisher<RemoveUserPushPublisher>();
            publisher.PushRemoveUser(gUser.ID);
        }

        /// <summary>
        /// Loads the GateUser that LoadByDefaultDriverID finds for the removed user's ID. An ID
        /// above 0 means one was found, and each device it owns then gets a disconnect command.
        /// </summary>
        private void _DisconnectDriver()
        {
            GateUser dUser = new GateUser();
            dUser.LoadByDefaultDriverID(_iUserID);
            if (dUser.ID > 0)
            {
                DeviceReader dReader = new DeviceReader();
                foreach (DeviceBag bag in dReader.GetByOwnerID(dUser.ID))
                {
                    WelmeRelClientDirect.Execute(new DisconnectDeviceCmdBuilder(bag.ID));
                }
            }
        }

        private void _RemoveDevices(GateUser user)
        {
            DeviceReader reader = new DeviceReader();
            //Copy list to avoid any exceptions because bag being removed is used.
            List<DeviceBag> lstBag = new List<DeviceBag>(reader.GetByOwnerID(user.ID));
            foreach (DeviceBag bag in lstBag)
            {
                WelmeRelClientDirect.Execute(new RemoveDeviceCmdBuilder(bag.ID));
            }
        }

        private void _CloseSessions(GateUser user)
        {
            // Close any open session
            AuthenticationManager.CloseSession(user.ID);
        }

       
    
        /// <summary>
        /// Builds a tcp route in the current session's application to the _BACKGROUND device owned
        /// by the CMD_USERNAME user. Through that route it sends CleanupUserCmdBuilder with the
        /// removed user's ID and the username that FreeUser captured.
        /// </summary>
        private void _CleanupUser(GateUser user)
        {
            GateUser cmdUser = new GateUser();
            cmdUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
            Device backgroundDevice = new Device();
            backgroundDevice.LoadByNameAndOwner("_BACKGROUND", cmdUser);
            ROUTE route = new ROUTE(
                "device",
                backgroundDevice.ID.ToString(),
                "tcp",
                Privitix.Directory.Session.CurrentSession.ApplicationID);

            WelmeRelClientDirect.Execute(
                new CleanupUserCmdBuilder(this._iUserID, this._strUsername, route));
        }

        /// <summary>
        /// Nothing is undone here; the database work is already committed inside Commit's own
        /// transaction.
        /// </summary>
        public override void Rollback() { }

        /// <summary>
        /// The command is identified as _RemoveUser in the WelmeRel namespace, and Outgoing returns
        /// false.
        /// </summary>
        public override string Name
        {
            get { return "_RemoveUser"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override bool Outgoing
        {
            get { return false; }
        }

    }
}
