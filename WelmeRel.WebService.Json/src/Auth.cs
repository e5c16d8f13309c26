/*
 * Exposes JSON-RPC login and registration calls. Login first checks license state, then
 * authenticates the credentials together with the caller's host address, and on success stores an
 * encrypted session ID in a response cookie; authentication and other failures are logged and
 * reported as false. Registration validates every field and collects the messages, loads the
 * target application by ID and checks its stored type name, then builds an activated user and
 * registers it with that application. Any error in registration is logged and rethrown, so that
 * call either returns true or throws.
 */
using Privitix.Json.Rpc;
using System;
using Privitix.Directory;
using Privitix.Web.Services.Security;
using Jayrock.JsonRpc;

namespace WelmeRel.WebService.Json {
    public class Auth : JsonServiceBase {
        /// <summary>
        /// One static logger is shared by every instance and call of this service.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        [JsonRpcMethod("login", Idempotent = true)]
        public bool Login(string strUsername, string strPassword) {
            logger.Trace("Enter Username = {0}", strUsername);

            Privitix.License.LicenseManager l = new Privitix.License.LicenseManager();
            // This check sits outside the try block, so a license exception reaches the caller
            // instead of being turned into a false result.
            if( l.TrailExpieredAndNoLicense ) {
                throw new Privitix.License.LicenseException("\nLicence has expired. \nPurchase: http://vendor.example/purchase");
            }

            bool success = false;
            try {
                logger.Info("Login attempt Username = {0} Host = {1}", strUsername, Context.Request.UserHostAddress);
                AuthenticationManager am = new AuthenticationManager();
                // The client host address goes to authentication as well as to the log; an
                // AuthenticationException thrown here is caught below as a warning and the result
                // stays false.
                Session session = am.Authenticate(strUsername, strPassword, Context.Request.UserHostAddress);
                logger.Info("Login OK Username = {0}", strUsername);
                // The cookie holds the output of EncryptID applied to the session ID, not the raw
                // ID.
                this.Context.Response.Cookies["PrivitixSessionID"].Value = Privitix.DAO.DAOBase.EncryptID(session.ID);
                logger.Debug(@"Session Cookie set: User = {0}, UserHostUrl = {1}", strUsername, Context.Request.UserHostAddress);

                // Set only after the cookie is written, so a failure while setting the cookie
                // still yields false.
                success = true;
            }
            catch (AuthenticationException ex) {
                // Rejected credentials are logged as warnings, while unexpected failures below are
                // logged as errors.
                logger.WarnException(ex.GetType().ToString(), ex);
            }
            catch (Exception ex) {
                logger.ErrorException("Error JSON Service Login", ex);
            }
            return success;
        }

        public void Logout() {
        }

        [ServiceSecurity(ValidatorType = typeof(WelmeRelComValidator))]
        [JsonRpcMethod("register", Idempotent = true)]
        public bool register(int iBTAppId, string strUsername, string strEmail, string strName, string strSurname, string strPassword) {
            logger.Info("Enter iBTAppId = {0}, strUsername = {1} strEmail = {2}, strName = {3}, strSurname = {4}"
                       , iBTAppId, strUsername, strEmail, strName, strSurname);
            bool success = false;
            try {
                bool isValidEmail = User.IsValidEmail(strEmail);
                bool isValidPassword = User.IsValidPassword(strPassword);
                bool isValidUsername = User.IsValidUsername(strUsername);
                // A null name or surname is accepted; only length is limited, so a 31-character
                // name fails and a 30-character one passes.
                bool isValidName = (strName == null) ? true : strName.Length <= 30;
                bool isValidSurname = (strSurname == null) ? true : strSurname.Length <= 30;

                // Messages are joined with no separator, so a bad email plus a bad password gives
                // "Email = x is not valid.Password is not valid.".
                string msg = isValidEmail ? string.Empty : string.Format("Email = {0} is not valid.",strEmail);
                    msg += isValidPassword ? string.Empty : "Password is not valid.";
                    msg += isValidUsername ? string.Empty : string.Format("Username: {0} is not valid", strUsername);
                    msg += isValidName ? string.Empty : string.Format("Name is to long max 30 char");
                    msg += isValidSurname ? string.Empty : string.Format("Surname is to long max 30 char");

                // All five checks run before this test, so the exception message lists every
                // failing field at once.
                if (!(isValidUsername && isValidPassword && isValidEmail && isValidName && isValidSurname)) {
                    throw new WelmeRel.BuddyTracker.RegistrationException(msg);
                }

                logger.Debug("Try loading application AppId = {0}", iBTAppId);

                WelmeRel.BuddyTracker.BuddyTrackerApplication bta = new WelmeRel.BuddyTracker.BuddyTrackerApplication();
                bta.LoadByID(iBTAppId);

                logger.Debug("Application loaded");
                // The loaded record's BOType must equal this class's full type name; an ID that
                // belongs to another kind of object ends in InvalidOperationException.
                if (!bta.BOType.Equals(typeof(WelmeRel.BuddyTracker.BuddyTrackerApplication).FullName)) {
                    throw new InvalidOperationException("Application must be of type " + typeof(WelmeRel.BuddyTracker.BuddyTrackerApplication).FullName);
                }

                WelmeRel.Online.GateUser gateUser = new WelmeRel.Online.GateUser();
                gateUser.Username = strUsername;
                gateUser.Email = strEmail;
                gateUser.Name = strName;
                gateUser.Surname = strSurname;
                gateUser.Password = strPassword;
                // Accounts made through this service start activated.
                gateUser.IsActivated = true;

                logger.Debug("Try register gateUser = {0}", gateUser);
                bta.Register(gateUser);
                logger.Info("Service Registration of GateUser = {0} OK", gateUser);

                success = true;
            }
            catch (Exception ex) {
                // Failures are logged here and then rethrown, so the false path below is never
                // returned.
                logger.ErrorException("Exception thrown during Service Registration", ex);
                throw ex;
            }

            logger.Info("User register OK = {0}", success);
            return success;
        }
    }
}
