/*
 * Serves application-scoped operations on users, user templates, edit-user access masks, device
 * definitions, mobile networks, device pairing and batch user updates. Most public methods first
 * resolve the caller's session for the given application through GetSession. They then assert
 * privileges, application membership and user-level access before touching stores or managers.
 * Access masks are read from templates whose stored GUID references m_CreateResult turns into
 * object IDs, merged into one mask, and compared field by field with the stored user when SaveUser
 * runs; m_SaveUserTemplate turns IDs back into GUIDs on save. Pairing requests and batch edits
 * leave as commands, either to a pairing service over TCP or through WelmeRelClientDirect.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using WelmeRel.VehicleTracker;
using Privitix.DAO;
using Privitix.Parsers;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Jayrock.Json.Conversion;
using Jayrock.Json;
using Privitix.Configuration;
using System.Collections;
using WelmeRel.CustomFields;
using WelmeRel.CustomFields.Bags;
using Privitix.Directory.Security;
using Privitix.Directory;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Command;
using NLog;
using Jayrock.Web;
using Privitix.Serialization;
using Privitix.Templating;
using WelmeRel.Online.Directory.Security;
using WelmeRel.Online.Message;
using WelmeRel.Online.Batch;
using Privitix.Message;
using WelmeRel.Online.Batch.Command;
using WelmeRel.Online.Batch.Parser;
using WelmeRel.Online.Batch.Bags;

namespace WelmeRel.Online.Services.Directory
{
    using Settings = Privitix.Directory.Settings;
    using ViewBags = WelmeRel.Online.Directory.ViewBags;
    public abstract class UserFacade : Privitix.Web.Services.ServiceFacadeBase
    {
        protected static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();  

        #region ProCommand
        public class FRCMDBuilder : FRCMD
        {
            /// <summary>
            /// Builds an FRCMD with the given command name, a null first base argument and the Nmea
            /// parameter type. The sentences are appended in the order the enumeration yields them.
            /// </summary>
            public FRCMDBuilder(string cmdName, IEnumerable<Sentence> parameters)
                : base(null, cmdName, ParameterType.Nmea)
            {
                foreach (Sentence p in parameters) AddSentence(p);
            }
        }
        #endregion ProCommand     
        #region Users

        /// <summary>
        /// Requires _ReadUsers. The query results from UserDataStore are then narrowed to users the
        /// session may see at user level, keyed by each result's ID cast to int.
        /// </summary>
        public IEnumerable<ViewBags.QueryUserResultBag> QueryUsers(int iAppID, string strQuery)
        {
            Session session = GetSession(iAppID);
            session.AssertApplicationPrivileges("_ReadUsers");

            return session.FilterUserLevelDataAccess<ViewBags.QueryUserResultBag>(
                UserDataStore.GetInstance().QueryUsers(iAppID, strQuery),
                delegate(ViewBags.QueryUserResultBag user) { return (int)user.ID; });
        }

        /// <summary>
        /// An ID of zero or below skips every membership and access check and is passed to
        /// GateUserManager as is. Only a positive ID names an existing user to be guarded.
        /// </summary>
        public ViewBags.UserBag LoadUser(int iApplicationID, int iUserID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ReadUsers");

            if (iUserID > 0)
            {
                // Membership is checked before user-level access. A user outside the application
                // therefore gets EX_ITEM_NOT_FOUND_IN_APP rather than an insufficient-rights
                // error.
                if (!session.Application.IsInApplication(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                if (!session.CheckUserLevelAccess(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                // Changing anyone other than oneself is refused when the target is a site
                // administrator, or holds _EditUsers in more than one application. The two Assert
                // helpers at the end of the class do these checks.
                AssertPrivilegeSiteAdminCase(session, iUserID);
                AssertSharedUserCase(session, iUserID);
            }

            ViewBags.UserBag user = new GateUserManager().LoadUser(iApplicationID, iUserID);

            // After loading, every role the user holds must be one the caller may manage under
            // _EditUsers. Role IDs arrive as strings, and Convert.ToInt32 throws on a non-numeric
            // one.
            foreach (string strRoleID in user.Roles)
            {
                int roleID = Convert.ToInt32(strRoleID);
                session.AssertApplicationPrivilege("_EditUsers", roleID);
            }
        
            return user;
        }

        /// <summary>
        /// Runs the same guard sequence as LoadUser, without its per-role _EditUsers check, and
        /// then fetches one image by its ID.
        /// </summary>
        public WelmeRel.UserImages.Bags.UserImageBag LoadUserImage(int iApplicationID, int iUserID, int userImageId)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ReadUsers");

            if (iUserID > 0)
            {
                if (!session.Application.IsInApplication(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                if (!session.CheckUserLevelAccess(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                AssertPrivilegeSiteAdminCase(session, iUserID);
                AssertSharedUserCase(session, iUserID);
            }
            WelmeRel.UserImages.Bags.UserImageBag image = new GateUserManager().LoadUserImage(iUserID, userImageId);
            return image;
        }

        /// <summary>
        /// Uses the same guards as LoadUserImage. loadFullSizeImage is passed straight through to
        /// GateUserManager.
        /// </summary>
        public WelmeRel.UserImages.Bags.UserImageBag LoadPrimaryUserImage(int iApplicationID, int iUserID, bool loadFullSizeImage=false)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_ReadUsers");

            if (iUserID > 0)
            {
                if (!session.Application.IsInApplication(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                if (!session.CheckUserLevelAccess(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                AssertPrivilegeSiteAdminCase(session, iUserID);
                AssertSharedUserCase(session, iUserID);
            }
            WelmeRel.UserImages.Bags.UserImageBag image = new GateUserManager().LoadPrimaryUserImage(iUserID, loadFullSizeImage);
            return image;
        }

        /// <summary>
        /// Creates (ID 0) or updates a user of the application, within the roles and the user
        /// access mask of the session's user, and returns the saved user.
        /// </summary>
        public GateUserBag SaveUser(int iApplicationID, ViewBags.UserBag user)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUsers");

            // An ID above zero is an update and must pass the same membership, access, site-admin
            // and shared-user checks as LoadUser. Any other ID is a creation, which additionally
            // needs _CreateUser.
            if (user.ID > 0)
            {
                if (!session.Application.IsInApplication(user.ID))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                if (!session.CheckUserLevelAccess(user.ID))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                AssertPrivilegeSiteAdminCase(session, user.ID);
                AssertSharedUserCase(session, user.ID);
            }
            else
            {
                session.AssertApplicationPrivileges("_CreateUser");
            }

            // Checked against the submitted roles, so a caller cannot assign a role they may not
            // manage under _EditUsers.
            foreach (string strRoleID in user.Roles)
            {
                int roleID = Convert.ToInt32(strRoleID);
                session.AssertApplicationPrivilege("_EditUsers", roleID);
            }

            // A user restricted by an access mask may not create users, nor change what the mask hides.
            UserTemplateBag accessMask = m_GetEditUserAccessMask(session);
            // A null mask means the caller holds no usable access mask, and every field may be
            // edited.
            if (accessMask != null)
            {
                if (user.ID == 0)
                    throw new Privitix.Directory.Security.AuthorizationException(session.User.Name + " is restricted by a 'User Access Mask' and are not allowed to create users");

                // The comparison base is the stored user, reloaded through LoadUser, not anything
                // the client sends as the old state. Every hidden field whose value differs adds
                // its key, and a single key is enough to refuse the whole save.
                List<string> lstViolation = GetEditUserAccessViolations(LoadUser(iApplicationID, user.ID), user, accessMask);
                if (lstViolation.Count > 0)
                    throw new Privitix.Directory.Security.AuthorizationException(String.Format("Not allowed to edit {0}", string.Join(", ", lstViolation.ToArray())));
            }

            VehicleTrackerApplication application = (VehicleTrackerApplication)session.Application;
            // The merged access mask (or null) and the application's AddUser method are handed to
            // GateUserManager together with the bag.
            GateUser gateUser = new GateUserManager().SaveUser(application, user, accessMask, application.AddUser);
            // AuthenticationManager is cleared only after SaveUser returns. When the save throws,
            // this step is skipped.
            Privitix.Directory.AuthenticationManager.Clear();

            // The returned bag is read back fresh by the saved ID. Indexing [0] throws if the
            // reader yields no row.
            return new List<GateUserBag>(new GateUserReader().GetFullUsersByIDs(new int[] { gateUser.ID }, 0, -1))[0];
        }

        /// <summary>
        /// Asks the pairing service to configure one device. The result is false, with no error,
        /// when the device ID is not found or its definition lacks pairing support; ownership and
        /// access failures throw.
        /// </summary>
        public bool SendConfigurationRequests(int iApplicationID, int deviceId)
        {
            // session is needed for security
            Session session = GetSession(iApplicationID);
            bool result = false;
            Device device = new Device();
            device.LoadByID(deviceId);
            // LoadByID leaves ID at 0 when no device matched, which is treated as nothing to send.
            if (device.ID != 0)
            {
                // The device's owner stands in for the target user: the owner must be in this
                // application and visible to the caller at user level.
                if (!session.Application.IsInApplication(device.DeviceOwnerID))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                if (!session.CheckUserLevelAccess(device.DeviceOwnerID))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                DeviceDefinitionReader ddReader = new DeviceDefinitionReader();
                DeviceDefinition deviceDefinition = ddReader.GetByID(device.DeviceDefinitionID);
                if (deviceDefinition.SupportsPairingService)
                {
                    result = _sendConfigurationCmd(device.MSISDN.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Every failure in setup, connection or the command is logged and turns into false. True
        /// means only that a response came back from the pairing service.
        /// </summary>
        private bool _sendConfigurationCmd(string phoneNumber) {
            bool result = false;
            try
            {
                string hostAndPort = System.Configuration.ConfigurationManager.AppSettings["ServerAddress"];
                // The ServerAddress setting picks the local address to bind. It must be a literal
                // IP: IPAddress.Parse throws on a hostname, and the outer catch then returns
                // false. Without the setting any local address is used.
                IPAddress localAddress = hostAndPort != null ? IPAddress.Parse(hostAndPort) : IPAddress.Any;
                // Port 0 lets the operating system choose the local port.
                IPEndPoint localEP = new IPEndPoint(localAddress, 0);

                WelmeRel.Client.WelmeRelClientCmd proclient = new WelmeRel.Client.WelmeRelClientCmd(localEP, "registration.example", 30175);
                try
                {
                    WelmeRelTcpListenerReader listenerReader = new WelmeRelTcpListenerReader();
                    // The device is told this server's TCP listener port and hostname. An empty
                    // ServerHostname setting falls back to the IP found by a connection test.
                    int port = listenerReader.GetWelmeRelTcpPort();

                    SiteSettings settings = new SiteSettings();
                    settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                    string hostname = Convert.ToString(settings.GetValue("ServerHostname"));
                    if (string.IsNullOrEmpty(hostname)) hostname = new WelmeRel.Online.Net.ConnectionTestWebRequest().GetIP();
                    object bShowWelmeRelLogo = settings.GetValue("BrandingShowWelmeRelLogo", typeof(bool));
                    // The logo is hidden only when the setting is explicitly false: null and true
                    // both leave isWelmeRelLogoHidden false.
                    bool isWelmeRelLogoHidden = ((bShowWelmeRelLogo == null || (bool)bShowWelmeRelLogo) ? false : true);
                    WelmeRel.Online.PairingService.Command.SendRegistrationCmdBuilder cmd = new WelmeRel.Online.PairingService.Command.SendRegistrationCmdBuilder(hostname, port, phoneNumber, isWelmeRelLogoHidden);
                    proclient.Connect("reg", "PAIRING_SERVICE_PASSWORD");                  

                    GenericCmd response = proclient.CmdToServer(cmd);
                    m_nlog.Info(response.ToString());
                    result = true;                    
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    m_nlog.Error("Internal pairing service error.");
                    //We don't dont bubble up the error to the client since we do not show any error messages until this
                    //service has been more ironed out
                }
                finally
                {
                    // The disconnect runs whether or not the command succeeded, but only if the
                    // client is connected.
                    if (proclient.IsConnected)
                        proclient.Disconnect();
                }
            }
            catch (Exception e)
            {
                // Catches failures before the inner try, such as the address parse or constructing
                // the client. The method still returns false.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Internal pairing service error.");
            }
            return result;
        }

        /// <summary>
        /// Compares original and edited user to check for Edit user access violations.
        /// Returns a list with items violated
        /// </summary>
        /// <param name="originalUser"></param>
        /// <param name="editedUser"></param>
        /// <param name="accessMask"></param>
        /// <returns></returns>
        public List<string> GetEditUserAccessViolations(ViewBags.UserBag originalUser, ViewBags.UserBag editedUser, UserTemplateBag accessMask)
        {
            // Returns the keys of hidden mask items whose value changed, then custom field labels
            // that were added, or changed while hidden. An empty list means the edit is allowed. A
            // null mask or a null user bag also yields an empty list.
            List<string> result = new List<string>();

            if (accessMask != null)
            {
                if (originalUser != null && editedUser != null)
                {
                    foreach (string key in accessMask.Items.Keys)
                    {
                        // m_validateEdit returns true for visible items, so only hidden items can
                        // add a violation.
                        if (!m_validateEdit(originalUser, editedUser, key, accessMask.Items[key]))
                        {
                            result.Add(key);
                        }
                    }

                    // Validate CustomFields
                    if (accessMask.CustomFieldTemplate != null && accessMask.CustomFieldTemplate.CustomFieldTemplateItems != null && originalUser.CustomFieldsValues != null && editedUser.CustomFieldsValues != null)
                    {
                        // Custom fields are matched by Label, not by ID. A label in the edited
                        // user that the original lacks is a violation whatever the mask says.
                        foreach (CustomFieldTemplateItemBag editedItem in editedUser.CustomFieldsValues)
                        {
                            CustomFieldTemplateItemBag originalItem = originalUser.CustomFieldsValues.Find(delegate(CustomFieldTemplateItemBag cfi) { return cfi.Label == editedItem.Label; });
                            if (originalItem == null)
                            {
                                result.Add(editedItem.Label);
                            }
                            else
                            {
                                CustomFieldTemplateItemBag accessMaskItem = accessMask.CustomFieldTemplate.CustomFieldTemplateItems.Find(delegate(CustomFieldTemplateItemBag cfi) { return cfi.Label == editedItem.Label; });
                                // For a known label, a change counts only when the mask hides that
                                // field. For example, a hidden field labelled "Fleet" whose value
                                // moves from "A" to "B" adds "Fleet".
                                if (!accessMaskItem.Visible && !m_bothNullOrEquals(editedItem.DefaultValue, originalItem.DefaultValue)) result.Add(editedItem.Label);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Two nulls count as equal and one null as unequal. Otherwise the first value's Equals
        /// decides, so boxed values compare by value: 5 and 5 as ints give true.
        /// </summary>
        private bool m_bothNullOrEquals(object a, object b)
        {
            bool result = false;

            if (a == null && b == null) result = true;
            else if (a != null && b != null) result = a.Equals(b);

            return result;
        }

        private bool m_validateEdit(ViewBags.UserBag originalUser, ViewBags.UserBag user, string strKey, UserTemplateItemBag accessMaskItem)
        {
            bool bResult = true;

            // A key whose mask item is visible, or a key not named in the switch, returns true.
            if (!accessMaskItem.Visible)
            {
                switch (strKey)
                {
                    // The user type is locked only in the user's original application. For a user
                    // shown from another application this key always passes.
                    case "userType.visible":
                        {
                            if (!originalUser.IsOriginalApplication)
                            {
                                bResult = true;
                            }
                            else
                            {
                                bResult = m_bothNullOrEquals(originalUser.UserTemplateID, user.UserTemplateID);
                            }
                            break;
                        }
                    case "username":
                        {
                            // Each text comparison treats a missing Details block as null, so a
                            // null Details on both sides counts as unchanged.
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Username : null, user.Details != null ? user.Details.Username : null);
                            break;
                        }
                    case "password":
                        {
                            // For a hidden password the only allowed value is empty, meaning no
                            // new password is sent. A null Details passes.
                            if (user.Details != null) bResult = String.IsNullOrEmpty(user.Details.Password);
                            break;
                        }
                    case "name":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Name : null, user.Details != null ? user.Details.Name : null);
                            break;
                        }
                    case "surname":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Surname : null, user.Details != null ? user.Details.Surname : null);
                            break;
                        }
                    case "email":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Email : null, user.Details != null ? user.Details.Email : null);
                            break;
                        }
                    case "driverInfo.driverID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.DriverInfo != null ? originalUser.DriverInfo.DriverID : null, user.DriverInfo != null ? user.DriverInfo.DriverID : null);
                            break;
                        }
                    case "description":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.Description : null, user.Details != null ? user.Details.Description : null);
                            break;
                        }
                    case "phoneNumber":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Details != null ? originalUser.Details.PhoneNumber : null, user.Details != null ? user.Details.PhoneNumber : null);
                            break;
                        }
                    case "roles":
                        {
                            // Roles are compared as sets of IDs, see m_hasEditedRoles.
                            bResult = !m_hasEditedRoles(originalUser, user);
                            break;
                        }
                    case "tags":
                        {
                            if(accessMaskItem != null && !accessMaskItem.Visible)
                            {
                                bResult = true;
                                break;
                            }
                            bResult = !m_hasEditedTags(originalUser, user);
                            break;
                        }
                    case "driverInfo.defaultVehicle":
                        {
                            // A missing DriverInfo counts as vehicle 0. Dropping DriverInfo from a
                            // user whose default vehicle is 0 is therefore no change.
                            bResult = m_bothNullOrEquals(originalUser.DriverInfo != null ? originalUser.DriverInfo.DefaultVehicleID : 0, user.DriverInfo != null ? user.DriverInfo.DefaultVehicleID : 0);
                            break;
                        }
                    case "markerColor":
                        {
                            // One mask key guards both marker colour and marker icon: changing
                            // either one is a violation.
                            bResult = m_bothNullOrEquals(originalUser.MarkerColor, user.MarkerColor) && m_bothNullOrEquals(originalUser.MarkerIconID, user.MarkerIconID);
                            break;
                        }
                    case "expectedFuelConsumption":
                        {
                            // Nullable fuel consumption is unpacked into objects, so "no value" on
                            // both sides compares equal through m_bothNullOrEquals.
                            object fuelconsumptionOriginal = null;
                            if(originalUser.Details != null && originalUser.Details.ExpectedFuelConsumption.HasValue)
                            {
                                fuelconsumptionOriginal = originalUser.Details.ExpectedFuelConsumption.Value;
                            }
                            object fuelconsumptionEdited = null;
                            if(user.Details != null && user.Details.ExpectedFuelConsumption.HasValue)
                            {
                                fuelconsumptionEdited = user.Details.ExpectedFuelConsumption.Value;
                            }
                            bResult = m_bothNullOrEquals(fuelconsumptionOriginal, fuelconsumptionEdited);
                            break;
                        }
                    case "customFieldTemplateID":
                        {
                            // Always passes here. Custom field values are checked separately in
                            // GetEditUserAccessViolations.
                            break;
                        }
                    case "accumulators":
                        {
                            // Accumulators are compared by ID, see m_hasEditedAccumulators.
                            bResult = !m_hasEditedAccumulators(originalUser, user);
                            break;
                        }
                    case "device1.deviceDefinitionID":
                        {
                            // Each device slot compares with 0 or null when that slot is absent,
                            // so a missing slot equals one holding those empty values. The same
                            // pattern repeats for every device1, device2 and device3 field below.
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.DefinitionID : 0, user.Device1 != null ? user.Device1.DefinitionID : 0);
                            break;
                        }
                    case "device1.deviceMapperID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.MapperID : 0, user.Device1 != null ? user.Device1.MapperID : 0);
                            break;
                        }
                    case "device1.deviceIMEI":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.IMEI : null, user.Device1 != null ? user.Device1.IMEI : null);
                            break;
                        }
                    case "device1.devicePhoneNumber":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.PhoneNumber : null, user.Device1 != null ? user.Device1.PhoneNumber : null);
                            break;
                        }
                    case "device1.deviceStaticIP":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.StaticIP : null, user.Device1 != null ? user.Device1.StaticIP : null);
                            break;
                        }
                    case "device1.deviceOperatorCountry":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.OperatorCountry : null, user.Device1 != null ? user.Device1.OperatorCountry : null);
                            break;
                        }
                    case "device1.deviceMobileNetworkID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.MobileNetworkID : 0, user.Device1 != null ? user.Device1.MobileNetworkID : 0);
                            break;
                        }
                    case "device1.deviceAPN":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.APN : null, user.Device1 != null ? user.Device1.APN : null);
                            break;
                        }
                    case "device1.deviceGprsUsername":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device1 != null ? originalUser.Device1.GprsUsername : null, user.Device1 != null ? user.Device1.GprsUsername : null);
                            break;
                        }                                                                     
                    case "device2.deviceDefinitionID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.DefinitionID : 0, user.Device2 != null ? user.Device2.DefinitionID : 0);
                            break;
                        }
                    case "device2.deviceMapperID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.MapperID : 0, user.Device2 != null ? user.Device2.MapperID : 0);
                            break;
                        }
                    case "device2.deviceIMEI":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.IMEI : null, user.Device2 != null ? user.Device2.IMEI : null);
                            break;
                        }
                    case "device2.devicePhoneNumber":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.PhoneNumber : null, user.Device2 != null ? user.Device2.PhoneNumber : null);
                            break;
                        }
                    case "device2.deviceStaticIP":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.StaticIP : null, user.Device2 != null ? user.Device2.StaticIP : null);
                            break;
                        }
                    case "device2.deviceOperatorCountry":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.OperatorCountry : null, user.Device2 != null ? user.Device2.OperatorCountry : null);
                            break;
                        }
                    case "device2.deviceMobileNetworkID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.MobileNetworkID : 0, user.Device2 != null ? user.Device2.MobileNetworkID : 0);
                            break;
                        }
                    case "device2.deviceAPN":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.APN : null, user.Device2 != null ? user.Device2.APN : null);
                            break;
                        }
                    case "device2.deviceGprsUsername":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device2 != null ? originalUser.Device2.GprsUsername : null, user.Device2 != null ? user.Device2.GprsUsername : null);
                            break;
                        }                    
                    case "device3.deviceDefinitionID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.DefinitionID : 0, user.Device3 != null ? user.Device3.DefinitionID : 0);
                            break;
                        }
                    case "device3.deviceMapperID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.MapperID : 0, user.Device3 != null ? user.Device3.MapperID : 0);
                            break;
                        }
                    case "device3.deviceIMEI":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.IMEI : null, user.Device3 != null ? user.Device3.IMEI : null);
                            break;
                        }
                    case "device3.devicePhoneNumber":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.PhoneNumber : null, user.Device3 != null ? user.Device3.PhoneNumber : null);
                            break;
                        }
                    case "device3.deviceStaticIP":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.StaticIP : null, user.Device3 != null ? user.Device3.StaticIP : null);
                            break;
                        }
                    case "device3.deviceOperatorCountry":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.OperatorCountry : null, user.Device3 != null ? user.Device3.OperatorCountry : null);
                            break;
                        }
                    case "device3.deviceMobileNetworkID":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.MobileNetworkID : 0, user.Device3 != null ? user.Device3.MobileNetworkID : 0);
                            break;
                        }
                    case "device3.deviceAPN":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.APN : null, user.Device3 != null ? user.Device3.APN : null);
                            break;
                        }
                    case "device3.deviceGprsUsername":
                        {
                            bResult = m_bothNullOrEquals(originalUser.Device3 != null ? originalUser.Device3.GprsUsername : null, user.Device3 != null ? user.Device3.GprsUsername : null);
                            break;
                        }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Reports whether the role ID sets differ. Different counts mean edited; with equal counts
        /// each original ID must appear in the edited list. Original ["1","2"] and edited ["2","1"]
        /// give false; edited ["1","3"] gives true because 2 is missing. A null list counts as
        /// empty.
        /// </summary>
        private bool m_hasEditedRoles(ViewBags.UserBag originalUser, ViewBags.UserBag user)
        {
            bool bEdited = false;

            List<int> roles = user.Roles != null ? user.Roles.ConvertAll<int>(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();
            List<int> originalRoles = originalUser.Roles != null ? originalUser.Roles.ConvertAll<int>(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();

            if (originalRoles.Count == roles.Count)
            {
                foreach (int iOriginalRoleID in originalRoles)
                {
                    bEdited = !roles.Exists(delegate(int id) { return id == iOriginalRoleID; });
                    if (bEdited) break;
                }
            }
            else bEdited = true;

            return bEdited;
        }

        /// <summary>
        /// Applies the comparison of m_hasEditedRoles to tag IDs; the local lists keep the role
        /// names.
        /// </summary>
        private bool m_hasEditedTags(ViewBags.UserBag originalUser, ViewBags.UserBag user)
        {
            bool bEdited = false;

            List<int> roles = user.Tags != null ? user.Tags.ConvertAll<int>(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();
            List<int> originalRoles = originalUser.Tags != null ? originalUser.Tags.ConvertAll<int>(delegate(string s) { return Convert.ToInt32(s); }) : new List<int>();

            if (originalRoles.Count == roles.Count)
            {
                foreach (int iOriginalTagID in originalRoles)
                {
                    bEdited = !roles.Exists(delegate(int id) { return id == iOriginalTagID; });
                    if (bEdited) break;
                }
            }
            else bEdited = true;

            return bEdited;
        }
        /// <summary>
        /// Applies the same comparison to the IDs of the accumulator bags, each converted with
        /// Convert.ToInt32.
        /// </summary>
        private bool m_hasEditedAccumulators(ViewBags.UserBag originalUser, ViewBags.UserBag user)
        {
            bool bEdited = false;

            List<int> roles = user.Accumulators != null ? user.Accumulators.ConvertAll<int>(delegate(ViewBags.AccumulatorBag acc) { return Convert.ToInt32(acc.ID); }) : new List<int>();
            List<int> originalRoles = originalUser.Accumulators != null ? originalUser.Accumulators.ConvertAll<int>(delegate(ViewBags.AccumulatorBag acc) { return Convert.ToInt32(acc.ID); }) : new List<int>();

            if (originalRoles.Count == roles.Count)
            {
                foreach (int iOriginalTagID in originalRoles)
                {
                    bEdited = !roles.Exists(delegate(int id) { return id == iOriginalTagID; });
                    if (bEdited) break;
                }
            }
            else bEdited = true;

            return bEdited;
        }

        /// <summary>
        /// Deletion needs _DeleteUser, the membership, user-level access, site-admin and
        /// shared-user checks, and then _EditUsers on each of the user's roles.
        /// </summary>
        public bool RemoveUser(int iApplicationID, int iUserID)
        {
            Session session = GetSession(iApplicationID);

            if (!session.CheckApplicationPrivilege("_DeleteUser"))
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_DeleteUser)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            if (!session.Application.IsInApplication(iUserID))
                throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

            if (!session.CheckUserLevelAccess(iUserID))
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation (_ReadData)", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            AssertPrivilegeSiteAdminCase(session, iUserID);
            AssertSharedUserCase(session, iUserID);

            // LoadUser repeats its own guards, including _ReadUsers, so deletion also needs that
            // privilege.
            ViewBags.UserBag user = LoadUser(iApplicationID, iUserID);
            foreach (string strRoleID in user.Roles)
            {
                int roleID = Convert.ToInt32(strRoleID);
                session.AssertApplicationPrivilege("_EditUsers", roleID);
            }        

            
            GateUserManager manager = new GateUserManager();
            // The manager's boolean result is returned as is.
            return manager.RemoveUser(iApplicationID, iUserID);    
        }
        #endregion Users

        #region EditUserAccessMask

        /// <summary>
        /// Use this to check item has access to various items in the edit user dialog
        /// 
        /// Special keys that are not in the UserBag template are:
        /// -UserTemplate
        /// -roles
        /// -tags
        /// -customFieldTemplateID
        /// -driverInfo.defaultVehicle
        /// -device1.deviceDefinitionID
        /// -device1.deviceMapperID
        /// -device1.deviceIMEI
        /// -device1.devicePhoneNumber
        /// -device1.deviceStaticIP
        /// -device1.deviceOperatorCountry
        /// -device1.deviceMobileNetworkID
        /// -device1.deviceAPN
        /// -device1.deviceGprsUsername
        /// -device2.deviceDefinitionID
        /// -device2.deviceMapperID
        /// -device2.deviceIMEI
        /// -device2.devicePhoneNumber
        /// -device2.deviceStaticIP
        /// -device2.deviceOperatorCountry
        /// -device2.deviceMobileNetworkID
        /// -device2.deviceAPN
        /// -device2.deviceGprsUsername
        /// -device3.deviceDefinitionID
        /// -device3.deviceMapperID
        /// -device3.deviceIMEI
        /// -device3.devicePhoneNumber
        /// -device3.deviceStaticIP
        /// -device3.deviceOperatorCountry
        /// -device3.deviceMobileNetworkID
        /// -device3.deviceAPN
        /// -device3.deviceGprsUsername
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public UserTemplateBag GetEditUserAccessMask(int iApplicationID)
        {
            // Needs only a valid session; the mask computed for that caller's own privileges is
            // returned, or null.
            Session session = GetSession(iApplicationID);
            return m_GetEditUserAccessMask(session);
        }

        /// <summary>
        /// Keeps only access-mask templates the caller holds _UseUserAccessMask for. With none
        /// kept, the result is null and the caller is unrestricted. Otherwise the kept masks,
        /// prepared by m_CreateResult, and the application's default mask are merged into one.
        /// </summary>
        private UserTemplateBag m_GetEditUserAccessMask(Session session)
        {
            UserTemplateBag result = null;
            UserTemplateReader templateReader = new UserTemplateReader();
            IEnumerable<UserTemplateBag> userTemplates = templateReader.GetUserTemplateAccessMasks(session.ApplicationID);
            List<UserTemplateBag> lstMasterUserTemplates = new List<UserTemplateBag>();

            // Remove templates that we dont have access to
            foreach (UserTemplateBag ut in userTemplates)
            {
                // The privilege is checked per template ID, so a caller may be bound by some masks
                // of the application and not by others.
                if (session.CheckApplicationPrivilege("_UseUserAccessMask", ut.ID))
                {
                    lstMasterUserTemplates.Add(ut);
                }
            }

            if (lstMasterUserTemplates.Count > 0)
            {
                List<UserTemplateBag> lstAccessMasks = m_CreateResult(session, lstMasterUserTemplates);

                // Add default access mask
                UserTemplateBag defaultMask = UserTemplateAccessMask.CreateAccessMaskDefault(session.ApplicationID);
                lstAccessMasks.Add(defaultMask);

                result = m_mergeAccessMasks(session.ApplicationID, lstAccessMasks);
            }

            return result;
        }

        /// <summary>
        /// Masks merge key by key. The first mask to carry a key supplies its item, and later masks
        /// only widen it: Visible becomes true if any mask shows the item, and tag and role
        /// defaults are united. A field stays hidden only when every mask hides it: "email" hidden
        /// in two masks and visible in a third ends visible.
        /// </summary>
        private UserTemplateBag m_mergeAccessMasks(int iApplicationID, IEnumerable<UserTemplateBag> accessMasks)
        {
            UserTemplateBag result = new UserTemplateBag();
            result.Name = "Merged Access Mask";
            result.Items = new Dictionary<string, UserTemplateItemBag>();

            foreach (UserTemplateBag accessMask in accessMasks)
            {
                if (accessMask.Items != null)
                {
                    foreach (string strKey in accessMask.Items.Keys)
                    {
                        if (!result.Items.ContainsKey(strKey))
                        {
                            // The item object of the first mask is stored itself, so the merges
                            // below change that same object's Visible and DefaultValue.
                            result.Items[strKey] = accessMask.Items[strKey];
                        }
                        else if (strKey == "tags")
                        {
                            result.Items[strKey].DefaultValue = m_getMergedItemValues(result, accessMask, strKey);
                        }
                        else if (strKey == "roles")
                        {
                            result.Items[strKey].DefaultValue = m_getMergedItemValues(result, accessMask, strKey);
                        }
                        if (accessMask.Items[strKey].Visible) result.Items[strKey].Visible = true;
                    }
                }

                // Custom field items merge by Label in the same way. An unseen label is added, and
                // a known one becomes visible if any mask shows it.
                if (accessMask.CustomFieldTemplate != null)
                {
                    if( result.CustomFieldTemplate == null )
                    {
                        result.CustomFieldTemplate = new CustomFieldTemplateBag();
                    }
                    if (accessMask.CustomFieldTemplate.CustomFieldTemplateItems != null)
                    {
                        if (result.CustomFieldTemplate.CustomFieldTemplateItems == null)
                        {
                            result.CustomFieldTemplate.CustomFieldTemplateItems = new List<CustomFieldTemplateItemBag>();
                        }
                        foreach (CustomFieldTemplateItemBag cfMaskTemplateItem in accessMask.CustomFieldTemplate.CustomFieldTemplateItems)
                        {
                            CustomFieldTemplateItemBag item = result.CustomFieldTemplate.CustomFieldTemplateItems.Find(delegate(CustomFieldTemplateItemBag item1) { return item1.Label == cfMaskTemplateItem.Label; });

                            if (item == null)
                            {
                                result.CustomFieldTemplate.CustomFieldTemplateItems.Add(cfMaskTemplateItem);
                            }
                            else
                            {
                                if (cfMaskTemplateItem.Visible) item.Visible = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unites two List&lt;string&gt; defaults, keeping the first list's order and appending new
        /// values from the second: ["3","5"] and ["5","7"] give ["3","5","7"]. The result is empty
        /// when either item or its value is null. A value that is not a List&lt;string&gt;
        /// contributes nothing.
        /// </summary>
        private List<string> m_getMergedItemValues(UserTemplateBag ut1, UserTemplateBag ut2, string strKey)
        {
            List<string> result = new List<string>();
            if (ut1 != null && ut2 != null && ut1.Items != null && ut2.Items != null)
            {
                // The dictionary indexer throws on a missing key. m_mergeAccessMasks calls this
                // only for keys present in both bags.
                UserTemplateItemBag item1 = ut1.Items[strKey];
                UserTemplateItemBag item2 = ut2.Items[strKey];
                if (item1 != null && item1.DefaultValue != null && item2 != null && item2.DefaultValue != null)
                {

                    List<string> mergedItems = item1.DefaultValue as List<string>;
                    if (mergedItems != null)
                    {
                        result.AddRange(mergedItems);
                    }
                    List<string> item2List = item2.DefaultValue as List<string>;
                    if (item2List != null)
                    {
                        foreach (string str in item2List)
                        {
                            if (!result.Contains(str))
                            {
                                result.Add(str);
                            }
                        }
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Without _EditUserAccessMask an empty list is returned rather than an error. Otherwise
        /// every access mask of the application is prepared, and the default mask is appended last.
        /// </summary>
        public List<UserTemplateBag> GetEditUserAccessMasks(int iApplicationID)
        {
            List<UserTemplateBag> result = new List<UserTemplateBag>();
            Session session = GetSession(iApplicationID);

            if (session.CheckApplicationPrivilege("_EditUserAccessMask"))
            {
                UserTemplateReader templateReader = new UserTemplateReader();
                IEnumerable<UserTemplateBag> userTemplates = templateReader.GetUserTemplateAccessMasks(iApplicationID);
                result = m_CreateResult(session, userTemplates);
                result.Add(UserTemplateAccessMask.CreateAccessMaskDefault(iApplicationID));
            }
            return result;
        }

        /// <summary>
        /// m_CreateResult drops ordinary templates the caller cannot use for editing users. The
        /// default template is appended regardless.
        /// </summary>
        public List<UserTemplateBag> GetUserTemplates(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            UserTemplateReader templateReader = new UserTemplateReader();
            IEnumerable<UserTemplateBag> userTemplates = templateReader.GetUserTemplates(iApplicationID);
            List<UserTemplateBag> result = m_CreateResult(session, userTemplates);
            result.Add(UserTemplate.CreateUserTemplateDefault(iApplicationID));
            return result;    
        }

        public UserTemplateBag GetUserTemplate(int iApplicationID, int templateId)
        {
            Session session = GetSession(iApplicationID);
            UserTemplate template = new UserTemplate();
            template.LoadByID(templateId);
            // The template row is loaded first to assert it belongs to the session's application;
            // only then is the bag read by ID.
            session.AssertApplicationID(template);

            UserTemplateReader templateReader = new UserTemplateReader();
            UserTemplateBag userTemplate = templateReader.GetUserTemplatesByID(templateId);
            return userTemplate;  
        }

       

        /// <summary>
        /// Prepares stored templates for the client, changing them in place. Role, tag and
        /// accumulator defaults are stored as template GUIDs; each is resolved to an object ID, and
        /// unresolved ones are dropped. Missing markerIconID, customFieldTemplateID and
        /// userType.visible items are added as visible, optional and empty, and the custom field
        /// template is attached.
        /// </summary>
        private List<UserTemplateBag> m_CreateResult(Session session, IEnumerable<UserTemplateBag> userTemplates)
        {
            List<UserTemplateBag> result = new List<UserTemplateBag>();

            TemplateManager tm = new TemplateManager();
            // Every GUID lookup below is scoped to this parent template of the vehicle tracker
            // application.
            TemplateBag tbParent = tm.GetTemplateByObject(session.ApplicationID, typeof(WelmeRel.VehicleTracker.VehicleTrackerApplication).FullName);

            foreach (UserTemplateBag userTemplate in userTemplates)
            {
                bool bAdd = true;

                if (userTemplate.Items.ContainsKey("roles"))
                {
                    UserTemplateItemBag ub = userTemplate.Items["roles"];                                        
                    // Role and tag defaults are read as string arrays of GUIDs; after conversion
                    // the item holds a List<string> of IDs instead.
                    List<string> lstRoleGuid = new List<string>((string[])ub.DefaultValue);
                    List<int> lstRoleIDs = lstRoleGuid.ConvertAll<int>(delegate(string s)
                    {
                        Guid g = new Guid(s);
                        TemplateBag roleTemplate = tm.GetTemplateByGuid(g, tbParent.ID);
                        return roleTemplate != null ? roleTemplate.ObjectID : 0;
                    });

                    // Access masks are kept in the result. Ordinary templates are kept only when
                    // HasEditUsersAccess holds for the session, though their items are still
                    // converted.
                    if (!userTemplate.IsAccessMask)
                        bAdd = userTemplate.HasEditUsersAccess(session);

                    // GUIDs that resolve to [17, 0, 42] become ["17","42"]: the 0 from an unknown
                    // GUID is filtered out. The List<string> produced here is the shape
                    // m_getMergedItemValues reads.
                    ub.DefaultValue = lstRoleIDs.FindAll(delegate(int i) { return i > 0; } ).ConvertAll<string>(delegate(int i) { return Convert.ToString(i); });
                }
                if( !userTemplate.Items.ContainsKey("markerIconID") )
                {
                    userTemplate.Items.Add("markerIconID", new UserTemplateItemBag() { Visible = true, Required = false, DefaultValue = "" });
                }
                if (!userTemplate.Items.ContainsKey("customFieldTemplateID"))
                {
                    // The key must exist before m_CustomFieldInTemplate runs, because it indexes
                    // "customFieldTemplateID" directly.
                    userTemplate.Items.Add("customFieldTemplateID", new UserTemplateItemBag() { Visible = true, Required = false, DefaultValue = "" });
                }
                if (userTemplate.Items.ContainsKey("tags"))
                {
                    UserTemplateItemBag ub = userTemplate.Items["tags"];                    
                    List<string> lstTagGuid = new List<string>((string[])ub.DefaultValue);
                    List<int> lstTagIDs = lstTagGuid.ConvertAll<int>(delegate(string s)
                    {
                        Guid g = new Guid(s);
                        TemplateBag tagTemplate = tm.GetTemplateByGuid(g, tbParent.ID);
                        return tagTemplate != null ? tagTemplate.ObjectID : 0;
                    });
                    ub.DefaultValue = lstTagIDs.FindAll(delegate(int i) { return i > 0; }).ConvertAll<string>(delegate(int i) { return Convert.ToString(i); });
                }

                if (userTemplate.Items.ContainsKey("accumulators"))
                {
                    UserTemplateItemBag ub = userTemplate.Items["accumulators"];
                    if (ub.DefaultValue != null)
                    {
                        List<string> lstAccGuid = new List<string>((string[])ub.DefaultValue);
                        List<int> lstAccIDs = lstAccGuid.ConvertAll<int>(delegate(string s)
                                                                             {
                                                                                 Guid g = new Guid(s);
                                                                                 TemplateBag tagTemplate = tm.GetTemplateByGuid(g, tbParent.ID);
                                                                                 return tagTemplate != null ? tagTemplate.ObjectID : 0;
                                                                             });
                        ub.DefaultValue = lstAccIDs.FindAll(delegate(int i) { return i > 0; }).ConvertAll<string>(delegate(int i) { return Convert.ToString(i); });
                    }
                }


                m_CustomFieldInTemplate(userTemplate, tm, tbParent, session.ApplicationID);

                // Not editable
                if (!userTemplate.Items.ContainsKey("userType.visible"))
                {
                    // The client receives this key on every template, whether or not it was
                    // stored.
                    userTemplate.Items.Add("userType.visible", new UserTemplateItemBag() { Visible = true, Required = false, DefaultValue = "" });
                }

                if (bAdd) result.Add(userTemplate);
            }

            return result;
        }

        /// <summary>
        /// Builds the custom field template and attaches it to the user template. A stored GUID
        /// resolves to a template, or to 0 when missing or deleted, and that template's item
        /// settings are loaded. Without a GUID every designer item is listed hidden and optional
        /// with its designer default. Both paths assign utb.CustomFieldTemplate and return it.
        /// </summary>
        public CustomFieldTemplateBag m_CustomFieldInTemplate(UserTemplateBag utb, TemplateManager tm, TemplateBag tbParent, int iApplicationID)
        {
            CustomFieldTemplateBag cftb = new CustomFieldTemplateBag();
           
            string cfTemplateGuid = utb.Items["customFieldTemplateID"].DefaultValue!=null?utb.Items["customFieldTemplateID"].DefaultValue.ToString():null;
            if (!string.IsNullOrEmpty(cfTemplateGuid))
            {
                Guid g = new Guid(cfTemplateGuid);
                TemplateBag cfTemplate = tm.GetTemplateByGuid(g, tbParent.ID);
                int iCFTemplateId = cfTemplate != null && !cfTemplate.Deleted ? cfTemplate.ObjectID : 0;

                UserCustomFieldManager cfManager = new UserCustomFieldManager(iApplicationID);
                cfManager.LoadTemplate(iCFTemplateId);

                List<CustomFieldTemplateItemBag> lstBags = new List<CustomFieldTemplateItemBag>();
                foreach (CustomFieldDesignerItemBag dib in cfManager.GetDesignerItems())
                {
                    CustomFieldTemplateItemWriter ctiw = cfManager.GetTemplateItemByDesignerId(dib.ID);
                    string defValue = ctiw.DefaultValue;

                    if (dib.Type == "List")
                    {
                        // List fields carry both defaults in one string: designer default D and
                        // template default T become "DSelectedItem<T".
                        defValue = dib.DefaultValue + "SelectedItem<" + ctiw.DefaultValue;
                    }

                    lstBags.Add(new CustomFieldTemplateItemBag(ctiw.ID, dib.ID, cfManager.TemplateId, dib.Type, dib.Label, defValue, ctiw.Visible, ctiw.Required));
                }

                cftb.DesignerID = cfManager.DesignerId;
                cftb.ID = cfManager.TemplateId;
                cftb.Editable = true;
                cftb.CustomFieldTemplateItems = lstBags;

                utb.CustomFieldTemplate = cftb;
            }
            else
            {
                UserCustomFieldManager cfManager = new UserCustomFieldManager(iApplicationID);
                List<CustomFieldTemplateItemBag> lstBags = new List<CustomFieldTemplateItemBag>();
                foreach (CustomFieldDesignerItemBag dib in cfManager.GetDesignerItems())
                {
                    // Item ID 0 marks that no template item is stored yet for this designer item.
                    lstBags.Add(new CustomFieldTemplateItemBag(0, dib.ID, cfManager.TemplateId, dib.Type, dib.Label, dib.DefaultValue, false, false));
                }

                cftb.DesignerID = cfManager.DesignerId;
                cftb.ID = cfManager.TemplateId;
                cftb.Editable = true;
                cftb.CustomFieldTemplateItems = lstBags;

                utb.CustomFieldTemplate = cftb;
            }

            return cftb;
        }

        /// <summary>
        /// Only get user templates for import, i.e user templates that can log in as a vehicle.
        /// </summary>
        /// <param name="iAppId"></param>
        /// <returns>List of UserTemplateBags available for import.</returns>
        public SerializationWrapper GetImportUserTemplates(int iAppId)
        {
            Session session = GetSession(iAppId);
            List<UserTemplateBag> result = new List<UserTemplateBag>();
            UserTemplateReader templateReader = new UserTemplateReader();
            TemplateManager tm = new TemplateManager();
            TemplateBag tbParent = tm.GetTemplateByObject(iAppId, typeof(VehicleTrackerApplication).FullName);
            RoleManager roleManager = new RoleManager(iAppId, typeof(VehicleTrackerApplication).FullName);
            foreach (UserTemplateBag userTemplate in templateReader.GetUserTemplates(iAppId))
            {
                // A template is included only if it has a roles item, every role resolves and
                // loads, and no role grants _MobileLogin or _WebLogin. A roles item with no
                // entries leaves bAdd false, which excludes the template.
                bool bAdd = false;
                if (userTemplate.Items.ContainsKey("roles"))
                {
                    UserTemplateItemBag ub = userTemplate.Items["roles"];
                    List<string> lstRoleGuid = new List<string>((string[])ub.DefaultValue);
                    List<int> lstRoleIDs = lstRoleGuid.ConvertAll<int>(delegate(string s)
                    {
                        Guid g = new Guid(s);
                        TemplateBag roleTemplate = tm.GetTemplateByGuid(g, tbParent.ID);
                        // An unresolved GUID is logged and becomes role ID 0.
                        if (roleTemplate == null)
                        {
                            m_nlog.Info(string.Format("Role with GUID {0} was not found", s));
                            return 0;
                        }
                        return roleTemplate.ObjectID;
                    });

                    //make sure the users created with this UserTemplate does not have the _MobileLogin or _WebLogin privileges.
                    //can check it just by checking the roles. of the User template.
                    PrivilegeManager pm = new PrivilegeManager();
                    //foreach role check privileges
                    //both !mobileLogin && !webLogin
                    foreach (int roleId in lstRoleIDs)
                    {
                        bool hasMobileLogin = false;
                        bool hasWebLogin = false;
                        RoleTag role = roleManager.GetRoleByID(roleId);
                        // A role that cannot be loaded excludes the whole template.
                        if (role != null)
                        {
                            foreach (Privilege privilege in role.Privileges)
                            {
                                // The scan stops at the first login privilege found, since either
                                // one alone excludes the template.
                                if (privilege.Name == "_MobileLogin")
                                {
                                    hasMobileLogin = true;
                                    break;
                                }
                                else if (privilege.Name == "_WebLogin")
                                {
                                    hasWebLogin = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bAdd = false;
                            break;
                        }
                        bAdd = (!hasMobileLogin && !hasWebLogin);
                        if (!bAdd)
                        {
                            break;
                        }
                    }
                    if (bAdd)
                    {
                        result.Add(userTemplate);
                    }
                }
               
            }
            // The list is wrapped under the name "result" for serialization.
            SerializationWrapper wrapper = new SerializationWrapper(result, "result");
            return wrapper;
        }

        /// <summary>
        /// Saves an access-mask template and restricts the _Master role's _UseUserAccessMask
        /// privilege to it, in one transaction. Commit is reached only when every step succeeded.
        /// Errors are logged and rethrown.
        /// </summary>
        public bool SaveEditUserAccessMask(int iApplicationID, UserTemplateAccessMaskBag userTemplate)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplateAccessMask template = new UserTemplateAccessMask();

            try
            {
                using (AutoTransaction at = new AutoTransaction())
                {
                    m_SaveUserTemplate(iApplicationID, userTemplate, session, template);

                    // Only update access if we have already created this template
                    if (userTemplate.ID > 0)
                    {
                        // m_SaveUserTemplate writes the stored ID back into userTemplate, so the
                        // check above sees the ID as it is after the save.
                        PrivilegeManager privilegeManager = new PrivilegeManager();
                        Privilege privilege = privilegeManager.GetPrivilege("_UseUserAccessMask");

                        RoleTagWriter masterRole = new RoleTagWriter();
                        masterRole.LoadByName("_Master", session.ApplicationID);
                        masterRole.AddAccessRestriction(privilege, userTemplate);
                        masterRole.Update();
                    }

                    at.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Takes the same save path as SaveEditUserAccessMask, without touching any role
        /// restriction.
        /// </summary>
        public bool SaveUserTemplate(int iApplicationID, UserTemplateBag userTemplate)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplate template = new UserTemplate();

            try
            {
                using (AutoTransaction at = new AutoTransaction())
                {
                    m_SaveUserTemplate(iApplicationID, userTemplate, session, template);                  

                    at.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Writes a template bag back, reversing m_CreateResult. An existing template is loaded and
        /// checked against the application first. Its items are cleared and rebuilt, so keys absent
        /// from the bag are removed. Role, tag and accumulator IDs become template GUIDs, the
        /// custom field template is resolved or created, its items are saved, and the ID is written
        /// back into the bag.
        /// </summary>
        private void m_SaveUserTemplate(int iApplicationID, UserTemplateBag userTemplate, Session session, UserTemplate writer)
        {
            int iCfTemplateId = 0;
            if (userTemplate.ID > 0)
            {
                writer.LoadByID(userTemplate.ID);
                session.AssertApplicationID(writer);
            }

            writer.ApplicationID = iApplicationID;
            writer.Name = userTemplate.Name;
            writer.Items.Clear();
            TemplateManager tm = new TemplateManager();
            TemplateBag tbParent = tm.GetTemplateByObject(iApplicationID, typeof(WelmeRel.VehicleTracker.VehicleTrackerApplication).FullName);

            foreach (KeyValuePair<string, WelmeRel.Online.Directory.UserTemplateItemBag> kvp in userTemplate.Items)
            {
                object value = kvp.Value.DefaultValue;

                // Only array values from the client are translated. Any other value, including a
                // List<string>, is stored unchanged.
                if (value is object[])
                {
                    object[] arrValue = (object[])value;
                    if (kvp.Key.Equals("roles", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> lstStringValue = new List<string>();
                        foreach (object o in arrValue)
                        {
                            int roleId = Convert.ToInt32(o);
                            // Each role ID is replaced by the GUID of its template under the
                            // application template; tags and accumulators below follow the same
                            // rule with their own types.
                            TemplateBag tbRole = tm.GetTemplateByObject(roleId, typeof(RoleTagWriter).FullName, tbParent.ID);
                            lstStringValue.Add(tbRole.TemplateGuid.ToString());
                        }

                        value = lstStringValue.ToArray();
                    }
                    else if (kvp.Key.Equals("tags", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> lstStringValue = new List<string>();
                        foreach (object o in arrValue)
                        {
                            int tagId = Convert.ToInt32(o);
                            TemplateBag tbRole = tm.GetTemplateByObject(tagId, typeof(UserTagWriter).FullName, tbParent.ID);
                            lstStringValue.Add(tbRole.TemplateGuid.ToString());
                        }

                        value = lstStringValue.ToArray();
                    }
                    else if (kvp.Key.Equals("accumulators", StringComparison.InvariantCultureIgnoreCase))
                    {
                        List<string> lstStringValue = new List<string>();
                        foreach (object o in arrValue)
                        {
                            int accTypeId = Convert.ToInt32(o);
                            TemplateBag tbRole = tm.GetTemplateByObject(accTypeId, typeof(global::WelmeRel.Online.Accumulator.AccumulatorType).FullName, tbParent.ID);
                            lstStringValue.Add(tbRole.TemplateGuid.ToString());
                        }
                        value = lstStringValue.ToArray();
                    }
                }
                if (kvp.Key.Equals("customFieldTemplateID", StringComparison.InvariantCultureIgnoreCase))
                {
                    UserCustomFieldManager cfManager = new UserCustomFieldManager(iApplicationID);

                    if (tbParent != null)
                    {
                        TemplateBag cfTemplate = null;
                        // An empty value creates a new custom field template and stores its GUID.
                        // A template that carries this key therefore ends up linked to a custom
                        // field template.
                        if (value == null || Convert.ToString(value) == string.Empty)
                        {
                            cfManager.CreateTemplate();
                            cfTemplate = tm.GetTemplateByObject(cfManager.TemplateId, typeof(CustomFieldTemplateWriter).FullName, tbParent.ID);
                            value = cfTemplate.TemplateGuid;
                        }
                        else
                        {
                            cfTemplate = tm.GetTemplateByGuid(new Guid(Convert.ToString(value)), tbParent.ID);
                        }
                        

                        if (cfTemplate != null)
                        {
                            // The ID is kept for the custom field items below. It stays 0 when the
                            // bag has no customFieldTemplateID key or the GUID does not resolve.
                            iCfTemplateId = cfTemplate.ObjectID;
                        }


                    }
                }

                UserTemplateItem uti = new UserTemplateItem();
                uti.FieldID = kvp.Key;
                uti.Visible = kvp.Value.Visible;
                uti.Required = kvp.Value.Required;
                uti.DefaultValue = value;
                writer.Items.Add(uti);
            }

            if (userTemplate.CustomFieldTemplate != null)
            {
                List<int> lstCFItemID = new List<int>();
                UserCustomFieldManager cfManager = new UserCustomFieldManager(iApplicationID);
                foreach (CustomFieldTemplateItemBag cfTemplateBag in userTemplate.CustomFieldTemplate.CustomFieldTemplateItems)
                {
                    // Rows still of type "--SELECT--" are skipped and are not saved.
                    if (cfTemplateBag.Type == "--SELECT--")
                    {
                    
                    }
                    else
                    {
                        int iCFItemId = cfManager.SaveTemplateItem(new CustomFieldTemplateItemBag(cfTemplateBag.ID, cfTemplateBag.DesignerItemID, iCfTemplateId, cfTemplateBag.Visible, cfTemplateBag.Required, cfTemplateBag.DefaultValue));
                        lstCFItemID.Add(iCFItemId);
                    }
                }
                // After saving, the template keeps only the items just saved. When none were
                // saved, all of its items are deleted.
                if (lstCFItemID.Count > 0)
                {
                    CustomFieldTemplateItemWriter ctiWriter = new CustomFieldTemplateItemWriter();
                    ctiWriter.DeleteAllItemsExcept(iCfTemplateId, lstCFItemID);
                }
                else
                {
                    CustomFieldTemplateItemWriter ctiWriter = new CustomFieldTemplateItemWriter();
                    ctiWriter.DeleteAllItemsFromTemplate(iCfTemplateId);
                }
            }
            writer.Update();
            // Callers read the saved ID from the bag once this method returns.
            userTemplate.ID = writer.ID;
        }

        /// <summary>
        /// Loads the template, asserts it belongs to the application, then calls Remove and Update
        /// inside one transaction. Errors are logged and rethrown.
        /// </summary>
        public bool RemoveUserTemplate(int iApplicationID, int iUserTemplateID)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUserTemplates");

            UserTemplate template = new UserTemplate();

            try
            {
                using (AutoTransaction at = new AutoTransaction())
                {
                    template.LoadByID(iUserTemplateID);
                    session.AssertApplicationID(template);

                    template.Remove();
                    template.Update();

                    at.Commit();
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }

            return true;
        }

        #endregion EditUserAccessMask

        #region Roles and Device Definitions

        /// <summary>
        /// Lists the roles the session's reader returns, leaving out hidden ones, as ID and name
        /// only.
        /// </summary>
        public List<ViewBags.RoleBag> GetRoles(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            List<ViewBags.RoleBag> result = new List<ViewBags.RoleBag>();
            RoleTagReader roleReader = new RoleTagReader();
            foreach (RoleTag role in roleReader.GetRolesBySession(iApplicationID, session))
            {
                if (!role.IsHidden)
                {
                    result.Add(new ViewBags.RoleBag() { ID = role.ID, Name = role.Name });
                }
            }

            return result;
        }

        public List<ViewBags.DeviceDefinitionBag> GetDeviceDefinitions(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            List<ViewBags.DeviceDefinitionBag> result = new List<ViewBags.DeviceDefinitionBag>();
            DeviceDefinitionReader ddReader = new DeviceDefinitionReader();

           
            foreach (DeviceDefinition dd in ddReader.LoadAllForProtocols())
            {
                // Only definitions that support device mappers, declare GUI inputs and are not
                // named "Cell Phone" (in any case) are offered.
                if (dd.SupportDeviceMapper && dd.RequireGuiInput != null && !dd.Name.Equals("Cell Phone", StringComparison.InvariantCultureIgnoreCase))
                {
                    Dictionary<string, bool> bmGuiInput = new Dictionary<string, bool>();
                    foreach (string dm in dd.RequireGuiInput)
                    {
                        // Every required GUI field maps to true. A duplicate field name makes Add
                        // throw.
                        bmGuiInput.Add(dm, true);
                    }                                       

                    List<DeviceDefinitionCommandProperty> lstDDCmd = new List<DeviceDefinitionCommandProperty>(dd.SupportedCommands);
                    // GPRS support means the definition has a _GprsSettings command, matched
                    // case-insensitively.
                    bool gprsSetting = lstDDCmd.Exists(delegate(DeviceDefinitionCommandProperty ddcp) { return ddcp.CommandName.Equals("_GprsSettings", StringComparison.InvariantCultureIgnoreCase); });

                    List<ViewBags.ProfileBag> lstProfiles = new List<ViewBags.ProfileBag>();
                    SettingsProfileReader profileReader = new SettingsProfileReader();
                    foreach (SettingsProfileBag sBag in profileReader.GetAllForDeviceDefinition(dd.ID))
                    {
                        lstProfiles.Add(new ViewBags.ProfileBag() { Id = sBag.Id, Name = sBag.Name });
                    }

                    result.Add(new ViewBags.DeviceDefinitionBag()
                        {
                            ID = dd.ID,
                            Name = dd.DisplayName,
                            FieldIDs = bmGuiInput,
                            DeviceIdentifierLabel = dd.DeviceIdentifierLabel,
                            SupportsStaticIP = dd.SupportsStaticIP,
                            SupportsDevicePassword = dd.SupportsDevicePassword,
                            SupportsPairingService = dd.SupportsPairingService,
                            DefaultDevicePassword = dd.DefaultDevicePassword,
                            SupportsGprs = gprsSetting,
                            ProtocolID = dd.Namespace.ProtocolID,
                            Profiles = lstProfiles.ToArray(),
                            SupportedOneWireVariables = new List<string>(dd.SupportedOneWireVariables)
                        });
                }
            }

            return result;
        }

        public List<ViewBags.DeviceMapperBag> GetDeviceMappers(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            DeviceMapperAuthorize auth = new DeviceMapperAuthorize(false);
            // A dedicated authorizer decides access; when it refuses, nothing is loaded.
            if (!auth.Authorize(session))
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            List<ViewBags.DeviceMapperBag> result = new List<ViewBags.DeviceMapperBag>();

            VehicleTrackerApplication app = new VehicleTrackerApplication();
            app.LoadByID(iApplicationID);
            foreach (DeviceDefinitionMapper map in app.FieldDictionaries)
            {
                bool bOdoMapped = false;
                foreach (MessageFieldDictionaryEntry entry in map.FieldEntries)
                {
                    // A mapper is flagged when any one of its entries writes the OdometerAcc
                    // output field.
                    if (entry.OutMessageField.Name == "OdometerAcc")
                    {
                        bOdoMapped = true;
                        break;
                    }
                }

                result.Add(new ViewBags.DeviceMapperBag() { ID = map.ID, Name = map.Name, DeviceDefinitionID = map.DeviceDefinitionId, OdometerAccMapped = bOdoMapped });
            }

            return result;
        }

        #endregion Roles and Device Definitions

        #region MobileNetwork

        public IEnumerable<string> GetOperatorCountries(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            MobileNetworkReader mnReader = new MobileNetworkReader();
            // Only a session is required, and the countries come from the reader unfiltered.
            return mnReader.GetAvailableCountries();
        }

        public List<ViewBags.MobileNetworkBag> GetMobileNetworks(int iApplicationID, string strCountry)
        {
            Session session = GetSession(iApplicationID);

            List<ViewBags.MobileNetworkBag> lstResult = new List<ViewBags.MobileNetworkBag>();
            MobileNetworkReader mnReader = new MobileNetworkReader();
            foreach (MobileNetworkBag bag in mnReader.GetByCountry(strCountry))
            {
                // Each network is mapped with its operator, APN, GPRS credentials and country into
                // the view bag.
                lstResult.Add(new ViewBags.MobileNetworkBag()
                {
                    ID = bag.ID,
                    Operator = bag.Operator,
                    APN = bag.APN,
                    GprsUsername = bag.Username,
                    GprsPassword = bag.Password,
                    Country = bag.Country
                });
            }

            return lstResult;
        }

        #endregion MobileNetwork

        #region PIN

        /// <summary>
        /// Sends pairing configuration to those of a user's devices that support the pairing
        /// service. userId 0 does nothing. Null deviceIds means every device of the owner;
        /// otherwise only devices whose ID is in the array. Per-device results are ignored.
        /// </summary>
        public void SendStart(int iApplicationID, int userId, int[] deviceIds)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_EditUserTemplates");

            if (userId != 0)
            {
                if (!session.Application.IsInApplication(userId))
                    throw new Privitix.Directory.Security.AuthorizationException("User does not belong to this application", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_ITEM_NOT_FOUND_IN_APP);

                DeviceReader reader = new DeviceReader();
                IEnumerable<DeviceBag> list = reader.GetByOwnerID(userId);
                IEnumerable<DeviceBag> deviceEnumeration = deviceIds != null ? Privitix.Functional.Linq.Extensions.Where(list, (DeviceBag device) => Privitix.Functional.Linq.Extensions.Any(deviceIds, (int id) => id == device.ID)) : list;
                foreach (DeviceBag device in deviceEnumeration)
                {
                    DeviceDefinitionReader ddReader = new DeviceDefinitionReader();
                    DeviceDefinition deviceDefinition = ddReader.GetByID(device.DeviceDefinitionID);
                    if (deviceDefinition.SupportsPairingService)
                    {
                        _sendConfigurationCmd(device.MSISDN.ToString());
                    }
                }
            }
        }

        public bool CheckFirewallClearance(int iApplicationID)
        {
            GetSession(iApplicationID);

            int welmeRelListenerId = new WelmeRelTcpListenerReader().GetGpsGatTcpListenerId();
            WelmeRel.Online.Net.ListenerConnectionTestBag testResult = new WelmeRel.Online.Net.ListenerConnectionTestManager().GetByListenerID(welmeRelListenerId);
            // True only when a stored connection test exists for the listener and it succeeded.
            return (testResult != null) && testResult.TestSuccess;
        }

        #endregion PIN

        /// <summary>
        /// Users may always change themselves. Changing another user throws when that user belongs
        /// to the site administration application.
        /// </summary>
        public static void AssertPrivilegeSiteAdminCase(Session session, int iUserID)
        {

            if (session.UserID != iUserID)
            {
                WelmeRel.SiteAdminApplication.SiteAdminApplication app = new WelmeRel.SiteAdminApplication.SiteAdminApplication();
                app.Load();
                if (app.IsInApplication(iUserID))
                    throw new Privitix.Directory.Security.AuthorizationException("SiteAdmin user can only be changed by himself/herself",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
        }

        /// <summary>
        /// Applies only when the target is another user who belongs to more than one application.
        /// The target's roles are checked for _EditUsers in each, and finding it in a second
        /// application throws. With three applications and _EditUsers in two, the error is raised
        /// at the second.
        /// </summary>
        public static void AssertSharedUserCase(Session session, int iUserID)
        {
            if (session.UserID != iUserID)
            {
                ApplicationReader appReader = new ApplicationReader();
                List<ApplicationBag> apps = new List<ApplicationBag>(appReader.GetApplicationsByUser(iUserID));
                if (apps.Count > 1)
                {
                    int iCount = 0;
                    foreach (ApplicationBag app in apps)
                    {
                        PrivilegeManager privilegeManager = new PrivilegeManager();
                        RoleTag[] roles = new List<RoleTag>(privilegeManager.GetRoles(app.ID, iUserID)).ToArray();

                        if (PrivilegeManager.AccessController.CheckAccess(roles, iUserID, "_EditUsers"))
                        {
                            if (++iCount > 1)
                                throw new Privitix.Directory.Security.AuthorizationException("Shared user can only be changed by himself/herself",
                                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                        }
                    }
                }
            }
        }

        private GenericCmd _cmdToServer(FRCMD cmd)
        {
            GenericCmd response;
            // Runs the command through WelmeRelClientDirect and hands back its response.
            WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute(cmd, out response);
            return response;
        }

        /// <summary>
        /// Validates the accumulator add and remove commands, then sends one batch edit command.
        /// The count comes from the response's first parameter; other command keys pass through
        /// unvalidated here.
        /// </summary>
        public Int64 BatchEditUsers(int iApplicationID, int[] arrUserTypesID, BatchCommandBag[] arrBatchCommandBag)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_BatchEditUsers");

            List<int> lstAccTypes = new List<int>();

            foreach(BatchCommandBag bcb in arrBatchCommandBag)
            {
                if(bcb.Key=="Accumulator" && (bcb.Action=="add" || bcb.Action=="remove"))
                {
                    // Validate no same request given several times
                    int newAccId = int.Parse(bcb.Value.ToString());
                    // Value is parsed via ToString, so a non-numeric value throws. The same type
                    // in two entries is refused, for example add 5 and remove 5.
                    if(lstAccTypes.Contains(newAccId))
                    {
                        throw new Exception("Cannot specify same acc.type multple times.");
                    }
                    lstAccTypes.Add(newAccId);

                    // Validate that the acc type can be edited and that we has proper rights
                    AccumulatorType accType = new AccumulatorType();
                    try
                    {
                        accType.LoadByID(newAccId);
                    }
                    catch(Privitix.DAO.NotFoundException e)
                    {
                        throw new Exception(e.Message);
                    }

                    // Either a global acctype or for the current app
                    if(accType.ApplicationID != 0 && accType.ApplicationID != iApplicationID)
                    {
                        // editing accumulator from other application not allowed
                        string strLog = string.Format("Batch editing accumulator of type {0} ({1}) from app {2} in app {3} not allowed", accType.ID, accType.Name, accType.ApplicationID, iApplicationID);
                        // ApplicationID 0 marks a global type; any other application ID must match
                        // this application.
                        throw new Exception(strLog);
                    }

                    // Check user rights
                    foreach(int userId in arrUserTypesID)
                    {
                        // Every user in the batch is checked once per accumulator command.
                        AccumulatorCmdAuth.AssertMayEditUser(userId);
                    }
                }
            }

            Int64 numberOfUsersAffected = 0;
            try
            {
                BatchEditUserCmdBuilder cmd = new BatchEditUserCmdBuilder(iApplicationID, arrUserTypesID, arrBatchCommandBag);
                GenericCmd response = _cmdToServer(cmd);
                numberOfUsersAffected = Convert.ToInt64(response.GetParameter(0));
            }
            catch(Exception e)
            {
                // Any failure in building or sending the command is logged and rethrown unchanged.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }
            return numberOfUsersAffected;
        }

        /// <summary>
        /// Parses the CSV and splits off rows whose username is unknown. Each custom field label is
        /// then updated over the remaining rows. Labels whose update returned false are reported
        /// together with the unknown rows.
        /// </summary>
        public BatchUpdateCustomFieldResult BatchUpdateUsersCustomFields(int iAppID, Stream stream)
        {
            Session session = GetSession(iAppID);
            session.AssertApplicationPrivileges("_BatchUpdateUsers");

            UserCustomFieldBatchUpdateManager ufu = new UserCustomFieldBatchUpdateManager(iAppID);
            CSVUserCustomFieldsUpdateParser parser = new CSVUserCustomFieldsUpdateParser(stream);
            List<CustomFieldUpdateBag> bags = parser.Parse();                     

            // Must run before the label updates: it sets ObjectID on known rows and removes
            // unknown ones from bags.
            List<CustomFieldUpdateBag> lstFaulty = m_matchUserIDs(bags);

            List<string> lstNotBatchedLabels = new List<string>();
            foreach (string label in parser.CustomFieldsLabels)
            {
                bool bOk = ufu.BatchUpdateLabel(label, bags);
                if (!bOk) lstNotBatchedLabels.Add(label);
            }

            return new BatchUpdateCustomFieldResult(lstFaulty, lstNotBatchedLabels);
        }

        /// <summary>
        /// Parses the CSV and leaves the update and its result to GateUserManager.
        /// </summary>
        public BatchUpdateResult BatchUpdateUsersProperties(int iAppID, Stream stream)
        {
            Session session = GetSession(iAppID);
            session.AssertApplicationPrivileges("_BatchUpdateUsers");

            CsvUserUpdateParser parser = new CsvUserUpdateParser(stream);
            List<UserUpdateBag> users = parser.Parse();
            GateUserManager gum = new GateUserManager();
            return gum.BatchUpdateUsersProperties(iAppID, users);
        }

        /// <summary>
        /// Parses the CSV and passes the rows, together with info, to GateUserManager.
        /// </summary>
        public BatchUpdateResult BatchUpdateUsersDevices(int iAppID, BatchDevicesUpdateInfoBag info, Stream stream)
        {
            Session session = GetSession(iAppID);
            session.AssertApplicationPrivileges("_BatchUpdateUsers");

            CsvUserDevicesUpdateParser parser = new CsvUserDevicesUpdateParser(stream);
            List<BatchDevicesUpdateBag> users = parser.Parse();
            GateUserManager gum = new GateUserManager();
            return gum.BatchUpdateUsersDevices(iAppID, info, users);
        }

        /// <summary>
        /// Resolves usernames, recording unknown ones in UnknownUsers and users outside the
        /// application in FailedUpdates. Only the remaining IDs are returned.
        /// </summary>
        private List<int> m_UsernameToIDs(int iAppID, IEnumerable<string> lstUsernames, string strTagname, BatchUpdateResult result)
        {
            UsersInAppStore appUsers = UsersInAppStore.GetSingleton();
            UserDataStore userDataStore = UserDataStore.GetInstance();
            List<int> lstUserIDs = new List<int>();
            foreach (string username in lstUsernames)
            {
                UserDataBag user = userDataStore.GetByUsername(username);
                if (user == null)
                {
                    result.UnknownUsers.Add(string.Format("{0} for tag {1}", username, strTagname));
                }
                else
                {
                    if (!appUsers.IsInApp(iAppID, (int)user.ID))
                    {
                        result.FailedUpdates.Add(string.Format("User {0} is not within this application", username));
                    }
                    else
                    {
                        lstUserIDs.Add((int)user.ID);
                    }
                }
            }
            return lstUserIDs;
        }

        //Adds the items in toAdd to current, but checks to avoid duplicates.
        private void m_addToDisconnectList(List<int> current, IEnumerable<Int32> toAdd)
        {
            // A linear Contains check keeps the list free of duplicates.
            foreach (Int32 i in toAdd)
                if (!current.Contains(i))
                    current.Add(i);
        }

        /// <summary>
        /// Each parsed row names a tag and the users to add and remove. An unknown tag is reported
        /// and skipped. IDs returned by successful updates are gathered without duplicates, and one
        /// disconnect command for all of them is sent at the end.
        /// </summary>
        public BatchUpdateResult BatchUpdateUsersTags(int iAppID, Stream stream)
        {
            Session session = GetSession(iAppID);
            session.AssertApplicationPrivileges("_BatchUpdateUsers");

            BatchUpdateResult result = new BatchUpdateResult();
            CsvUserTagsUpdateParser parser = new CsvUserTagsUpdateParser(stream);
            BatchUserTagUpdate batchUpdateManager = new BatchUserTagUpdate(iAppID);
            List<int> lstUserIDsTobeDisconnected = new List<int>();
            foreach (BatchUpdateUserTagBag bag in parser.Parse())
            {
                List<int> userIDsToAdd = m_UsernameToIDs(iAppID, bag.UsersToAdd, bag.TagName, result);
                List<int> userIDsToRemove = m_UsernameToIDs(iAppID, bag.UsersToRemove, bag.TagName, result);
                try
                {
                    List<int> ids = batchUpdateManager.UpdateUserTag(bag.TagName, userIDsToAdd, userIDsToRemove);
                    m_addToDisconnectList(lstUserIDsTobeDisconnected, ids);
                }
                catch (NotFoundException)
                {
                    result.FailedUpdates.Add("Unknown User Tag " + bag.TagName);
                }
            }
            // When no update returned IDs, no disconnect command is sent.
            if (lstUserIDsTobeDisconnected.Count > 0)
            {
                DisconnectDeviceCmdBuilder cmd = new DisconnectDeviceCmdBuilder(lstUserIDsTobeDisconnected.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs);
                WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute(cmd);
            }
            return result;

        }

        /// <summary>
        /// Sets ObjectID on each row whose username is known and moves the rest into the returned
        /// list, removing them from the input in place.
        /// </summary>
        private List<CustomFieldUpdateBag> m_matchUserIDs(List<CustomFieldUpdateBag> lstParsedObjects)
        {
            Dictionary<string, long> users = Privitix.Functional.Linq.Extensions.ToDictionary<UserDataBag, string, long>(UserDataStore.GetInstance().GetByUsernames(lstParsedObjects.ConvertAll<string>(delegate(CustomFieldUpdateBag p) { return p.Objectname; })), key => key.Username, key => key.ID);

            List<CustomFieldUpdateBag> lstFaulty = new List<CustomFieldUpdateBag>();

            // The index advances only when a row is kept, because RemoveAt shifts the next row
            // into place. For [a, x, b] with x unknown, i goes 0→1, stays 1 when x is removed, and
            // reaches 2 after b.
            for (int i = 0; i < lstParsedObjects.Count; )
            {
                CustomFieldUpdateBag p = lstParsedObjects[i];

                if (users.ContainsKey(p.Objectname))
                {
                    p.ObjectID = (int)users[p.Objectname];
                    ++i;
                }
                else
                {
                    lstFaulty.Add(p);
                    lstParsedObjects.RemoveAt(i);
                }
            }

            return lstFaulty;
        }

        /// <summary>
        /// Checks if there is any matching accesss mask in UseTemplate that has to be validated for inherited template
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iOriginalApplicationID"></param>
        /// <param name="iUserTemplateID"></param>
        /// <param name="user"></param>
        private void m_ValidateUserTemplate(int iApplicationID, int iOriginalApplicationID, int iUserTemplateID, ViewBags.UserBag user)
        {

            // Handles a user shown outside the original application: IsOriginalApplication is set
            // false and the original template is recorded under "userTemplate". When a template in
            // this application shares its template GUID, that one is recorded under
            // "loaderUserTemplate".
            if (iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.IsOriginalApplication = false;
                user.EditableInfo.Add("userTemplate", new ViewBags.EditableInfo() { ID = iUserTemplateID, ApplicationID = app.ID, ApplicationName = app.Name });

                UserTemplate ut = new UserTemplate();
                ut.LoadByID(iUserTemplateID);
                TemplateManager tm = new TemplateManager();
                TemplateBag tbUT = tm.GetTemplateByObject(iUserTemplateID, typeof(UserTemplate).FullName);
                if (tbUT != null)
                {
                    TemplateBag tbMyUT = null;
                     UserTemplateReader utr = new UserTemplateReader();
                    List<UserTemplateBag> lUts = new List<UserTemplateBag>(utr.GetUserTemplates(iApplicationID));
                    foreach (UserTemplateBag utb in lUts)
                    {
                        tbMyUT = tm.GetTemplateByObject(utb.ID, typeof(UserTemplate).FullName);
                        if (tbMyUT != null && tbMyUT.TemplateGuid.Equals(tbUT.TemplateGuid))
                        {
                            break;
                        }
                        // Reset on every miss, so after the loop tbMyUT is non-null only on a GUID
                        // match.
                        tbMyUT = null;
                    }

                    if (tbMyUT != null)
                    {
                        Application appUser = new Application();
                        appUser.LoadByID(iApplicationID);

                        user.EditableInfo.Add("loaderUserTemplate", new ViewBags.EditableInfo() { ID = tbMyUT.ObjectID, ApplicationID = appUser.ID, ApplicationName = appUser.Name });
                    }
                }
            }
            else user.IsOriginalApplication = true;
        }

        private void m_ValidateDeviceMapper(int iApplicationID, int iOriginalApplicationID, int iDeviceMapperID, int iIdx, ViewBags.UserBag user)
        {
            // Records the mapper's original application under "deviceMapper" plus the slot index,
            // such as "deviceMapper2". This happens only for a positive mapper ID on a user from
            // another application.
            if (iDeviceMapperID > 0 && iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.EditableInfo.Add("deviceMapper" + iIdx, new ViewBags.EditableInfo() { ID = iDeviceMapperID, ApplicationID = app.ID, ApplicationName = app.Name });
            }
        }

        private void m_ValidateAccumulators(int iApplicationID, int iOriginalApplicationID, ViewBags.UserBag user)
        {
            // Adds an "accumulators" entry with ID 0 naming the original application.
            if (iApplicationID != iOriginalApplicationID)
            {
                Application app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.EditableInfo.Add("accumulators", new ViewBags.EditableInfo() { ID = 0, ApplicationID = app.ID, ApplicationName = app.Name });
            }
        }
    }
}
