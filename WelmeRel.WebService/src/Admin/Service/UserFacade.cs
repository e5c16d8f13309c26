/*
 * Implements the administration service operations for tracked users, user templates and edit-user
 * access masks, using the base facade's session lookup, server command sending and logger. Each
 * public entry point resolves a Session for the application, asserts privileges and membership,
 * and then either reads through reader classes or writes through writer classes and commands sent
 * to the server. Saving a user first writes directory data inside a database transaction, then
 * sends device, driver, track-recorder and accumulator commands outside it, and removes newly
 * created records by hand if that second phase fails. Access masks are user templates whose hidden
 * fields may not change; the masks that apply to a session are merged and compared field by field
 * against the stored user before a save. Role, tag, accumulator and custom-field references in
 * templates are stored as template GUIDs and translated to and from local IDs when templates are
 * read or saved.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Privitix.Directory.Security;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.License;
using Privitix.Message;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Serialization;
using Privitix.Templating;
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Batch.Command;
using WelmeRel.Client;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Security;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.DriverID.Command;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Message;
using WelmeRel.Online.PairingService.Command;
using WelmeRel.Online.Net;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.VehicleTracker;
using System.Configuration;
using System.Net;
using WelmeRel.CustomFields;
using WelmeRel.SiteAdminApplication;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
using AuthenticationManager = Privitix.Directory.AuthenticationManager;
using Settings = Privitix.Directory.Settings;
using MobileNetworkBag = WelmeRel.Admin.Service.ViewBags.MobileNetworkBag;

namespace WelmeRel.Admin.Service
{
    /// <summary>
    /// Operations to users,users template and access mask.
    /// </summary>
    public abstract class UserFacade:AdministrationFacade
    {
        #region public methods

        /// <summary>
        /// Query gate users belonging to the specified directory user.
        /// </summary>
        /// <param name="iApplicationID"> directory user's application id.</param>
        /// <param name="strQuery">query syntax.</param>
        /// <returns>list of otu user.</returns>
        public SerializationWrapper QueryUsers(int iApplicationID, string strQuery)
        {

            // Resolves the caller's session for this application; the privilege assertion and the
            // final user-level filter both run against it.
            Session privilege = GetSession(iApplicationID);

            // Listing users needs the _ReadUsers application privilege, and the assertion throws
            // before any query runs.
            privilege.AssertApplicationPrivileges("_ReadUsers");

            IEnumerable<GateUserBag> users = null;
            GateUserReader userReader = new GateUserReader();

            // The query matches across the whole application; per-user visibility is applied only
            // afterwards, so this result may still contain users the caller cannot see.
            users = userReader.QueryUsersWithMatches(iApplicationID, strQuery);

            // The delegate hands the filter each bag's Id, so only users that pass the session's
            // user-level access check end up in the wrapped result.
            return new SerializationWrapper(privilege.FilterUserLevelDataAccess<GateUserBag>(users, delegate(GateUserBag user) { return user.Id; }), "result");
        }

        /// <summary>
        /// Validates every accumulator add or remove entry before anything changes, then hands the
        /// whole batch to the server over a trusted connection and returns the number of matched
        /// users the server reports. Entries with other keys or actions pass through without checks
        /// here.
        /// </summary>
        public SerializationWrapper BatchEditUsers(int iApplicationID, int[] arrUserTypesID, BatchCommandBag[] arrBatchCommandBag)
        {
            Session pri = GetSession(iApplicationID);
            // _BatchEditUsers is required even when the batch holds no accumulator entries at all.
            pri.AssertApplicationPrivileges("_BatchEditUsers");

            // Accumulator type IDs already seen in this batch, so a batch naming the same type
            // twice is refused before anything is sent.
            List<int> lstAccTypes = new List<int>();

            foreach (BatchCommandBag bagBatch in arrBatchCommandBag)
            { 
                // Only accumulator additions and removals get the type checks below; other
                // accumulator actions and other keys go straight to the builder.
                if( bagBatch.Key == "Accumulator" && ( bagBatch.Action == "add" || bagBatch.Action == "remove" ) )
                {
                    // The entry value holds the accumulator type ID. For example, a Value of 7
                    // gives i = 7. A non-numeric value makes int.Parse throw a FormatException,
                    // which aborts the whole batch before any change.
                    int i = int.Parse(bagBatch.Value.ToString());
                    if( lstAccTypes.Contains( i ) )
                    {
                        // Only allow one entry of a specific acc.type
                        throw new Exception( "Cannot specify same acc.type multple times." );
                    }
                    // The ID is recorded only after the duplicate test, so the second occurrence
                    // of the same type is the one that throws.
                    lstAccTypes.Add( i );

                    AccumulatorType a = new AccumulatorType();
                    
                    // Loading confirms that the type exists. A NotFoundException is rethrown as a
                    // plain Exception that carries the same message, so callers see a generic
                    // exception type.
                    try
                    {
                        a.LoadByID( i );
                    }
                    catch ( NotFoundException nfExc )
                    {
                        throw new Exception( nfExc.Message );
                    }
                    // An ApplicationID of 0 marks a type usable from any application; otherwise it
                    // must equal the calling application. For example, a type owned by application
                    // 12 and edited from application 15 throws here.
                    if( a.ApplicationID != 0 && a.ApplicationID != iApplicationID )
                    {
                        string msg = string.Format( "Batch editing accumulator of type {0} ({1}) from app {2} in app {3} not allowed", a.ID, a.Name, a.ApplicationID, iApplicationID );
                        throw new Exception( msg );
                    }

                    // Assert editing
                    foreach( int iUserType in arrUserTypesID )
                    {
                        // Disallow edititing AccEvents for users not in accessible scope
                        AccumulatorCmdAuth.AssertMayEditUser( iUserType );
                    }
                }
            }

            // Stays 0 if the server call is never reached.
            long matches = 0;
            try
            {
                BatchEditUserCmdBuilder cmdServer = null;
                // The builder receives the selected user type IDs together with the full batch,
                // including entries with keys other than Accumulator.
                cmdServer = new BatchEditUserCmdBuilder(arrUserTypesID, arrBatchCommandBag);

                if( cmdServer != null )
                {
                    WelmeRelClientTrust c = new WelmeRelClientTrust();
                    // Opens the trusted connection over which the command below travels.
                    c.ConnectTrusted();

                    GenericCmd server = c.CmdToServer( cmdServer );
                    // The server's reply carries the matched count in its first parameter, which
                    // is converted to long for the result.
                    matches = Convert.ToInt64( server.GetParameter( 0 ) );

                    c.Disconnect();
                }
            }
            catch( Exception exc )
            {
                // Errors are logged under their type name and rethrown unchanged, so callers still
                // see the original exception.
                this.m_logger.ErrorException( exc.GetType().ToString(), exc );
                throw;
            }
            return new SerializationWrapper( matches, "result" );
        }

        /// <summary>
        /// Loads a specified userbag
        /// </summary>
        /// <param name="iApplicationID">The application id of the Gateuser</param>
        /// <param name="iUserID">The id of Gateuser</param>
        /// <returns>A serialized UserBag</returns>
        public SerializationWrapper LoadUser(int iApplicationID, int iUserID)
        {

            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_ReadUsers");

            // IDs of 0 or less skip the membership and rights checks, because they stand for a new
            // user that does not exist yet.
            if (iUserID > 0)
            { // nUserID == 0 means create new user in application

                // The target must belong to the session's application; otherwise an item-not-found
                // authorization error is raised.
                if (!session.Application.IsInApplication(iUserID))
                {
                    throw new AuthorizationException("User does not belong to this application",
                        AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                // Membership alone is not enough; the session's user-level access rules must also
                // cover this user.
                if (!session.CheckUserLevelAccess(iUserID))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation (_ReadData)",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                // These two checks refuse to load another person's site-admin account, or a user
                // who holds _EditUsers in more than one application, unless the caller is that
                // user.
                m_AssertPrivilegeSiteAdminCase(session, iUserID);
                m_AssertSharedUserCase(session, iUserID);
            }


            GateUserReader reader = new GateUserReader();
            // Reads at most the requested user; an empty list means there is no stored user with
            // that ID.
            List<GateUserBag> colUsers = new List<GateUserBag>(reader.GetUsersByIDs(new int[] { iUserID }, 0, -1));
            UserBag bagBagUser = null;

            GateUser user = null;
            // User does not have to exist if creating a new user
            if (colUsers.Count > 0)
            {
                user = new GateUser(colUsers[0]);

                // Get driver for vehicle
                GateUser driver = new GateUser();
                // Loads the record whose default driver is this user. An ID of 0 or less after
                // loading means there is no such record, and null is then passed to
                // UserBag.Create.
                driver.LoadByDefaultDriverID(user.ID);
                if (driver.ID <= 0)
                {
                    driver = null;
                }

                bagBagUser = UserBag.Create(user, driver, iApplicationID);
            }
            else if (iUserID < 1)
            {
                // Only IDs below 1 fall back to an empty bag for creation. A positive ID with no
                // stored user leaves the bag null and reaches the throw below.
                bagBagUser = UserBag.CreateEmpty(iApplicationID);
            }
            if (bagBagUser == null)
            {
                throw new Exception("User was not found.");
            }

            //Check given role id is valid.
            foreach (string role in bagBagUser.Roles)
            {
                // Role IDs arrive as strings. Each one must carry _EditUsers for the caller, so
                // loading a user who holds a role the caller may not edit throws, even though this
                // is only a read.
                int roleId = Convert.ToInt32(role);
                session.AssertApplicationPrivilege("_EditUsers", roleId); //if (_EditUser,roleId ) privilege not granted
            }

            // Only users with a recorded original application get cross-application edit info.
            // Each helper adds entries only when the calling application differs from that
            // original one.
            if (user != null && user.OriginalApplicationID > 0)
            {
                m_ValidateUserTemplate(iApplicationID, user.OriginalApplicationID, bagBagUser.UserTemplateID, bagBagUser);
                // Each of the three device slots is checked separately, with its index becoming
                // part of the EditableInfo key that m_SetDevice looks up later.
                m_ValidateDeviceMapper(iApplicationID, user.OriginalApplicationID, bagBagUser.Device1.MapperID,1, bagBagUser);
                m_ValidateDeviceMapper(iApplicationID, user.OriginalApplicationID, bagBagUser.Device2.MapperID,2, bagBagUser);
                m_ValidateDeviceMapper(iApplicationID, user.OriginalApplicationID, bagBagUser.Device3.MapperID,3, bagBagUser);
                m_ValidateAccumulators(iApplicationID, user.OriginalApplicationID, bagBagUser);
            }

            return new SerializationWrapper(bagBagUser, "result");
        }

        private void m_ValidateUserTemplate(int iApplicationID, int iOriginalApplicationID, int iUserTemplateID, UserBag user)
        {

            // Marks whether the user is viewed from its own application. When it is not, this
            // records the original template and its owning application under userTemplate. If the
            // current application holds a template created from the same template GUID, that local
            // template is recorded under loaderUserTemplate.
            if (iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);
                user.IsOriginalApplication = false;

                // m_SaveUser later writes back this ID when the key is present, so a save made
                // from another application keeps the original template.
                user.EditableInfo.Add("userTemplate", new EditableInfo()
                {
                    ID = iUserTemplateID, ApplicationID = app.ID, ApplicationName = app.Name
                });

                //Get UserTemplateID in the current application.
                UserTemplate userTemplate = new UserTemplate();
                userTemplate.LoadByID(iUserTemplateID);

                TemplateManager tmgr = new TemplateManager();
                // Looks up the template record of this user template; without one there is no GUID
                // to match, and nothing more is recorded.
                TemplateBag parentTemplate = tmgr.GetTemplateByObject(iUserTemplateID,typeof(UserTemplate).FullName);

                if (parentTemplate != null)
                {
                    TemplateBag templateFound = null;

                    UserTemplateReader utreader = new UserTemplateReader();
                    // Scans the current application's user templates for one whose template record
                    // carries the same template GUID as the original.
                    List<UserTemplateBag> lstUserTemplateBag = new List<UserTemplateBag>(utreader.GetUserTemplates(iApplicationID));
                    foreach (UserTemplateBag utbag in lstUserTemplateBag)
                    {   
                        templateFound = tmgr.GetTemplateByObject(utbag.ID, typeof(UserTemplate).FullName);
                        if (templateFound != null && templateFound.TemplateGuid.Equals(parentTemplate.TemplateGuid))
                        {
                            break;
                        }
                        // Reset on each mismatch, so that after the loop templateFound is non-null
                        // only when the loop broke on a match.
                        templateFound = null;
                    }

                    if (templateFound != null)
                    {
                        Application currentApp = new Application();
                        currentApp.LoadByID(iApplicationID);
                        user.EditableInfo.Add("loaderUserTemplate", new EditableInfo()
                        {
                            ID = templateFound.ObjectID,
                            ApplicationID = currentApp.ID,
                            ApplicationName = currentApp.Name
                        });
                    }
                }
            }
            else
            {
                user.IsOriginalApplication = true;
            }
        }

        private void m_ValidateDeviceMapper(int iApplicationID, int iOriginalApplicationID, int iDeviceMapperID, int iIdx, UserBag user)
        {
            // Adds deviceMapperN edit info, where N is the slot index from 1 to 3, only when the
            // slot has a mapper and the user is viewed outside its original application.
            // m_SetDevice then prefers this ID over the bag's mapper.
            if (iDeviceMapperID > 0 && iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.EditableInfo.Add("deviceMapper" + iIdx, new EditableInfo()
                                                                {
                                                                    ID = iDeviceMapperID,
                                                                    ApplicationID = app.ID,
                                                                    ApplicationName = app.Name
                                                                });
            }
        }

        private void m_ValidateAccumulators(int iApplicationID, int iOriginalApplicationID, UserBag user)
        {
            // Records under accumulators, with ID 0, which application owns the user's
            // accumulators. m_SaveUser writes accumulators only when saving from that original
            // application.
            if (iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.EditableInfo.Add("accumulators", new EditableInfo()
                {
                    ID = 0,
                    ApplicationID = app.ID,
                    ApplicationName = app.Name
                });
            }
        }

        /// <summary>
        /// Save gate user belonging to the specified directory user.
        /// </summary>
        /// <param name="iApplicationID">directory user's application id.</param>
        /// <param name="user">user bag to save(update).</param>
        /// <returns></returns>
        public SerializationWrapper SaveUser(int iApplicationID, UserBag user)
        {
            Session session = GetSession(iApplicationID);

            // Every save needs _EditUsers, whether it updates an existing user or creates a new
            // one.
            session.AssertApplicationPrivileges("_EditUsers");

            // An existing user gets the same membership, user-level, site-admin and shared-user
            // checks as LoadUser before any comparison is made.
            if (user.ID > 0)
            {
                if (!session.Application.IsInApplication(user.ID))
                {
                    throw new AuthorizationException("User does not belong to this application",
                        AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                if (!session.CheckUserLevelAccess(user.ID))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation (_ReadData)",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                m_AssertPrivilegeSiteAdminCase(session, user.ID);
                m_AssertSharedUserCase(session, user.ID);
            }
            

            // An ID of 0 means the bag describes a new user, and creating one additionally needs
            // _CreateUser.
            if (user.ID == 0)
            {
                session.AssertApplicationPrivileges("_CreateUser");
            }

            //Check given role id is vaild.
            foreach (string role in user.Roles)
            {
                // Every role in the submitted bag must be editable by the caller, so a caller
                // cannot grant a role it lacks _EditUsers for.
                int roleId = Convert.ToInt32(role);
                session.AssertApplicationPrivilege("_EditUsers", roleId); //if (_EditUser,roleId ) privilege not granted
            }

            //Check edit user violations
            UserTemplateBag accessMask = m_GetEditUserAccessMask(session);

            // The mask is null when no access mask applies to the caller, and then the whole
            // violation check is skipped.
            if (accessMask != null)
            {
                // A caller restricted by any access mask may never create users, whatever the mask
                // hides.
                if (user.ID == 0)
                {
                    throw new AuthorizationException(
                        session.User.Name + " is restricted by a 'User Access Mask' and are not allowed to create users");
                }
                // Reloads the stored user through LoadUser, which repeats the authorization checks
                // and adds the same EditableInfo. The comparison therefore runs against the same
                // shape the client was originally given.
                SerializationWrapper userWrap = this.LoadUser(iApplicationID,user.ID);
                UserBag editedUser = (UserBag)userWrap.ObjSerialize;
                List<string> lstViolation = this.GetEditUserAccessViolations(editedUser, user, accessMask);

                //For security, when a violation is found, we need to cancel the edit.
                //The reason to this is that an user may login, edit and save the data before the server has fetched new access mask data
                //that now restrict editing. (Login/logout/relogin will be enough to "trick" the server to allow edit)
                //Throwing an exception will be enough to prevent further damage.
                if (lstViolation.Count > 0)
                {
                    // All violated keys are joined into one message; for example, hidden email and
                    // roles that were both changed give "Not allowed to edit email, roles".
                    throw new AuthorizationException(String.Format("Not allowed to edit {0}",string.Join(", ",lstViolation.ToArray())));
                }
            }

            // The mask is passed on so that roles and tags outside its restriction lists are left
            // untouched by the save.
            GateUser gateUser = m_SaveUser(iApplicationID, user, session, accessMask);
            // Cached authentication data and NMEA session data are dropped after the write, so
            // later lookups see the changed user.
            AuthenticationManager.Clear();
            ResetNmeaSessionCache();

            // Reads the saved user back in full by its ID and returns the first match, which
            // reflects the stored state rather than the submitted bag.
            return new SerializationWrapper(Privitix.Collections.Enumerable.First(new GateUserReader().GetFullUsersByIDs(new int[] { gateUser.ID }, 0, -1)), "result");
        }

        /// <summary>
        /// Returns true only when the device exists, its owner passes the caller's membership and
        /// user-level checks, its definition supports the pairing service, and the configuration
        /// request completes without error. A loaded ID of 0 skips every check and returns false.
        /// </summary>
        public bool SendConfigurationRequests(int iApplicationID, int deviceId)
        {
            Session session = GetSession( iApplicationID );
            
            bool isPairingSuccess = false;

            Device device = new Device();
            device.LoadByID( deviceId);
            
            if (device.ID!=0)
            {
                if (!session.Application.IsInApplication(device.DeviceOwnerID))
                {
                    throw new AuthorizationException("User does not belong to this application",
                        AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                if (!session.CheckUserLevelAccess(device.DeviceOwnerID))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation (_ReadData)",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
                DeviceDefinitionReader deviceDefReader = new DeviceDefinitionReader();

                DeviceDefinition devDef = deviceDefReader.GetByID( device.DeviceDefinitionID );
                
                // Definitions without pairing support return false without contacting anyone.
                if (devDef.SupportsPairingService)
                {
                    isPairingSuccess = SendConfigurationCmd( device.MSISDN.ToString() );
                }
            }
            return isPairingSuccess;
        }

        /// <summary>
        /// Send SMS requesting configuration of the registration short number
        /// </summary>
        /// <param name="phoneNumber"></param>
        private bool SendConfigurationCmd(string phoneNumber)
        {
            // Any failure is logged and turns into a false result instead of an exception, so
            // callers never see pairing errors.
            bool isPairingSuccess = false;

            try
            {
                string serverAddress = ConfigurationManager.AppSettings["ServerAddress"];
                // A missing ServerAddress setting falls back to IPAddress.Any. A present but
                // malformed value makes IPAddress.Parse throw, and the outer catch logs that.
                IPAddress serverAddr = serverAddress == null ? IPAddress.Any : IPAddress.Parse( serverAddress );

                IPEndPoint ep = new IPEndPoint( serverAddr, 0 );
                // The client is built from the local endpoint above and a fixed remote host name
                // and port.
                WelmeRelClientCmd clientCmd = new WelmeRelClientCmd( ep, "start.pairing.example", 30175 );

                try
                {
                    // The registration command tells the pairing service the externally visible IP
                    // and the TCP listener port to report to the phone.
                    int tcpPort = new WelmeRelTcpListenerReader().GetWelmeRelTcpPort();
                    string externalIP = ( new ConnectionTestWebRequest() ).GetIP();

                    SiteSettings ss = new SiteSettings();
                    ss.LoadByNamespace( Settings.WelmeRelServerNamespace );

                    object value = ss.GetValue( "BrandingShowWelmeRelLogo", typeof( bool ) );
                    bool showWelmeRelLogo = false;
                    if( value == null || ( bool )value )
                    {
                        showWelmeRelLogo = false;
                    }
                    else
                    {
                        showWelmeRelLogo = true;
                    }

                    SendRegistrationCmdBuilder regCmdBuild = new SendRegistrationCmdBuilder( externalIP, tcpPort, phoneNumber, showWelmeRelLogo ); 

                    // Authenticates to the pairing service before sending. If this fails, the
                    // finally block below finds no connection and skips the disconnect.
                    clientCmd.Connect( "reg", "<PAIRING_SERVICE_PASSWORD>" );

                    GenericCmd regCmdResult = clientCmd.CmdToServer(regCmdBuild);

                    // The reply is only logged; its contents are never inspected.
                    m_logger.Info(regCmdResult.ToString());

                    // Success here means only that the command round trip finished without an
                    // exception.
                    isPairingSuccess = true;
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException(ex.GetType().ToString(), ex);
                    m_logger.Error("Internal pairing service error.");
                }
                finally
                {
                    // Disconnect runs after both success and failure, but only when a connection
                    // was actually established.
                    if (clientCmd.IsConnected)
                    {
                        clientCmd.Disconnect();
                    }
                }
            }
            catch ( Exception ex )
            {
                // The outer catch covers failures that happen before the client exists, such as
                // reading settings or parsing the server address.
                m_logger.ErrorException( ex.GetType().ToString(), ex );
                m_logger.Error( "Internal pairing service error." );
            }

            return isPairingSuccess;
        }

        /// <summary>
        /// Checks what properties of a User that has changed by comparing the original user
        /// with the user that is about to be saved.
        /// </summary>
        /// <param name="originalUser">The unedited user</param>
        /// <param name="editedUser">The user to be saved to db</param>
        /// <param name="accessMask"> The usertemplate with designed data</param>
        /// <returns>A list of the properties that violates the access mask</returns>
        public List<string> GetEditUserAccessViolations(UserBag originalUser, UserBag editedUser, UserTemplateBag accessMask)
        {
            // Collects the keys of violated mask items and the labels of offending custom fields.
            // An empty list means the edit is allowed, and that includes a null mask or a null
            // user on either side.
            List<string> lstViolation = new List<string>();
            
            if (accessMask != null)
            {
                if (originalUser != null && editedUser != null)
                {
                    // Each mask item is checked on its own; m_validateEdit restricts only items
                    // whose Visible flag is false.
                    foreach (string key in accessMask.Items.Keys)
                    {
                        //Adding violations to lstViolations
                        if (!m_validateEdit(originalUser, editedUser, key, accessMask.Items[key]))
                        {
                            lstViolation.Add(key);
                        }
                    }
                    
                    //Custom Fields
                    if (accessMask.CustomFieldTemplate != null
                        && accessMask.CustomFieldTemplate.CustomFieldTemplateItems != null
                        && originalUser.CustomFieldsValues != null
                        && editedUser.CustomFieldsValues != null)
                    {
                        // Walks the edited user's custom field values and pairs each one with the
                        // original value that has the same label.
                        foreach (CustomFieldTemplateItemBag editedItem in editedUser.CustomFieldsValues)
                        {
                            CustomFieldTemplateItemBag originalItem = originalUser.CustomFieldsValues.Find(delegate(CustomFieldTemplateItemBag cfi) { return cfi.Label == editedItem.Label; });

                            // A label missing from the original counts as a violation, so a masked
                            // caller cannot add a custom field value.
                            if (originalItem == null)
                            {
                                //New cfield
                                lstViolation.Add(editedItem.Label);
                            }
                            else
                            {
                                // The mask item with the same label decides: a hidden item forbids
                                // any change of value, compared with m_bothNullOrEquals. For
                                // example, original 'A' and edited 'B' on a hidden field adds that
                                // label.
                                CustomFieldTemplateItemBag cfMaskTemplateItem = accessMask.CustomFieldTemplate.CustomFieldTemplateItems.Find(delegate(CustomFieldTemplateItemBag item) { return item.Label == editedItem.Label; });
                                
                                //Added check for default value change.
                                if (!(cfMaskTemplateItem.Visible) && !m_bothNullOrEquals(editedItem.DefaultValue, originalItem.DefaultValue))
                                {
                                    lstViolation.Add(editedItem.Label);
                                }
                            }
                        }
                    }
                }
            }

            return lstViolation;
        }

        private bool m_bothNullOrEquals(object a, object b)
        {
            // Null-safe equality: two nulls are equal, exactly one null is unequal, and otherwise
            // object.Equals decides. Value types arrive boxed, so an int 5 equals an int 5, while
            // an int 5 does not equal a long 5.
            bool result = false;

            if (a == null && b == null)
            {
                result = true;
            }
            else if (a != null && b != null)
            {
                result = a.Equals(b);
            }

            return result;
        }

        /// <summary>
        /// Validates a property of a User by comparing the property of the unedited user with 
        /// property of the user that is about to be saved.
        /// </summary>
        /// <param name="originalUser">The unedited user</param>
        /// <param name="editedUser">The user to be saved to db</param>
        /// <param name="strKey">The identifying key of the property that will be validated</param>
        /// <param name="accessMaskItem"> The item used for validation</param>
        /// <returns>True if valid</returns>
        private bool m_validateEdit(UserBag originalUser, UserBag editedUser, string strKey, UserTemplateItemBag accessMaskItem)
        {
            // Starts as valid, so visible items, and hidden keys that have no case below, never
            // produce a violation. Only a hidden mask item locks its field to the stored value.
            bool result = true;
            //Object default value
            if (!(accessMaskItem.Visible))
            {
                switch (strKey)
                {
                    case "userType.visible":
                        // When the user is viewed from a foreign application, the user type is not
                        // judged here and passes. Otherwise the template ID must stay the same.
                        if(!originalUser.IsOriginalApplication)
                        {
                            result = true;
                        }
                        else
                        {
                            result = m_bothNullOrEquals(originalUser.UserTemplateID, editedUser.UserTemplateID);
                        }
                        break;
                    
                    case "username":
                        // Missing Details on either side count as a null username, so null against
                        // null passes and null against any set value fails.
                        result = m_bothNullOrEquals(originalUser.Details!=null?originalUser.Details.Username :null, editedUser.Details!=null?editedUser.Details.Username : null);
                        break;

                    case "password":
                        // A hidden password passes only when the edit carries no new password. An
                        // empty or null password also means m_SaveUser keeps the stored one.
                        if(editedUser.Details != null)
                        {
                            // Any non-empty password in the edit is a violation, even if it
                            // happens to equal the current password.
                            result = String.IsNullOrEmpty(editedUser.Details.Password);
                        }
                        break;

                    case "name":
                        result = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Name : null, editedUser.Details != null ? editedUser.Details.Name : null);
                        break;

                    case "surname":
                        result = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Surname : null, editedUser.Details != null ? editedUser.Details.Surname : null);
                        break;

                    case "email":
                        result = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Email : null, editedUser.Details != null ? editedUser.Details.Email : null);
                        break;

                    case "driverInfo.driverID":
                        result = m_bothNullOrEquals(originalUser.DriverInfo != null ? originalUser.DriverInfo.DriverID : null, editedUser.DriverInfo != null ? editedUser.DriverInfo.DriverID : null);
                        break;

                    case "description":
                        result = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Description : null, editedUser.Details != null ? editedUser.Details.Description : null);
                        break;

                    case "phoneNumber":
                        result = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.PhoneNumber : null, editedUser.Details != null ? editedUser.Details.PhoneNumber : null);
                        break;

                    case "roles":
                        // Roles are compared as sets of IDs, so reordering them is not an edit.
                        result = !m_hasEditedRoles(originalUser, editedUser);
                        break;

                    case "tags":
                        //Since user by default is assigned to _All, and original is created always when saving edit user
                        //we need to make sure to allow None if visible = false since there are no way to edit a tag bag so that it contains all users.
                        result = (accessMaskItem != null && accessMaskItem.Visible == false) || !m_hasEditedTags(originalUser, editedUser);
                        break;

                    case "driverInfo.defaultVehicle":
                        // A missing DriverInfo counts as default vehicle 0, so a missing value on
                        // one side and 0 on the other are treated as equal.
                        result = m_bothNullOrEquals((originalUser.DriverInfo != null) ? originalUser.DriverInfo.DefaultVehicleID : 0, (editedUser.DriverInfo != null) ? editedUser.DriverInfo.DefaultVehicleID : 0);
                        break;

                    case "markerColor":
                        // Colour and icon share one mask key, so changing either one counts as a
                        // violation.
                        result = m_bothNullOrEquals(originalUser.MarkerColor, editedUser.MarkerColor) && m_bothNullOrEquals(originalUser.MarkerIconID, editedUser.MarkerIconID);
                        break;

                    case "expectedFuelConsumption":
                        // Nullable values are unwrapped into object, so an unset value becomes
                        // null and set values compare as exact doubles. For example, 7.5 against
                        // 7.50 passes, while 7.5 against 7.6 fails.
                        object originalFuelConsumption = null;
                        if( originalUser.Details != null && originalUser.Details.ExpectedFuelConsumption.HasValue )
                        {
                            originalFuelConsumption = originalUser.Details.ExpectedFuelConsumption.Value;
                        }
                        object editedFuelConsumption = null;
                        if( editedUser.Details != null && editedUser.Details.ExpectedFuelConsumption.HasValue )
                        {
                            editedFuelConsumption = editedUser.Details.ExpectedFuelConsumption.Value;
                        }
                        result = m_bothNullOrEquals( originalFuelConsumption, editedFuelConsumption );
                        break;

                    case "customFieldTemplateID":
                        // customFieldTemplateID never causes a violation here; custom fields are
                        // checked separately, by label, in GetEditUserAccessViolations.
                        result = true;
                        break;

                    case "accumulators":
                        // Only adding or removing accumulators counts here; changes to values on
                        // the same accumulator IDs are not compared.
                        result = !m_hasEditedAccumulators(originalUser, editedUser);
                        break;

                    case "device1.deviceDefinitionID":
                        // A missing device slot counts as definition 0. The cast to int? gives
                        // both branches of each conditional one type, so an empty slot equals a
                        // slot with definition 0.
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.DefinitionID : (int?) 0, editedUser.Device1 != null ? editedUser.Device1.DefinitionID : (int?) 0);
                        break;

                    case "device1.deviceMapperID":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.MapperID : (int?)0, editedUser.Device1 != null ? editedUser.Device1.MapperID : (int?)0);
                        break;

                    case "device1.deviceIMEI":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.IMEI : null, editedUser.Device1 != null ? editedUser.Device1.IMEI : null);
                        break;

                    case "device1.devicePhoneNumber":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.PhoneNumber : null, editedUser.Device1 != null ? editedUser.Device1.PhoneNumber : null);
                        break;

                    case "device1.deviceStaticIP":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.StaticIP : null, editedUser.Device1 != null ? editedUser.Device1.StaticIP : null);
                        break;

                    case "device1.deviceOperatorCountry":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.OperatorCountry : null, editedUser.Device1 != null ? editedUser.Device1.OperatorCountry : null);
                        break;

                    case "device1.deviceMobileNetworkID":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.MobileNetworkID : (int?)0, editedUser.Device1 != null ? editedUser.Device1.MobileNetworkID : (int?)0);
                        break;

                    case "device1.deviceAPN":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.APN : null, editedUser.Device1 != null ? editedUser.Device1.APN : null);
                        break;

                    case "device1.deviceGprsUsername":
                        result = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.GprsUsername : null, editedUser.Device1 != null ? editedUser.Device1.GprsUsername : null);
                        break;

                    case "device2.deviceDefinitionID":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.DefinitionID : (int?)0, editedUser.Device2 != null ? editedUser.Device2.DefinitionID : (int?)0);
                        break;

                    case "device2.deviceMapperID":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.MapperID : (int?)0, editedUser.Device2 != null ? editedUser.Device2.MapperID : (int?)0);
                        break;

                    case "device2.deviceIMEI":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.IMEI : null, editedUser.Device2 != null ? editedUser.Device2.IMEI : null);
                        break;

                    case "device2.devicePhoneNumber":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.PhoneNumber : null, editedUser.Device2 != null ? editedUser.Device2.PhoneNumber : null);
                        break;

                    case "device2.deviceStaticIP":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.StaticIP : null, editedUser.Device2 != null ? editedUser.Device2.StaticIP : null);
                        break;

                    case "device2.deviceOperatorCountry":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.OperatorCountry : null, editedUser.Device2 != null ? editedUser.Device2.OperatorCountry : null);
                        break;

                    case "device2.deviceMobileNetworkID":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.MobileNetworkID : (int?)0, editedUser.Device2 != null ? editedUser.Device2.MobileNetworkID : (int?)0);
                        break;

                    case "device2.deviceAPN":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.APN : null, editedUser.Device2 != null ? editedUser.Device2.APN : null);
                        break;

                    case "device2.deviceGprsUsername":
                        result = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.GprsUsername : null, editedUser.Device2 != null ? editedUser.Device2.GprsUsername : null);
                        break;

                    case "device3.deviceDefinitionID":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.DefinitionID : (int?)0, editedUser.Device3 != null ? editedUser.Device3.DefinitionID : (int?)0);
                        break;

                    case "device3.deviceMapperID":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.MapperID : (int?)0, editedUser.Device3 != null ? editedUser.Device3.MapperID : (int?)0);
                        break;

                    case "device3.deviceIMEI":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.IMEI : null, editedUser.Device3 != null ? editedUser.Device3.IMEI : null);
                        break;

                    case "device3.devicePhoneNumber":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.PhoneNumber : null, editedUser.Device3 != null ? editedUser.Device3.PhoneNumber : null);
                        break;

                    case "device3.deviceStaticIP":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.StaticIP : null, editedUser.Device3 != null ? editedUser.Device3.StaticIP : null);
                        break;

                    case "device3.deviceOperatorCountry":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.OperatorCountry : null, editedUser.Device3 != null ? editedUser.Device3.OperatorCountry : null);
                        break;

                    case "device3.deviceMobileNetworkID":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.MobileNetworkID : (int?)0, editedUser.Device3 != null ? editedUser.Device3.MobileNetworkID : (int?)0);
                        break;

                    case "device3.deviceAPN":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.APN : null, editedUser.Device3 != null ? editedUser.Device3.APN : null);
                        break;

                    case "device3.deviceGprsUsername":
                        result = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.GprsUsername : null, editedUser.Device3 != null ? editedUser.Device3.GprsUsername : null);
                        break;

                    // Keys without a case leave the result at true.
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Saves a GateUser to db.
        /// </summary>
        /// <param name="iApplicationID">Application ID</param>
        /// <param name="user">UserBag containing the data to save</param>
        /// <param name="session">Session of currecnt User</param>
        /// <returns>The written GateUser </returns>
        internal GateUser m_SaveUser(int iApplicationID, UserBag user, Session session)
        {
            // Saves without an access mask, so roles and tags are written without restriction
            // lists.
            return m_SaveUser(iApplicationID, user, session, null);
        }

        /// <summary>
        /// Saves a GateUser to db.
        /// </summary>
        /// <param name="iApplicationID">Application ID</param>
        /// <param name="user">UserBag containing the data to save</param>
        /// <param name="session">Session of currecnt User</param>
        /// <param name="accessMask">The currently valid accessmask</param>
        /// <returns>The written GateUser </returns>
        internal GateUser m_SaveUser(int iApplicationID, UserBag user, Session session, UserTemplateBag accessMask)
        {
            //Save Gateuser and bind in to the given Directory user(application user).
            GateUser writer = new GateUser();
            // Accumulators created during this save, each paired with its bag, so the second phase
            // can set their starting values or remove them if that phase fails.
            List<AccBagAcc> arrLstAccs = new List<AccBagAcc>();
            
            // Everything up to the commit is directory data written inside one transaction, and a
            // failure at any point rolls all of it back.
            Transaction trans = Transaction.BeginTransaction();
            // Created before the try so the second phase can read it, even though it is reassigned
            // inside the try.
            SetDriverResult driverResult = new SetDriverResult();
            try
            {
                // New users, with ID 0, always get accumulators. Existing users get them only when
                // saved from their original application.
                bool bSetAccumulators = true;
                if (user.ID > 0)
                {
                    writer.LoadByID(user.ID);
                    bSetAccumulators = (iApplicationID == writer.OriginalApplicationID);
                }

                // Keeps the original application's template whenever LoadUser attached
                // userTemplate edit info, so a save from a sharing application does not reassign
                // the template.
                writer.UserTemplateID = user.EditableInfo.ContainsKey("userTemplate") ? user.EditableInfo["userTemplate"].ID : user.UserTemplateID;
                writer.Username = user.Details.Username;
                // only change password if set
                if (!string.IsNullOrEmpty(user.Details.Password))
                {
                    // An empty password in the bag keeps the stored password.
                    writer.Password = user.Details.Password;
                }
                writer.Name = user.Details.Name;
                writer.Surname = user.Details.Surname;
                writer.Email = user.Details.Email;
                writer.DriverID = user.DriverInfo.DriverID;
                writer.Description = user.Details.Description;

                // Every saved user is marked as activated. Update gives a new user its ID, which
                // all later steps rely on.
                writer.IsActivated = true;
                writer.Update();

                m_SetPhoneNumberAndEmail(iApplicationID, user, writer);

                m_SetRoles(iApplicationID, user, writer, session, accessMask);
                
                // Tags are rewritten unless the mask has a tags item that is hidden. With no mask,
                // or with a visible tags item, they are rewritten from the bag.
                if( null == accessMask || null == accessMask.Items[ "tags" ] || ( null != accessMask.Items[ "tags" ] && accessMask.Items[ "tags" ].Visible ) )
                {
                    m_SetTags(iApplicationID, user, writer, accessMask);
                }

                // May throw when the user is set as its own default vehicle or picks a vehicle
                // that has another driver; either case rolls back the transaction.
                driverResult = m_SetDriverInfo(user, writer);
                m_SetMarker(user, writer);
                m_SetExpectedFuelConsumption(writer.ID, user.Details.ExpectedFuelConsumption);
                m_SetCustomValues(user, writer);
                
                if (bSetAccumulators)
                {
                    foreach (AccumulatorBag accBag in user.Accumulators)
                    {
                        // Only a newly created accumulator comes back non-null, so updated ones
                        // are not initialised again in the second phase.
                        Accumulator acc = m_setAccumulator(writer, accBag);
                        if (acc != null)
                        {
                            arrLstAccs.Add(new AccBagAcc() { Bag = accBag, Acc = acc });
                        }
                    }
                }
                // The user limit and the license are checked after all writes, so exceeding either
                // one rolls back the whole save.
                session.Application.CheckMaxUsers();

                // Always perform license check last !
                LicenseManager lic = new LicenseManager();
                lic.CheckValid();

                trans.Commit();
            }
            catch (Exception exc)
            {
                // Rolls back, logs and rethrows, so no server command is sent for a failed save.
                trans.Rollback(exc);
                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }

            // From here on the work is server commands outside the transaction; the catch below
            // undoes what it can by hand.
            try
            {
                //Vehicle couple with driver.
                if (driverResult.DriverCoupled)
                {
                    try
                    {
                        // A coupling command is sent only when a default vehicle is set. It
                        // carries the change date from the bag and the current UTC time.
                        if (user.DriverInfo.DefaultVehicleID > 0)
                        {
                            this.CmdToServer(new SetDriverTrackCmdBuilder(iApplicationID, user.DriverInfo.DefaultVehicleID,
                                writer.ID, user.DriverInfo.DefaultVehicleChangeDate, DateTime.UtcNow));
                        }
                    }
                    catch 
                    {
                        // If the server refuses the coupling, the vehicle's default driver,
                        // already committed, is reset to 0 before the exception moves on to the
                        // outer cleanup.
                        if (user.DriverInfo.DefaultVehicleID > 0)
                        {
                            GateUser vehicle = new GateUser();
                            vehicle.LoadByID(user.DriverInfo.DefaultVehicleID);
                            vehicle.DefaultDriverUserID = 0;
                            vehicle.Update();
                        }

                        throw;
                    }
                }

                //Disconnect all vehicle that get affected.
                if (driverResult.VehiclesAffected.Count > 0)
                {
                    // Every vehicle whose default driver changed in m_SetDriverInfo is sent a
                    // disconnect, addressed by user ID.
                    this.CmdToServer(new DisconnectDeviceCmdBuilder(driverResult.VehiclesAffected.ToArray(),
                        DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                }

                //Write the Devices.
                m_SetDevice(user, user.Device1, 1, writer, session);
                // The three device slots are written in turn. A failure in one slot stops the
                // remaining slots and triggers the cleanup below.
                m_SetDevice(user, user.Device2, 2, writer, session);
                m_SetDevice(user, user.Device3, 3, writer, session);

                m_SetTrackRecorder(user, writer);

                foreach (AccBagAcc accBagAcc in arrLstAccs)
                {
                    // Only newly created accumulators receive their starting value and time from
                    // the bag.
                    CmdToServer(new InitiateAccumulatorCmdBuilder(accBagAcc.Acc.ID, accBagAcc.Bag.CurrentValue, accBagAcc.Bag.CurrentValueTime));
                }
            }
            catch (Exception exc)
            {
                //No transaction, restore DB manually.
                if (user.ID == 0 && writer.ID > 0)
                {
                    // Only a user created by this call is removed; an existing user's committed
                    // edits stay in place.
                    writer.Remove();
                    writer.Update();
                }
                // Accumulators created by this save are removed, even though the user they belong
                // to may remain.
                foreach (AccBagAcc accBagAcc in arrLstAccs)
                {
                    accBagAcc.Acc.Remove();
                    accBagAcc.Acc.Update();
                }

                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }

            return writer;
        }
        
        /// <summary>
        /// Pairs a created accumulator with the bag it came from, for the initialisation and
        /// cleanup steps in m_SaveUser.
        /// </summary>
        private class AccBagAcc
        {
            private AccumulatorBag _bagAccBag;
            private Accumulator _acc;
            public AccumulatorBag Bag
            {
                get { return _bagAccBag; }
                set { _bagAccBag = value; }
            }

            public Accumulator Acc
            {
                get { return _acc; }
                set { _acc = value; }
            }
        }
        
        /// <summary>
        /// Reports what m_SetDriverInfo changed: whether the driver was coupled to or decoupled
        /// from a vehicle, and the IDs of every vehicle whose default driver changed, which
        /// m_SaveUser then disconnects.
        /// </summary>
        internal class SetDriverResult
        {
            bool bDriverCoupled;
            bool bDriverDecoupled;

            List<int> arrLstVehiclesAffected;
            
            public SetDriverResult()
            {
                bDriverCoupled = false;
                bDriverDecoupled = false;

                // Starts empty, so a result in which nothing changed causes no disconnect command.
                arrLstVehiclesAffected = new List<int>();
            }

            public bool DriverCoupled
            {
                get { return bDriverCoupled; }
                set { bDriverCoupled = value; }
            }

            public bool DriverDecoupled
            {
                get { return bDriverDecoupled; }
                set { bDriverDecoupled = value; }
            }

            public List<int> VehiclesAffected
            {
                get { return arrLstVehiclesAffected; }
                set { arrLstVehiclesAffected = value; }
            }
        }

        private void m_SetPhoneNumberAndEmail(int iApplicationID, UserBag user, GateUser writer)
        {
            // The bag's phone number text is parsed here, and the result is passed on with the
            // email to the user's entity configuration for this application.
            MSISDN phoneNumber = MSISDN.Parse(user.Details.PhoneNumber);
            // Configure user entities
            writer.ConfigureEntities(new GateUser.UserConfiguration(null, phoneNumber, user.Details.Email, null, iApplicationID));
        }

        private void m_SetRoles(int iApplicationID, UserBag user, GateUser writer, Session session, UserTemplateBag accessMask)
        {
            // Requested role IDs arrive as numeric strings; a non-numeric entry throws and aborts
            // the save.
            List<int> iRoleIds = user.Roles.ConvertAll(delegate(string s) { return Convert.ToInt32(s); });

            // A new user is added to the application together with its roles in one call. This
            // needs the session's application to be a VehicleTrackerApplication for the cast.
            if (user.ID == 0)
            {
                VehicleTrackerApplication va = (VehicleTrackerApplication)session.Application;
                va.AddUser(writer, iRoleIds);
            }
            else
            {
                // Null means there is no restriction. Otherwise only roles listed in the mask's
                // roles default value may be added or removed.
                List<int> iRestrictedRoleIds = null;
                if (accessMask != null && accessMask.Items != null && accessMask.Items.ContainsKey("roles") && accessMask.Items["roles"].DefaultValue != null)
                {
                    // A default value that is not a List<string> leaves the roles unrestricted.
                    List<string> restrictedRoles = accessMask.Items["roles"].DefaultValue as List<string>;
                    if (restrictedRoles != null)
                    {
                        iRestrictedRoleIds = restrictedRoles.ConvertAll(delegate(string s) { return Convert.ToInt32(s); });
                    }
                }


                PrivilegeManager pm = new PrivilegeManager();
                List<RoleTag> appRoles = new List<RoleTag>(pm.GetRoles(iApplicationID));
                // Walks every role of the application. Roles outside the restriction list and
                // roles of the Master kind are never changed here, whatever the bag asks for.
                foreach (RoleTag rt in appRoles)
                {
                    //Check if the assigned role is in the scope of the restrictedRoles.
                    if (iRestrictedRoleIds == null || iRestrictedRoleIds.Contains(rt.ID))
                    {
                        //Update roles containning user required, exclude from these roles because they may not assigned to the editting user.
                        if (rt.Kind != RoleTagKind.Master)
                        {
                            RoleTagWriter rtw = null;
                            bool bIsAssigned = rt.IsInTag(writer.ID);

                            // Adds the user to a role that was requested but is not yet assigned.
                            if (iRoleIds.Contains(rt.ID) && !(bIsAssigned))
                            {
                                rtw = new RoleTagWriter();
                                rtw.LoadByID(rt.ID);
                                rtw.UserIDs.Add(writer.ID);
                            }
                            else if (!(iRoleIds.Contains(rt.ID) || !(bIsAssigned)))
                            {
                                rtw = new RoleTagWriter();
                                rtw.LoadByID(rt.ID);
                                rtw.UserIDs.Remove(writer.ID);
                            }
                            // A role is written only when its membership actually changes.
                            if (rtw != null)
                            {
                                rtw.Update();
                            }
                        }
                    }
                }
            }
        }

        private bool m_hasEditedRoles(UserBag originalUser, UserBag user)
        {
            bool hasEditedRoles = false;

            // Null role lists count as empty.
            List<int> iRoles = (user.Roles != null) ? user.Roles.ConvertAll(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();
            List<int> iOriginalRoles = (originalUser.Roles != null) ? originalUser.Roles.ConvertAll(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();

            // Roles are treated as sets: different counts mean edited, and equal counts mean
            // edited only if some original ID is missing from the new list. For example, [1,2]
            // against [2,1] is unchanged, while [1,2] against [1,3] is edited.
            if (iOriginalRoles.Count == iRoles.Count)
            {
                foreach (int iOriginalRoleID in iOriginalRoles)
                {
                    hasEditedRoles = !iRoles.Exists(delegate(int id) { return id == iOriginalRoleID; });
                    if (hasEditedRoles) { break; }
                }
            }
            else
            {
                hasEditedRoles = true;
            }

            return hasEditedRoles;
        }

        private bool m_hasEditedTags(UserBag originalUser, UserBag user)
        {
            bool hasEditedTags = false;

            // Uses the same comparison as m_hasEditedRoles, applied to tag IDs; for example,
            // original [4] against edited [] differs in count and counts as edited.
            List<int> iTags = (user.Tags != null) ? user.Tags.ConvertAll(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();
            List<int> iOriginalTags = (originalUser.Tags != null) ? originalUser.Tags.ConvertAll(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();

            if (iOriginalTags.Count == iTags.Count)
            {
                foreach (int iOriginalTagID in iOriginalTags)
                {
                    hasEditedTags = !iTags.Exists(delegate(int id) { return id == iOriginalTagID; });
                    if (hasEditedTags) { break; }
                }
            }
            else
            {
                hasEditedTags = true;
            }

            return hasEditedTags;
        }

        private bool m_hasEditedAccumulators(UserBag originalUser, UserBag user)
        {
            bool hasEditedAccs = false;

            // Uses the same set comparison on accumulator IDs, so only adding or removing
            // accumulators counts as an edit.
            List<int> iTags = (user.Accumulators != null) ? user.Accumulators.ConvertAll(delegate(AccumulatorBag acc) { return Convert.ToInt32(acc.ID); }) : new List<int>();
            List<int> iOriginalTags = (originalUser.Accumulators != null) ? originalUser.Accumulators.ConvertAll(delegate(AccumulatorBag acc) { return Convert.ToInt32(acc.ID); }) : new List<int>();

            if (iOriginalTags.Count == iTags.Count)
            {
                foreach (int iOriginalTagID in iOriginalTags)
                {
                    hasEditedAccs = !iTags.Exists(delegate(int id) { return id == iOriginalTagID; });
                    if (hasEditedAccs) { break; }
                }
            }
            else
            {
                hasEditedAccs = true;
            }

            return hasEditedAccs;
        }

        private void m_SetTags(int iApplicationID, UserBag user, GateUser writer, UserTemplateBag accessMask)
        {
            // Requested tag IDs arrive as numeric strings; a non-numeric entry throws.
            List<int> iTags = user.Tags.ConvertAll(delegate(string s) { return Convert.ToInt32(s); });

            // Restricted tags
            List<int> iRestrictedTags = null;
            // Restriction works as it does for roles: null leaves every tag editable, and a
            // List<string> default value limits changes to the tags it lists.
            if (null != accessMask && null != accessMask.Items && accessMask.Items.ContainsKey("tags") && null != accessMask.Items["tags"].DefaultValue)
            {
                List<string> lstRestrictedTags = accessMask.Items["tags"].DefaultValue as List<string>;
                if (null != lstRestrictedTags)
                {
                    iRestrictedTags = lstRestrictedTags.ConvertAll(delegate(string s) { return Convert.ToInt32(s); });
                }
            }

            UserTagReader reader = new UserTagReader();
            // Walks every tag of the application, adding or removing the user only within the
            // restricted set. Unlike roles, no kind of tag is skipped.
            foreach (UserTag oldTag in reader.GetByApplication(iApplicationID))
            {
                //Check if the assigned tag is in the scope of the restrictedTags.
                if ((null == iRestrictedTags) || iRestrictedTags.Contains(oldTag.ID))
                {
                    UserTagWriter tagWriter = null;
                    // Membership is read from the tag's user ID list before any write in this
                    // loop.
                    bool bAssigned = oldTag.UsersIDs.Contains(writer.ID);

                    if (iTags.Contains(oldTag.ID) && !(bAssigned))
                    {
                        tagWriter = new UserTagWriter();
                        tagWriter.LoadByID(oldTag.ID);
                        tagWriter.UserIDs.Add(writer.ID);
                    }
                    else if (!(iTags.Contains(oldTag.ID) || !(bAssigned)))
                    {
                        tagWriter = new UserTagWriter();
                        tagWriter.LoadByID(oldTag.ID);
                        tagWriter.UserIDs.Remove(writer.ID);
                    }

                    if (tagWriter != null)
                    {
                        tagWriter.Update();
                    }
                }
            }
        }

        private SetDriverResult m_SetDriverInfo(UserBag user, GateUser writer)
        {
            // Assigns or clears this user as default driver of a vehicle, keeps at most one
            // vehicle per driver, and reports the vehicles it touched.
            SetDriverResult setDriverResult = new SetDriverResult();
            // Vehicle driver starts here
            if (writer.ID == user.DriverInfo.DefaultVehicleID)
            {
                // A user may not be its own default vehicle. For a new user, writer.ID has already
                // been set by the earlier Update.
                throw new InvalidOperationException(String.Format("Cannot set self as 'Default vehicle'"));
            }
            GateUser newDriverVehicle = new GateUser();
            //Check if a new vehicle is assigned.
            if (user.DriverInfo.DefaultVehicleID > 0)
            {
                // A vehicle that already has a different default driver throws, naming both; that
                // driver must be cleared first.
                newDriverVehicle.LoadByID(user.DriverInfo.DefaultVehicleID);
                //If vehicle is already assigned to others driver.
                if (newDriverVehicle.DefaultDriverUserID > 0 &&
                    (newDriverVehicle.DefaultDriverUserID != writer.ID))
                {
                    GateUser driver = new GateUser();
                    driver.LoadByID(newDriverVehicle.DefaultDriverUserID);
                    throw new InvalidOperationException(String.Format("{0} is assigned to {1}", newDriverVehicle.Name, driver.Name));
                }
                // Reassigning the vehicle this user already drives changes nothing and returns an
                // empty result.
                if (newDriverVehicle.DefaultDriverUserID != writer.ID) //If vehicle is not assigned to the current user.
                {
                    GateUser oldDriverVehicle = new GateUser();
                    // Any vehicle this user drove before is released first. For example, moving
                    // from vehicle 10 to vehicle 11 lists both 10 and 11 as affected and marks the
                    // result as coupled.
                    oldDriverVehicle.LoadByDefaultDriverID(writer.ID);
                    //If current user is assigned to a vehicle already.
                    if (oldDriverVehicle.ID > 0)
                    {
                        oldDriverVehicle.DefaultDriverUserID = 0;
                        oldDriverVehicle.Update();
                        setDriverResult.VehiclesAffected.Add(oldDriverVehicle.ID);
                    }
                    newDriverVehicle.DefaultDriverUserID = writer.ID;
                    newDriverVehicle.Update();
                    setDriverResult.VehiclesAffected.Add(newDriverVehicle.ID);
                    setDriverResult.DriverCoupled = true;
                }
            }
            else // If no vehicle is assigned to the driver.
            {
                // With no default vehicle in the bag, any vehicle that had this user as driver is
                // released and reported as decoupled.
                newDriverVehicle.LoadByDefaultDriverID(writer.ID);
                //If the user is assigned to a vehicle.
                if (newDriverVehicle.ID > 0)
                {
                    newDriverVehicle.DefaultDriverUserID = 0;
                    newDriverVehicle.Update();
                    setDriverResult.DriverDecoupled = true;
                    setDriverResult.VehiclesAffected.Add(newDriverVehicle.ID);
                }
            }

            return setDriverResult;
        }

        private void m_SetDevice(UserBag user, UserDeviceBag device, int iIdx, GateUser writer, Session session)
        {
            // Falls back to the bag's own name when the definition lookup below fails.
            string defaultDeviceName = device.Name;

            // Make sure the update is on the user's device and not somebody else's
            if (device.ID > 0)
            {
                Device d = new Device();
                d.LoadByID(device.ID);

                // An existing device ID must belong to the user being saved, so a bag cannot
                // redirect another user's device.
                if (d.DeviceOwnerID != writer.ID)
                {
                    throw new AuthorizationException("Device does not belong to user which is currently being modified",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
            }

            // Stays null for a slot with neither an ID nor a definition. The mapper ID chosen
            // below prefers the deviceMapperN edit info from LoadUser over the bag's own mapper.
            FRCMD cmd = null;

            try
            {
                DeviceDefinitionReader devDefReader = new DeviceDefinitionReader();
                DeviceDefinition devDef = devDefReader.GetByID(device.DefinitionID);
                // The definition's display name replaces the device name; lookup errors are only
                // logged at info level.
                defaultDeviceName = devDef.DisplayName;
            }
            catch (Exception exc)
            {
                this.m_logger.InfoException("Unable to load device definition name.", exc);
            }

            // Based on the device mapper and device dicionary, messages will be translated.
            int iDeviceMapperID = user.EditableInfo.ContainsKey("deviceMapper" + iIdx) ?
                user.EditableInfo["deviceMapper" + iIdx].ID : device.MapperID;

            try
            {
                // Looks up a device already registered under this phone number. If its owner is
                // the external user account, that device is deleted before the add or update
                // below; DeviceNotFoundException is the normal case and is ignored.
                Device dev = new Device();
                dev.LoadByMSISDN(MSISDN.Parse(device.PhoneNumber));
                User u = new User();
                u.LoadByID(dev.DeviceOwnerID);
                if (u.Username == User.EXTERNALUSER_USERNAME)
                {
                    dev.Remove();
                    dev.Update();
                }
            }
            catch (DeviceNotFoundException)
            {
                // GOOD! 
            }


            // Which command is sent depends on the ID and the definition: ID 0 with a definition
            // adds, an ID with definition 0 removes, and both set updates.
            if (device.ID == 0 && device.DefinitionID > 0)
            {
                cmd = new AddDeviceCmdBuilder(writer.ID, defaultDeviceName, device.IMEI, MSISDN.Parse(device.PhoneNumber), null, 
                    device.StaticIP, device.StaticPort, device.APN, device.GprsUsername, device.GprsPassword, device.ProtocolID, device.ProfileId,
                    iDeviceMapperID, device.DefinitionID, device.MobileNetworkID, device.DevicePassword, device.HidePosition, device.OneWireVariables);
            }
            else if (device.ID > 0 && device.DefinitionID == 0)
            {
                cmd = new RemoveDeviceCmdBuilder(device.ID);
            }
            else if (device.ID > 0 && device.DefinitionID > 0)
            {
                cmd = new UpdateDeviceCmdBuilder(device.ID, defaultDeviceName, device.IMEI, MSISDN.Parse(device.PhoneNumber), 
                    null, device.StaticIP, device.StaticPort, device.APN, device.GprsUsername, device.GprsPassword, device.ProtocolID, device.ProfileId,
                    iDeviceMapperID, device.DefinitionID, device.MobileNetworkID, device.DevicePassword, device.HidePosition, device.OneWireVariables);
            }

            // An empty slot, with ID 0 and definition 0, sends nothing.
            if (cmd != null)
            {
                CmdToServer(cmd);
            }
        }

        private void m_SetTrackRecorder(UserBag user, GateUser writer)
        {
            // Every track recorder setting is sent in one command whether or not it changed;
            // Motion is encoded as 1.0 or 0.0.
            SetTrackRecorderCmdBuilder trackCmd = new SetTrackRecorderCmdBuilder(writer.ID);

            trackCmd.NewSetting("RestartTime", user.TrackRecorder.RestartTime);
            trackCmd.NewSetting("RestartDistance", user.TrackRecorder.RestartDistance);
            trackCmd.NewSetting("RestartInterval", user.TrackRecorder.RestartInterval);
            trackCmd.NewSetting("RestartIntervalOffset", user.TrackRecorder.RestartIntervalOffset);
            trackCmd.NewSetting("TimeFilter", user.TrackRecorder.TimeFilter);
            trackCmd.NewSetting("SmsTimeFilter", user.TrackRecorder.SmsTimeFilter);
            trackCmd.NewSetting("DistanceFilter", user.TrackRecorder.DistanceFilter);
            trackCmd.NewSetting("SpeedFilter", user.TrackRecorder.SpeedFilter);
            trackCmd.NewSetting("Motion", user.TrackRecorder.Motion ? 1.0 : 0.0);
            trackCmd.NewSetting("DirectionFilter", user.TrackRecorder.DirectionFilter);
            trackCmd.NewSetting("DirectionThreshold", user.TrackRecorder.DirectionThreshold);

            CmdToServer(trackCmd);
        }

        private void m_SetMarker(UserBag user, GateUser writer)
        {
            // Strips any '#' and treats an empty colour as 000000, which the check below stores as
            // no colour at all.
            string markerColor = string.IsNullOrEmpty(user.MarkerColor) ? "000000" : user.MarkerColor.Replace("#", "");
            
            int colorValue = 0;
            UserAttributeWriter userAttr = new UserAttributeWriter();
            userAttr.LoadByID(writer.ID);
            // A colour is kept only if it is not 000000, has six characters and each pair parses
            // as hex in the invariant culture; colorValue serves only for validation. For example,
            // '#FF8800' is stored as FF8800, while 'FF88' or 'GG0000' removes the attribute.
            if (markerColor != "000000" && markerColor.Length == 6 &&
                Int32.TryParse(markerColor.Substring(0, 2),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.NumberFormatInfo.InvariantInfo,
                    out colorValue) &&
                Int32.TryParse(markerColor.Substring(2, 2),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.NumberFormatInfo.InvariantInfo,
                    out colorValue) &&
                Int32.TryParse(markerColor.Substring(4, 2),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.NumberFormatInfo.InvariantInfo,
                    out colorValue))
            {
                // Valid marker color, save it
                userAttr.Add(new Attribute<string>("MarkerColor", markerColor));
            }
            else
            {
                // Not a valid marker color, remove it
                userAttr.Remove("MarkerColor");
            }
            // The colour change is written before the icon is handled, with a separate Update on
            // the same writer.
            userAttr.Update();

            // Icon IDs of 0 or less remove the stored icon attribute.
            if (user.MarkerIconID > 0)
            {
                userAttr.Add(new Attribute<int>("MarkerIconID", user.MarkerIconID));
            }
            else
            {
                userAttr.Remove("MarkerIconID");
            }
            userAttr.Update();
        }

        private void m_SetExpectedFuelConsumption(int iUserID, double? dblExpectedFuelConsumption)
        {
            //Save ExpectedFuelConsumption as userAttribute
            UserAttributeWriter userAttWriter = new UserAttributeWriter();
            userAttWriter.LoadByID(iUserID);

            string fieldKey = "ExpectedFuelConsumption";

            // A value stores the attribute; null removes it, so clearing the field deletes the
            // stored figure.
            if (dblExpectedFuelConsumption.HasValue)
            {
                userAttWriter.Add<double>(new Attribute<double>(fieldKey, dblExpectedFuelConsumption.Value));
            }
            else
            {
                //RemoveAll if not set.
                userAttWriter.Remove(fieldKey);
            }

            userAttWriter.Update();
        }

        /// <summary>
        /// Sets the values of a GateUser's custom fields.
        /// </summary>
        /// <param name="user">The edited user containing custom fields values to be saved</param>
        /// <param name="writer">The user to be written</param>
        private void m_SetCustomValues(UserBag user, GateUser writer)
        {
            //Saves the incoming data of custom fields.
            int i = 0;
            // First pass: writes each incoming custom field value, matched to a stored value
            // through its template item's designer item.
            while (i < user.CustomFieldsValues.Count)
            {
                // Null values are stored as empty strings, and the bag itself is changed too.
                if (user.CustomFieldsValues[i].DefaultValue == null)
                {
                    user.CustomFieldsValues[i].DefaultValue = "";
                }
                CustomFieldValueWriter writeCustomFieldValue = new CustomFieldValueWriter();

                CustomFieldValueReader readCustomFieldValue = new CustomFieldValueReader();
                bool isFound = false;

                List<CustomFieldValueBag> list = new List<CustomFieldValueBag>();
                // Stored values are read again for every incoming field, so values created earlier
                // in this loop are found as well.
                list.AddRange(readCustomFieldValue.GetCustomFieldValueByObjectIDAndNamespace(writer.ID, "user"));

                for (int j = 0; j < list.Count; j++)
                {
                    CustomFieldDesignerItemWriter designeritem = new CustomFieldDesignerItemWriter();
                    CustomFieldTemplateItemWriter templateitem = new CustomFieldTemplateItemWriter();

                    // Follows each stored value to its template item and then to the designer
                    // item; a matching designer item ID means this stored value belongs to the
                    // incoming field.
                    templateitem.LoadByID(list[j].TemplateItemID);

                    designeritem.LoadByID(templateitem.DesignerItemID);

                    if (designeritem.ID == user.CustomFieldsValues[i].DesignerItemID)
                    {
                        writeCustomFieldValue.LoadByID(list[j].ID);
                        writeCustomFieldValue.Value = user.CustomFieldsValues[i].DefaultValue;
                        // A template item ID of 0 means the field has no template. A template item
                        // bound to template 0 for this designer item is reused, or created if
                        // missing.
                        if (user.CustomFieldsValues[i].TemplateItemID == 0)
                        {
                            CustomFieldTemplateItemWriter writetemplateitem = new CustomFieldTemplateItemWriter();
                            writetemplateitem.LoadByDesignerItemIDAndCustomFieldTemplateID(user.CustomFieldsValues[i].DesignerItemID, 0);
                            if (writetemplateitem.ID < 1)
                            {
                                writetemplateitem.DesignerItemID = user.CustomFieldsValues[i].DesignerItemID;
                                CustomFieldDesignerItemWriter designerItem = new CustomFieldDesignerItemWriter();
                                designerItem.LoadByID(user.CustomFieldsValues[i].DesignerItemID);

                                // The designer's default value is preferred over the user's value
                                // when creating that template item.
                                writetemplateitem.DefaultValue = designerItem.DefaultValue != null ? designerItem.DefaultValue : user.CustomFieldsValues[i].DefaultValue;

                                writetemplateitem.TemplateID = 0;
                                writetemplateitem.Required = user.CustomFieldsValues[i].Required;
                                writetemplateitem.Visible = user.CustomFieldsValues[i].Visible;
                                writetemplateitem.Update();
                            }

                            writeCustomFieldValue.TemplateItemID = writetemplateitem.ID;
                        }
                        else
                        {
                            writeCustomFieldValue.TemplateItemID = user.CustomFieldsValues[i].TemplateItemID;
                        }
                        writeCustomFieldValue.Update();

                        isFound = true;
                        break;
                    }
                }

                // No stored value matched, so a value for this user is loaded by template item or
                // newly created.
                if (!isFound)
                {

                    if (user.CustomFieldsValues[i].TemplateItemID == 0)
                    {
                        CustomFieldTemplateItemWriter writetemplateitem = new CustomFieldTemplateItemWriter();

                        writetemplateitem.LoadByDesignerItemIDAndCustomFieldTemplateID(user.CustomFieldsValues[i].DesignerItemID, 0);

                        if (writetemplateitem.ID < 1)
                        {
                            writetemplateitem.DesignerItemID = user.CustomFieldsValues[i].DesignerItemID;
                            CustomFieldDesignerItemWriter designerItem = new CustomFieldDesignerItemWriter();
                            designerItem.LoadByID(user.CustomFieldsValues[i].DesignerItemID);

                            writetemplateitem.DefaultValue = designerItem.DefaultValue != null ? designerItem.DefaultValue : user.CustomFieldsValues[i].DefaultValue;

                            writetemplateitem.TemplateID = 0;
                            writetemplateitem.Required = user.CustomFieldsValues[i].Required;
                            writetemplateitem.Visible = user.CustomFieldsValues[i].Visible;
                            writetemplateitem.Update();
                        }

                        // Loads an existing value for that template item and user, if any, before
                        // falling back to a new one.
                        writeCustomFieldValue.LoadCustomFieldValue(writetemplateitem.ID, writer.ID);

                        if (writeCustomFieldValue.ID < 1)
                        {
                            writeCustomFieldValue.TemplateItemID = writetemplateitem.ID;
                        }
                    }
                    else
                    {
                        // With a template item given, a value not yet saved is bound to that item.
                        if (writeCustomFieldValue.ID < 1)
                        {
                            writeCustomFieldValue.TemplateItemID = user.CustomFieldsValues[i].TemplateItemID;
                        }
                    }

                    // The owner is set only when the writer did not load one, so existing values
                    // keep their object ID.
                    if (writeCustomFieldValue.ObjectID == 0)
                        writeCustomFieldValue.ObjectID = writer.ID;

                    writeCustomFieldValue.Namespace = "User";
                    writeCustomFieldValue.Value = user.CustomFieldsValues[i].DefaultValue;

                    writeCustomFieldValue.Update();

                }
                i++;
            }

            //Saves the user's custom fields default values to its user template
            // after the user has been saved.
            UserTemplate userTemplate = new UserTemplate();
            // Second pass: finds which custom field template the user's template points at. It
            // stays 0 when there is none, and the last pass then does nothing.
            int iUserTemplateId = 0;

            if (writer.UserTemplateID > 0)
            {
                userTemplate.LoadByID(writer.UserTemplateID);

                i = 0;
                for (i = 0; i < userTemplate.Items.Count; i++)
                {
                    // The user template stores the custom field template as a GUID string under
                    // customFieldTemplateID. That GUID is resolved through the template record of
                    // the user's original application.
                    if (userTemplate.Items[i].FieldID == "customFieldTemplateID")
                    {
                        string sCfTempTempGuid = userTemplate.Items[i].DefaultValue != null ? userTemplate.Items[i].DefaultValue.ToString() : null;

                        if (!string.IsNullOrEmpty(sCfTempTempGuid))
                        {
                            // A malformed GUID string makes the Guid constructor throw, which
                            // aborts the save.
                            Guid cfTemplateguid = new Guid(sCfTempTempGuid);

                            TemplateManager tm = new TemplateManager();
                            TemplateBag tbAppVTA = tm.GetTemplateByObject(writer.OriginalApplicationID, typeof(VehicleTrackerApplication).FullName);

                            if (tbAppVTA != null)
                            {
                                TemplateBag tbCfTemplate = tm.GetTemplateByGuid(cfTemplateguid, tbAppVTA.ID);
                                if (tbCfTemplate != null)
                                {
                                    iUserTemplateId = tbCfTemplate.ObjectID;
                                }
                            }
                        }
                    }
                }
            }

            CustomFieldValueReader valueRead = new CustomFieldValueReader();

            List<CustomFieldValueBag> valueBagList = new List<CustomFieldValueBag>();
            // Stored values are read again after the first pass, so new values are included.
            valueBagList.AddRange(valueRead.GetCustomFieldValueByObjectIDAndNamespace(writer.ID, "user"));

            // Third pass: maps each designer item ID to a stored value. When two values share a
            // designer item, the later one in the list wins.
            Dictionary<int, CustomFieldValueBag> designerValueDict = new Dictionary<int, CustomFieldValueBag>();

            i = 0;
            for(i=0;i<valueBagList.Count;i++)
            {
                CustomFieldValueWriter valueWrite = new CustomFieldValueWriter();
                valueWrite.LoadByID(valueBagList[i].ID);

                CustomFieldTemplateItemWriter cfTemplateItemWriter = new CustomFieldTemplateItemWriter();
                cfTemplateItemWriter.LoadByID(valueWrite.TemplateItemID);

                int iDesignerID = cfTemplateItemWriter.DesignerItemID;
                if (iDesignerID > 0)
                {
                    if (designerValueDict.ContainsKey(iDesignerID))
                    {
                        designerValueDict[iDesignerID] = valueBagList[i];
                    }
                    else
                    {
                        designerValueDict.Add(iDesignerID, valueBagList[i]);
                    }
                }
            }

            CustomFieldTemplateWriter cfTemplateWriter = new CustomFieldTemplateWriter();
            // A template ID of 0 loads nothing, so the final pass is skipped.
            cfTemplateWriter.LoadByID(iUserTemplateId);

            //The user has a user template set
            if (cfTemplateWriter.ID > 0)
            {
                CustomFieldTemplateItemReader cfTemplateItemReader = new CustomFieldTemplateItemReader();
                List<CustomFieldTemplateItemBag> cfTemplateItemList = new List<CustomFieldTemplateItemBag>();

                cfTemplateItemList.AddRange(cfTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(cfTemplateWriter.ID));
                i = 0;
                for (i = 0; i < cfTemplateItemList.Count; i++)
                {
                    //Checks if the user contains a custom field value for this custom field template item
                    if (designerValueDict.ContainsKey(cfTemplateItemList[i].DesignerItemID))
                    {
                        //Saves the users default value for this custom field template item on its user template
                        CustomFieldValueWriter valueWriter = new CustomFieldValueWriter();
                        // Final pass: each value whose designer item appears in the user's custom
                        // field template is moved onto that template's item.
                        valueWriter.LoadByID(designerValueDict[cfTemplateItemList[i].DesignerItemID].ID);
                        valueWriter.TemplateItemID = cfTemplateItemList[i].ID;
                        valueWriter.Update();
                    }
                }
            }
        }

        private Accumulator m_setAccumulator(GateUser userWriter, AccumulatorBag accBag)
        {
            // Prepare see if update or create new
            Accumulator retVal = null;
            string strError;

            AccumulatorType accType = new AccumulatorType();
            // The accumulator type from the bag decides which application may edit it and which
            // existing accumulator is meant.
            accType.LoadByID( accBag.Type.ID );

            // Disallow editing accumulators from other applications.
            if( 0 != accType.ApplicationID && accType.ApplicationID != userWriter.OriginalApplicationID )
            {
                // Types owned by another application than the user's original one are refused; a
                // type application of 0 is allowed everywhere.
                strError = String.Format("Editing accumulator {0} of type {1} ({2}) in app {3} for user {4} ({5}) with original app {6} not allowed", accBag.ID, accType.ID, accType.Name, accType.ApplicationID, userWriter.ID, userWriter.Name, userWriter.OriginalApplicationID);
                throw new Exception( strError );
            }
            AccumulatorManager accManager = new AccumulatorManager();

            accManager.LoadByUserID(userWriter.ID);
            // The user's existing accumulator of this type, or null when there is none.
            Accumulator acc = accManager.GetAccumulator(accType.ID);

            // Enabled bags create or update the accumulator; disabled bags remove an existing one
            // through a server command.
            if (accBag.Enabled)
            {
                if (null == acc)
                {
                    // Only a newly created accumulator is returned, which makes the caller send it
                    // an initial value; updates return null.
                    acc = accType.CreateAccumulatorForUser( userWriter.ID );
                    retVal = acc;
                }
                else
                {
                    // Get data as recorded - Do we have same as in the bag?
                    AccumulatorDataReader reader = new AccumulatorDataReader();
                    AccumulatorData valDatExisting = reader.GetValue( acc.ID, accBag.CurrentValueTime );
                    // Compares the value recorded at the bag's timestamp with the bag's value.
                    double myDiff = Math.Abs( valDatExisting.Value - accBag.CurrentValue );

                    // Dirty hack to see if we really have internal changes that we need to update from admin.
                    double myDiffThreshold = ( acc.UnitName == "second" ) 
                        ? 360	// Acc.unit HOURS - This is a total od 6 minutes (deadband)
                        : (acc.UnitName == "meter")
                            ? 100	// Acc.unit KM 
                            : 100;
                    // The deadband is 360 for second-based accumulators and 100 otherwise. For
                    // example, recorded 5000 seconds against 5200 in the bag is left alone, while
                    // 5400 triggers a correction; a different timestamp always triggers one.
                    if( myDiff > myDiffThreshold
                        || valDatExisting.TimeStamp != accBag.CurrentValueTime
                        )
                    { // Something is diffrent - Tell accumulator to Correct
                        // Accumulators that are not user-editable only log that the correction was
                        // skipped.
                        if (acc.UserEditable)
                        {
                            acc.Correct(accBag.CurrentValue, accBag.CurrentValueTime);
                        }
                        else
                        {
                            m_logger.Info(String.Format("Data of Accumulator type {0} cannot be corrected using Edit User form.", acc.GetType().Name));
                        }
                    }
                }

                // Handle editable settings
                foreach( Accumulator.SettingDefinition settDef in acc.DefinedSettings )
                {
                    // Only per-user settings are taken from the bag, and missing or null values
                    // keep the current setting.
                    if( settDef.PerUser )
                    {
                        object valFromBag = null;
                        accBag.Settings.TryGetValue( settDef.Name, out valFromBag );
                        if( null != valFromBag )
                        {
                            // Try self cast!
                            Type t = settDef.DefaultValue.GetType();
                            // Converts the bag value to the type of the setting's default value
                            // using the invariant culture. For example, the string '15' for an
                            // integer setting becomes 15. A failed conversion throws and aborts
                            // the save.
                            acc.Settings[ settDef.Name ] = Convert.ChangeType( valFromBag, t, System.Globalization.CultureInfo.InvariantCulture );
                        }
                    }
                }
                // New and existing accumulators are both written here, after their settings.
                acc.Update();
            }
            else
            {
                // Disabling an accumulator that does not exist does nothing.
                if( null != acc )
                {
                    CmdToServer( new RemoveAccumulatorCmdBuilder( acc.ID ) );
                }
            }

            return retVal;
        }


        /// <summary>
        /// Remove gate user.
        /// </summary>
        /// <param name="iApplicationID">directory user's application id.</param>
        /// <param name="iUserID">gate user id to remove</param>
        /// <returns>true if successful</returns>
        public bool RemoveUser(int iApplicationID, int iUserID)
        {
            Session session = GetSession(iApplicationID);

            // _DeleteUser is tested with a check and an explicit throw rather than an assertion.
            if (!session.CheckApplicationPrivilege("_DeleteUser"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation (_DeleteUser)",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            if (!session.Application.IsInApplication(iUserID))
            {
                throw new AuthorizationException("User does not belong to this application",
                    AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
            }

            if (!session.CheckUserLevelAccess(iUserID))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation (_ReadData)",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Site-admin users and users shared with _EditUsers can be removed only by themselves.
            m_AssertPrivilegeSiteAdminCase(session, iUserID);
            m_AssertSharedUserCase(session, iUserID);

            //Check if user has permission to remove user.
            //Check roles of the user.
            SerializationWrapper retVal = LoadUser(iApplicationID, iUserID);
            // LoadUser repeats the access checks and returns the user's roles; each role must be
            // editable by the caller before removal.
            UserBag editingUser = (UserBag)retVal.ObjSerialize;
            foreach (string role in editingUser.Roles)
            {
                int roleId = Convert.ToInt32(role);
                session.AssertApplicationPrivilege("_EditUsers", roleId); //if (_EditUser,roleId ) privilege not granted
            }

            try
            {
                RemoveUserCmdBuilder cmd = new RemoveUserCmdBuilder(iUserID, iApplicationID);
                // Removal is done entirely by the server command; no transaction is opened here.
                CmdToServer(cmd);
            }
            catch (Exception exc)
            {
                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }

            // Cached authentication and NMEA session data are cleared only after a successful
            // removal.
            AuthenticationManager.Clear();
            ResetNmeaSessionCache();
            return true;
        }

        /// <summary>
        /// Gets UserTemplateAccessMask
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetEditUserAccessMask(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            // Wraps a null result when no mask applies to the caller.
            return new SerializationWrapper(m_GetEditUserAccessMask(session), "result");
        }

        /// <summary>
        /// Gets UserTemplateAccessMask
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private UserTemplateBag m_GetEditUserAccessMask(Session session)
        {
            UserTemplateBag mergedUtb = null;
            UserTemplateReader ut = new UserTemplateReader();
            // Reads every access mask of the session's application, before it is filtered per
            // caller.
            IEnumerable<UserTemplateBag> accessMaskUserTemplates = ut.GetUserTemplateAccessMasks(session.ApplicationID);

            List<UserTemplateBag> mergeAccessMasks = new List<UserTemplateBag>();
            foreach (UserTemplateBag utb in accessMaskUserTemplates)
            {
                // A mask applies only when the session holds _UseUserAccessMask scoped to that
                // mask's ID.
                if (session.CheckApplicationPrivilege("_UseUserAccessMask", utb.ID))
                {
                    mergeAccessMasks.Add(utb);
                }
            }

            if (mergeAccessMasks.Count > 0)
            {
                // Converts GUID-based roles, tags and accumulators to local IDs and adds missing
                // default items; access masks skip the _EditUsers filter in m_CreateResult.
                mergeAccessMasks = m_CreateResult(session, mergeAccessMasks);

                // The application's default mask is added last, so it only fills keys the selected
                // masks lack, while its visible items can still unlock fields.
                UserTemplateBag utbAccessMaskDefaults = UserTemplateAccessMask.CreateAccessMaskDefault(session.ApplicationID);
                mergeAccessMasks.Add(utbAccessMaskDefaults);

                mergedUtb = m_mergeAccessMasks(session.ApplicationID, mergeAccessMasks);
            }
            // Null when no mask applies, which SaveUser reads as no restriction.
            return mergedUtb;
        }

        /// <summary>
        /// Gets access masks
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns>access masks</returns>
        public SerializationWrapper GetEditUserAccessMasks(int iApplicationID)
        {
            List<UserTemplateBag> result = new List<UserTemplateBag>();
            
            Session session = this.GetSession(iApplicationID);
            
            // Callers without _EditUserAccessMask get an empty list, not an error.
            if (session.CheckApplicationPrivilege("_EditUserAccessMask"))
            {
                UserTemplateReader userTemplateReader = new UserTemplateReader();
                IEnumerable<UserTemplateBag> accessMasks = userTemplateReader.GetUserTemplateAccessMasks(iApplicationID);
                // The application's default mask is added after the stored masks.
                result = m_CreateResult(session, accessMasks);
                result.Add(UserTemplateAccessMask.CreateAccessMaskDefault(iApplicationID));
            }
            return new SerializationWrapper(result, "result");
        }

        /// <summary>
        /// Gets UserTemplate.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetUserTemplates(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);
            UserTemplateReader ut = new UserTemplateReader();
            IEnumerable<UserTemplateBag> userTemplates = ut.GetUserTemplates(iApplicationID);
            
            // Templates the caller may not assign are left out, and the application's default
            // template is added at the end.
            List<UserTemplateBag> result = m_CreateResult(session, userTemplates);

            result.Add(UserTemplate.CreateUserTemplateDefault(iApplicationID));

            return new SerializationWrapper(result, "result");
        }

        private UserTemplateBag m_mergeAccessMasks(int iApplicationID, IEnumerable<UserTemplateBag> accessMasks)
        {
            // Builds a new mask whose items are the union of the items of all input masks.
            UserTemplateBag mergedAccessMask = new UserTemplateBag();
            mergedAccessMask.Name = "Merged Access Mask";
            mergedAccessMask.Items = new Dictionary<string, UserTemplateItemBag>();

            foreach (UserTemplateBag utb in accessMasks)
            {
                if (utb.Items != null)
                {
                    foreach (string key in utb.Items.Keys)
                    {
                        if (!(mergedAccessMask.Items.ContainsKey(key)))
                        {
                            // The first mask carrying a key supplies the item object itself, so
                            // later changes to Visible and DefaultValue also appear on that mask's
                            // item.
                            mergedAccessMask.Items[key] = utb.Items[key];
                        }
                        else
                        {
                            // For tags and roles, later masks widen the restriction list by union;
                            // for other keys the first item's default value stays.
                            if (key == "tags")
                            {
                                mergedAccessMask.Items[key].DefaultValue = m_getMergedItemValues(mergedAccessMask, utb, key);
                            }
                            else if (key == "roles")
                            {
                                mergedAccessMask.Items[key].DefaultValue = m_getMergedItemValues(mergedAccessMask, utb, key);
                            }
                        }
                        // Visibility is OR-ed: a field is hidden in the merged mask only if every
                        // mask that has it hides it. For example, email hidden in one mask and
                        // visible in another ends up visible and editable.
                        if (utb.Items[key].Visible)
                        {
                            mergedAccessMask.Items[key].Visible = true;
                        }
                    }
                }
                
                //CustomFields template items
                if (utb.CustomFieldTemplate != null)
                {
                    // The custom field template of the merged mask is created when first needed.
                    if (mergedAccessMask.CustomFieldTemplate == null)
                    {
                        mergedAccessMask.CustomFieldTemplate = new CustomFieldTemplateBag();
                    }

                    if (utb.CustomFieldTemplate.CustomFieldTemplateItems != null)
                    {
                        if (mergedAccessMask.CustomFieldTemplate.CustomFieldTemplateItems == null)
                        {
                            mergedAccessMask.CustomFieldTemplate.CustomFieldTemplateItems = new List<CustomFieldTemplateItemBag>();
                        }

                        foreach (CustomFieldTemplateItemBag cfMaskTemplateItem in utb.CustomFieldTemplate.CustomFieldTemplateItems)
                        {
                           // Custom field items are merged by label, with the first occurrence
                           // kept and made visible if any later mask shows it.
                           CustomFieldTemplateItemBag mergedItem = mergedAccessMask.CustomFieldTemplate.CustomFieldTemplateItems.Find(
                               delegate(CustomFieldTemplateItemBag item)
                               {
                                   return item.Label == cfMaskTemplateItem.Label;
                               });
                            
                            //If item was not found add item.
                            if (mergedItem == null)
                            {
                                mergedAccessMask.CustomFieldTemplate.CustomFieldTemplateItems.Add(cfMaskTemplateItem);
                            }
                            //Item found, update fields.
                            else
                            {
                                if (cfMaskTemplateItem.Visible)
                                {
                                    mergedItem.Visible = true;
                                }
                            }
                        }
                    }
                }

            }

            return mergedAccessMask;
        }

        /// <summary>
        /// Gets values from two UserTemplateBags
        /// </summary>
        /// <param name="ut1"></param>
        /// <param name="ut2"></param>
        /// <param name="strKey"></param>
        /// <returns>a list of values</returns>
        private List<string> m_getMergedItemValues(UserTemplateBag ut1, UserTemplateBag ut2,string strKey)
        {
            // Returns the union of both items' List<string> default values, in order, with new IDs
            // from the second list appended. For example, [3,5] and [5,7] give [3,5,7]. If either
            // item or value is null, the result is empty.
            List<string> returnValue = new List<string>();
            if (ut1 != null && ut2 != null 
                && ut1.Items != null && ut2.Items != null)
            {
                // The key must exist in both masks; the merge calls this only for keys found in
                // the merged mask and the current one.
                UserTemplateItemBag item1 = ut1.Items[strKey];
                UserTemplateItemBag item2 = ut2.Items[strKey];
                if (item1 != null && item1.DefaultValue != null
                    && item2 != null && item2.DefaultValue != null)
                {
                    List<string> lstIds1 = item1.DefaultValue as List<string>;
                    if (lstIds1 != null)
                    {
                        returnValue.AddRange(lstIds1);
                    }
                    List<string> lstIds2 = item2.DefaultValue as List<string>;
                    if (lstIds2 != null)
                    {
                        foreach (string id in lstIds2)
                        {
                            if (!returnValue.Contains(id))
                            {
                                returnValue.Add(id);
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Creates list of UserTemplateBag used when fetching UserTemplates
        /// </summary>
        /// <param name="session">The current session.</param>
        /// <param name="userTemplates">Collection with UserTemplates.</param>
        /// <returns>A list containing the incoming UserTemplates edited</returns>
        private List<UserTemplateBag> m_CreateResult(Session session, IEnumerable<UserTemplateBag> userTemplates)
        {
            List<UserTemplateBag> result = new List<UserTemplateBag>();
            TemplateManager tm = new TemplateManager();
            // Template record of the session's application, used as the parent when resolving
            // role, tag, accumulator and custom field template GUIDs.
            TemplateBag tbParent = tm.GetTemplateByObject(session.ApplicationID, typeof(VehicleTrackerApplication).FullName);

            foreach (UserTemplateBag utb in userTemplates)
            {
                // Templates are kept unless the role check below fails.
                bool isUserOk = true;
                if (utb.Items.ContainsKey("roles"))
                {
                    UserTemplateItemBag uti = utb.Items["roles"];
                    // The stored roles value must be a string[] of template GUIDs.
                    List<string> lstRoleGuids = new List<string>((string[])uti.DefaultValue);
                    // Each GUID is resolved under the application's template record to a local
                    // role ID, or to 0 when no template matches.
                    List<int> lstRoleIds = lstRoleGuids.ConvertAll(delegate(string s)
                    {
                        int iRoleId = 0;
                        Guid guidRole = new Guid(s);
                        TemplateBag tbRole = tm.GetTemplateByGuid(guidRole, tbParent.ID);
                        if (null != tbRole)
                        {
                            iRoleId = tbRole.ObjectID;
                        }
                        return iRoleId;
                    });
                    //An access mask cannot restrict itself, ignore these checks on access masks.
                    if (!utb.IsAccessMask)
                    {
                        //Check if each role in the restricted roles has _EditUsers access
                        isUserOk = utb.HasEditUsersAccess(session);
                    }

                    // Unresolved GUIDs are dropped and the rest become ID strings, written back
                    // into the item. For example, GUIDs resolving to 4, 0 and 9 give ["4", "9"].
                    uti.DefaultValue = lstRoleIds.FindAll(
                        delegate(int i)
                        {
                            return i > 0;
                        }).ConvertAll(
                        delegate(int i)
                        {
                            return Convert.ToString(i);
                        });
                }

                //Add a default markerIconID field if it is missing so that it shows up in the list in the admin.
                if (!utb.Items.ContainsKey("markerIconID"))
                {
                    // A missing markerIconID item is added as visible, optional and empty.
                    utb.Items.Add("markerIconID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                }

                //Add a default customFieldTemplateID field if it is missing so that it shows up in the list in the admin.
                if (!utb.Items.ContainsKey("customFieldTemplateID"))
                {
                    // Added before m_CustomFieldInTemplate, which reads this key and would
                    // otherwise fail.
                    utb.Items.Add("customFieldTemplateID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                }

                if (utb.Items.ContainsKey("tags"))
                {
                    UserTemplateItemBag uti = utb.Items["tags"];
                    // Tag GUIDs are converted exactly like roles, with unresolved ones dropped.
                    List<string> lstTagGuids = new List<string>((string[])uti.DefaultValue);

                    List<int> lstTagIds = lstTagGuids.ConvertAll(
                        delegate(String s)
                        {
                            Guid guidRole = new Guid(s);
                            TemplateBag tbRole = tm.GetTemplateByGuid(guidRole, tbParent.ID);
                            return (null != tbRole) ? tbRole.ObjectID : 0;
                        });
                    uti.DefaultValue = lstTagIds.FindAll(
                        delegate(int i)
                        {
                            return i > 0;
                        }).ConvertAll(
                        delegate(int i)
                        {
                            return Convert.ToString(i);
                        });
                }

                // Handle accumulators. They're stored as UserTemplateItemBag with fieldId="accumulators", and their values should be converted.
                if (utb.Items.ContainsKey("accumulators"))
                {
                    UserTemplateItemBag uti = utb.Items["accumulators"];
                    // Unlike roles and tags, a null accumulators value is allowed and left as it
                    // is.
                    if (uti.DefaultValue != null)
                    {
                        List<string> lstAccGuids = new List<string>((string[])uti.DefaultValue);

                        List<int> lstAccTypeIds = lstAccGuids.ConvertAll(
                            delegate(String guid)
                            {
                                Guid gu = new Guid(guid);
                                TemplateBag tbAccType = tm.GetTemplateByGuid(gu, tbParent.ID);
                                return (null != tbAccType) ? tbAccType.ObjectID : 0;
                            });

                        uti.DefaultValue = lstAccTypeIds.FindAll(
                            delegate(int i)
                            {
                                return i > 0;
                            }).ConvertAll(
                            delegate(int i)
                            {
                                return Convert.ToString(i);
                            });
                    }
                }

                //Create or fetch CustomFieldTemplateBag if the user template contains custom fields
                m_CustomFieldInTemplate(utb, tm, tbParent, session.ApplicationID);

                //Add a default "visible" field to the userType section if its missing so that it shows up in the list in the admin.
                if (!utb.Items.ContainsKey("userType.visible"))
                {
                    // A missing userType.visible item is added as visible, optional and empty.
                    utb.Items.Add("userType.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                }

                // Templates that fail the _EditUsers role check are left out; access masks always
                // pass.
                if (isUserOk)
                {
                    result.Add(utb);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a UserTemplateBag's CustomFieldsTemplateBag. If user template's custom fields template GUID is not missing/null,
        /// then it creates a CustomFieldTemplateBag instance, fetches all custom fields template items mapped to the UserTemplateBag in question,
        /// and copies their values to the UserTemplateBag. If the user template's custom field template GUID is missing/null,
        /// then it fetches a default custom field designer item list.
        /// </summary>
        /// <param name="utb">The user template in question</param>
        /// <param name="tm">The template manager instance.</param>
        /// <param name="tbParent">The template bag representing parent app.</param>
        /// <param name="iApplicationID">The applicaiton id.</param>
        /// <returns>The created CustomFieldTemplateBag for the user template</returns>
        internal CustomFieldTemplateBag m_CustomFieldInTemplate(UserTemplateBag utb, TemplateManager tm, TemplateBag tbParent, int iApplicationID)
        {
            CustomFieldTemplateBag cfTemplateBag = new CustomFieldTemplateBag();
            // A null or empty GUID string selects the designer-only branch below.
            string sCfTempTempGuid = utb.Items["customFieldTemplateID"].DefaultValue != null ? utb.Items["customFieldTemplateID"].DefaultValue.ToString() : null;
            if (!string.IsNullOrEmpty(sCfTempTempGuid))
            {
                //Get the CF template
                Guid cfTemplateguid = new Guid(sCfTempTempGuid);
                // Resolves the GUID to a custom field template; an unresolved GUID loads ID 0,
                // which the next step treats as missing.
                TemplateBag tbCfTemplate = tm.GetTemplateByGuid(cfTemplateguid, tbParent.ID);
                int tempTempId = (null != tbCfTemplate) ? tbCfTemplate.ObjectID : 0;
                CustomFieldTemplateWriter cfTemplate = new CustomFieldTemplateWriter();
                cfTemplate.LoadByID(tempTempId);

                CustomFieldDesignerWriter cfDesignerWriter = new CustomFieldDesignerWriter();
                cfDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "user");
                // Without a stored template, the application's user designer is created if needed
                // and a new template is saved, so the bag in this branch always points at a stored
                // template.
                if (cfTemplate.ID < 1)
                {
                    if (cfDesignerWriter.ID < 1)
                    {
                        cfDesignerWriter.ApplicationID = iApplicationID;
                        cfDesignerWriter.Namespace = "user";
                        cfDesignerWriter.Update();
                    }

                    cfTemplate = new CustomFieldTemplateWriter();
                    cfTemplate.DesignerID = cfDesignerWriter.ID;
                    cfTemplate.Update();
                }

                CustomFieldDesignerItemReader reader = new CustomFieldDesignerItemReader();
                List<CustomFieldDesignerItemBag> list = new List<CustomFieldDesignerItemBag>();
                // Every designer item becomes one entry, whether or not the template has an item
                // for it.
                list.AddRange(reader.GetCustomFieldDesignerItems(cfDesignerWriter.ID));

                List<CustomFieldTemplateItemBag> cfTemplateItemList = new List<CustomFieldTemplateItemBag>();

                for (int i = 0; i < list.Count; i++)
                {
                    CustomFieldTemplateItemWriter cfTemplateItemWriter = new CustomFieldTemplateItemWriter();
                    // A template item for this designer item in this template supplies the
                    // visibility, the required flag and the default value.
                    cfTemplateItemWriter.LoadByDesignerItemIDAndCustomFieldTemplateID(list[i].ID, cfTemplate.ID);
                    if (cfTemplateItemWriter.ID > 0)
                    {
                        // List fields join the designer's value and the template's value with the
                        // literal SelectedItem< marker; for example, designer value X and template
                        // value Y give XSelectedItem<Y.
                        if (list[i].Type == "List")
                        {
                            cfTemplateItemList.Add(new CustomFieldTemplateItemBag(
                                            cfTemplateItemWriter.ID,
                                            list[i].ID,
                                            cfTemplate.ID,
                                            list[i].Type,
                                            list[i].Label,
                                            list[i].DefaultValue + "SelectedItem<" + cfTemplateItemWriter.DefaultValue,
                                            cfTemplateItemWriter.Visible,
                                            cfTemplateItemWriter.Required));
                        }
                        else
                        {
                            cfTemplateItemList.Add(new CustomFieldTemplateItemBag(
                                            cfTemplateItemWriter.ID,
                                            list[i].ID,
                                            cfTemplate.ID,
                                            list[i].Type,
                                            list[i].Label,
                                            cfTemplateItemWriter.DefaultValue,
                                            cfTemplateItemWriter.Visible,
                                            cfTemplateItemWriter.Required));
                        }
                    }
                    else
                    {
                        // Designer items without a template item are listed with ID 0, hidden and
                        // not required.
                        cfTemplateItemList.Add(new CustomFieldTemplateItemBag(
                            0,
                            list[i].ID,
                            cfTemplate.ID,
                            list[i].Type,
                            list[i].Label,
                            list[i].DefaultValue,
                            false,
                            false));
                    }
                }

                cfTemplateBag.DesignerID = cfDesignerWriter.ID;
                cfTemplateBag.TemplateID = cfTemplate.ID;
                cfTemplateBag.Editable = true;
                cfTemplateBag.CustomFieldTemplateItems = cfTemplateItemList;
                // The bag is attached to the user template and also returned.
                utb.CustomFieldTemplate = cfTemplateBag;

            }
            else
            {
                CustomFieldDesignerWriter cfDesignerWriter = new CustomFieldDesignerWriter();
                cfDesignerWriter.LoadByApplicationIDAndNamespace(iApplicationID, "user");

                // Without a stored designer, no custom field template is attached and an empty bag
                // is returned.
                if (cfDesignerWriter.ID > 0)
                {
                    // This template writer is never loaded or saved; it only carries the designer
                    // ID for the items built below.
                    CustomFieldTemplateWriter cfTemplate = new CustomFieldTemplateWriter();
                    cfTemplate.DesignerID = cfDesignerWriter.ID;

                    int iCfTemplateId = cfTemplate.ID;

                    CustomFieldDesignerItemReader reader = new CustomFieldDesignerItemReader();
                    List<CustomFieldDesignerItemBag> list = new List<CustomFieldDesignerItemBag>();
                    list.AddRange(reader.GetCustomFieldDesignerItems(cfDesignerWriter.ID));

                    List<CustomFieldTemplateItemBag> cfTemplateItemList = new List<CustomFieldTemplateItemBag>();

                    for (int i = 0; i < list.Count; i++)
                    {
                        cfTemplateItemList.Add(new CustomFieldTemplateItemBag(
                            0, 
                            list[i].ID, 
                            cfTemplate.ID, 
                            list[i].Type, 
                            list[i].Label, 
                            list[i].DefaultValue,
                            false, 
                            false));
                    }

                    cfTemplateBag.DesignerID = cfDesignerWriter.ID;
                    cfTemplateBag.TemplateID = iCfTemplateId;
                    cfTemplateBag.Editable = true;
                    cfTemplateBag.CustomFieldTemplateItems = cfTemplateItemList;
                    utb.CustomFieldTemplate = cfTemplateBag;
                }
            }
            return cfTemplateBag;
        }

        /// <summary>
        /// Get list of user templates whose roles grant neither _MobileLogin nor _WebLogin.
        /// </summary>
        /// <param name="iAppId">Application id.</param>
        /// <returns>A list of UserTemplateBag user templates.</returns>
        public SerializationWrapper GetImportUserTemplates(int iAppId)
        {
            Session session = this.GetSession(iAppId);
            List<UserTemplateBag> result = new List<UserTemplateBag>();
            UserTemplateReader reader = new UserTemplateReader();

            TemplateManager tm = new TemplateManager();
            TemplateBag tbParent = tm.GetTemplateByObject(iAppId, typeof(VehicleTrackerApplication).FullName);

            RoleManager roleManager = new RoleManager(iAppId, typeof(VehicleTrackerApplication).FullName);

            foreach (UserTemplateBag utb in reader.GetUserTemplates(iAppId))
            {
                // A template qualifies only if it has a roles item in which every role exists and
                // holds neither _MobileLogin nor _WebLogin. A template with an empty roles list
                // stays false and is left out.
                bool isAppropriate = false;
                if (utb.Items.ContainsKey("roles"))
                {
                    UserTemplateItemBag uti = utb.Items["roles"];
                    List<string> lstRoleGuids = new List<string>((string[])uti.DefaultValue);
                    // GUIDs that resolve to no role are logged and become 0.
                    List<int> lstRoleIds = lstRoleGuids.ConvertAll(
                        delegate(String s)
                        {
                            Guid guidRole = new Guid(s);
                            TemplateBag tbRole = tm.GetTemplateByGuid(guidRole, tbParent.ID);
                            if (null == tbRole)
                            {
                                m_logger.Info(String.Format("Role with GUID {0} was not found", s));
                                return 0;
                            }
                            return tbRole.ObjectID;
                        });
                    PrivilegeManager pm = new PrivilegeManager();
                    foreach (int rid in lstRoleIds)
                    {
                        bool check1 = false;
                        bool check2 = false;
                        RoleTag role = roleManager.GetRoleByID(rid);
                        if (null != role)
                        {
                            // Stops at the first login privilege found, since either one
                            // disqualifies the role.
                            foreach (Privilege privilege in role.Privileges)
                            {
                                if (privilege.Name == "_MobileLogin")
                                {
                                    check1 = true;
                                    break;
                                }
                                if (privilege.Name == "_WebLogin")
                                {
                                    check2 = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A role that cannot be found disqualifies the whole template.
                            isAppropriate = false;
                            break;
                        }
                        // Each role overwrites the flag, so the loop ends at the first role that
                        // grants a login privilege.
                        isAppropriate = (!check1 && !check2);
                        if (!isAppropriate)
                        {
                            break;
                        }
                    }
                    if (isAppropriate)
                    {
                        result.Add(utb);
                    }
                }
            }

            return new SerializationWrapper(result, "result");
        }

        /// <summary>
        /// Save an access mask.
        /// </summary>
        /// <param name="iApplicationID">Application id</param>
        /// <param name="userTemplate">A UserTemplateAccessMaskBag userTemplate</param>
        /// <returns></returns>
        public bool SaveEditUserAccessMask(int iApplicationID, UserTemplateAccessMaskBag userTemplate)
        {
            Session session = this.GetSession(iApplicationID);

            // Editing access masks needs the same _EditUserTemplates privilege as editing ordinary
            // user templates.
            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplateAccessMask writer = new UserTemplateAccessMask();
            // The mask writer's own transaction covers both the template save and the privilege
            // grant, so they commit or roll back together.
            Transaction trans = writer.BeginTransaction();
            try
            {
                m_SaveUserTemplate(iApplicationID, userTemplate, session, writer);
                // m_SaveUserTemplate has just copied the stored ID onto userTemplate, so this test
                // runs after the save.
                if (userTemplate.ID > 0)
                {
                    // Grants _UseUserAccessMask, restricted to this mask, on the application's
                    // _Master role.
                    PrivilegeManager pm = new PrivilegeManager();
                    Privilege p = pm.GetPrivilege("_UseUserAccessMask");
                    RoleTagWriter rtw = new RoleTagWriter();
                    rtw.LoadByName("_Master", session.ApplicationID);
                    rtw.AddAccessRestriction(p, userTemplate);
                    rtw.Update();
                }
                trans.Commit();
            }
            catch (Exception exc)
            {
                trans.Rollback(exc);
                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Save user template.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="userTemplate"></param>
        /// <returns></returns>
        public bool SaveUserTemplate(int iApplicationID, UserTemplateBag userTemplate)
        {
            Session session = this.GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplate writer = new UserTemplate();
            // The template and its items are saved in one transaction that rolls back on any
            // failure.
            Transaction trans = Transaction.BeginTransaction();

            try
            {
                m_SaveUserTemplate(iApplicationID, userTemplate, session, writer);

                trans.Commit();
            }
            catch (Exception exc)
            {
                trans.Rollback(exc);
                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Save user template.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="userTemplate"></param>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <returns></returns>
        private void m_SaveUserTemplate(int iApplicationID, UserTemplateBag userTemplate, Session session,
            UserTemplate writer)
        {
            //Needed for the insertion to CustomFieldTemplateItem
            int iCfTemplateID = 0;

            // An existing template must belong to the session's application; AssertApplicationID
            // throws otherwise.
            if (userTemplate.ID > 0)
            {
                writer.LoadByID(userTemplate.ID);
                session.AssertApplicationID(writer);
            }

            writer.ApplicationID = iApplicationID;
            writer.Name = userTemplate.Name;

            // Items are rebuilt from the bag on every save, so keys left out of the bag are
            // dropped.
            writer.Items.Clear();

            TemplateManager tm = new TemplateManager();
            TemplateBag tbParent = tm.GetTemplateByObject(iApplicationID, typeof(VehicleTrackerApplication).FullName);

            foreach (KeyValuePair<string, UserTemplateItemBag> kvp in userTemplate.Items)
            {
                object uidefaultvalue = kvp.Value.DefaultValue;
                // Only values arriving as object[] are converted. They hold local IDs and are
                // stored as template GUIDs, the reverse of the translation in m_CreateResult.
                if (uidefaultvalue is object[])
                {
                    object[] arrIDs = (object[])uidefaultvalue;
                    if (kvp.Key.Equals("roles", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> guids = new List<string>();
                        foreach (object o in arrIDs)
                        {
                            object tmpId = o;
                            int objId = Convert.ToInt32(tmpId);
                            // Looks up the template record of role objId under the application's
                            // record; for example, role 4 is stored as the GUID of its template.
                            TemplateBag tb = tm.GetTemplateByObject(objId, typeof(RoleTagWriter).FullName, tbParent.ID);
                            guids.Add(tb.TemplateGuid.ToString());
                        }
                        uidefaultvalue = guids.ToArray();
                    }
                    else if (kvp.Key.Equals("tags", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> guids = new List<string>();
                        foreach (object o in arrIDs)
                        {
                            object tmpId = o;
                            int objId = Convert.ToInt32(tmpId);
                            // Tag IDs are converted to template GUIDs in the same way.
                            TemplateBag tb = tm.GetTemplateByObject(objId, typeof(UserTagWriter).FullName, tbParent.ID);
                            guids.Add(tb.TemplateGuid.ToString());
                        }
                        uidefaultvalue = guids.ToArray();
                    }
                    else if (kvp.Key.Equals("accumulators", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> guids = new List<string>();
                        foreach (object o in arrIDs)
                        {
                            object tmpId = o;
                            int objId = Convert.ToInt32(tmpId);
                            // Accumulator type IDs are converted to template GUIDs in the same
                            // way.
                            TemplateBag tb = tm.GetTemplateByObject(objId, typeof(AccumulatorType).FullName, tbParent.ID);
                            guids.Add(tb.TemplateGuid.ToString());
                        }
                        uidefaultvalue = guids.ToArray();
                    }
                }

                //Copy the specified CF template to the customtemplatefield table
                if (kvp.Key.Equals("customFieldTemplateID", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A customFieldTemplateID item is tied to a stored custom field template,
                    // whose object ID later binds the template's custom field items.
                    CustomFieldTemplateWriter customFieldTemplateWriter = new CustomFieldTemplateWriter();
                    CustomFieldDesignerWriter cfDesigner = new CustomFieldDesignerWriter();
                    cfDesigner.LoadByApplicationIDAndNamespace(iApplicationID, "user");
                    // Both a user designer for the application and the application's template
                    // record are needed; otherwise iCfTemplateID stays 0.
                    if (cfDesigner.ID > 0 && tbParent != null)
                    {
                        TemplateBag tbCfTemplate = null;
                        // An empty value creates a new custom field template for the designer and
                        // stores the GUID of its template record in place of the empty value.
                        if (uidefaultvalue == null || Convert.ToString(uidefaultvalue) == string.Empty)
                        {
                            customFieldTemplateWriter.DesignerID = cfDesigner.ID;
                            customFieldTemplateWriter.Update();
                            tbCfTemplate = tm.GetTemplateByObject(customFieldTemplateWriter.ID, typeof(CustomFieldTemplateWriter).FullName, tbParent.ID);
                            uidefaultvalue = tbCfTemplate.TemplateGuid;
                        }
                        else
                        {
                            // A non-empty value must be a GUID string; a malformed one throws and
                            // rolls back the save.
                            tbCfTemplate = tm.GetTemplateByGuid(new Guid(Convert.ToString(uidefaultvalue)), tbParent.ID);
                        }

                        if (null != tbCfTemplate)
                        {
                            iCfTemplateID = tbCfTemplate.ObjectID;
                        }
                    }
                }

                UserTemplateItem uti = new UserTemplateItem();
                uti.FieldID = kvp.Key;
                uti.Visible = kvp.Value.Visible;
                uti.Required = kvp.Value.Required;
                uti.DefaultValue = uidefaultvalue;
                writer.Items.Add(uti);
            }

            //Save each custom field thats customfieldtemplate is sent with the usertemplate.
            if (userTemplate.CustomFieldTemplate != null)
            {
                List<int> presentList = new List<int>();
                for (int i = 0; i < userTemplate.CustomFieldTemplate.CustomFieldTemplateItems.Count; i++)
                {
                    // Items with the --SELECT-- type are skipped and later deleted, because their
                    // IDs are not added to presentList.
                    if (userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].Type ==
                        "--SELECT--")
                        continue;

                    CustomFieldTemplateItemWriter CFTemplateItemWriter =
                        new CustomFieldTemplateItemWriter();

                    // Items with a template item ID are updated in place; the others are created.
                    if (userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].TemplateItemID > 0)
                    {
                        CFTemplateItemWriter.LoadByID(userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].TemplateItemID);
                    }

                    CFTemplateItemWriter.DesignerItemID = userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].DesignerItemID;
                    // Every item is bound to the custom field template resolved above, or to 0
                    // when none was found.
                    CFTemplateItemWriter.TemplateID = iCfTemplateID;
                    CFTemplateItemWriter.DefaultValue = userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].DefaultValue;
                    CFTemplateItemWriter.Visible = userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].Visible;
                    CFTemplateItemWriter.Required = userTemplate.CustomFieldTemplate.CustomFieldTemplateItems[i].Required;
                    CFTemplateItemWriter.Update();

                    presentList.Add(CFTemplateItemWriter.ID);
                    
                }
                //Delete the items not in the template anymore.
                if (presentList.Count > 0)
                {
                    // Template items not saved this round are deleted. When none were saved, every
                    // item of the template is deleted.
                    CustomFieldTemplateItemWriter cftempItem = new CustomFieldTemplateItemWriter();
                    cftempItem.DeleteAllItemsExcept(iCfTemplateID, presentList);
                }
                else
                {
                    CustomFieldTemplateItemWriter cftempItem = new CustomFieldTemplateItemWriter();
                    cftempItem.DeleteAllItemsFromTemplate(iCfTemplateID);
                }
            }


            // The template is written after its items are prepared, and the stored ID is copied
            // back onto the bag for the caller.
            writer.Update();
            userTemplate.ID = writer.ID;
        }

        /// <summary>
        /// Remove user template.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iUserTemplateID"></param>
        /// <returns></returns>
        public bool RemoveUserTemplate(int iApplicationID, int iUserTemplateID)
        {
            Session session = this.GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplate writer = new UserTemplate();
            Transaction trans = writer.BeginTransaction();

            try
            {
                // Loading, the ownership check and removal share one transaction; a template of
                // another application throws in AssertApplicationID and rolls back.
                writer.LoadByID(iUserTemplateID);
                session.AssertApplicationID(writer);
                writer.Remove();
                writer.Update();
                trans.Commit();
            }
            catch (Exception exc)
            {
                trans.Rollback(exc);
                this.m_logger.ErrorException(exc.GetType().ToString(), exc);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Gets role by application id.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns>A list of RoleBag defined as a serialized SerializedWrapper object</returns>
        public SerializationWrapper GetRoles(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);
            List<RoleBag> result = new List<RoleBag>();
            RoleTagReader reader = new RoleTagReader();
            // Roles are read through the session, and hidden roles are left out of the result.
            foreach (RoleTag role in reader.GetRolesBySession(iApplicationID, session))
            {
                if (!role.IsHidden)
                {
                    result.Add(new RoleBag()
                    {
                        ID = role.ID, Name = role.Name
                    });
                }
            }

            return new SerializationWrapper(result, "result");
        }
        
        /// <summary>
        /// Gets device definition by application id.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns>A list of DeviceDeviceDefinitionBag defined as a serialized SerializedWrapper object</returns>
        public SerializationWrapper GetDeviceDefinitions(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);
            List<DeviceDefinitionBag> result = new List<DeviceDefinitionBag>();
            DeviceDefinitionReader reader = new DeviceDefinitionReader();

            foreach (DeviceDefinition dev in reader.LoadAllForProtocols())
            {
                // Only definitions that support device mappers, declare GUI input fields and are
                // not named Cell Phone (case-insensitive) are offered.
                if (dev.SupportDeviceMapper && dev.RequireGuiInput != null && !(dev.Name.Equals("Cell Phone", StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Field IDs become dictionary keys set to true, so the client can look them up
                    // directly.
                    Dictionary<string, bool> fieldIDs = new Dictionary<string, bool>();
                    foreach (string s in dev.RequireGuiInput)
                    {
                        fieldIDs.Add(s, true);
                    }

                    List<DeviceDefinitionCommandProperty> listProperties = new List<DeviceDefinitionCommandProperty>(dev.SupportedCommands);
                    // GPRS support is derived from a _GprsSettings entry among the supported
                    // commands, compared case-insensitively.
                    bool supportsGprs = listProperties.Exists(
                        delegate(DeviceDefinitionCommandProperty ddcp)
                        {
                            return (ddcp.CommandName.Equals("_GprsSettings", StringComparison.InvariantCultureIgnoreCase));
                        });

                    // Fetch Profiles
                    List<ProfileBag> profiles = new List<ProfileBag>();
                    SettingsProfileReader profileReader = new SettingsProfileReader();

                    // The settings profiles of each definition are copied as ID and name pairs.
                    var profilebags = profileReader.GetAllForDeviceDefinition(dev.ID);

                    foreach (SettingsProfileBag spb in profilebags)
                    {
                        profiles.Add(new ProfileBag() { Id = spb.Id, Name = spb.Name });
                    }


                    result.Add(new DeviceDefinitionBag()
                    {
                        ID = dev.ID,
                        Name = dev.DisplayName,
                        FieldIDs = fieldIDs,
                        DeviceIdentifierLabel = dev.DeviceIdentifierLabel,
                        SupportsStaticIP = dev.SupportsStaticIP,
                        SupportsDevicePassword = dev.SupportsDevicePassword,
                        SupportsPairingService = dev.SupportsPairingService,
                        DefaultDevicePassword = dev.DefaultDevicePassword,
                        SupportsGprs = supportsGprs,
                        ProtocolID = dev.Namespace.ProtocolID,
                        Profiles = profiles.ToArray(),
                        SupportedOneWireVariables = new List<string>(dev.SupportedOneWireVariables)
                    });
                }
            }

            return new SerializationWrapper(result, "result");
        }

        /// <summary>
        /// Gets device mappers by application id.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns>A list of DeviceMapperBag defined as a serialized SerializedWrapper object</returns>
        public SerializationWrapper GetDeviceMappers(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);
            
            // Assert authorization
            DeviceMapperAuthorize authz = new DeviceMapperAuthorize( false );
            // DeviceMapperAuthorize decides access; a false result throws before any mapper is
            // read.
            if( !authz.Authorize( session ) )
            {
                throw new AuthorizationException( "You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS );
            }

            List<DeviceMapperBag> result = new List<DeviceMapperBag>();
            VehicleTrackerApplication vta = new VehicleTrackerApplication();
            vta.LoadByID(iApplicationID);
            foreach (DeviceDefinitionMapper mapper in vta.FieldDictionaries)
            {
                bool hasOdometerAcc = false;
                // A mapper is flagged when any of its entries maps to an output field named
                // OdometerAcc.
                foreach (MessageFieldDictionaryEntry dicEntry in mapper.FieldEntries)
                {
                    if (dicEntry.OutMessageField.Name == "OdometerAcc")
                    {
                        hasOdometerAcc = true;
                        break;
                    }
                }

                result.Add(new DeviceMapperBag()
                {
                    ID = mapper.ID,
                    Name = mapper.Name,
                    DeviceDefinitionID = mapper.DeviceDefinitionId,
                    OdometerAccMapped = hasOdometerAcc
                });
             }
            return new SerializationWrapper(result, "result");
        }

        /// <summary>
        /// Gets the list of countries with odd operator settings
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns>A list of countries defined as a serialized SerializedWrapper object</returns>
        public SerializationWrapper GetOperatorCountries(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);
            MobileNetworkReader mnr = new MobileNetworkReader();
            // Only the session is checked; the country list itself is not filtered per caller.
            return new SerializationWrapper(mnr.GetAvailableCountries(), "result");
        }

        /// <summary>
        /// Gets the list of mobile networks by country
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="strCountry"></param>
        /// <returns>A list of countries defined as a serialized SerializedWrapper object</returns>
        public SerializationWrapper GetMobileNetworks(int iApplicationID, string strCountry)
        {
            Session session = this.GetSession(iApplicationID);
            List<MobileNetworkBag> result = new List<MobileNetworkBag>();
            MobileNetworkReader mnreader = new MobileNetworkReader();

            // Copies each network of the country into a bag, renaming Username and Password to
            // GprsUsername and GprsPassword.
            foreach (var mnb in mnreader.GetByCountry(strCountry))
            {
                result.Add(new MobileNetworkBag()
                {
                    ID = mnb.ID,
                    Operator = mnb.Operator,
                    APN = mnb.APN,
                    GprsUsername = mnb.Username,
                    GprsPassword = mnb.Password,
                    Country = mnb.Country
                });
            }

            return new SerializationWrapper(result, "result");
        }

        /// <summary>
        /// Send start command to checked users(Called Batch start.).
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="userId"></param>
        /// <param name="deviceIds"></param>
        public void SendStart(int iApplicationID, int userId, int[] deviceIds)
        {
            Session session = GetSession(iApplicationID);
            // Sending start requests is gated by _EditUserTemplates.
            session.AssertApplicationPrivileges("_EditUserTemplates");

            // A user ID of 0 does nothing and raises no error.
            if (userId != 0)
            {
                if (!session.Application.IsInApplication(userId))
                {
                    throw new AuthorizationException("User does not belong to this application",
                        AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);
                }

                DeviceReader devReader = new DeviceReader();
                IEnumerable<DeviceBag> userDevices = devReader.GetByOwnerID(userId);
                // A null deviceIds selects every device the user owns. Otherwise only owned
                // devices whose ID is listed are selected, so IDs of other users' devices are
                // ignored.
                IEnumerable<DeviceBag> selectedDevices = (deviceIds == null) ? userDevices : Privitix.Functional.Linq.Extensions.Where(userDevices, delegate(DeviceBag device) {
                    return Privitix.Functional.Linq.Extensions.Any(deviceIds, delegate(int id) { return id == device.ID; });
                });
                foreach (DeviceBag deviceBag in selectedDevices)
                {
                    DeviceDefinitionReader ddr = new DeviceDefinitionReader();
                    // Only pairing-capable definitions get a configuration request, and each
                    // result is discarded.
                    if (ddr.GetByID(deviceBag.DeviceDefinitionID).SupportsPairingService)
                    {
                        SendConfigurationCmd(deviceBag.MSISDN.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Checks if external port is visible from outside.
        /// </summary>
        /// <returns>
        /// True if the port is visible for outside connections.
        /// False if it not visible or if it the check cannot run the check because the server is offline.
        /// </returns>
        public bool CheckFirewallClearance(int iApplicationID)
        {
            Session session = this.GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_EditUserTemplates");

            ListenerConnectionTestManager ctm = new ListenerConnectionTestManager();

            WelmeRelTcpListenerReader tcpReader = new WelmeRelTcpListenerReader();
            int iTcpId = tcpReader.GetGpsGatTcpListenerId();
            
            // Returns the stored result of the last connection test for the TCP listener, or false
            // when no test record exists; no new test is run here.
            ListenerConnectionTestBag ctb = ctm.GetByListenerID(iTcpId);

            return (ctb != null) ? ctb.TestSuccess : false;

        }

        /// <summary>
        /// Command built from a command name and a list of sentences.
        /// </summary>
        public class FRCMDBuilder : FRCMD
        {
            /// <summary>
            /// Creates the command and adds each sentence to it.
            /// </summary>
            /// <param name="cmdName"></param>
            /// <param name="parameters"></param>
            public FRCMDBuilder(string cmdName, IEnumerable<Sentence> parameters)
                : base(null, cmdName, ParameterType.Nmea, 0, (string[]) null)
            {
                // Adds the sentences, in the order given, to a command created with NMEA
                // parameters and no initial strings.
                foreach (Sentence s in parameters)
                {
                    AddSentence(s);
                }
            }

        }

        #endregion

        #region private methods

        /// <summary>
        /// Throws when the target user belongs to the site administration application and is not
        /// the caller; users editing themselves pass.
        /// </summary>
        public void m_AssertPrivilegeSiteAdminCase(Session session, int iUserID)
        {
            if (session.UserID != iUserID)
            {
                WelmeRel.SiteAdminApplication.SiteAdminApplication sitAdmin = new WelmeRel.SiteAdminApplication.SiteAdminApplication();
                sitAdmin.Load();

                if (sitAdmin.IsInApplication(iUserID))
                {
                    throw new AuthorizationException("SiteAdmin user can only be changed by himself/herself",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
            }
        }

        /// <summary>
        /// Throws when the target is not the caller and holds _EditUsers in more than one of its
        /// applications. For example, a user in three applications with _EditUsers in two throws at
        /// the second, while _EditUsers in only one passes.
        /// </summary>
        public void m_AssertSharedUserCase(Session session, int iUserID)
        {
            if (session.UserID != iUserID)
            {
                ApplicationReader appReader = new ApplicationReader();
                List<ApplicationBag> appList =
                    new List<ApplicationBag>(appReader.GetApplicationsByUser(iUserID));

                // A user in a single application cannot be shared, so the scan is skipped.
                if (appList.Count > 1)
                {
                    int iSharedUserCount = 0;

                    //Check on how many apps this user belongs to has EditUsers()
                    foreach (ApplicationBag ab in appList)
                    {
                        PrivilegeManager pman = new PrivilegeManager();
                        // Roles are read for each application of the target user, and access is
                        // tested against the target user rather than the caller.
                        RoleTag[] roles = new List<RoleTag>(pman.GetRoles(ab.ID, iUserID)).ToArray();

                        if (PrivilegeManager.AccessController.CheckAccess(roles, iUserID, "_EditUsers"))
                        {
                            iSharedUserCount++;

                            if (iSharedUserCount > 1)
                            {
                                throw new AuthorizationException("Shared user can only be changed by himself/herself",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
