/*
 * Runs self-service sign-up: from a username, e-mail address, device model, IMEI and phone number
 * it creates a user, a Vehicle Tracker application administered by that user, and a tracked device
 * owned by that user. CommitSignUp works in stages, and each stage runs only if the earlier ones
 * left the error list empty: input validation, creation of the business objects in one
 * transaction, sending the GPRS settings command to the device, then e-mailing the login details.
 * If the command or the e-mail fails, m_DoRollback removes what was created. Device models offered
 * for sign-up are filtered by per-model flags kept in the lazily loaded Settings.
 */
using static Privitix.Nmea.Parser;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

using NLog;

using Privitix.Web.Application;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Client;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.VehicleTracker;

namespace WelmeRel.SignUp.Application
{
    /// <summary>
    /// Directory application that also serves as a web application whose main path is "SignUp".
    /// </summary>
    public class SignUpApplication : Privitix.Directory.Application, IWebApplication
    {
        /// <summary>
        /// One logger shared by all instances; passwords passed to it are masked as "***".
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the base creation and makes the admin group public in one transaction, so a failure
        /// in either step rolls both back before the exception is rethrown.
        /// </summary>
        protected override void CreateNewApplication()
        {
            Transaction trans = Transaction.BeginTransaction();

            try
            {
                //inherrited
                base.CreateNewApplication();

                //Set admins public
                AdminGroup.IsPublic = true;
                AdminGroup.Update();

                trans.Commit();

                m_nlog.Info("SignUpApplication created OK");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Exception creating SignUpApplication. Message", ex);
                trans.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Cache behind Settings; it stays null until the first read of the property.
        /// </summary>
        private ApplicationSettings m_ApplicatinSettings = null;
        /// <summary>
        /// Loads this application's settings under the server namespace and its ID on first access,
        /// and returns the same instance after that. Every settings read and write in this class
        /// goes through here.
        /// </summary>
        public ApplicationSettings Settings
        {
            get
            {
                try
                {
                    if (m_ApplicatinSettings == null)
                    {
                        m_ApplicatinSettings = new ApplicationSettings();
                        m_ApplicatinSettings.LoadByNamespaceAndAppID(Privitix.Directory.Settings.WelmeRelServerNamespace, ID);
                    }
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    m_nlog.Error("Error loading settings");
                    throw e;
                }

                return m_ApplicatinSettings;
            }
        }

        /// <summary>
        /// Provides access to a list with supported devices (it does not include devices that are not supported as this application)
        /// </summary>
        public IEnumerable<DeviceDefinition> SupportedDevices
        {
            // Lazy iterator: device definitions are read again each time the sequence is
            // enumerated. A model is yielded only if it supports the _GprsSettings command and is
            // not flagged as disabled. The command is required because CommitSignUp configures new
            // devices with GprsSettings.
            get
            {
                DeviceDefinitionReader dr = new DeviceDefinitionReader();

                //Get all devicedefinitions
                foreach (DeviceDefinition deviceDef in dr.LoadAllForProtocols())
                {
                    //Check for the _GprsSettings command
                    bool bSupportedCommandConfig = false;
                    // Plain linear search by exact, case-sensitive command name; the loop stops at
                    // the first match.
                    foreach (DeviceDefinitionCommandProperty ddcp in deviceDef.SupportedCommands)
                    {
                        if (ddcp.CommandName == "_GprsSettings")
                        {
                            bSupportedCommandConfig = true;
                            break;
                        }
                    }

                    //Check if this devicedef is disbaled in sign up settings
                    if (bSupportedCommandConfig && !CheckDeviceDisabledSettings(deviceDef.ID))
                        yield return deviceDef;
                }
            }
        }

        /// <summary>
        /// Used to set if a DevcieDefinition should be supported or not 
        /// </summary>
        /// <param name="kvDeviceDefinitionDisable"> This is the device definition ID as key value and disable or enable as KeyValue. Set true to disable, false to enable</param>
        public void ToggleDisableDevices(List<KeyValuePair<int, bool>> kvDeviceDefinitionDisable)
        {
            // All flags are written and saved under one transaction. An empty list still calls
            // Update and commits.
            Transaction trans = Transaction.BeginTransaction();
            try
            {
                foreach (KeyValuePair<int, bool> kvDeviceDefinition in kvDeviceDefinitionDisable)
                {
                    // Each model gets its own key: the disable prefix followed by the definition
                    // ID, for example prefix + "17". The stored value is the bool from the pair.
                    Settings.SetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_DISABLE_DEVICDEF_.Key + kvDeviceDefinition.Key.ToString(), kvDeviceDefinition.Value);
                }

                // Call update to write to server.
                Settings.Update();

                trans.Commit();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                trans.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Use to check the settings if a DeviceDefinition should be supported or not
        /// </summary>
        /// <param name="iDeviceDefinitionID"></param>
        /// <returns>True if DeviceDefinition is disabled in settings or False if it is not</returns>
        public bool CheckDeviceDisabledSettings(int iDeviceDefinitionID)
        {
            // A model with no stored flag counts as enabled. A stored value that is not a bool
            // makes the cast throw.
            bool bDisabled = false;
            object oDisabled = Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_DISABLE_DEVICDEF_.Key + iDeviceDefinitionID.ToString());
            if (oDisabled != null)
                bDisabled = (bool)oDisabled;

            return bDisabled;
        }

        /// <summary>
        /// Returns every problem found as a list instead of throwing, and an empty list means the
        /// sign-up fully succeeded. It opens and commits its own transactions and may later need a
        /// separate one for rollback, so it refuses to run inside an existing thread transaction.
        /// If m_DoRollback itself fails, that exception does escape.
        /// </summary>
        public List<SignUpException> CommitSignUp(string strUsername, string strEmail, int iDeviceDefinitionID, string strIMEI, string strMSISDN,string strAPN, string strGPRSUname, string strGPRSPwd, string strServerUrl, int iMobileNetworkId)
        {
            // Currently there is no need to start up a transaction

            if (Transaction.GetThreadTransaction() != null)
            {
                throw new System.InvalidOperationException("Cannot be called when transaction started in thread");
            }

            // -1 in the mobile network argument is stored as network 0.
            if (iMobileNetworkId == -1)
            {
                iMobileNetworkId = 0;
            }

            m_nlog.Info("Enter strUsername = {0}, strEmail = {1}, iDeviceDefinitionID = {2}, strIMEI = {3}, strMSISDN = {4} strAPN = {5}, strGPRSUname = {6}, strGPRSPwd = {7} strServerUrl = {8} iMobileNetworkId = {9}", strUsername, strEmail, iDeviceDefinitionID, strIMEI, strMSISDN, strAPN, strGPRSUname, "***", strServerUrl, iMobileNetworkId);
            
            // Validation errors accumulate, so a caller can receive several format errors at once.
            // Later stages check that this list is empty before they run.
            List<SignUpException> errorList = new List<SignUpException>();

            #region Simple validation
            // Invalid email?
            if (!User.IsValidEmail(strEmail))
            {
                m_nlog.Warn("Invalid E-Mail = {0}", strEmail);
                errorList.Add(new SignUpException(SignUpErrorCode.INVALID_EMAIL_FORMAT, "Email is not valid"));
            }

            // Invalid username?
            if (!User.IsValidUsername(strUsername))
            {
                m_nlog.Warn("Invalid username = {0}", strUsername);
                errorList.Add(new SignUpException(SignUpErrorCode.INVALID_USERNAME_FORMAT, "Username is not valid", new Privitix.Directory.InvalidUsernameException("Username is not valid")));
            }

            // Invalid imei?
            IMEI imeiTemp = default(IMEI);
            // Parse failures are caught and recorded here, so a malformed IMEI never stops the
            // remaining checks. The parsed value is used later for the device.
            try
            {
                imeiTemp = IMEI.Parse(strIMEI);
            }
            catch (Exception ex)
            {
                m_nlog.Warn("Invalid IMEI = {0}", strIMEI);
                errorList.Add(new SignUpException(SignUpErrorCode.INVALID_IMEI_FORMAT, "IMEI is not valid",ex));
            }

            // Invalid MSISDN?
            MSISDN msisdnTemp = default(MSISDN);
            // Same pattern as the IMEI check. The parsed MSISDN is assigned to the device later,
            // while the raw string is still used for the device name and the command.
            try
            {
                msisdnTemp = MSISDN.Parse(strMSISDN);
            }
            catch (Exception ex)
            {
                m_nlog.Warn("Invalid MSISDN = {0}", strMSISDN);
                errorList.Add(new SignUpException(SignUpErrorCode.INVALID_MSISDN_FORMAT, "Not a valid phone number", ex));
            }
            #endregion

            GateUser oFranserUser = null;
            Privitix.Directory.Application appNew = null;
            WelmeRel.Online.Directory.Device oPrivitixDevice = null;
            // A 32-character hex GUID becomes the initial password. It is stored on the user and
            // sent in the e-mail, so both must see this same value.
            string strTempPassword = Guid.NewGuid().ToString("N"); // Generate a random password

            if (errorList.Count == 0)
            {
                // User, application and device are created in this one transaction, so a failure
                // at any point leaves none of them behind.
                Transaction trans = Transaction.BeginTransaction();
                try
                {
                    // Search for the device type
                    DeviceDefinition deviceDef = new DeviceDefinitionReader().GetByID(iDeviceDefinitionID);
                    // Matches the definition's protocol ID against all known protocols. A null
                    // deviceDef, for an unknown ID, throws here and is reported as UNKNOWN_ERROR.
                    ProtocolBag pbPrivitixProtocol = new List<ProtocolBag>(new ProtocolReader().GetAll()).Find( pb => pb.ID == deviceDef.Namespace.ProtocolID);

                    // When no protocol matches, nothing is created, but the error is added and the
                    // empty transaction still commits.
                    if (!pbPrivitixProtocol.IsEmpty)
                    {
                        #region PrivitixUser
                        oFranserUser = new GateUser();
                        oFranserUser.Username = strUsername;
                        oFranserUser.Name = strUsername;
                        oFranserUser.Password = strTempPassword;
                        oFranserUser.Email = strEmail;
                        oFranserUser.IsActivated = true;
                        oFranserUser.Update();
                        #endregion

                        #region PrivitixApplication
                        // A missing max-users setting falls back to the default on the key
                        // definition. A stored value that is not an int makes the cast throw,
                        // which surfaces as UNKNOWN_ERROR.
                        object objMaxUsersSettings = Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAX_USERS.Key);
                        int iSettingsMaxUsers = objMaxUsersSettings == null ? SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAX_USERS.Value : (int)objMaxUsersSettings;

                        object objExpireSettings = Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_EXPIRE.Key);
                        int iSettingsExpire = objExpireSettings == null ? SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_EXPIRE.Value : (int) objExpireSettings;
                    
                        //hard code: do not use CreateNewApplication to create specific application
                        appNew = new VehicleTrackerApplication(); //default vehicle tracker for welmerel signup
                        appNew.Name = "Vehicle Tracker";
                        appNew.MaxUsers = iSettingsMaxUsers;
                        // Expiry counts whole days from the current UTC time; a stored 30 gives an
                        // application that expires 30 days from now.
                        appNew.Expire = DateTime.UtcNow.AddDays(iSettingsExpire);
                        // The first Update assigns the ID. The name is set again afterwards so it
                        // can include that ID, for example "Vehicle Tracker 42".
                        appNew.Update();

                        appNew.AddAdministrator(oFranserUser);

                        appNew.Name = "Vehicle Tracker " + appNew.ID.ToString();
                        appNew.Update();
                        #endregion

                        #region OnlineDevice
                        oPrivitixDevice = new Device();
                        // The name is the model name plus the last three characters of the raw
                        // phone number: model "X" with "4712345678" gives "X_678". A phone string
                        // shorter than three characters makes Substring throw, which is reported
                        // as UNKNOWN_ERROR.
                        oPrivitixDevice.DeviceName = deviceDef.Name + "_" + strMSISDN.Substring(strMSISDN.Length - 3, 3);
                        oPrivitixDevice.APN = strAPN;
                        oPrivitixDevice.GPRSUsername = strGPRSUname;
                        oPrivitixDevice.GPRSPassword = strGPRSPwd;
                        oPrivitixDevice.DeviceOwner = oFranserUser;
                        oPrivitixDevice.IMEI = imeiTemp.ToString();
                        oPrivitixDevice.MSISDN = msisdnTemp;
                        oPrivitixDevice.ProtocolID = pbPrivitixProtocol.ID;
                        oPrivitixDevice.DeviceDefinitionID = deviceDef.ID;
                        
                        //create and set DeviceMessageMapper
                        if (deviceDef.DeviceMessageMapperTemplate != null)
                        {
                            // The mapper is created from the model's template under the new
                            // application's admin group, and only its ID is kept on the device.
                            MessageFieldDictionary deviceMessageMapper = deviceDef.DeviceMessageMapperTemplate.Create(appNew.AdminGroup);
                            oPrivitixDevice.DeviceMessageMapperID = deviceMessageMapper.ID;
                        }

                        //Set the correct mobile network for the device to be able to correctly count bits per month on devices
                        oPrivitixDevice.MobileNetworkID = iMobileNetworkId;
                        oPrivitixDevice.Update();
                        #endregion
                    }
                    else
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.PROTOCOL_COLULD_NOT_BE_FOUND, "Could not find protocol for device"));
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback happens before classification. The match is on the exact
                    // exception type, so subclasses of the known exceptions fall through to
                    // UNKNOWN_ERROR.
                    trans.Rollback(ex);
                    m_nlog.ErrorException("Error create sign up business objects.", ex);
                    if (ex.GetType().Equals(typeof(Privitix.Directory.DAO.UserAlreadyExistsException)))
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.USER_EXIST, "User already exist", ex));
                    }
                    else if (ex.GetType().Equals(typeof(WelmeRel.Online.DeviceAlreadyExistsException)))
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.DEVICE_EXIST, "Device already exist", ex));
                    }
                    else if (ex.GetType().Equals(typeof(WelmeRel.Online.DevicePhoneNumberAlreadyExistsException)))
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.PHONENUMBER_EXIST, "Phone number already exist", ex));
                    }
                    else if (ex.GetType().Equals(typeof(WelmeRel.Online.DeviceEmailAlreadyExistsException)))
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.EMAIL_EXIST, "Email address already exist", ex));
                    }
                    else
                    {
                        errorList.Add(new SignUpException(SignUpErrorCode.UNKNOWN_ERROR, "Unexpected error", ex));
                    }
                }
            }

            if (errorList.Count == 0)
            {
                // Send config to device.                
                try
                {
                    // Routes the command to the new device by its ID over SMS.
                    ROUTE route = new ROUTE("device",oPrivitixDevice.ID.ToString(), "sms");

                    //Setup a url that the device will sent to if something is wrong
                    String strHostname = SettingsManager.GetSiteSettings().GetValue("ServerHostname") as String;
                    // A missing hostname is only logged, and the command is still built and sent
                    // with a null hostname.
                    if (strHostname == null)
                        m_nlog.Warn("Hostname from settings could not be found");

                    GprsSettings CmdGprsSettings = new GprsSettings(route, strIMEI, strMSISDN, strAPN, strGPRSUname, strGPRSPwd, strHostname, 0, null);
                    
                    m_nlog.Info("Sending GprsSettings To Device = {0} strIMEI = {1}, strPhonsNumber = {2}, strGPRSAPN = {3}, strGPRSUsername = {4}, strGPRSPassword = {5}, strHostaname = {6}", oPrivitixDevice, strIMEI, strMSISDN, strAPN, strGPRSUname, "***", strHostname);
                    // Any exception from building or sending the command is reported as
                    // DEVICE_CONFIG_UNSUCCESSFUL and removes the objects created above.
                    m_SendCommand(CmdGprsSettings);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error("Error sending config command. Message = {0}", ex.Message);
                    errorList.Add(new SignUpException(SignUpErrorCode.DEVICE_CONFIG_UNSUCCESSFUL, "Device configuration was unsuccessful", ex));

                    m_DoRollback(appNew, oFranserUser);
                }
            }

            if (errorList.Count == 0)
            {
                #region Send E-Mail
                // Try to send email                
                try
                {
                    // SMTP settings are looked up by this sign-up application's ID, not by the new
                    // application's ID.
                    Privitix.Mail.SMTPSettings smtpSettings = Privitix.Mail.MailSettingsFactory.GetSMTPSettings(this.ID);
                    string strSubject = Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT.Key) as string;

                    //Set default value if no value was given throug the settings
                    if (strSubject == null)
                    {
                        strSubject = SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT.Value;
                    }

                    string strAppUrl = string.Empty;

                    // appNew is always a VehicleTrackerApplication at this point, so the path is
                    // set in every case that reaches here. With server URL "S", the link becomes
                    // "S/VehicleTracker/Index.aspx".
                    if (appNew.GetType().Equals(typeof(VehicleTrackerApplication)))
                    {
                        strAppUrl = "/VehicleTracker/Index.aspx";
                    }
                    
                    string strBody = m_CreateHtmlEmail(oFranserUser.Username, strTempPassword, appNew.ID, strServerUrl + strAppUrl);
                    Privitix.Mail.MailSender.SendMail(strEmail, strSubject, strBody, true, smtpSettings);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error("Error sending config command. Message = {0}", ex.Message);

                    errorList.Add(new SignUpException(SignUpErrorCode.EMAIL_COULD_NOT_BE_SENT, "Email could not be sent", ex));

                    // An e-mail failure undoes the sign-up even though the configuration command
                    // has already been sent to the device.
                    m_DoRollback(appNew, oFranserUser);
                }
                #endregion
            }


            return errorList;
        }

        /// <summary>
        /// Removes the user's devices and then the application, all in one new transaction. Devices
        /// are found through the owner ID, so every device owned by the user is removed, not only
        /// the one created in this call. On failure it logs, rolls back and rethrows.
        /// </summary>
        private void m_DoRollback(Privitix.Directory.Application application, GateUser user)
        {
            m_nlog.Warn("Enter DoRollback. Application = {0}", application);
            Transaction trans = Transaction.BeginTransaction();
            try
            {
                // The user's devices (the signed-up one and the e-mail one) go first; removing the application's
                // groups removes the user, whose only group is its admin group.
                foreach (DeviceBag bag in new List<DeviceBag>(new DeviceReader().GetByOwnerID(user.ID)))
                {
                    // Each device is loaded in full before Remove and Update, which persist the
                    // deletion.
                    Device device = new Device();
                    device.LoadByID(bag.ID);
                    device.Remove();
                    device.Update();
                }

                // The application goes last, after its owner's devices are gone.
                application.Remove();
                application.Update();

                trans.Commit();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("DoRollback failed.", ex);
                trans.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Builds the HTML body of the welcome mail. The username, password and URL are
        /// HTML-encoded; the integer app ID is not. With URL "S/VehicleTracker/Index.aspx" and ID
        /// 42, the link target and its text are both that URL followed by "?appId=42".
        /// </summary>
        private string m_CreateHtmlEmail(string strUsername, string strPassword,int iAppID,string strServerUrl)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<strong>Thank you for signing up to WelmeRel VehicleTracker trail account</strong>");
            sb.AppendLine("<br /><br />");
            sb.AppendLine("Login using the information below:");
            sb.AppendLine("<br />");
            sb.AppendFormat("Username: {0}<br />", WebUtility.HtmlEncode(strUsername));
            sb.AppendFormat("Password: {0}<br />", WebUtility.HtmlEncode(strPassword));
            sb.AppendLine("<br /><br />");
            sb.AppendFormat("URL: <a href=\"{0}?appId={1}\">{0}?appId={1}</a>", WebUtility.HtmlEncode(strServerUrl), iAppID);
            sb.AppendLine("<br /><br />");
            return sb.ToString();
        }

        #region Send Command
        /// <summary>
        /// Opens a command client on the configured service address and NMEA TCP port, logs in as
        /// the system user, sends one command and disconnects. The reply is only logged and never
        /// inspected, so a failure counts only when an exception is thrown.
        /// </summary>
        private void m_SendCommand(FRCMD cmd)
        {            
            AutoResetEvent evConnected = new AutoResetEvent(false);

            WelmeRelClientCmd client = new WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            GenericCmd retCmd = client.CmdToServer(cmd);
            m_nlog.Info("retCmd = {0}", retCmd);
            client.Disconnect();
        }
        #endregion

        #region IWebApplication Members

        /// <summary>
        /// Returns "SignUp" for the main web application type and null for any other type.
        /// </summary>
        public string GetApplicationPath(WebApplicationType type)
        {
            string strRelativeWebSitePath = null;

            if (type == WebApplicationType.Main)
            {
                strRelativeWebSitePath = "SignUp";
            }

            if (type == WebApplicationType.Main)
            {
                strRelativeWebSitePath = "SignUp";
            }

            return strRelativeWebSitePath;
        }

        #endregion
    }
}
