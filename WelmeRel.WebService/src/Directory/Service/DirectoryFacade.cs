/*
 * Server-side operations behind the directory web service: sign-in and session context, user edits
 * and queries, application tags, views, device definitions and device mappers, link items,
 * namespaces and scripts, gate messages, client validation metadata and user templates. Nearly
 * every public method first resolves a Session for the given application ID through GetSession,
 * then checks rights on it, either with named privilege asserts or with an Authorize object,
 * before reading or writing through reader and writer objects. Multi-object writes run inside a
 * Transaction or AutoTransaction, and most follow-up work such as pushing updated users to
 * servers, clearing caches or disconnecting devices happens after Commit. Results are mostly
 * wrapped in a SerializationWrapper under a named key such as "result", "users" or "gateMessages".
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.License;
using Privitix.Validation;
using Privitix.Web;
using NLog;
using Jayrock.Json;
using System.Globalization;
using Privitix.Reflection;
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Geo;
using WelmeRel.Online.Notification.Flag.Command;
using WelmeRel.Client;
using Privitix.Collections;
using Privitix.Functional.Linq;
using WelmeRel.Tracks;
using Privitix.ObjectEvent;
using Privitix.Link;

using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Directory.Service.view;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Security;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.Directory.Security;
using WelmeRel.Online.Link;
using WelmeRel.Online.Link.Command;
using WelmeRel.Online.Link.Scripting;
using WelmeRel.Online.Message.Security;
using WelmeRel.Online.Net;
using WelmeRel.Online.Notification.Flag;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Scripting.Evaluator;
using WelmeRel.Online.Services.Directory;
using WelmeRel.VehicleTracker;
using WelmeRel.Online.Batch.Command;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;


namespace WelmeRel.Directory.Service
{
    /// <summary>
    /// GetSession, SendCommand, SendCommandTrusted, ResetNmeaSessionCache and DisconnectDevice are
    /// inherited rather than declared in this class, so every method here depends on them for
    /// session lookup and for reaching running servers.
    /// </summary>
    public abstract class DirectoryFacade : GateFacade
    {
        /// <summary>
        /// Shared by all instances; most catch blocks below write the exception type name and the
        /// exception here and then rethrow, so logging never swallows a failure.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Signs in with a username and password, points the session cookie at the new session and
        /// returns the same context bag that GetSessionContext builds, minus privileges.
        /// </summary>
        public SerializationWrapper Login(int iApplicationID, string strUserName, string strPassword, 
            bool bStaySignedIn)
        {
            AuthenticationManager am = new AuthenticationManager();
            Session session = am.Authenticate(strUserName, strPassword, "");

            SessionCookie cookie = SessionCookie.Get(HttpContext.Current);
            cookie.SessionID = session.ID;
            // Only a positive ID is written, so a login with application ID 0 or below leaves
            // whatever application the cookie already held.
            if (iApplicationID > 0)
                cookie.ApplicationID = iApplicationID;

            // The cookie and the stored session get the same one-year lifetime; without the
            // session.Update call only the cookie would last, and the next request would find an
            // expired session.
            if(bStaySignedIn)
            {
                cookie.Expires = DateTime.UtcNow.AddYears(1);

                // Make the session expire a year from now.
                session.Expires = DateTime.UtcNow.AddYears(1);
                session.Update();            
            }

            // Activity is registered only when the request carries a referrer; a referrer path
            // containing "/m/", such as "/app/m/login", counts as the mobile interface and any
            // other path as the desktop one.
            if (HttpContext.Current.Request.UrlReferrer != null)
                new Privitix.Directory.Activity.ActivityManager().Register(
                    HttpContext.Current.Request.UrlReferrer.AbsolutePath.Contains("/m/") ? Privitix.Directory.Activity.InterfaceType.Mobile : Privitix.Directory.Activity.InterfaceType.Desktop,
                    Privitix.Directory.Activity.ActivityOptions.Login, session);

            Locale locale = session.Locale;

            // The username and password hash are encrypted as a pair and then URL-encoded so the
            // result can be carried in a URL; the last argument lists the applications in which
            // this user holds privileges.
            SessionBag sb = new SessionBag(session.ApplicationID,
                                           session.UserID, session.User.Username,
                                           HttpUtility.UrlEncode(
                                               CryptoHelper.EncryptUsernamePassword(session.User.Username,
                                                                                    session.User.Credentials.PasswordHash)),
                                           new ApplicationReader().GetApplicationsByUserWithPrivileges(session.UserID));

            // The application root path is passed for both the first and third argument.
            ServerInfoBag
                sib = new ServerInfoBag(VirtualPathUtility.ToAbsolute("~/"), "3.0.0.2583", VirtualPathUtility.ToAbsolute("~/"));

            // The language name is lower-cased; the invariant culture is reported as the literal
            // "invariant" and any other culture by its IETF tag, for example "en-US".
            LocaleBag lb = new LocaleBag(locale.Lang.Name.ToLowerInvariant(), locale.CultureInfo == CultureInfo.InvariantCulture ? "invariant" : locale.CultureInfo.IetfLanguageTag, locale.TimeZone);            

            Privitix.Directory.ContextBag contextBag = new Privitix.Directory.ContextBag(sb, sib, lb);
            return new SerializationWrapper(contextBag, "result");
        }
 
        /// <summary>
        /// Creates an anonymous session for the given application, keyed by the prefix and the
        /// client's host address; unlike Login it does not touch the session cookie.
        /// </summary>
        public SerializationWrapper LoginAnonymous(int iApplicationID, string strPrefix)
        {
            AuthenticationManager am = new AuthenticationManager();
            Session session = am.AuthenticateAnonymous(iApplicationID, strPrefix,
                HttpContext.Current.Request.UserHostAddress);

            // Because no cookie is set, the session ID is returned inside the SessionBag,
            // encrypted with DAOBase.EncryptID, for the client to send back itself.
            string sessionID = DAOBase.EncryptID(session.ID);

            var user = session.User;

            Locale locale = session.Locale;

            // This SessionBag overload takes the encrypted session ID as an extra second argument,
            // and the credentials pair is built with a null password hash since an anonymous user
            // signs in without one.
            SessionBag sb = new SessionBag(session.ApplicationID,
                                           sessionID, session.UserID, user.Username,
                                           HttpUtility.UrlEncode(
                                               CryptoHelper.EncryptUsernamePassword(user.Username,
                                                                                    null)),
                                           new ApplicationReader().GetApplicationsByUserWithPrivileges(session.UserID));

            ServerInfoBag sib = new ServerInfoBag(
                VirtualPathUtility.ToAbsolute("~/"),
                "3.0.0.2583",
                VirtualPathUtility.ToAbsolute("~/"));

            LocaleBag lb = new LocaleBag(locale.Lang.Name.ToLowerInvariant(), locale.CultureInfo == CultureInfo.InvariantCulture ? "invariant" : locale.CultureInfo.IetfLanguageTag,
                locale.TimeZone);

            Privitix.Directory.ContextBag contextBag =
                new Privitix.Directory.ContextBag(sb, sib, lb);
            return new SerializationWrapper(contextBag, "result");
        }

        /// <summary>
        /// Ends the caller's session: other servers are told to close it first, the browser cookie
        /// is cleared, logout activity is recorded, and the local Session object is closed last.
        /// </summary>
        public void Logout(int iApplicationID)
        {
            //FRAN-3584, close SessionLogin and all SessionApplication
            Session session = GetSession(iApplicationID);
            // The close is sent for this single session ID, wrapped in a one-element list.
            new SessionCloseMirrorer().TriggerCloseSessions(new List<long> {session.ID});


            // Clearing the cookie means later requests from this browser no longer carry the
            // session ID, even before the session is closed below.
            SessionCookie.Get(HttpContext.Current).Clear();

            if (HttpContext.Current != null && HttpContext.Current.Request.UrlReferrer != null) {
                // Unlike Login, the logout activity is registered without passing the session.
                new Privitix.Directory.Activity.ActivityManager().Register(HttpContext.Current != null &&
                   HttpContext.Current.Request.UrlReferrer.AbsolutePath.Contains("/m/") ? Privitix.Directory.Activity.InterfaceType.Mobile : Privitix.Directory.Activity.InterfaceType.Desktop,
                    Privitix.Directory.Activity.ActivityOptions.Logout);
                
            }

            // Do not close session in logout-command since
            // it conflict with other requests that might still
            // be waiting for this same session.
            session.Close();
        }

        /// <summary>
        /// Rebuilds the client context from the session ID stored in the cookie, authenticating it
        /// against the requested application, and adds that application's privileges to the bag.
        /// </summary>
        public SerializationWrapper GetSessionContext(int iApplicationID)
        {          
            SessionCookie cookie = SessionCookie.Get(HttpContext.Current);

            AuthenticationManager am = new AuthenticationManager();                        

            // The session ID from the cookie is checked again for the requested application, so a
            // cookie that is valid for one application does not by itself grant a context in
            // another.
            Session session = am.Authenticate(cookie.SessionID, "", iApplicationID);

            Locale locale = session.Locale;

            SessionBag sb = new SessionBag(session.ApplicationID,
                                           session.UserID, session.User.Username,
                                           HttpUtility.UrlEncode(
                                               CryptoHelper.EncryptUsernamePassword(session.User.Username,
                                                                                    session.User.Credentials.PasswordHash)),
                                           new ApplicationReader().GetApplicationsByUserWithPrivileges(session.UserID));

            ServerInfoBag
                sib = new ServerInfoBag(VirtualPathUtility.ToAbsolute("~/"), "3.0.0.2583", VirtualPathUtility.ToAbsolute("~/"));

            LocaleBag lb = new LocaleBag(locale.Lang.Name.ToLowerInvariant(), locale.CultureInfo == CultureInfo.InvariantCulture ? "invariant" : locale.CultureInfo.IetfLanguageTag, locale.TimeZone);

            // With application ID 0 the privileges stay null and PrivilegesBag is built from null;
            // any other ID loads the session's application privileges.
            IEnumerable<Privilege> privileges = null;
            if (iApplicationID != 0) {
                privileges = session.GetApplicationPrivileges();
            }

            PrivilegesBag privs = new PrivilegesBag(privileges);

            Privitix.Directory.ContextBag contextBag = new Privitix.Directory.ContextBag(sb, sib, lb, privs);

            // The cookie's application is filled in only when none is stored yet (0 or below), so
            // the first positive application requested sticks; a later call with another ID does
            // not overwrite it.
            if (iApplicationID > 0 && cookie.ApplicationID <= 0)
                cookie.ApplicationID = iApplicationID;

            return new SerializationWrapper(contextBag, "result");
        }


        /// <summary>
        /// Check if the specified application has a pending command
        /// in the queue.
        /// </summary>
        /// <returns>Returns true if the application is updating,
        /// false if not.</returns>
        [Obsolete("Override CommitAsync in CmdExe and use GetCommandByID instead.")]
        public bool ApplicationIsUpdating(int appId, int iApplicationID)
        {
            // The session is resolved for appId, while iApplicationID is the application whose
            // command queue is inspected; the two may differ.
            Session session = GetSession(appId);
            session.AssertApplicationPrivileges("_SiteAdminUILogin");
            bool isUpdating = false;
            CmdQueueItemBag cmdQueueItem = MergeApplicationCmdExe.GetLatestItem(iApplicationID);
            CmdQueueItemBag cmdEditApp = BatchEditApplicationCmdExe.GetLatestItem(iApplicationID);
            // Updating means either latest queue item exists and is neither Delivered nor
            // PermanentFailure; for example a Delivered merge item plus an edit item in any other
            // state gives true, and two null items give false.
            if ((cmdQueueItem != null &&
                !(cmdQueueItem.DeliveryStatus == DeliveryStatus.Delivered ||
                  cmdQueueItem.DeliveryStatus == DeliveryStatus.PermanentFailure)
                ) ||
                (cmdEditApp != null &&
                !(cmdEditApp.DeliveryStatus == DeliveryStatus.Delivered ||
                  cmdEditApp.DeliveryStatus == DeliveryStatus.PermanentFailure)
                ))
            {
                isUpdating = true;
            }

            return isUpdating;
        }

        /// <summary>
        /// Returns a queue item by ID; when the item exists the caller must have user-level access
        /// to the user who issued it.
        /// </summary>
        public CmdQueueItemBag GetCommandByID(int appId, int iQueueItemID)
        {
            Session session = GetSession(appId);
            CmdQueueItemReader cmdQueueReader = new CmdQueueItemReader();
            CmdQueueItemBag cmdQueueItem = cmdQueueReader.GetItemByID(iQueueItemID);
            // A missing item returns null without any access check, so the caller only learns that
            // no such item was found.
            if (cmdQueueItem != null)
                session.AssertUserLevelAccess(cmdQueueItem.ClientUserID);
            return cmdQueueItem;
        }

        /// <summary>
        /// Matches applications whose BOType string equals the full type name of
        /// VehicleTrackerApplication; a subclass's type name would not match.
        /// </summary>
        public static Predicate<ApplicationBag> matchVehicleTrackerApplication = (item) => item.BOType == typeof(VehicleTrackerApplication).FullName;
        /// <summary>
        /// Same exact-name match, for the site-admin application type.
        /// </summary>
        public static Predicate<ApplicationBag> matchSiteAdminApplication = (item) => item.BOType == typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName;

        /// <summary>
        /// Gets all vehicletracker applications.
        /// </summary>
        /// <returns> Collection of vehicletracker applications. </returns>
        internal IEnumerable<ApplicationBag> GetVehicleTrackerApplications(int iApplicationID)
        {
            // Because this is an iterator method, GetSession and the reads below run only when the
            // caller starts enumerating, not when the method is called.
            var session = GetSession(iApplicationID);

            // Load all applications
            var applicationReader = new ApplicationReader();        

            foreach (var item in applicationReader.GetAll(0, -1, matchVehicleTrackerApplication))
            {
                // Applications without the tagged _ReadApplication privilege are skipped instead
                // of failing the whole listing.
                if (!ApplicationTagManager.CheckTaggedApplicationPrivilege("_ReadApplication", item.ID, item.BOType))
                    continue;

                yield return item;
            }
        }

        /// <summary>
        /// Gets the server's License Status.
        /// </summary>
        /// <returns>The LicenseStatus object for the server.</returns>
        internal WelmeRel.Directory.Service.views.LicenseStatus GetLicenseStaus()
        {
            // License status is read through the site-admin application: it is loaded to get its
            // ID, the session is resolved for it, and the caller must hold the Settings privilege
            // on the License page's layout control.
            WelmeRel.Directory.Service.views.LicenseStatus licenseStatus = new WelmeRel.Directory.Service.views.LicenseStatus();

            WelmeRel.SiteAdminApplication.SiteAdminApplication siteAdminApplication = new WelmeRel.SiteAdminApplication.SiteAdminApplication();
            siteAdminApplication.Load();
            Session session = GetSession(siteAdminApplication.ID);

            // Get Layout control item
            var layoutControlBag = new Privitix.Web.UI.Access.LayoutControlReader().LoadByTabAndPageName("Settings", "License");
            session.AssertApplicationPrivilege("Settings", layoutControlBag.ID);

            // Get all the Applications we'll be looking at
            List<ApplicationBag> applications = new List<ApplicationBag>(GetVehicleTrackerApplications(siteAdminApplication.ID));

            LicenseManager LM = new LicenseManager();
            // The server-wide user limit and the number of users that need a license come from the
            // license manager, and each readable vehicle-tracker application is converted into its
            // own status entry.
            licenseStatus.ServerLicenseLimit = LM.MaximumAllowedUsers;
            licenseStatus.ServerLicenseUsed = LM.UsersThatRequiresLicense;
            licenseStatus.Applications = applications.ConvertAll<WelmeRel.Directory.Service.views.ApplicationLicenseStatus>(
                (app) => new WelmeRel.Directory.Service.views.ApplicationLicenseStatus(app));

            return licenseStatus;
        }

        /// <summary>
        /// Renames a user; checks run in order: both edit privileges, user-level access, membership
        /// in the session's application, then the site-admin and shared-user cases in UserFacade,
        /// before anything is written.
        /// </summary>
        public void ChangeUsername(int iApplicationID, int iUserID, string strUsername, string strName)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUsername", "_EditUsers");
            session.AssertUserLevelAccess(iUserID);

            //Check if user is in the application userlist
            if (!session.Application.IsInApplication(iUserID))
            {
                // A user outside the session's application is reported as not found in the
                // application, even when the access checks above passed.
                throw new AuthorizationException("User does not belong to this application",AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }

            UserFacade.AssertPrivilegeSiteAdminCase(session, iUserID);
            UserFacade.AssertSharedUserCase(session, iUserID);

            GateUser user = new GateUser();
            user.LoadByID(iUserID);
            user.Username = strUsername;
            user.Name = strName;
            user.Update();

            // The push command goes out only after Update, so receiving servers see the new
            // username and name.
            PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(iUserID);
            SendCommand(cmdPushUpdatedUser);
        }

        /// <summary>
        /// Same checks and push as ChangeUsername, but only _EditUsers is asserted and only the
        /// description changes.
        /// </summary>
        public void ChangeUserDescription(int iApplicationID, int iUserID, string strDescription)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUsers");
            session.AssertUserLevelAccess(iUserID);

            //Check if user is in the application userlist
            if (!session.Application.IsInApplication(iUserID))
            {
                throw new AuthorizationException("User does not belong to this application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }

            UserFacade.AssertPrivilegeSiteAdminCase(session, iUserID);
            UserFacade.AssertSharedUserCase(session, iUserID);

            WelmeRel.Online.GateUser user = new WelmeRel.Online.GateUser();
            user.LoadByID(iUserID);
            user.Description = strDescription;
            user.Update();

            PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(iUserID);
            SendCommand(cmdPushUpdatedUser);
        }

        /// <summary>
        /// Creates or updates a user from the bag, configures its devices and adds it to a role tag
        /// in one transaction, then returns the saved user and its entities.
        /// </summary>
        public SerializationWrapper SaveUser(int iApplicationID,
            GateUserBag gub, WelmeRel.Online.Directory.Representation.UserEntities entities, bool bActivated, string strTagName, bool bTagHidden)
        {     
            SerializationWrapper sw = null;
            Session session = GetSession(iApplicationID);

            // The transaction starts before the privilege check, so an authorization failure also
            // passes through the catch block and rolls back.
            Transaction transaction = session.BeginTransaction();

            try
            {
                session.AssertApplicationPrivileges("_EditUsers");

                // Only existing users (Id above 0) are checked for access and membership; a new
                // user has nothing to check yet.
                if (gub.Id > 0)
                {
                    session.AssertUserLevelAccess(gub.Id);

                    //Check if user is in the application userlist
                    if (!session.Application.IsInApplication(gub.Id))
                    {
                        throw new AuthorizationException("User does not belong to this application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                    }
                }

                GateUser user = new GateUser(gub);
                user.IsActivated = bActivated;
                // The configuration gets the locations, a phone number parsed from PhoneDevice
                // (MSISDN.Empty when it is null or empty), the email device and a name built from
                // the tag name and application ID, for example "Drivers" and 12 give
                // "Drivers_App12".
                GateUser.UserConfiguration config = new GateUser.UserConfiguration(entities.Locations,

                    // Use LW device to update usertrace.
                    new MSISDN?(!string.IsNullOrEmpty(entities.PhoneDevice) ? MSISDN.Parse(entities.PhoneDevice) : MSISDN.Empty),
                    entities.EmailDevice, strTagName + "_App" + iApplicationID);
                
                user.ConfigureEntities(config);
                user.Update();

                // The user is added to the role tag named by strTagName, and the tag's Hidden flag
                // is overwritten with bTagHidden on every save.
                RoleTagWriter tag = session.Application.GetRoleTag(strTagName);
                tag.Hidden = bTagHidden;
                tag.UserIDs.Add(user.ID);
                tag.Update();

                transaction.Commit();

                var gateUserReader = new GateUserReader();

                // Entities are read back after commit for the single saved user, and element 0 is
                // taken from the result.
                var iuser =
                    new List<WelmeRel.Online.Directory.Representation.UserEntities>(
                        gateUserReader.GetEntitiesByUsers(new int[] {user.ID}))[0];
                // The reply is a two-row, one-column array: [0,0] holds the user bag and [1,0] the
                // user's entities.
                sw = new SerializationWrapper(new object[,]
                                                  {
                                                      {user.ToBag()},
                                                      {iuser}
                                                  }, "result");

                PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(user.ID);
                SendCommand(cmdPushUpdatedUser);
            }
            catch (Exception e)
            {
                // Every exception is logged by type name and rethrown after the rollback below.
                m_nlog.ErrorException(e.GetType().ToString(), e);

                transaction.Rollback();
                throw;
            }            
            return sw;
        }

        /// <summary>
        /// Removal is not written here; after the checks a trusted remove command is sent, then the
        /// authentication cache and the NMEA session cache are reset.
        /// </summary>
        public void RemoveUser(int iApplicationID, int iUserID)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_EditUsers");
                session.AssertUserLevelAccess(iUserID);

                //Check if user is in the application userlist
                if (!session.Application.IsInApplication(iUserID))
                {
                    throw new AuthorizationException("User does not belong to this application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                RemoveUserCmdBuilder cmdRemoveUser = new RemoveUserCmdBuilder(iUserID, iApplicationID);
                // Sent with SendCommandTrusted, unlike the push commands elsewhere, which use
                // SendCommand.
                SendCommandTrusted(cmdRemoveUser);
                AuthenticationManager.Clear();
                ResetNmeaSessionCache();
            }
            catch (AuthorizationException aex)
            {
                // Only authorization failures are logged here; any other exception propagates
                // unlogged.
                m_nlog.Error(aex.Message);
                throw;
            }
        }    
    
     /// <summary>
     /// Searches users matching the query, optionally limited to one role tag; results the caller
     /// has no user-level access to are filtered out rather than rejected.
     /// </summary>
     public SerializationWrapper QueryUsers(int iApplicationID, string strQuery, string strTagName)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }
            
            // With no tag name the tag ID stays 0 and is passed to the reader as is.
            int iTagID = 0;
            if (!string.IsNullOrEmpty(strTagName))
            {
                RoleTagWriter tag = session.Application.GetRoleTag(strTagName);
                iTagID = tag.ID;
            }

            var gateUserReader = new GateUserReader();
            var users = gateUserReader.QueryUsers(strQuery, iTagID, 0, -1);

            // Each user is matched on its Id for the user-level filter.
            var promodUser =
                new SerializationWrapper(
                    session.FilterUserLevelDataAccess(users, (user) => user.Id), "result");
            return promodUser;
        }

        /// <summary>
        /// Lists, per role of the target application, the users the caller may impersonate; the
        /// caller needs _SiteAdminUILogin in the session's application, which may differ from
        /// iApplicationID.
        /// </summary>
        public SerializationWrapper GetUsersEligibleForImpersonation(int iSessionAppID, int iApplicationID)
        {
            Session session;
            try
            {
                session = GetSession(iSessionAppID);
                session.AssertApplicationPrivileges("_SiteAdminUILogin");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            List<TagUserView> usersAndTags = new List<TagUserView>();
            var app = new Application();
            app.LoadByID(iApplicationID);
            // The target counts as a site-admin application only when its BOType equals the full
            // site-admin type name.
            bool bIsSiteAdminApp = app.BOType == typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName;

            PrivilegeManager pm = new PrivilegeManager();
            List<RoleTag> tags = new List<RoleTag>(pm.GetRoles(iApplicationID));
            // Roles are sorted by name so the reply lists them in a stable order.
            tags.Sort((a, b) => a.Name.CompareTo(b.Name));

            RoleManager rm = new RoleManager(iSessionAppID, typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName);

            // Skip the default tag
            foreach (RoleTag tag in tags)
            {
                // The master role is left out entirely.
                if (tag.Kind == RoleTagKind.Master)
                    continue;

                // && binds tighter than ||, so this reads as (site-admin app and role grants
                // _SiteAdminUILogin) or (other app and role grants _WebLogin).
                if (bIsSiteAdminApp && tag.Privileges.Contains(new Privilege("_SiteAdminUILogin")) ||
                    !bIsSiteAdminApp && tag.Privileges.Contains(new Privilege("_WebLogin")))
                {
                    // An empty role skips the user query and yields an empty list.
                    List<GateUserBag> users = tag.UsersIDs.Count == 0 ? new List<GateUserBag>() : new List<GateUserBag>(new GateUserReader().GetUsersByIDs(tag.UsersIDs, 0, -1, true));

                    // Keep only users that may be impersonated
                    users = users.FindAll((x) =>
                                              {
                                                  // Users holding any role with _SiteAdminUILogin are
                                                  // kept in a site-admin application but, elsewhere,
                                                  // only when they are the current session user; users
                                                  // without it are kept only outside site-admin
                                                  // applications. So in a tracker application an admin
                                                  // other than the caller is dropped, while a plain
                                                  // user stays.
                                                  var priv =
                                                  rm.GetRolesByUserWithPrivilege(x.Id,
                                                                                 pm.GetPrivilege("_SiteAdminUILogin"));
                                                  // MoveNext only tests whether the role sequence has
                                                  // at least one element.
                                                  if (priv.GetEnumerator().MoveNext())
                                                  {
                                                      return bIsSiteAdminApp || Session.CurrentSession.UserID == x.Id;
                                                  }
                                                  return !bIsSiteAdminApp;
                                              });

                    // A role is added even when every user was filtered out, so it appears with an
                    // empty user list.
                    usersAndTags.Add(new TagUserView(tag, users));
                }
            }

            SerializationWrapper sw = new SerializationWrapper(usersAndTags, "result");

            return sw;

        }

        /// <summary>
        /// Lists users and their devices of any application for a caller with _SiteAdminUILogin in
        /// the session's application, under the key "users".
        /// </summary>
        public SerializationWrapper GetUsersByApplicationID(int iSessionAppID, int iApplicationID)
        {
            
            try
            {
                Session session = GetSession(iSessionAppID);
                session.AssertApplicationPrivileges("_SiteAdminUILogin");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            var uReader = new GateUserReader().GetGateUserAndDevicesByApplication(iApplicationID);
            SerializationWrapper sw = new SerializationWrapper(uReader, "users");

            return sw;
        }

        /// <summary>
        /// Lists users of a group within a view; the caller needs either _ReadViews on that view or
        /// application-wide _EditViews, and must also pass the group's own authorization.
        /// </summary>
        public SerializationWrapper GetUsersInGroup(int iApplicationID, string strGroupName, 
            int iViewID)
        {            
            Session session = GetSession(iApplicationID);

            bool bCanReadViewItemPrivilege = session.CheckApplicationPrivilege("_ReadViews", iViewID);

            if (!session.CheckApplicationPrivilege("_EditViews") &&
                !bCanReadViewItemPrivilege)
            {                                                
                throw new AuthorizationException("You have insufficient rights to perform this operation. Cannot read view", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // The group check runs after the view check, so failing either gives an
            // AuthorizationException.
            GroupAuthorize ga = new GroupAuthorize(strGroupName);
            if (!ga.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            var gateUserReader = new GateUserReader();            
            // Results are narrowed to users the caller has user-level access to, matched on user
            // Id.
            var sw = new SerializationWrapper(
                session.FilterUserLevelDataAccess(gateUserReader.GetUsersByApplicationAndGroup(iApplicationID, strGroupName, iViewID, true),
                (user) => user.Id), "users");

            return sw;
        }

        /// <summary>
        /// Unlike GetUsersInGroup, only _ReadViews on the given view is accepted here; _EditViews
        /// alone is not enough.
        /// </summary>
        public SerializationWrapper GetUpdatesForUsersInGroup(int iApplicationID, int iStartIndex, 
            int iStopIndex, int iViewID, DateTime dtSince)
        {
            Session session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_ReadViews", iViewID))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation Cannot read view",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            var gateUserReader = new GateUserReader();
            List<GateUserBag> users = new List<GateUserBag>(session.FilterUserLevelDataAccess(gateUserReader.GetUpdatesForUsersInGroup(
                iApplicationID, iStartIndex, iStopIndex, iViewID, dtSince), (user) => user.Id));


            SerializationWrapper sw = new SerializationWrapper(users, "users");
            return sw;
        }

        public SerializationWrapper GetUpdatedUsersInGroup(int iApplicationID, string strGroupName, int iStartIndex, 
            int iStopIndex, int iViewID, DateTime dtSince)
        {
            // Same paging and since-date arguments as GetUpdatesForUsersInGroup, plus the group
            // check; the view check runs first.
            Session session = GetSession(iApplicationID);

            GroupAuthorize ga = new GroupAuthorize(strGroupName);
            if (!session.CheckApplicationPrivilege("_ReadViews", iViewID))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation Cannot read view",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            if (!ga.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            var gateUserReader = new GateUserReader();

            List<GateUserBag> users = new List<GateUserBag>(session.FilterUserLevelDataAccess(gateUserReader.GetUsersByApplicationAndGroup(
                iApplicationID, strGroupName, iStartIndex, 
                iStopIndex, iViewID, dtSince, true), (user) => user.Id));

            SerializationWrapper sw = new SerializationWrapper(users, "users");
            return sw;
        }

        /// <summary>
        /// Changes the signed-in user's own password after checking the old one; the session's user
        /// is used, so no user ID is taken.
        /// </summary>
        public void ChangePassword(int iApplicationID, string strOldPassword, string strPassword)
        {
            try
            {
                Session session = GetSession(iApplicationID);
				// Callers with _SiteAdminUILogin skip the _ChangePassword requirement; everyone
				// else must hold it.
				if (session.CheckApplicationPrivilege("_SiteAdminUILogin") == false)
				{
					session.AssertApplicationPrivileges("_ChangePassword");
				}

                User user = session.User;
                
                UserFacade.AssertPrivilegeSiteAdminCase(session, user.ID);
                UserFacade.AssertSharedUserCase(session, user.ID);
                // The old password must match before the new one is even validated.
                if (!user.Credentials.CheckPassword(strOldPassword))
                {
                    throw new Exception("Old password did not match");
                }
                // A null password or one under three characters is rejected, so "ab" fails and
                // "abc" passes.
                if (strPassword == null || strPassword.Length < 3)
                {
                    throw new InvalidUsernameException("Invalid password");
                }
                user.Password = strPassword;
                user.Update();
            }
            catch (Exception e)
            {
                // Every exception, including the two thrown above, is logged with its type name
                // and rethrown.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }
        }
     

        /// <summary>
        /// Lists users of a role tag looked up by name; an empty name leaves the tag ID at 0, which
        /// is passed to the reader as is.
        /// </summary>
        public SerializationWrapper GetUsersInTag(int iApplicationID, string strTagName)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            int iTagID = 0;
            if (!string.IsNullOrEmpty(strTagName))
            {
                RoleTagWriter tag = session.Application.GetRoleTag(strTagName);
                iTagID = tag.ID;
            }

            var gateUserReader = new GateUserReader();
            var users = gateUserReader.GetUsersInTags(new int[] { iTagID }, 0, -1);

            var promodUser =
               new SerializationWrapper(
                   session.FilterUserLevelDataAccess(users, (user) => user.Id), "result");
            return promodUser;
        }

        /// <summary>
        /// Tag IDs are passed to the reader exactly as given, without checking that they belong to
        /// this application.
        /// </summary>
        public SerializationWrapper GetUsersInTags(int iApplicationID, int[] arrTagsID)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            var gateUserReader = new GateUserReader();

            var users = gateUserReader.GetUsersInTags(arrTagsID, 0,-1);

            var promodUser =
                new SerializationWrapper(
                    session.FilterUserLevelDataAccess(users, (user) => user.Id), "result");
            return promodUser;
        }

        /// <summary>
        /// Same flow as GetUsersInTags, keyed by user type IDs.
        /// </summary>
        public SerializationWrapper GetUsersInUserTypes(int iApplicationID, int[] arrUserTypesID)
        {
            var session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }
            
            var gateUserReader = new GateUserReader();
            var users = gateUserReader.GetUsersInUserTypes(arrUserTypesID, 0, -1);

            var promodUser =
                new SerializationWrapper(
                    session.FilterUserLevelDataAccess(users, (user) => user.Id), "result");
            return promodUser;
        }

        /// <summary>
        /// Unlike GetUsersInTag, the name is looked up as a user tag within this application, and
        /// an unknown name throws NotFoundException.
        /// </summary>
        public SerializationWrapper GetUsersInUserTag(int iApplicationID, string strTagName)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            int iTagID = 0;
            if (!string.IsNullOrEmpty(strTagName))
            {
                UserTagWriter utw = new UserTagWriter();
                utw.LoadByName(strTagName, iApplicationID);
                // IsNew after LoadByName means nothing matched the name in this application.
                if (utw.IsNew)
                {
                    throw new NotFoundException(string.Format("Tag '{0}' not found. AppID={1}", strTagName, iApplicationID));
                }
                iTagID = utw.ID;
            }

            var gateUserReader = new GateUserReader();
            var users = gateUserReader.GetUsersInTags(new int[] { iTagID }, 0, -1);

            var promodUser =
                new SerializationWrapper(
                    session.FilterUserLevelDataAccess(users, (user) => user.Id), "result");
            return promodUser;
        }

        /// <summary>
        /// Returns the user whose default driver ID matches; a bag with Id 0 is returned without a
        /// user-level access check.
        /// </summary>
        public SerializationWrapper GetUserByDefaultDriverID(int iApplicationID, int iDefaultDriverID)
        {
            Session session = GetSession(iApplicationID);

            try
            {
                session.AssertApplicationPrivileges("_ReadUsers");
            }
            catch (AuthorizationException aex)
            {
                m_nlog.Error(aex.Message);
                throw;
            }

            
            var gateUserReader = new GateUserReader();
            var users = gateUserReader.GetUserByDefaultDriverID(iDefaultDriverID);

            // Access is asserted only for a real user (Id above 0).
            if (users.Id > 0)
            {
                session.AssertUserLevelAccess(users.Id);
            }

            return new SerializationWrapper(users, "result");
        }

        /// <summary>
        /// Lists the applications of the session's user; no privilege beyond a valid session is
        /// checked.
        /// </summary>
        public SerializationWrapper GetCurrentApplications(int iApplicationID)
        {
            User usr = GetSession(iApplicationID).User;

            var applicationReader = new ApplicationReader();
            var apps = applicationReader.GetApplicationsByUser(usr.ID);

            return new SerializationWrapper(apps, "applications");
        }

        /// <summary>
        /// Stores a marker color attribute for a user; the caller needs _ReadUsers and user-level
        /// access to that user.
        /// </summary>
        public void SetUserMarkerColor(int iApplicationID, int iUserID, string strMarkerColor)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ReadUsers");
            session.AssertUserLevelAccess(iUserID);

            if (string.IsNullOrEmpty(strMarkerColor))
            {
                throw new ArgumentException("Invalid marker color format");
            }

            // - remove '#' if any
            strMarkerColor = strMarkerColor.Replace("#","");

            // Check for legal hex code
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^([A-Fa-f0-9]{6})$");
            if (!re.IsMatch(strMarkerColor))
            {
                throw new ArgumentException("Invalid marker color format: " + strMarkerColor);
            }

            // The attribute and the user's server timestamp are written in one transaction, and
            // the push follows only after Commit.
            using (AutoTransaction tran = new AutoTransaction())
            {
                GateUser gu = new GateUser();
                gu.LoadByID(iUserID);
                UserAttributeWriter uaw = new UserAttributeWriter();
                uaw.LoadByID(gu.ID);
                // The color is stored without '#', as six hex digits in the case the caller sent.
                uaw.Add(new Attribute<string>("MarkerColor", strMarkerColor));
                uaw.Update();

                // The user's server timestamp is moved to now along with the attribute change.
                gu.ServerUtcTimeStamp = DateTime.UtcNow;
                gu.Update();

                tran.Commit();
            }

            PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(iUserID);
            SendCommand(cmdPushUpdatedUser);
        }

        /// <summary>
        /// Same flow as SetUserMarkerColor for the expected fuel consumption attribute; only
        /// negative values are rejected, so 0 is accepted.
        /// </summary>
        public void SetUserExpectedFuelConsumption(int iApplicationID, int iUserID, double dExpectedFuelConsumption)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ReadUsers");
            session.AssertUserLevelAccess(iUserID);

            if (dExpectedFuelConsumption < 0)
            {
                throw new ArgumentException("Invalid fuel consumption value.");
            }

            using (AutoTransaction tran = new AutoTransaction())
            {
                GateUser gu = new GateUser();
                gu.LoadByID(iUserID);
                UserAttributeWriter uaw = new UserAttributeWriter();
                uaw.LoadByID(gu.ID);
                uaw.Add(new Attribute<double>("ExpectedFuelConsumption", dExpectedFuelConsumption));
                uaw.Update();

                gu.ServerUtcTimeStamp = DateTime.UtcNow;
                gu.Update();

                tran.Commit();
            }

            PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(iUserID);
            SendCommand(cmdPushUpdatedUser);
        }

        /// <summary>
        /// Returns the user tags of the application; only a valid session is required.
        /// </summary>
        public SerializationWrapper GetTagsInApplication(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            var tagReader = new UserTagReader();
            var tags = tagReader.GetByApplication(iApplicationID);

            return new SerializationWrapper(tags, "tags");
        }

        /// <summary>
        /// Every application-tag method below calls this first, so they all require
        /// _SiteAdminUILogin in the session's application.
        /// </summary>
        private void EnsureApplicationTagPrivileges(int iApplicationID)
        {                        
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_SiteAdminUILogin");                       
        }

        public SerializationWrapper GetApplicationTags(int iApplicationID)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return new SerializationWrapper(atm.GetApplicationTags(iApplicationID), "result");
        }

        public SerializationWrapper GetApplicationTagsByApplication(int iApplicationID, int iTaggedApplicationID)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return new SerializationWrapper(atm.GetApplicationTagsByApplication(iApplicationID, iTaggedApplicationID), "result");
        }

        public SerializationWrapper GetApplicationIdsByApplicationTag(int iApplicationID, int iApplicationTagID)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return new SerializationWrapper(atm.GetApplicationIDsByApplicationTag(iApplicationID, iApplicationTagID), "result");
        }

        public int CreateApplicationTag(int iApplicationID, string strApplicationTagName)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.CreateApplicationTag(iApplicationID, strApplicationTagName);
        }

        /// <summary>
        /// Only the tag ID is passed on; iApplicationID serves the privilege check alone.
        /// </summary>
        public bool ModifyApplicationTag(int iApplicationID, int iApplicationTagID, string strApplicationTagName)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.ModifyApplicationTag(iApplicationTagID, strApplicationTagName);
        }

        public bool RemoveApplicationTag(int iApplicationID, int iApplicationTagID)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.RemoveApplicationTag(iApplicationTagID);
        }

        public bool AssignApplication(int iApplicationID, int iApplicationTagID, int iApplicationIDToTag)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.AssignApplication(iApplicationTagID, iApplicationIDToTag);
        }

        public bool UnassignApplication(int iApplicationID, int iApplicationTagID, int iTaggedApplicationID)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.UnassignApplication(iApplicationTagID, iTaggedApplicationID);
        }

        /// <summary>
        /// arrApplicationIDs and bClean are handed to the manager unchanged.
        /// </summary>
        public bool AssignApplications(int iApplicationID, int iApplicationTagID, int[] arrApplicationIDs, bool bClean)
        {
            EnsureApplicationTagPrivileges(iApplicationID);

            ApplicationTagManager atm = new ApplicationTagManager();
            return atm.AssignApplications(iApplicationTagID, arrApplicationIDs, bClean);
        }
        
        /// <summary>
        /// Returns the views of the application the caller may read, sorted by name under the key
        /// "views".
        /// </summary>
        public SerializationWrapper GetViews(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            // Check privilege.
            ViewAuthorize va = new ViewAuthorize(false);
            // ViewAuthorize is a first gate; the AuthorizedReader below then keeps only views for
            // which _ReadViews holds.
            if (!va.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            
            // Load the views the session may read.
            ViewReader vr = new ViewReader();            
            AuthorizedReader<View> ar = new AuthorizedReader<View>();
            List<View> lst = new List<View>(ar.Read(vr.GetByApplication(iApplicationID), session, "_ReadViews"));

            // Sort alphabetically
            lst.Sort((a, b) => a.Name.CompareTo(b.Name));

            return new SerializationWrapper(lst, "views");
        }

		/// <summary>
		/// Get all device definitions corresponding to an specific supported protocol.
		/// </summary>
		/// <param name="iApplicationID"> Id of the application to which the protocol belongs. </param>
		/// <param name="strProtocolID"> Device definition's protocol id. </param>
		/// <returns>
		/// All device definitions corresponding to the supported protocol.
		/// </returns>
		public IEnumerable<DeviceDefinition> GetDeviceDefinitionsByProtocol(int iApplicationID, string strProtocolID)
		{
			// Lists device definitions of one protocol for callers with _SiteAdminUILogin.
			Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_SiteAdminUILogin");
			List<DeviceDefinition> ar = null;
			try
			{
				var ddReader = new DeviceDefinitionReader();
				ar = new List<DeviceDefinition>(ddReader.LoadByProtocol(strProtocolID));
                // Definitions that do not support a device mapper, or whose RequireGuiInput is
                // null, are removed.
                ar.RemoveAll(dd => !dd.SupportDeviceMapper || dd.RequireGuiInput == null);
            }
            catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw ex;
			}
			return ar;
		}

        /// <summary>
        /// Get all available device definitions.
        /// </summary>
        /// <param name="iApplicationID"> Id of the application to which the protocol belongs. </param>
        /// <returns>
        /// All device definitions in the system.
        /// </returns> 
        public IEnumerable<DeviceDefinition> GetDeviceDefinitions(int iApplicationID)
        {
            // DeviceManagementAuthorize is built with false here, as in the other read-only device
            // definition methods.
            DeviceManagementAuthorize dma = new DeviceManagementAuthorize(false);
            if (!dma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            IEnumerable<DeviceDefinition> ar = null;
            try
            {
                var ddReader = new DeviceDefinitionReader();
                ar = new List<DeviceDefinition>(ddReader.LoadAllForProtocols());
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
            return ar;
        }

        /// <summary>
        /// Get all device definitions corresponding to a collection of mapped MessageFieldDictionaries.
        /// </summary>
        /// <param name="iApplicationID"> Id of the application to which the dictionary devices belong. </param>
        /// <param name="iMessageFieldDictionaryIDs"> The mapped MessageFieldDictionaries id to query. </param>
        /// <returns> All device definitions in the system. </returns>
        public IEnumerable<DeviceDefinition> GetDeviceDefinitionByMessageFieldDictionaries(int iApplicationID, int[] iMessageFieldDictionaryIDs)
        {
            // A null or empty ID array returns an empty array before any session lookup or
            // authorization.
            if (iMessageFieldDictionaryIDs == null || iMessageFieldDictionaryIDs.Length == 0)
            {
                return new DeviceDefinition[0];
            }
            DeviceManagementAuthorize dma = new DeviceManagementAuthorize(false);
            if (!dma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            var ddReader = new DeviceDefinitionReader();
            return ddReader.LoadByMessageFieldDictionaries(iMessageFieldDictionaryIDs);

        }

        /// <summary>
        /// Get a device definition corresponding to the specified field dictionary.
        /// </summary>
        /// <param name="iApplicationID">The id of the application.</param>
        /// <param name="iFieldDictionaryId">The field dictionary id.</param>
        /// <returns>A device definition corresponding to the specified field dictionary. </returns>
        public DeviceDefinition GetDeviceDefinition(int iApplicationID, int iFieldDictionaryId)
        {
            // The ID is a field dictionary (device mapper) ID; the mapper is loaded first and its
            // DeviceDefinitionId selects the definition.
            DeviceManagementAuthorize dma = new DeviceManagementAuthorize(false);
            if (!dma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            DeviceDefinition dd = null;
            try
            {
                var mfdm = new DeviceDefinitionMapper();
                mfdm.LoadByID(iFieldDictionaryId);
                var ddReader = new DeviceDefinitionReader();
                dd = ddReader.GetByID(mfdm.DeviceDefinitionId);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
            return dd;
        }

        /// <summary>
        /// Returns the message fields of a namespace under "msgFields" for callers passing the
        /// gate-message authorization.
        /// </summary>
        public SerializationWrapper GetMessageFieldsByNamespace(int iApplicationID, string strNamespace)
        {
            GateMessageAuthorize gma = new GateMessageAuthorize(false);
            if (!gma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            var mfr = new MessageFieldReader();
            return new SerializationWrapper(mfr.GetMessageFieldByNamespace(strNamespace), "msgFields");
        }

		/// <summary>
		/// Get an MessageFieldDictionaryCollection corresponding to a supported device protocol of a specific application.
		/// </summary>
		/// <param name="iApplicationId">The id of the application.</param>
		/// <returns>A MessageFieldDictionaryCollection corresponding to the applications ID. </returns>
        public DeviceDefinitionMapperCollection GetFieldDictionaries(int iApplicationId)
        {
            // Returns the device mappers of a vehicle-tracker application.
            DeviceMapperAuthorize dma = new DeviceMapperAuthorize(false);

            if (!dma.Authorize(GetSession(iApplicationId)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            DeviceDefinitionMapperCollection fdc = null;
            try
            {
                var vta = new VehicleTrackerApplication();
                vta.LoadByID(iApplicationId);
                // Any application whose BOType is not exactly the vehicle-tracker type raises
                // InvalidOperationException, which is logged and rethrown.
                if (vta.BOType != typeof (VehicleTrackerApplication).FullName)
                {
                    throw new InvalidOperationException();
                }
                fdc = vta.FieldDictionaries;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
            return fdc;
        }

		/// <summary>
		/// Save an MessageFieldDictionary 
		/// </summary>
		/// <param name="iApplicationID">The applications Id.</param>
		/// ///
		/// <param name="strName">The name of the deviceMapper.</param>
		/// ///
		/// <param name="strDescription">The description of the deviceMapper.</param>
		/// ///
		/// <param name="arrInFieldIds">IDs of the input MessageFields.</param>
		/// ///
		/// <param name="arrOutFieldIds">IDs of the output MessageFields.</param>
		/// ///
		/// <param name="arrMultiplicator">Input multiplicators.</param>
		/// ///
		/// <param name="arrConstant">Input constants.</param>
        public void SetMessageFieldDictionary(int iApplicationID, string strName,
                                              string strDescription,
                                              int[] arrInFieldIds, int[] arrOutFieldIds,
                                              string[] arrMultiplicator, double[] arrConstant, bool[] arrSaveOnChange, int iDeviceDefinitionID, int[] arrScriptOutFieldIds,
                                              string[] arrScripts, string[] arrEditorContexts, JsonObject jsonTripDefinition)
        {
            // Creation reuses the edit path with mapper ID -1; authorization is checked here and
            // again inside EditMessageFieldDictionary.
            var dma = new DeviceMapperAuthorize(true);
            if (!dma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            EditMessageFieldDictionary(iApplicationID, -1, strName, strDescription, arrInFieldIds, arrOutFieldIds, arrMultiplicator, arrConstant, arrSaveOnChange, iDeviceDefinitionID, arrScriptOutFieldIds, arrScripts, arrEditorContexts, jsonTripDefinition);
        }

        /// <summary>
        /// Edit an MessageFieldDictionary / DeviceMapper with the specified device mapper Id.
        /// </summary>
        /// <param name="iApplicationID">The applications Id.</param>
        /// <param name="iDeviceMapperID">The id of the device mapper to edit.</param>
        /// ///
        /// <param name="strName">The name of the deviceMapper.</param>
        /// ///
        /// <param name="strDescription">The description of the deviceMapper.</param>
        /// ///
        /// <param name="arrInFieldIds">IDs of the input MessageFields.</param>
        /// ///
        /// <param name="arrOutFieldIds">IDs of the output MessageFields.</param>
        /// ///
        /// <param name="arrMultiplicator">Input multiplicators.</param>
        /// ///
        /// <param name="arrConstant">Input constants.</param>
        public void EditMessageFieldDictionary(int iApplicationID, int iDeviceMapperID, string strName,
                                               string strDescription, 
                                               int[] arrInFieldIds, int[] arrOutFieldIds,
                                               string[] arrMultiplicator, double[] arrConstant, 
                                               bool[] arrSaveOnChange, int iDeviceDefinitionID, int[] arrScriptOutFieldIds,
                                               string[] arrScripts, string[] arrEditorContexts, JsonObject jsonTripDefinition)
        {
            // Rewrites a device mapper in full: field entries, scripts (with the scripting
            // privilege), and the trip definition are replaced from the arrays, or a new mapper is
            // added to the application when the ID is 0 or below. After commit, caches are cleared
            // and devices that used the mapper are disconnected.
            Session session = GetSession(iApplicationID);
            var dma = new DeviceMapperAuthorize(true);
            if (!dma.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                // Each output field may occur once; for example [4, 7, 4] fails on the second 4.
                var nFields = new List<int>();
                foreach (int iFieldID in arrOutFieldIds)
                {
                    if (nFields.Contains(iFieldID))
                    {
                        const string strError = "Same output field cannot be used multiple times.";
                        throw new DirectoryException(strError,strError);
                    }
                    nFields.Add(iFieldID);
                }

                // Script outputs are checked separately, so one field may appear both as a mapped
                // output and as a script output.
                var nScriptFields = new List<int>();
                foreach (int iFieldID in arrScriptOutFieldIds)
                {
                    if (nScriptFields.Contains(iFieldID))
                    {
                        const string strError = "Same output field cannot be used multiple times.";
                        throw new DirectoryException(strError, strError);
                    }
                    nScriptFields.Add(iFieldID);
                }

                // arrMultiplicator, arrConstant and arrSaveOnChange are not length-checked, yet
                // the loop below reads them at every index of arrInFieldIds, so they must be at
                // least that long.
                if (arrInFieldIds.Length != arrOutFieldIds.Length)
                {
                    throw new InvalidOperationException("In MessageField array does not match the length of Out MessageField array");
                }

                if(arrScriptOutFieldIds.Length!= arrScripts.Length)
                {
                    throw new InvalidOperationException("Script Out MessageField array does not match the length of script array");
                }

                if(arrScriptOutFieldIds.Length != arrEditorContexts.Length)
                {
                    throw new InvalidOperationException("Script Out MessageField array does not match the length of script editor context array");
                }

                // Without this privilege existing scripts are left as they are and incoming
                // scripts are ignored.
                bool bHasScriptingPrivilege = session.CheckApplicationPrivilege("_EditDeviceMapperScript");
                // Filled with the devices using the mapper before the edit, and disconnected only
                // after commit.
                var oldDevicesIds = new List<int>();

                var vta = new VehicleTrackerApplication();
                vta.LoadByID(iApplicationID);

                var dmap = new DeviceDefinitionMapper();

                using (var transaction = new AutoTransaction())
                {
                    // Edit DeviceMapper
                    if (iDeviceMapperID > 0)
                    {
                        // Devices are collected before the mapper changes.
                        var devReader = new DeviceReader();
                        foreach (DeviceBag dev in devReader.GetByMessageFieldDictionary(iDeviceMapperID))
                        {
                            oldDevicesIds.Add(dev.ID);
                        }
                        dmap.LoadByID(iDeviceMapperID);

                        // The ownership check runs only when a mapper was found; the mapper must
                        // belong to this application's admin group.
                        if (dmap.ID > 0 && dmap.GroupId != session.Application.AdminGroup.ID)
                        {
                            throw new AuthorizationException("The item does not belong to the current application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                        }

                        // Field entries are cleared and rebuilt from the arrays, so any entry left
                        // out of the request is dropped.
                        dmap.ClearFieldEntries();
                        if(bHasScriptingPrivilege)
                        {
                            // Editor contexts are deleted only for scripts whose output field is
                            // absent from the new script list; contexts of kept fields are
                            // overwritten by the save loop near the end.
                            foreach(var script in dmap.Scripts)
                            {
                                bool bShouldDeleteScriptEditorContext = true;
                                foreach (int outField in arrScriptOutFieldIds)
                                {
                                    if (outField == script.OutMessageField.ID)
                                    {
                                        bShouldDeleteScriptEditorContext = false;
                                    }
                                }
                                if(bShouldDeleteScriptEditorContext)
                                {
                                    var manager = new ScriptEditorContextManager();
                                    manager.DeleteContextsForAllUsers(script);
                                }
                            }
                            dmap.ClearScripts();
                        }
                        
                        // The trip definition is always cleared because exactly one is added again
                        // below.
                        dmap.ClearTripDefinitions();
                        // The cleared state is written before the new content is added.
                        dmap.Update();
                    }
                        // Create new DeviceMapper
                    else
                    {
                        // The device definition is set only on creation, so an edit cannot change
                        // it.
                        dmap.DeviceDefinitionId = iDeviceDefinitionID;
                        vta.AddMessageFieldDictionaryToApplication(dmap);
                    }
                    dmap.Name = strName;
                    dmap.Description = strDescription;

                    MessageFieldReader mfr = MessageFieldReader.GetReader();
                    // Here an unknown field ID is not skipped: Value on an empty nullable throws
                    // InvalidOperationException and the transaction is not committed.
                    for (int i = 0; i < arrInFieldIds.Length; i++)
                    {
                        MessageField? mfIn = mfr.FindMessageField(arrInFieldIds[i]);
                        MessageField? mfOut = mfr.FindMessageField(arrOutFieldIds[i]);
                        string strMultiplicator = arrMultiplicator[i];
                        double dConstant = arrConstant[i];
                        bool bSaveOnChange = arrSaveOnChange[i];
                        dmap.AddFieldEntry(dmap.NewFieldEntry(mfIn.Value, mfOut.Value, strMultiplicator, dConstant, bSaveOnChange));
                    }

                    if(bHasScriptingPrivilege)
                    {
                        for (int i = 0; i < arrScriptOutFieldIds.Length; i++)
                        {
                            MessageField? mfOut = mfr.FindMessageField(arrScriptOutFieldIds[i]);
                            string strScript = arrScripts[i];
                            // Unlike the field entries, an unknown script output field is skipped
                            // silently.
                            if(mfOut.HasValue)
                            {
                                MessageFieldDictionaryScript scriptData = dmap.NewScript(mfOut.Value, strScript);
                                dmap.AddScript(scriptData);
                            }
                        }
                    }
                    
                    // The JSON must hold tripDefinitionType, outputFieldId, extendedIdle and
                    // minIdleTime; the two numbers are read via ToString and Int32.Parse, so both
                    // a JSON number and a numeric string are accepted.
                    string tripDefinitionType = (string)jsonTripDefinition["tripDefinitionType"];
                    Int32 iOutputFieldId = Int32.Parse(jsonTripDefinition["outputFieldId"].ToString());
                    bool fExtendedIdle = (bool)jsonTripDefinition["extendedIdle"];
                    Int32 iMinIdleTime = Int32.Parse(jsonTripDefinition["minIdleTime"].ToString());
                    // Enum.IsDefined with a string matches member names case-sensitively, so a
                    // name in a different case is rejected.
                    if (!Enum.IsDefined(typeof(TripDefinitionType), tripDefinitionType))
                    {
                        throw new DirectoryException("TripDefinitionType is not valid");
                    }

                    if (iMinIdleTime < 0)
                    {
                        throw new DirectoryException("Minimum Idle Time has to be 0 or above");
                    }

                    TripDefinitionType type = (TripDefinitionType)Enum.Parse(typeof(TripDefinitionType), tripDefinitionType);
                    // GPS-movement trips take no message field; every other type needs an existing
                    // boolean field, else a DirectoryException is thrown.
                    if(type == TripDefinitionType.GpsMovement)
                    {
                        MessageFieldDictionaryTripDefinition def = dmap.NewTripDefinition(null, type, fExtendedIdle, iMinIdleTime);
                        dmap.AddTripDefinition(def);
                    }
                    else
                    {
                        MessageField? mfOut = mfr.FindMessageField(iOutputFieldId);
                        if (mfOut.HasValue)
                        {
                            if (mfOut.Value.FieldType == typeof(Boolean))
                            {
                                MessageFieldDictionaryTripDefinition def = dmap.NewTripDefinition(mfOut, type, fExtendedIdle, iMinIdleTime);
                                dmap.AddTripDefinition(def);
                            }
                            else
                            {
                                throw new DirectoryException("Trip Definition is mapped to a non boolean MessageField Type");
                            }
                        }
                        else
                        {
                            throw new DirectoryException("MessageField was not found for Trip Definition");
                        }
                    }
                    
                    // Validation runs on the complete mapper before it is written.
                    dmap.Validate();
                    dmap.Update();

                    // For each script the first output-field match in the request supplies its
                    // editor context; a null context leaves the stored one untouched.
                    ScriptEditorContextManager scm = new ScriptEditorContextManager();
                    foreach(var script in dmap.Scripts)
                    {
                        for (int i = 0; i < arrScriptOutFieldIds.Length; i++)
                        {
                            if(script.OutMessageField.ID == arrScriptOutFieldIds[i])
                            {
                                if(arrEditorContexts[i] != null)
                                {
                                    scm.Save(script, arrEditorContexts[i]);
                                }
                                break;
                            }
                        }
                    }
                    // Only here does the whole edit become permanent; any exception before this
                    // point leaves it uncommitted.
                    transaction.Commit();
                }
                // These steps run after commit in their own try, and a failure is only logged at
                // info level, so the saved mapper is not reported as failed.
                try
                {
                    Device.ClearMapperCache();
                    SendCommandTrusted(new Cache(new Device(), ICacheAction.Clear));
                    // The disconnect uses the device list from before the edit; a newly created
                    // mapper has none.
                    DisconnectDevice(oldDevicesIds);
                }
                catch (Exception ex)
                {
                    m_nlog.InfoException("Disconnecting devices faild.", ex);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

         /// <summary>
		/// Remove an MessageFieldDictionary 
		/// </summary>
		/// <param name="iMessageFieldDictionaryID">The id of the field dictionary to remove.</param>
		/// <param name="iApplicationID">The applications Id.</param>
        public void RemoveMessageFieldDictionary(int iApplicationID, int iMessageFieldDictionaryID)
        {
            // Deletes a device mapper: one with scripts also needs _EditDeviceMapperScript, and it
            // must belong to this application's admin group.
            Session session = GetSession(iApplicationID);
            var dma = new DeviceMapperAuthorize(true);
            if (!dma.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                // The devices using the mapper are gathered before it is removed, since afterwards
                // they can no longer be found through it.
                var devReader = new DeviceReader();
                var oldDevicesIds = new List<int>();
                foreach (DeviceBag dev in devReader.GetByMessageFieldDictionary(iMessageFieldDictionaryID))
                {
                    oldDevicesIds.Add(dev.ID);
                }
                var fieldMap = new MessageFieldDictionary();

                using (var transaction = new AutoTransaction())
                {
                    fieldMap.LoadByID(iMessageFieldDictionaryID);
                    if (fieldMap.Scripts.Count > 0 && !session.CheckApplicationPrivilege("_EditDeviceMapperScript"))
                    {
                        throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                    }
                    if (fieldMap.GroupId != session.Application.AdminGroup.ID)
                    {
                        throw new AuthorizationException("The item does not belong to the current application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                    }


                    // Editor contexts of every script are deleted for all users before the mapper
                    // itself is removed.
                    var manager = new ScriptEditorContextManager();
                    foreach(var script in fieldMap.Scripts)
                    {
                        manager.DeleteContextsForAllUsers(script);
                    }

                    // Remove only marks the mapper; Update writes the deletion.
                    fieldMap.Remove();
                    fieldMap.Update();
                    transaction.Commit();
                }
                // As in the edit path, post-commit failures are logged and swallowed.
                try
                {
                    Device.ClearMapperCache();
                    SendCommandTrusted(new Cache(new Device(), ICacheAction.Clear));
                    DisconnectDevice(oldDevicesIds);
                }
                catch (Exception)
                {
                    m_nlog.Info("Disconnecting devices faild");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns one editor context per script of the dictionary, in the dictionary's script
        /// order; both mapper edit rights and the scripting privilege are required.
        /// </summary>
        public SerializationWrapper GetFieldScriptEditorContextsByDictionary(int iApplicationID, int iMessageFieldDictionaryID)
        {
            Session session = GetSession(iApplicationID);
            var dma = new DeviceMapperAuthorize(true);
            if (!dma.Authorize(session) || !session.CheckApplicationPrivilege("_EditDeviceMapperScript"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            var manager = new ScriptEditorContextManager();
            var list = new List<string>();
            var dictionary = new MessageFieldDictionary();
            dictionary.LoadByID(iMessageFieldDictionaryID);
            foreach(var script in dictionary.Scripts)
            {
                list.Add(manager.Load(script));
            }
            return new SerializationWrapper(list, "data");
        }

		/// <summary>
		/// Return all devices registered to the users application.
		/// </summary>
		/// <param name="iApplicationID">The applications Id.</param>
		/// <param name="iUserID">The user id to get the devices from.</param>
		public SerializationWrapper GetDevicesByUser(int iApplicationID, int iUserID)
		{
			// The owner's ID is given to the authorizer, which is built with false as its second
			// argument here, against true in AddDevice.
			DeviceManagementAuthorize dma = new DeviceManagementAuthorize(iUserID, false, true);
			if (!dma.Authorize(GetSession(iApplicationID)))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			var devReader = new DeviceReader();
            return new SerializationWrapper(devReader.GetByOwnerID(iUserID), "devices");
		}

        /// <summary>
		/// Add a new device to an account.
        /// </summary>
        /// <param name="iApplicationID">The applications Id.</param>
        /// <param name="iOwnerID">The user that the device should be added to.</param>
        /// <param name="strDeviceName">The name of the device.</param>
        /// <param name="strIMEI">The unique device id.</param>
        /// <param name="strMSISDN">Phone number to the device.</param>
        /// <param name="strEmail">The email address or ID for the device.</param>
        /// <param name="strIP">IP to device.</param>
        /// <param name="strPort">Port to IP.</param>
        /// <param name="strAPN">Access Point Name</param>
        /// <param name="strGPRSUsername">Username for the GPRS connection.</param>
        /// <param name="strGPRSPassword">Password for the GPRS connection.</param> 
        /// <param name="strProtocolID">DeviceType from the DirectorySchema.</param>
        /// <param name="iDeviceMapID">The Id of the devices DeviceMapper.</param>
        /// <param name="iMobileNetworkID">The Id of the MobileNetwork the device is connecting to.</param>
        /// <returns> "OK" when the add command has been sent. </returns>
		public String AddDevice(int iApplicationID, int iOwnerID, string strDeviceName, string strIMEI,
            string strMSISDN, string strEmail, string strIP, string strPort,
            string strAPN, string strGPRSUsername, string strGPRSPassword, 
            string strProtocolID, int iDeviceMapID, int iDeviceDefinitionID, int iMobileNetworkID, string strDevicePassword, List<OneWireBag> lstOneWireVariables)
        {
            // Queues the creation of a device for a user through a trusted command and returns
            // "OK" once it and the owner push are sent, not once the device exists.
            DeviceManagementAuthorize dma = new DeviceManagementAuthorize(iOwnerID, true, true);
            if (!dma.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Empty optional strings become null, so the command builder sees "" and null alike;
            // the name, IMEI and protocol ID are passed through unchanged.
            strAPN = string.IsNullOrEmpty(strAPN) ? null : strAPN;
            strGPRSUsername = string.IsNullOrEmpty(strGPRSUsername) ? null : strGPRSUsername;
            strGPRSPassword = string.IsNullOrEmpty(strGPRSPassword) ? null : strGPRSPassword;
            strMSISDN = string.IsNullOrEmpty(strMSISDN) ? null : strMSISDN;
            strEmail = string.IsNullOrEmpty(strEmail) ? null : strEmail;
            strIP = string.IsNullOrEmpty(strIP) ? null : strIP;
            strPort = string.IsNullOrEmpty(strPort) ? null : strPort;
            strDevicePassword = string.IsNullOrEmpty(strDevicePassword) ? null : strDevicePassword;
            lstOneWireVariables = lstOneWireVariables == null ? new List<OneWireBag>() : lstOneWireVariables;

            // Without a port string the port stays 0; a non-numeric string throws FormatException
            // from int.Parse.
            int port = 0;
            if(strPort != null)
            {
                port = int.Parse(strPort);
            }

            AddDeviceCmdBuilder cmdAddDevice = new AddDeviceCmdBuilder(iOwnerID,
                strDeviceName, strIMEI, MSISDN.Parse(strMSISDN), strEmail, strIP, port, strAPN,
                strGPRSUsername, strGPRSPassword, strProtocolID, 0, iDeviceMapID, iDeviceDefinitionID, iMobileNetworkID, strDevicePassword, false, lstOneWireVariables);

            SendCommandTrusted(cmdAddDevice);

			PushUpdatedUserCmdBuilder cmdPushUpdatedUser =
    			new PushUpdatedUserCmdBuilder(iOwnerID);
			SendCommand(cmdPushUpdatedUser);
            return "OK";
        }

        #region Links

        /// <summary>
        /// _ViewLinks is enough; without it the caller must hold _EditLinkItems, so either
        /// privilege gives read access.
        /// </summary>
        public IEnumerable<LinkItemBag> GetGenericLinkItems(int iApplicationID)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_ViewLinks")) session.AssertApplicationPrivileges("_EditLinkItems");

            IEnumerable<LinkItemBag> ar = null;
            try
            {
                var liReader = new LinkItemReader();
                
                ar = liReader.GetByApplication(iApplicationID);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }

            return ar;
        }

        /// <summary>
        /// Saves link items from parallel arrays and deletes those in arrDeletedIDs, returning the
        /// bag of each saved item.
        /// </summary>
        public IEnumerable<LinkItemBag> SaveGenericLinkItems(int iApplicationID, int[] arrIDs, string[] arrStringIDs, string[] arrNames, int[] arrDeletedIDs)
        {
            var session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditLinkItems");

            // Index i of arrIDs, arrStringIDs and arrNames describes one item, so the three
            // lengths must match.
            if (arrIDs.Length != arrStringIDs.Length || arrStringIDs.Length != arrNames.Length)
                throw new ArgumentException("Input array lengths do not match.");

            Array.ForEach(arrNames, x => 
            { 
                if (string.IsNullOrEmpty(x))
                    throw new ArgumentException("Name cannot be empty.");
            });

            Array.ForEach(arrStringIDs, x =>
            {
                if (string.IsNullOrEmpty(x))
                    throw new ArgumentException("ID cannot be empty.");
            });

            // String IDs must be unique within the request, for example ["a", "b", "a"] fails with
            // "Duplicate ID: a"; clashes with stored items are not checked here.
            List<string> encounteredIDs = new List<string>();
            foreach (var id in arrStringIDs)
            {
                if (encounteredIDs.Contains(id))
                    throw new ArgumentException("Duplicate ID: " + id);
                encounteredIDs.Add(id);
            }

            var linkItems = new List<LinkItemBag>();
           
            using (var transaction = new AutoTransaction())
            {
                for (int i = 0; i < arrIDs.Length; ++i)
                {
                    var linkItem = new LinkItem();
                    bool updated = false;
                    // ID 0 creates a new item and sets its application and string ID; an existing
                    // item keeps its string ID and only has its friendly name changed.
                    if (arrIDs[i] == 0)
                    {
                        linkItem.ApplicationID = iApplicationID;
                        linkItem.StringID = arrStringIDs[i];
                        updated = true;
                    }
                    else
                    {
                        linkItem.LoadByID(arrIDs[i]);
                        // Items of another application are refused, and the exception leaves the
                        // transaction uncommitted.
                        if (linkItem.ApplicationID != iApplicationID)
                            throw new Exception("Cannot edit a link item from a different application.");

                        // An existing item is rewritten only when its friendly name differs.
                        updated = linkItem.FriendlyName != arrNames[i];
                    }

                    if (updated)
                    {
                        linkItem.FriendlyName = arrNames[i];
                        linkItem.Update();
                    }

                    // Every item is returned, whether or not it was written.
                    linkItems.Add(linkItem.ToBag());
                }

                bool items_deleted = false;
                foreach (int iDeleteID in arrDeletedIDs)
                {
                    items_deleted = true;
                    var item = new LinkItem();
                    item.LoadByID(iDeleteID);
                    // IDs that load nothing (ID stays 0) are skipped silently.
                    if (item.ID > 0)
                    {
                        item.Remove();
                        item.Update();
                    }
                }

                // The removal command is sent whenever arrDeletedIDs was non-empty, even if none
                // of the IDs existed, and it goes out before the transaction commits.
                if (items_deleted == true) {
                    // Send removal instruction to other servers
                    var cmd = new RemoveLinkRecordsCmdBuilder(iApplicationID, 0, DateTime.MinValue, DateTime.MaxValue, new int[0], arrDeletedIDs,
                        LinkableTypeManager.GetLinkableType(new LinkItem()).ID, true); // Link type for LinkItem
                    SendCommand(cmd);
                }

                transaction.Commit();
            }               

            return linkItems;           
        }

        /// <summary>
        /// Returns link periods in the given time range for the chosen namespaces, users, items and
        /// item types; the caller needs _ViewLinks.
        /// </summary>
        public IEnumerable<LinkPeriod> GetLinkPeriods(int iApplicationID, DateTime dtFrom, DateTime dtTo, 
            int[] arrNamespaceIDs, int[] arrUserIDs, int[] arrItemIDs, string[] arrItemType)
        {
            var session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ViewLinks");
            
            var retArray = new List<LinkPeriod>();

            // Only dtTo earlier than dtFrom is rejected, so an empty range with equal times is
            // accepted.
            if (dtTo < dtFrom)
                throw new Exception("Invalid period specified.");

          
            try
            {
                LinkNamespace[] namespaces;

                // An empty namespace list means every namespace of the application; listed IDs are
                // looked up in the cache as given.
                if (arrNamespaceIDs.Length > 0)
                {
                    namespaces = Array.ConvertAll(arrNamespaceIDs, x => LinkNamespaceCache.GetCache().GetByID(x));
                }
                else
                {
                    namespaces = LinkNamespaceCache.GetCache().GetByApplication(iApplicationID).ToArray();
                }

                // Item type names are matched on full type name; an unknown name makes Find return
                // null and reading ID throws.
                var ltIds = Array.ConvertAll(arrItemType, x => LinkableTypeManager.GetAll().Find(y => y.Type.FullName == x).ID);

                foreach (var ns in namespaces)
                {
                    // Results are concatenated namespace by namespace in namespace order.
                    retArray.AddRange(ns.GetLinkPeriods(dtFrom, dtTo, arrUserIDs, arrItemIDs, ltIds)); 
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
            
            return retArray;
        }


        /// <summary>
        /// Either _ViewLinks or _EditLinkNamespace gives access.
        /// </summary>
        public IEnumerable<LinkNamespace> GetLinkNamespaces(int iApplicationID)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_ViewLinks")) session.AssertApplicationPrivileges("_EditLinkNamespace");

            try
            {
                return LinkNamespaceCache.GetCache().GetByApplication(iApplicationID);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns one namespace only to callers with _EditLinkNamespace, and only when it belongs
        /// to this application.
        /// </summary>
        public LinkNamespace GetLinkNamespaceByID(int iApplicationID, int iNamespaceID)
        {
            var session = GetSession(iApplicationID);
            try
            {
                if (session.CheckApplicationPrivilege("_EditLinkNamespace"))
                {
                    var ns = LinkNamespaceCache.GetCache().GetByID(iNamespaceID);
                    if (ns.ApplicationID == iApplicationID)
                        return ns;
                }
                // Missing rights and a namespace of another application both end here with the
                // same AuthorizationException, which the catch below also logs.
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates or renames a namespace, then clears the local namespace cache and sends a clear
        /// command to the servers.
        /// </summary>
        public void SaveLinkNamespace(int iApplicationID, int iNamespaceID, string strName, bool bAutoLogout)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_EditLinkNamespace"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // strName must not be null, and a name made only of whitespace is rejected.
            if (string.IsNullOrEmpty(strName.Trim()))
            {
                const string strError = "Name cannot be empty.";
                throw new DirectoryException(strError, strError);
            }

            try
            {
                var ns = new LinkNamespaceWriter();
                ns.LoadByApplicationAndID(iApplicationID, iNamespaceID);
                // ID 0 after the load means no namespace with that ID exists in this application,
                // so a new one is written; only new names are barred from starting with '_'.
                if (ns.ID == 0 && strName[0] == '_')
                {
                    const string strError = "Name cannot start with '_'.";
                    throw new DirectoryException(strError, strError);
                }

                ns.ApplicationID = iApplicationID;
                ns.Name = strName;
                ns.AutoLogout = bAutoLogout;
                ns.Update();
                // The local cache is cleared first, then the same clear is sent to running
                // servers.
                LinkNamespaceCache.GetCache().Clear();
                Cache cmdCache = new Cache(LinkNamespaceCache.GetCache(), ICacheAction.Clear);
                SendCommandTrusted(cmdCache);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        public void RemoveLinkNamespace(int iApplicationID, int iNamespaceID)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_EditLinkNamespace"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Names starting with '_' mark default namespaces, which cannot be removed; this check
            // runs outside the try, so it is not logged.
            var ns = LinkNamespaceCache.GetCache().GetByID(iNamespaceID);
            if (ns.Name[0] == '_')
            {
                throw new Exception("Cannot remove default namespaces.");
            }

            try
            {
                // The removal of the namespace's link records is sent before the namespace itself
                // is deleted.
                SendCommand(new RemoveLinkRecordsCmdBuilder(iApplicationID, iNamespaceID, false));

                var lnWriter = new LinkNamespaceWriter();
                lnWriter.LoadByApplicationAndID(iApplicationID, iNamespaceID);
                lnWriter.Remove();
                lnWriter.Update();                

                LinkNamespaceCache.GetCache().Clear();                

                Cache cmdCache = new Cache(LinkNamespaceCache.GetCache(), ICacheAction.Clear);
                SendCommandTrusted(cmdCache);

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the application's link scripts for callers with _EditLinkScript.
        /// </summary>
        public IEnumerable<LinkScriptBag> GetLinkScripts(int iApplicationID)
        {
            var session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditLinkScript");

            List<LinkScriptBag> ar = null;
            try
            {
                var lsReader = new LinkScriptReader();
                ar = new List<LinkScriptBag>(lsReader.GetByApplication(iApplicationID, false));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
            return ar;
        }

        public LinkScriptBag GetLinkScriptByID(int iApplicationID, int iScriptID)
        {
            var session = GetSession(iApplicationID);

            try
            {
                if (!session.CheckApplicationPrivilege("_EditLinkScript"))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                var lsReader = new LinkScriptReader();
                // Returns one script of this application together with its tags and its stored
                // editor context.
                LinkScriptBag script = lsReader.GetByApplicationAndID(iApplicationID, iScriptID, false);
                
                var manager = new ScriptEditorContextManager();
                // Tag IDs are resolved through UserTagReader, so tags that no longer load drop out
                // of the list; an empty list skips the query.
                List<int> tags = script.TagIDs.Count == 0 ? new List<int>() : new List<UserTag>(new UserTagReader().GetByIDs(script.TagIDs)).ConvertAll(x => x.ID);
                return new LinkScriptBag(script.ID, script.Name, script.Script, script.Disabled, tags, manager.Load(script));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates or updates a link script with its tags and editor context, and disconnects users
        /// whose tags are affected so the change reaches them.
        /// </summary>
        public void SaveLinkScript(int iApplicationID, int iScriptID, string strName, string strScript, string strEditorContext, bool bDisabled, int[] arrTagIDs)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_EditLinkScript"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            // strName and strScript must not be null, and whitespace-only values are rejected.
            if (string.IsNullOrEmpty(strName.Trim()))
            {
                const string strError = "Name cannot be empty.";
                throw new DirectoryException(strError, strError);
            }

            if (string.IsNullOrEmpty(strScript.Trim()))
            {
                const string strError = "Script cannot be empty.";
                throw new DirectoryException(strError, strError);
            }

            try
            {
                using (var transaction = new AutoTransaction())
                {
                    bool bDefault = false;
                    bool bScriptChanged = false;

                    // Edit or create script
                    var ls = new LinkScriptWriter();
                    if (iScriptID > 0)
                    {
                        ls.LoadByApplicationAndID(iApplicationID, iScriptID);
                        // A stored name starting with '_' marks a default script; its name and
                        // text are left unchanged below, while Disabled and the tags can still
                        // change.
                        bDefault = ls.Name[0] == '_';
                    }
                    else
                    {
                        ls.ApplicationID = iApplicationID;
                    }

                    if (!bDefault)
                    {
                        // A non-default script may not be given a name starting with '_'.
                        if (strName[0] == '_')
                        {
                            const string strError = "Name cannot start with '_'.";
                            throw new DirectoryException(strError, strError);
                        }

                        ls.Name = strName;

                        // bScriptChanged becomes true when the text or the Disabled flag actually
                        // changes.
                        if (ls.Script != strScript)
                        {
                            bScriptChanged = true;
                            ls.Script = strScript;
                        }
                    }

                    if (ls.Disabled != bDisabled)
                    {
                        bScriptChanged = true;
                        ls.Disabled = bDisabled;
                    }

                    // Tags are diffed instead of replaced: stored [1, 2, 3] and requested [2, 4]
                    // give new [4] and removed [1, 3], so the script ends with [2, 4].
                    var listNewTags = new List<int>(arrTagIDs);
                    var listTagsToRemove = new List<int>(ls.TagIDs);

                    Array.ForEach(arrTagIDs, iTagID =>
                    {
                        if (ls.TagIDs.Contains(iTagID))
                        {
                            listNewTags.Remove(iTagID);
                            listTagsToRemove.Remove(iTagID);
                        }
                    });

                    listTagsToRemove.ForEach(iTagID => ls.TagIDs.Remove(iTagID));
                    ls.TagIDs.AddRange(listNewTags);

                    ls.Update();
                    var manager = new ScriptEditorContextManager();
                    // The editor context is saved on every call, even when the script text did not
                    // change.
                    manager.Save(ls.ToBag(), strEditorContext);


                    // Disconnect targets: with a changed script, the removed tags plus all current
                    // tags; otherwise the removed plus the new tags. With the example above that
                    // is [1, 3, 2, 4] or [1, 3, 4].
                    if (bScriptChanged)
                    {
                        listTagsToRemove.AddRange(ls.TagIDs);
                    }
                    else
                    {  // Only restart for new tags
                        listTagsToRemove.AddRange(listNewTags);
                    }

                    // Only restart those who is changed on the server
                    if (listTagsToRemove.Count > 0)
                    {
                        // Force server to disconnect users that might have
                        // lost link script permission.
                        WelmeRelClientCmd cmdClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                        // The disconnect is sent over a direct server connection as the system
                        // user, before the transaction commits.
                        cmdClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                        DisconnectDeviceCmdBuilder cmdDiscDev = new DisconnectDeviceCmdBuilder(listTagsToRemove.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.TagIDs);
                        cmdClient.CmdToServer(cmdDiscDev);
                        cmdClient.Disconnect();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes a script by ID within this application, then deletes its editor contexts for all
        /// users; the two steps share no transaction.
        /// </summary>
        public void RemoveLinkScript(int iApplicationID, int iScriptID)
        {
            var session = GetSession(iApplicationID);

            try
            {
                if (!session.CheckApplicationPrivilege("_EditLinkScript"))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                var ls = new LinkScriptWriter();
                ls.LoadByApplicationAndID(iApplicationID, iScriptID);
                ls.Remove();
                ls.Update();

                var manager = new ScriptEditorContextManager();
                manager.DeleteContextsForAllUsers(ls.ToBag());
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Test-runs a link script against parameter values and one user, and returns the log and
        /// generated records instead of storing anything.
        /// </summary>
        public SerializationWrapper RunLinkScript(int iApplicationID, string strScript, string strUsername, 
            string strTrackPoint, int[] arrParameterFieldIds, string[] arrParameterValues,
            int[] arrPreviousFieldIds, string[] arrPreviousValues, string[] arrTestRecords)
        {
            var session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_EditLinkScript"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            //
            // Test parameters, to make sure nothing strange is sent.
            //

            var arrOutFieldIds = new List<int>();
            foreach (int iFieldID in arrParameterFieldIds)
            {
                if (arrOutFieldIds.Contains(iFieldID))
                {
                    const string strError = "Same output field cannot be used multiple times.";
                    throw new DirectoryException(strError, strError);
                }
                arrOutFieldIds.Add(iFieldID);
            }

            if (strScript == null || strScript.Trim() == "")
            {
                const string strError = "Script cannot be empty.";
                throw new DirectoryException(strError, strError);
            }

            // The maximum script length is read from site settings at each call.
            int maxScriptLength = (int)SettingsManager.GetSiteSettings().GetValue("LinkScriptMaxLength", typeof(SiteSettings).FullName, typeof(int), 1500);
            if (strScript.Length > maxScriptLength)
            {
                string strError = "Script is too long. Character limit: " + maxScriptLength.ToString();
                throw new DirectoryException(strError, strError);
            }

            var mfr = MessageFieldReader.GetReader();
            var listGmr = new List<GateMessageRecord>();

            //
            // Parameter, each record is on the form of:
            //  fieldId:value
            // example: 3:223443  Where 3 is speedField ID and 223 is Speed.
            //
            
            for (int i = 0; i < arrParameterFieldIds.Length; i++)
            {
                // Parameter field IDs that match no message field are skipped.
                var mf = mfr.FindMessageField(arrParameterFieldIds[i]);
                if (mf != null)
                {
                    GateMessageRecord gmr = null;
                    var value = mf.Value;
                    // Booleans go through Boolean.Parse, doubles are parsed with the session's
                    // culture (so "3,5" in a comma-decimal locale is 3.5), and every other type
                    // keeps the raw string.
                    if (value.FieldType.FullName == typeof(bool).FullName)
                    {
                        gmr = GateMessageRecord.NewRecord(value, Boolean.Parse(arrParameterValues[i]));
                    }
                    else if(value.FieldType.FullName == typeof(double).FullName)
                    {
                        gmr = GateMessageRecord.NewRecord(value, Double.Parse(arrParameterValues[i], session.Locale.CultureInfo));
                    }
                    else
                    {
                        gmr = GateMessageRecord.NewRecord(value, arrParameterValues[i]);
                    }

                    // Treat them as "from message" so that scripts may be executed
                    // on them. (Links are now a kind of gatemessages.)
                    gmr.FromMessage = true;

                    // Mark the field as unchanged if the new value is the same as
                    // the original field value.
                    var idx = Array.FindIndex(
                        arrPreviousFieldIds ?? new int[] {}, x => x == arrParameterFieldIds[i]);

                    // A parameter is marked unchanged when its previous value string equals the
                    // new one; arrPreviousFieldIds may be null, but arrPreviousValues must line up
                    // with it index by index.
                    if (idx >= 0 && arrPreviousValues[idx] == arrParameterValues[i])
                        gmr.Unchanged = true;

                    listGmr.Add(gmr);
                }
            }

            // Without a track point the message uses an empty position and velocity at the current
            // UTC time.
            TrackPoint tp = strTrackPoint != null ? ScriptHelper.ParseTrackPointJson(strTrackPoint) :
                new TrackPoint(new Position(), new Velocity(), DateTime.UtcNow);

            // _ReadUsers is asserted only after the parameters are parsed, so malformed input may
            // fail before the privilege check.
            session.AssertApplicationPrivileges("_ReadUsers");
                        
            GateUser user = null;
            try
            {
                user = new GateUser();
                // A user outside the application and a user without user-level access get the same
                // UserNotFoundException message, so the caller cannot tell the two apart.
                user.LoadByUsername(strUsername);
                if (!session.Application.IsInApplication(user.ID))
                {
                    throw new Privitix.Directory.DAO.UserNotFoundException("The user was not found.");
                }
                if (!session.CheckUserLevelAccess(user.ID))
                {
                    throw new Privitix.Directory.DAO.UserNotFoundException("The user was not found.");
                }
            }
            catch (Privitix.Directory.DAO.UserNotFoundException)
            {
                throw;
            }

            // The logger collects the script's output and goes into the result with the records
            // and link items the evaluator generated.
            var scriptRunner = new EditorScriptLogger();
            var scripEvaluator = new LinkScriptEvaluator();
            scripEvaluator.SetScriptLogger(scriptRunner);
            var lsb = new LinkScriptBag(0, "", strScript, false, null);
            var listLinks = new List<LinkRecord>();
            var gmsg = new GateMessage(tp, listGmr.ToArray(), DateTime.UtcNow, user.ID, 0);
            try
            {
                scripEvaluator.TestRun(lsb, listLinks, user, gmsg);
                return new LinkScriptRunResult(scriptRunner, scripEvaluator.GeneratedRecords, scripEvaluator.GeneratedLinkItems).Serialize();
            }
            catch (Exception ex)
            {
                // A failing script is reported inside the result, along with whatever it generated
                // before failing, rather than thrown.
                return new LinkScriptRunResult(scriptRunner, ex, scripEvaluator.GeneratedRecords, scripEvaluator.GeneratedLinkItems).Serialize();
            }
        }

        #endregion


        #region Flag

        /// <summary>
        /// Sends a command to the welmerel server to close all the flag notifiers for the indicated user.
        /// </summary>
        /// <param name="iApplicationID">The id of the application used to get the session.</param>
        /// <param name="strOperation">The operation (the same operation is not closed in the same transaction).</param>
        /// <param name="iUserID">The id of the user to close all the flag notifiers for.</param>
        /// <exception cref="Exception">Gets thrown if the logged in user does not have privilege to close notifiers for the user specified.</exception>
        public void CloseFlagNotifier(int iApplicationID, string strOperation, int iUserID)
        {
            try
            {
                // The caller needs user-level access to the target user; the command is then sent
                // over a direct server connection as the current session user.
                Session session = GetSession(iApplicationID);

                session.AssertUserLevelAccess(iUserID);

                CloseFlagNotifierCmdBuilder cmdCFNB = new CloseFlagNotifierCmdBuilder(strOperation, iUserID);
                
                WelmeRelClientCmd cmdClient = new WelmeRelClientCmd(
                    ServerCapabilities.ServiceAddress(), 
                    ServerCapabilities.TcpNmeaPort());
                
                // Connects with the "TRUST" mode, the current user's username and a null password.
                cmdClient.Connect("TRUST", Session.CurrentSession.User.Username, null);
                
                cmdClient.CmdToServer(cmdCFNB);
                
                cmdClient.Disconnect();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }

        }

        #endregion

        #region GateMessage

        // Get the gategatemessage nearest the selected time.
        public SerializationWrapper FindGateMessage(int iApplicationID, int iUserID, DateTime time)
        {
            // Returns the gate message nearest to the given time for one user, stripped of fields
            // the caller may not read.
            Session session = GetSession(iApplicationID);
            session.AssertUserLevelAccess(iUserID);

            // The reader comes from a factory keyed by the session user and application.
            var gateMessageReader = TrackReaderFactory.GetGateMessageReader(session.UserID, iApplicationID);

            var gateMessage = gateMessageReader.FindGateMessage(iUserID, time);

            gateMessage = GateMessageReader.FilterByMessageFieldPrivilege(session, gateMessage);

            return new SerializationWrapper(gateMessage, "result");
        }

        /// <summary>
        /// Gets the message information of the specified TrackInfo Id from the specified start date ( a GateMessage will also be returned if it was 
        /// the closest message from the StartDate.
        /// </summary>
        /// <param name="iApplicationID">The Id of the Application to which the user belongs.</param>
        /// <param name="iTrackInfoID">The Id of the TrackInfo.</param>
        /// <param name="dtStart">The start datetime.</param>
        /// <param name="dtEnd">The end datetime.</param>
        /// <param name="iStartIndex">Start Index.</param>
        /// <param name="iStopIndex">Stop index.</param>
        /// <param name="bValid">Valid.</param>
        /// <param name="arrFields">Inner fields.</param>
        /// <returns>ArrayList containing GateMessages with inner gatemessagerecords. </returns>
        public SerializationWrapper GetGateMessagesByTrackInfoId(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex, bool bValid, string[] arrFields)
        {
            // Returns messages of one track, optionally reduced to the named fields, with field
            // scripts evaluated; rights are checked against the track's owner.
            Session session = GetSession(iApplicationID);

            WelmeRel.Tracks.TrackInfo targetTrackInfo = new WelmeRel.Tracks.TrackInfo();
            targetTrackInfo.LoadByID(iTrackInfoID);
            GateMessageAuthorize gva = new GateMessageAuthorize(targetTrackInfo.OwnerID, false);
            if (!gva.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Get time in UTC
            DateTime startTime = dtStart.ToUniversalTime();
            DateTime endTime = dtEnd.ToUniversalTime();

            // Try to load from off-line storage
            var gateMessageReader = TrackReaderFactory.GetGateMessageReader(session.UserID, iApplicationID);
            Privitix.ObjectEvent.ObjectEventManager oem = new Privitix.ObjectEvent.ObjectEventManager();
            // The track info is signaled with "Load" before its messages are read.
            oem.Signal(targetTrackInfo, "Load", null);

            List<GateMessage> gateMessageList;
            List<MessageFieldDictionaryScript> scripts = null;

            // Only evaluate field scripts created by this user.
            scripts = FieldScriptEvaluator.GetFieldScriptsByUser(targetTrackInfo.ParentOwnerID > 0 ? targetTrackInfo.ParentOwnerID : targetTrackInfo.OwnerID);

            //Remove fields not requested by client
            if (arrFields != null)
            {
                // Scripts whose output field was not requested are dropped, so no unused values
                // are computed.
                scripts.RemoveAll(
                    delegate(MessageFieldDictionaryScript script)
                        {
                            return !Array.Exists(arrFields, (string fieldName) => fieldName == script.OutMessageField.Name);
                        });    
            }

            //Remove fields not allowed by session
            scripts.RemoveAll(expr => !session.CheckApplicationPrivilege("_ReadMessageFields", expr.OutMessageField.ID));

            // Paging runs over all messages of the track before the date filter: start 10 and stop
            // 30 skip 10 and take 20; a negative start counts as 0; a negative stop takes
            // everything. A page can therefore hold fewer messages than the span.
            int iStart = Math.Max(0, iStartIndex);
            int iCount = iStopIndex < 0 ? int.MaxValue : iStopIndex - iStart;

            var messages = GateMessageReader.EmulateMessageRecords(gateMessageReader.GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, DateTime.MaxValue, bValid),
                    new Dictionary<int, GateMessageRecord>())
                .Skip(iStart)
                .Take(iCount)
                .Where(message => message.TrackPoint.UTC >= startTime && message.TrackPoint.UTC <= endTime)
                .ToList();

            if (scripts != null && scripts.Count > 0)
            {
                // Scripts run only on the messages left after paging and the date filter.
                messages = FieldScriptEvaluator.RunInParallel(messages, scripts);
            }

            //Remove fields not requested by client
            if (arrFields != null)
            {
                // Each message keeps only the requested fields; a message that loses none is
                // reused as is, others are rebuilt with their IDs and timestamps.
                gateMessageList = new List<GateMessage>(messages.Count);
                var dicFieldNames = new Dictionary<string, object>();
                foreach (string strFieldName in arrFields)
                {
                    dicFieldNames[strFieldName] = null;
                }
                foreach (GateMessage gmessage in messages)
                {
                    int iOriginalLength = gmessage.RecordCount;
                    var needles = new List<GateMessageRecord>(gmessage.Records);
                    needles.RemoveAll(record => !dicFieldNames.ContainsKey(record.Field.Name));

                    if (needles.Count == iOriginalLength)
                        gateMessageList.Add(gmessage);
                    else
                        gateMessageList.Add(new GateMessage(gmessage.LongID, gmessage.TrackPoint, needles.ToArray(), 
                            gmessage.ServerTimeStamp, gmessage.UserID, gmessage.DeviceID, gmessage.TrackInfoID));
                }
            }
            else
            {
                gateMessageList = messages;
            }

            // A last privilege filter removes fields the caller may not read, whether raw or
            // produced by scripts.
            return new SerializationWrapper(GateMessageReader.FilterByMessageFieldPrivilege(session, gateMessageList), "gateMessages");

        }


        /// <summary>
        /// Returns the latest unique records of one user, with a speed recalculated by the server,
        /// evaluated field scripts and fields the caller may not read removed, newest first.
        /// </summary>
        public SerializationWrapper GetLatestGateRecords(int iApplicationID, int iUserId, bool bFilterNotUsed)
        {
            Session session = GetSession(iApplicationID);
            var gateMsgSec = new GateMessageAuthorize(iUserId, false);
            if (!gateMsgSec.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            var gateMessageReader = new GateMessageReader();
            var latestGateMsg = new List<GateMessage>(gateMessageReader.LoadLatestUniqueRecordsByUser(iUserId, bFilterNotUsed));

            var bFoundSpeed = false;

            //
            // Speed is always calculated by the server. We override the speed field to a calculated value
            // always. Priority should always this result. Fixes FRAN-2772.
            //
            for (int i = 0; i < latestGateMsg.Count; i++)
            {
                var msg = latestGateMsg[i];
                // Field names are compared case-insensitively, so "SPEED" matches as well.
                var record = msg.Records.FindIf(rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (record != null)
                {
                    var lst = new List<GateMessageRecord>(msg.Records.FindAll(
                        rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) != 0));

                    // Overrides the speed field.
                    record = Device.CreateSpeedRecord(iUserId, null, record);
                    if (record != null)
                    { 
                        lst.Add(record);
                        bFoundSpeed = true;
                    }
                    
                    latestGateMsg[i] = new GateMessage(msg.TrackPoint, lst.ToArray(), msg.ServerTimeStamp, msg.UserID, msg.DeviceID);
                    // Only the first message carrying a speed record is rewritten.
                    break;
                }
            }

            // When no speed was produced, one is computed from the user's stored track point and
            // added as an extra message stamped with the user's server timestamp.
            if (!bFoundSpeed)
            {
                // No gatemessage found. So we will do a little cheesy hack here. We take the latest TrackPoint and
                // calculate a GateMessage record for it.
                GateUser user = new GateUser();
                user.LoadByID(iUserId);
                var spd = Device.CreateSpeedRecord(iUserId, user.TrackPoint, null);
                if (spd != null)
                    latestGateMsg.Add(new GateMessage(user.TrackPoint, new[] { spd }, user.ServerUtcTimeStamp, user.ID, 0));
            }

            //
            // Evaluate all scripts.
            //

            FieldScriptHelper.EvaluateFieldScripts(iUserId, session, latestGateMsg);


            //
            // Sort out fields that user don't have privilege to read.
            //

            latestGateMsg = new List<GateMessage>(GateMessageReader.FilterByMessageFieldPrivilege(session, latestGateMsg));

            // Sorting by server timestamp descending puts the newest message first.
            latestGateMsg.Sort((gmA, gmB) => gmB.ServerTimeStamp.CompareTo(gmA.ServerTimeStamp)); // Ensure latest date is first!

            return new SerializationWrapper(latestGateMsg, "gateMessages");
        }

        /// <summary>
        /// Runs the latest-records pipeline for several users and keeps, for each requested field,
        /// only the newest record per user, keyed "userId_fieldId" (user 42, field 7 gives "42_7");
        /// link namespace values are added when the caller has _ViewLinks.
        /// </summary>
        public Dictionary<string, GateMessageRecord> GetLatestGateRecordsRange(int iApplicationID, int[] arrUserIds, int[] arrMsgFieldIds)
        {
            Session session = GetSession(iApplicationID);
            var preUniqueUsers = new Dictionary<KeyValuePair<int, int>, KeyValuePair<GateMessageRecord, DateTime>>();
            var gateMessageReader = new GateMessageReader();
            // Records for all users are loaded in one read before any user is authorized.
            Dictionary<int, List<GateMessage>> dicGm = gateMessageReader.LoadSimplifiedLatestUniqueRecordsByUserRange(arrUserIds, true);

            foreach (var userId in arrUserIds)
            {
                var gateMsgSec = new GateMessageAuthorize(userId, false);
                // One user the caller may not read fails the whole request.
                if (!gateMsgSec.Authorize(session))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
                var bFoundSpeed = false;

                var latestGateMsg = new List<GateMessage>();
                latestGateMsg.AddRange(dicGm[userId]);

                //
                // Speed is always calculated by the server. We override the speed field to a calculated value
                // always. Priority should always this result. Fixes FRAN-2772.
                //
                for (var i = 0; i < latestGateMsg.Count; i++)
                {
                    var msg = latestGateMsg[i];
                    var record = msg.Records.FindIf(rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (record != null)
                    {
                        var lst = new List<GateMessageRecord>(msg.Records.FindAll(
                            rec => string.Compare("Speed", rec.Field.Name, StringComparison.InvariantCultureIgnoreCase) != 0));

                        // Overrides the speed field.
                        record = Device.CreateSpeedRecord(userId, null, record);
                        if (record != null)
                        {
                            lst.Add(record);
                            bFoundSpeed = true;
                        }

                        latestGateMsg[i] = new GateMessage(msg.TrackPoint, lst.ToArray(), msg.ServerTimeStamp, msg.UserID, msg.DeviceID);
                        break;
                    }
                }

                if (!bFoundSpeed)
                {
                    // No gatemessage found. So we will do a little cheesy hack here. We take the latest TrackPoint and
                    // calculate a GateMessage record for it.
                    var user = new GateUser();
                    user.LoadByID(userId);
                    var spd = Device.CreateSpeedRecord(userId, user.TrackPoint, null);
                    if (spd != null)
                        latestGateMsg.Add(new GateMessage(user.TrackPoint, new[] { spd }, user.ServerUtcTimeStamp, user.ID, 0));
                }


                //
                // Evaluate all scripts.
                //

                FieldScriptHelper.EvaluateFieldScripts(userId, session, latestGateMsg);


                //
                // Sort out fields that user don't have privilege to read.
                //

                latestGateMsg = new List<GateMessage>(GateMessageReader.FilterByMessageFieldPrivilege(session, latestGateMsg));

                latestGateMsg.Sort((gmA, gmB) => gmB.ServerTimeStamp.CompareTo(gmA.ServerTimeStamp)); // Ensure latest date is first!


                foreach (var gmsg in latestGateMsg)
                {
                    foreach (var rec in gmsg.Records)
                    {
                        // Only requested fields with non-null data are considered.
                        if (Array.FindIndex(arrMsgFieldIds, x => x == rec.Field.ID) != -1 && rec.RecordData != null)
                        {
                            var key = new KeyValuePair<int, int>(userId, rec.Field.ID);

                            // A record's time is its track point UTC, or the server timestamp when
                            // the message has no track point.
                            var messageDateTime = gmsg.TrackPoint != null ? gmsg.TrackPoint.UTC : gmsg.ServerTimeStamp;

                            KeyValuePair<GateMessageRecord, DateTime> foundRecord;
                            if (preUniqueUsers.TryGetValue(key, out foundRecord))
                            {
                                // A strictly later record replaces the stored one; on equal times
                                // the first one seen is kept.
                                if (messageDateTime > foundRecord.Value)
                                {
                                    preUniqueUsers[key] = new KeyValuePair<GateMessageRecord, DateTime>(rec, messageDateTime);
                                }
                            }
                            else
                            {
                                preUniqueUsers.Add(key, new KeyValuePair<GateMessageRecord, DateTime>(rec, messageDateTime));
                            }
                        }
                    }
                }
            }
            var localUniqueUsers = new Dictionary<string, GateMessageRecord>();
            foreach (var record in preUniqueUsers)
            {
                var userId = record.Key.Key;
                var recordField = record.Key.Value;
                var rec = record.Value.Key;
                localUniqueUsers.Add(string.Format("{0}_{1}", userId, recordField), rec);
            }

            // For each namespace and user, a synthetic record holds the active link names joined
            // by spaces, prefixed with "[@username]" when a container is active; for example links
            // "A" and "B" in container "truck1" give "[@truck1] A B".
            if (session.CheckApplicationPrivilege("_ViewLinks"))
            {
                var userTimeZone = Session.CurrentSession.Locale.TimeZone;
                // Insert new current time links for each requested user
                foreach (var ns in LinkNamespaceCache.GetCache().GetByApplication(iApplicationID))
                {
                    foreach (var userId in arrUserIds)
                    {
                        var linkReader = new LinkRecordReader();
                        var lnkRecords = new List<LinkRecord>(linkReader.GetActiveLinkRecordsAtTimestamp(ns.ID, userId, DateTime.UtcNow, false, ns.AutoLogout, userTimeZone));
                        string strVal = "";
                        lnkRecords.ForEach(x => 
                        { 
                            if (!string.IsNullOrEmpty(strVal)) 
                                strVal += " ";

                            strVal += x.LinkFriendlyName; 
                        });

                        var currentContainer = linkReader.GetContainerAtTimestamp(ns.ID, userId,
                            LinkableTypeManager.GetLinkableType(new GateUser()), DateTime.UtcNow, ns.AutoLogout, userTimeZone); 
                        // The prefix is added only for a loaded container (ID above 0), with a
                        // space only when link names follow.
                        if (currentContainer.ID > 0) strVal = "[@" + currentContainer.UserName + "]" + (strVal != "" ? " " : "") + strVal;

                        var gmr = GateMessageRecord.NewRecord(ns.MessageField, strVal);
                        localUniqueUsers.Add(string.Format("{0}_{1}", userId, ns.MessageField.ID), gmr);
                    }
                }
            }

            return localUniqueUsers;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Clear the resource cache for all running servers.
        /// </summary>
        public void ClearResourceCache(int iApplicationID)
        {
            // Sends a clear of the locale resource cache to the servers; only a valid session is
            // required.
            var s = GetSession(iApplicationID);
            try
            {
                Cache cmdCache = new Cache(new LocaleFactory(), ICacheAction.Clear);
                SendCommand(cmdCache);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clear the IIS resource cache.
        /// </summary>
        public void ClearIISResourceCache(int iApplicationID)
        {
            //Clear IIS caches
            AuthenticationManager.Clear();
            GetSession(iApplicationID);
            try
            {
                LocaleFactory.ClearResourceCaches();
                m_nlog.Info("Cleared TimeZone, Language and Measure caches");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }
        }

        public string SendDisconnectDeviceCommand(int iApplicationID, int iDeviceID)
        {
            // The authorizer gets the device ID and the _DisconnectDevice privilege; the reply is
            // "OK" once the command is sent.
            ExecuteAuthorize da = new ExecuteAuthorize(iDeviceID, "_DisconnectDevice", true);
            if (!da.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            try
            {
                DisconnectDeviceCmdBuilder cmdDisconnectDevice = new DisconnectDeviceCmdBuilder(iDeviceID);
                SendCommand(cmdDisconnectDevice);
            }
            catch(Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(),ex);
                throw ex;
            }            

            return "OK";
        }

        /// <summary>
        /// The three mobile-network lookups below require only a valid session.
        /// </summary>
        public SerializationWrapper GetOperatorCountries(int iApplicationID)
        {
            GetSession(iApplicationID);

            var mobileNetworkReader = new MobileNetworkReader();
            var operatorCountries = mobileNetworkReader.GetAvailableCountries();

            return new SerializationWrapper(operatorCountries, "countries");
        }

        public SerializationWrapper GetNetworksInCountry(int iApplicationID, string strCountry)
        {
            GetSession(iApplicationID);

            var mobileNetworkReader = new MobileNetworkReader();
            var mobileNetworks = mobileNetworkReader.GetByCountry(strCountry);

            return new SerializationWrapper(mobileNetworks, "mobileNetworks");
        }


        public SerializationWrapper GetNetworkById(int iApplicationID, int iMobileNetworkId)
        {
            GetSession(iApplicationID);

            var mobileNetworkReader = new MobileNetworkReader();
            var mobileNetworks = mobileNetworkReader.GetByID(iMobileNetworkId);

            return new SerializationWrapper(mobileNetworks, "mobileNetworks");
        }



        #endregion
    

        #region Plugin

        public SerializationWrapper GetMapPlugins(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            var pm = new Privitix.Web.Script.Plugin.PluginManager();

            return new SerializationWrapper(new List<Privitix.Web.Script.Plugin.ScriptPluginBag>(
                pm.GetMapPlugins(iApplicationID, session)).ToArray(), "result");
        }

        #endregion

        #region Validation

        /// <summary>
        /// Builds client validation rules and messages for a type named by assembly and type name,
        /// flattening nested validatable properties into one map per dictionary.
        /// </summary>
        public SerializationWrapper GetValidator(int iApplicationID, string strAssemblyName, string strTypeName)
        {
            // Use reflection to forward an instance of the specified type.
            var al = AssemblyLoader.GetAssemblyLoader();
            Assembly aModel = al.Load(strAssemblyName);
            Type tModel = aModel.GetType(strTypeName);

            var rules = new Dictionary<string, Object>();
            var messages = new Dictionary<string, Object>();
            var duplicates = new List<string>();

            m_GetProperties(tModel, rules, messages, duplicates);

            // Handle duplicates
            foreach (string strDuplicate in duplicates)
            {
                object rule = rules[strDuplicate];
                object message = messages[strDuplicate];
                rules.Remove(strDuplicate);
                messages.Remove(strDuplicate);
                rules.Add(strDuplicate + "1", rule);
                messages.Add(strDuplicate + "1", message);
            }

            var dic = new Dictionary<string, Object>();
            dic.Add("rules", rules);
            dic.Add("messages", messages);

            return new SerializationWrapper(dic, "result");
        }

        /// <summary>
        /// Public instance properties of IValidatable types are walked recursively into the same
        /// dictionaries; every other property adds its client rules and message keys, and
        /// properties without client validation attributes add nothing.
        /// </summary>
        private void m_GetProperties(Type type, Dictionary<string, object> rules, Dictionary<string, object> messages, List<string> duplicates)
        {
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if(typeof(IValidatable).IsAssignableFrom(pi.PropertyType))
                {
                    m_GetProperties(pi.PropertyType, rules, messages, duplicates);
                }
                else
                {
                    Dictionary<string, object> mapRules = new Dictionary<string, object>();
                    Dictionary<string, string> mapMessages = new Dictionary<string, string>();
                    foreach (Privitix.Validation.Client.ClientValidationAttribute cva in pi.GetCustomAttributes
                                                            (typeof(Privitix.Validation.Client.ClientValidationAttribute), true))
                    {
                        // Two attributes with the same ClientKey on one property make
                        // Dictionary.Add throw ArgumentException.
                        mapRules.Add(cva.ClientKey, cva.ClientValue);
                        mapMessages.Add(cva.ClientKey, cva.Key);
                    }
                    if (mapRules.Count > 0 && mapMessages.Count > 0)
                    {
                        // Handle duplicates
                        string strName = m_GetMemberName(rules, messages, duplicates, pi);

                        rules.Add(strName, mapRules);
                        messages.Add(strName, mapMessages);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the property's serialization name, or the name with a suffix from 2 to 9 when it
        /// is already taken, and records the base name as duplicated once.
        /// </summary>
        private string m_GetMemberName(Dictionary<string, object> rules, Dictionary<string, object> messages, List<string> duplicates, PropertyInfo pi)
        {
            // Handle duplicates
            string strName = Privitix.Serialization.Reflection.GetMemberName(pi);
            string strNameToUse = strName;
            int appendix = 2;
            while ((rules.ContainsKey(strNameToUse) || messages.ContainsKey(strNameToUse)) &&
                   appendix < 10)
            {
                strNameToUse = strName + appendix;
                appendix++;
            }

            // appendix above 2 means at least one suffix was tried.
            if (appendix > 2 && !duplicates.Contains(strName))
            {
                duplicates.Add(strName);
            }
            return strNameToUse;
        }

        #endregion

        #region User Templates

        /// <summary>
        /// Returns the application's user templates, keeping only those the caller may edit users
        /// for.
        /// </summary>
        public IEnumerable<UserTemplateBag> GetUserTemplates(int iApplicationID)
        {
            try
            {
                var session = GetSession(iApplicationID);
                session.AssertApplicationPrivileges("_EditUsers");
                var userTemplates = new List<UserTemplateBag>(new UserTemplateReader().GetUserTemplates(iApplicationID));

                userTemplates.RemoveAll(utb => !utb.HasEditUsersAccess(session));

                return userTemplates;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }


        /// <summary>
        /// Creates a user from a user template: the application's runtime template and the user
        /// template's own template are resolved, the user is created and given the template's roles
        /// and tags in one transaction, and caches are reset and the user pushed after commit.
        /// </summary>
        public int AddUserWithUserTemplate(int iApplicationID, int iUserTemplateID, string strUsername,
            string strName, string strPassword, string strDescription)
        {
            var session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUsers");

            if(string.IsNullOrEmpty(strUsername))
            {
                throw new ArgumentException("strUsername can not be null or empty");
            }

            if(string.IsNullOrEmpty(strName))
            {
                throw new ArgumentException("strName can not be null or empty");
            }

            Application app = new Application();
            app.LoadByID(iApplicationID);

            var app2 = new Privitix.Templating.TemplateManager();

            // The application must have a runtime template that is not marked deleted.
            var runtimeApp = app2.GetTemplateByObject(iApplicationID, typeof(VehicleTrackerApplication).FullName);
            if(runtimeApp == null || runtimeApp.Deleted)
            {
                throw new Privitix.Templating.TemplateException(string.Format("Could not find template for application ID {0}", iApplicationID));
            }

            var userTemplateReader = new UserTemplateReader();
            var userTemplates = new List<UserTemplateBag>(userTemplateReader.GetUserTemplates(iApplicationID));
            userTemplates.RemoveAll(utb => !utb.HasEditUsersAccess(session));

            // The template must be one the caller may edit users for, so a template outside the
            // caller's rights reads as not found.
            var ut = userTemplates.Find(ut2 => ut2.ID == iUserTemplateID);
            if (ut == null)
            {
                throw new NotFoundException(string.Format("UserTemplate ID {0} not found in application {1}. Check that the user template ID exist and that logged in user has _EditUser privilege for all roles in the user template.", iUserTemplateID, iApplicationID));
            }

            var ttemplate = app2.GetTemplateByObject(ut.ID, typeof(UserTemplate).FullName);
            if (ttemplate == null || ttemplate.Deleted)
            {
                throw new Privitix.Templating.TemplateException("UserTemplate template was not found or has been marked deleted");
            }
            
            // The user template's GUID is resolved within the runtime application's templates.
            var template = app2.GetTemplateByGuid(ttemplate.TemplateGuid, runtimeApp.ID);
            if (template == null || template.Deleted)
            {
                throw new Privitix.Templating.TemplateException(string.Format("UserTemplate template guid {0} was not found for application ID {1}", ttemplate.TemplateGuid, iApplicationID));
            }
            
            // A password is demanded only when the template has a required "password" item.
            if (ut.Items.ContainsKey("password"))
            {
                if (ut.Items["password"].Required)
                {
                    if (string.IsNullOrEmpty(strPassword))
                        throw new ArgumentException(
                            string.Format("Password is required for user template {0}", ut.ID));
                }
            }

            GateUser user = new GateUser();
            using (AutoTransaction transaction = new AutoTransaction())
            {
                user.OriginalApplicationID = iApplicationID;
                user.UserTemplateID = ut.ID;
                user.Username = strUsername;
                if (!string.IsNullOrEmpty(strPassword))
                {
                    user.Password = strPassword;
                }
                user.Name = strName;
                user.IsActivated = true;
                user.Description = strDescription;
                user.Update();
                
                List<int> roleIDs = new List<int>();
                if (ut.Items != null)
                {
                    // Roles
                    if (ut.Items.ContainsKey("roles"))
                    {
                        var roles = ut.Items["roles"];
                        var roleGuids = new List<string>(roles.DefaultValue != null ? (string[])roles.DefaultValue : new string[] { });

                        // Role GUIDs whose template is missing or deleted are skipped; the rest
                        // give role object IDs.
                        foreach (var strGuid in roleGuids)
                        {
                            var gid = new Guid(strGuid);
                            var t = app2.GetTemplateByGuid(gid, runtimeApp.ID);
                            if(t != null && !t.Deleted)
                                roleIDs.Add(t.ObjectID);
                       }
                    }
                    else
                    {
                        m_nlog.Error("No roles found in user template {0} in application {1}", ut.ID, iApplicationID);
                    }
                    // The runtime template's object type is created and cast to
                    // VehicleTrackerApplication before the user is added with the roles.
                    WelmeRel.VehicleTracker.VehicleTrackerApplication vta = 
                                        (WelmeRel.VehicleTracker.VehicleTrackerApplication)BOBase.CreateObject(runtimeApp.ObjectType);

                    if (vta == null)
                    {
                        throw new Privitix.Templating.TemplateException("Could not create BOItem from the target application template object type.");
                    }

                    vta.LoadByID(iApplicationID);

                    vta.AddUser(user, roleIDs);

                    LicenseManager lm = new LicenseManager();
                    // The license check runs after the user has been added and before Commit,
                    // inside the transaction.
                    lm.CheckValid();

                    // Tags
                    if (ut.Items.ContainsKey("tags"))
                    {
                        var tags = ut.Items["tags"];
                        var tagGuids = new List<string>(tags.DefaultValue != null ? (string[]) tags.DefaultValue : new string[] {});

                            // Tag GUIDs whose template is missing or deleted are skipped; each
                            // remaining tag gets the new user added.
                            foreach(var strGuid in tagGuids)
                            {
                            
                            var tagGuid = new Guid(strGuid);
                            var tagTemplate = app2.GetTemplateByGuid(tagGuid, runtimeApp.ID);
                            
                            if(tagTemplate != null && !tagTemplate.Deleted)
                            {
                                var utw = (UserTagWriter)BOBase.CreateObject(tagTemplate.ObjectType);
                                if (utw != null)
                                {
                                    utw.LoadByID(tagTemplate.ObjectID);
                                    utw.UserIDs.Add(user.ID);
                                    utw.Update();
                                }
                                else
                                {
                                    throw new Privitix.Templating.TemplateException(
                                        string.Format(
                                        "BOItem could not create UserTagWriter object for template object type {0} and object ID {1}", tagTemplate.ObjectType, tagTemplate.ObjectID));
                                }
                            }
                        }
                    }
                    else
                    {
                        m_nlog.Error("No tags found in user template {0} in application {1}", ut.ID, iApplicationID);
                    }
                }
                else
                {
                    m_nlog.Error("No items found in user template bag, can not assign roles or tags to user.");
                }

               
                transaction.Commit();
            }

            // Caches are reset and the user is pushed only after the transaction has committed.
            AuthenticationManager.Clear();
            ResetNmeaSessionCache();
            PushUpdatedUserCmdBuilder cmdPushUpdatedUser = new PushUpdatedUserCmdBuilder(user.ID);
            SendCommand(cmdPushUpdatedUser);

            return user.ID;
        }

        #endregion

		/// <summary>
		/// Returns the exposed items for a script type and subtype; field scripts need
		/// _EditDeviceMapperScript, event scripts need _EditScriptExpression, and other types need
		/// no extra privilege.
		/// </summary>
		public SerializationWrapper GetExposableTemplatesByScriptType(int iApplicationID, string strScriptType, string strSubType)
		{
			var session = GetSession(iApplicationID);

			// An unknown script type name makes Enum.Parse throw ArgumentException.
			var scriptType = (Privitix.Scripting.ScriptType)Enum.Parse(typeof(Privitix.Scripting.ScriptType), strScriptType);

			if ((scriptType == Privitix.Scripting.ScriptType.Field && !session.CheckApplicationPrivilege("_EditDeviceMapperScript")) ||
				(scriptType == Privitix.Scripting.ScriptType.Event && !session.CheckApplicationPrivilege("_EditScriptExpression")))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			return new SerializationWrapper(ExposedItemInfo.GetByScriptType(scriptType, new string[] { strSubType }), "data");
		}

        /// <summary>
        /// Validates the session, which keeps the "last seen" functionality correct.
        /// </summary>
        public void RegisterActivity(int iApplicationID)
        {
            // Resolving the session is the whole effect.
            var session = GetSession(iApplicationID);            
        }

        /// <summary>
        /// A custom ServerHostname setting takes precedence; only without one is the server's IP
        /// found through a connection test request.
        /// </summary>
        public SerializationWrapper GetIpOrHost(int iApplicationID)
        {
            try
            {
                var session = GetSession(iApplicationID);
                SiteSettings ss = new SiteSettings();

                ss.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
                string strHostNameCustom = Convert.ToString(ss.GetValue("ServerHostname"));

                string strSrvAddress;

                if (!string.IsNullOrEmpty(strHostNameCustom))
                    strSrvAddress = strHostNameCustom;
                else
                {
                    ConnectionTestWebRequest ctwr = new ConnectionTestWebRequest();
                    strSrvAddress = ctwr.GetIP();
                }

                return new SerializationWrapper(strSrvAddress, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Sets another user's password without the old one; the caller needs _EditUsers,
        /// user-level access and membership of the user in the application, and the same
        /// three-character minimum as ChangePassword applies.
        /// </summary>
        public void SetPassword(int iApplicationID, int iUserID, string strNewPassword)
        {
            try
            {
                Session session = GetSession(iApplicationID);
                session.AssertApplicationPrivileges("_EditUsers");
                session.AssertUserLevelAccess(iUserID);

                //Check if user is in the application userlist
                if (!session.Application.IsInApplication(iUserID))
                {
                    throw new AuthorizationException("User does not belong to this application", AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                UserFacade.AssertSharedUserCase(session, iUserID);
                UserFacade.AssertPrivilegeSiteAdminCase(session, iUserID);

                if (strNewPassword == null || strNewPassword.Length < 3)
                {
                    throw new InvalidUsernameException("Invalid password");
                }

                GateUser user = new GateUser();
                user.LoadByID(iUserID);
                user.Password = strNewPassword;
                user.Update();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }
    }
}
