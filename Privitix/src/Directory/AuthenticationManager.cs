using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Nmea.Command;
using Privitix.ObjectEvent;
using Privitix.Configuration;
using System.Collections.Generic;
using Privitix.Threading;
using System.Timers;
using System.Net;
using System.Security;
using System.IO;
using Privitix.Scripting;
using System.Threading;


namespace Privitix.Directory
{
    /// <summary>
    /// Authenticate the User with Session.
    /// </summary>
    public class AuthenticationManager : ICache
    {
        #region Private-Static-Variables

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Whether the session cache is disabled by the site settings
        /// </summary>
        private static bool? m_CacheDisabled = null;
        private static object m_cacheEnabledLock = new object();

        #endregion


        /// <summary>
        /// Creates an su-do context with the given user. Create a session that contains the user
        /// if there is any Session open (on this thread) the previous session will be restored
        /// when disposing the context
        /// </summary>
        /// <param name="user">User within the context</param>
        /// <returns>An context that can be used to switch user in a using statement</returns>
        public static SuDoContext SwitchUser(User user)
        {
            return new SuDoContext(user);
        }

        /// <summary>
        /// Creates an su-do context with the given user and application id. Create a session that contains the user
        /// and set application ID if there is any Session open (on this thread) the previous session will be restored
        /// when disposing the context
        /// </summary>
        /// <param name="user">User within the context</param>
        /// <param name="iApplicationID">ApplicationID of the Session</param>
        /// <returns>An context that can be used to switch user in a using statement</returns>
        public static SuDoContext SwitchUser(User user, int iApplicationID)
        {
            return new SuDoContext(user, iApplicationID);

        }

        /// <summary>
        /// Stop and remove the session.
        /// </summary>
        /// <param name="iSessionID">Session id</param>
        public static void RemoveSession(int iSessionID)
        {
            SessionCache.RemoveSession(iSessionID);
        }

        /// <summary>
        /// Clean up expired sessions.
        /// </summary>
        private static void Clean()
        {
            SessionCache.Clean();
        }

        /// <summary>
        /// Clears the session cache for the given user
        /// </summary>
        /// <param name="userId">The user id to clear session for</param>
        public static void Clear(int userId)
        {
            SessionCache.Clear(userId);
        }

        /// <summary>
        /// Clears the session cache.
        /// </summary>
        public static void Clear()
        {
            SessionCache.Clear();
        }

        /// <summary>
        /// Gets the current active Sessions
        /// </summary>
        /// <returns>A list of Sessions</returns>
        public static List<Session> GetSessions()
        {
            return SessionCache.GetSessions();
        }

        /// <summary>
        /// Closes the session with the given id
        /// </summary>
        /// <param name="lstSessionIDs">The sessions to close</param>
        public static void CloseSessions(IEnumerable<long> lstSessionIDs)
        {
            SessionCache.CloseSessions(lstSessionIDs);
        }


        /// <summary>
        /// Close the deivce sessions with the given user id
        /// </summary>
        /// <param name="iUserID">The user id to close sessions for</param>
        public static void CloseSession(int iUserID)
        {
            var lstSessionsToClose = SessionCache.GetSessions().FindAll(_session => _session.UserID == iUserID).ConvertAll(_session => (long)_session.ID);
            SessionCache.CloseSessions(lstSessionsToClose);
        }

        /// <summary>
        /// Authenticate the user and set session state.
        /// </summary>
        /// <param name="credentials">Temporary credentials</param>
        /// <param name="strIdentifier">Identifier</param>
        /// <returns>Session</returns>
        public virtual Session Authenticate(TemporaryCredentials credentials, string strIdentifier)
        {
            // Temporary credentials are rejected once their expiry time in UTC has passed; a
            // credential expiring exactly now is still accepted.
            if (credentials.Expire < DateTime.UtcNow)
            {
                throw new AuthenticationException("Credentials has expired", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_EXPIRED);
            }

            // The user's activation and application membership are checked inside CreateSession,
            // so expired credentials fail before the database is touched.
            Session sessionLocal = this.CreateSession(credentials.UserID, strIdentifier, credentials.ApplicationID);
            m_nlog.Info("Authentication OK, Temporary credentials = {0}", credentials.ID);
            return sessionLocal;
        }

        /// <summary>
        /// Authenticate the user and set session state.
        /// </summary>
        /// <param name="strCipherBase64">Cipher Base64</param>
        /// <param name="strIdentifier">Identifier</param>
        /// <returns>Session</returns>
        public virtual Session Authenticate(string strCipherBase64, string strIdentifier)
        {
            m_nlog.Info("Enter strIndentifier = {0}", strIdentifier);
            KeyValuePair<string, string> credentials = new KeyValuePair<string, string>();
            try
            {
                // Any decryption failure is reported as a wrong username or password, so a caller
                // cannot tell a malformed cipher from bad credentials.
                credentials = CryptoHelper.DecryptUsernamePassword(strCipherBase64);
            }
            catch (Exception)
            {
                m_nlog.Info("Ivalid ciphertext");
                throw new AuthenticationException("Wrong username or password", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD);
            }
            string username = credentials.Key;
            string password = credentials.Value;
            
            //Try to load the user
            User user = new User();
            try
            {
                // The decrypted value is matched against the stored hash, not the plain password.
                user.LoadByUsernameAndPasswordHash(username, password);
            }
            catch (UserNotFoundException)
            {
                m_nlog.Info("Authentication failed Username = {0}", username);
                
                throw new AuthenticationException("Wrong username or password", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD);
            }

            // The system account can never sign in interactively, even when it is activated.
            if (!user.IsActivated || user.Username == User.SYSTEM_USERNAME)
            {
                throw new AuthenticationException("The user account is disabled", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);
            }
    
            //Create session
            var session = new Session();
            session.User = user;
            session.SourceAddress = strIdentifier;
            session.Update();

            // The session is bound to the current thread before it is cached, so code running
            // after this call sees it as the current session.
            Session.StartSessionRoundTrip(session);
            m_AddSessionToCache(session);
            return session;
        }

        /// <summary>
        /// Authenticate the user and set session state.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strPassword">Password</param>
        /// <param name="iApplicationID">Application ID</param>
        /// <param name="strSourceAddress">Source Address</param>
        /// <returns>Session</returns>
        public virtual Session Authenticate(string strUsername, string strPassword, string strSourceAddress, int iApplicationID)
        {
            // The base overload already checks activation and starts the round trip, so an
            // application failure below leaves a started but uncached session.
            Session session = Authenticate(strUsername, strPassword, strSourceAddress, null, null);

            // Try load application - if user is not in application or application is expired throw an exception
            session.Application = m_TryLoadApplication(iApplicationID, session.User);
            if (session.Application != null && session.Application.IsExpired)
                throw new AuthenticationException("Application is expired", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_EXPIRED);
            
            
            // The session is cached only after the application check passes, so an expired or
            // foreign application never reaches the cache.
            m_AddSessionToCache(session);
            // Check if the user was authenticated to close other sessions
            m_CheckCloseSessions(session);

            return session;
        }

        /// <summary>
        /// Authenticate a user with id i.e. if we have cached the session.
        /// If a session id is submitted that is not in the cache it is used
        /// to lookup an user for this session. 
        /// </summary>
        /// <param name="iSessionID"></param>
        /// <param name="strSourceAddress">Source address</param>
        /// <param name="iApplicationID">Application ID</param>
        /// <returns>And authenticated session</returns>
        public virtual Session Authenticate(int iSessionID, string strSourceAddress, int iApplicationID)
        {
            try
            {
                Session session = null;
                // With the cache disabled, every call reloads the session by id.
                if (!CacheDisabled)
                {
                    session = SessionCache.GetSession(iSessionID, iApplicationID, strSourceAddress);
                }

                if (session == null)
                {
                    session = new Session();
                    // A session missing from the cache is loaded by id, so a valid id still works
                    // after a restart or cache clear.
                    session.Load(iSessionID);
                }
                else
                {
                    // Only cached sessions are checked for expiry here; Load is expected to reject
                    // expired sessions itself.
                    session.CheckExpire();

                }

                // Update session for this thread
                using (TimedLock.Lock(session))
                {
                    session.SourceAddress = strSourceAddress;
                }

                // The application is reloaded when the session has none or holds a different one;
                // an id of zero keeps whatever is already there.
                if ((iApplicationID > 0 && session.Application == null) ||
                    (iApplicationID > 0 && session.Application != null && session.Application.ID != iApplicationID))
                {
                    // The system user skips the membership check and keeps a null application.
                    if (session.User.Username != User.SYSTEM_USERNAME)
                    {
                        // Try load application - if user is not in application or application is expired throw an exception
                        session.Application = m_TryLoadApplication(iApplicationID, session.User);

                        if (session.Application != null && session.Application.IsExpired)
                            throw new AuthenticationException("Application is expired");
                    }
                    
                    if (!CacheDisabled)
                    {
                        // The cache key includes the application id, so the session is added again
                        // under the new key.
                        SessionCache.AddSession(session);

                    }
                }

                // An inactive user may still enter an application that grants the _AnonymousLogin
                // privilege; with an application id of zero this never applies.
                if (session.User.Username != User.SYSTEM_USERNAME && !session.User.IsActivated && (iApplicationID == 0 ||
                    !session.CheckApplicationPrivilege("_AnonymousLogin")))
                {
                    throw new AuthenticationException("The user account is disabled", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);   
                }

                // Check to close other open sessions
                m_CheckCloseSessions(session);

                Session.StartSessionRoundTrip(session);
                return session;
            }
            catch
            {
                // On any failure the cache entry for this id, application and address is dropped,
                // so the next call reloads the session from the store.
                if(!CacheDisabled)
                {
                    SessionCache.RemoveSession(iSessionID, iApplicationID, strSourceAddress);
                }
                throw;
            }
        }

        /// <summary>
        /// Authenticate the user and set session state.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strPassword">Password</param>
        /// <param name="strSourceAddress">Source Address</param>
        /// <param name="usrShared">User bo in welmerel. NB must be a shared user created by
        ///     another Authenticate method</param>
        /// <param name="sessCustom">Locally created session in welmerel.  NB must be a shared session created by
        ///     another Authenticate method</param>
        /// <returns>Session</returns>
        public virtual Session Authenticate(string strUsername, string strPassword, string strSourceAddress, User usrShared, Session sessCustom)
        {
            // Both the username and the password must be non-empty; only the username appears in
            // the message.
            if (String.IsNullOrEmpty(strUsername) || String.IsNullOrEmpty(strPassword))
            {
                throw new AuthenticationException(String.Format("Empty username {0} or password", strUsername));
            }

            User user = null;
            bool bIsShared = false;
            if (usrShared != null)
            {
                // A shared user with no username is filled in by the load; one that has a username
                // must match the requested name, ignoring case.
                if (String.IsNullOrEmpty(usrShared.Username))
                {
                    user = usrShared;
                }
                else
                {
                    bIsShared = true;
                    if (String.Compare(usrShared.Username, strUsername, true) != 0)
                    {
                        throw new System.InvalidOperationException(
                            String.Format("usrShared has a mismatching username {0}", strUsername));
                    }
                }
            }

            if (user == null) user = new User();

            if (sessCustom == null) sessCustom = new Session();

            //Try to load the user
            try
            {
                // For a shared user with a username, a separate User is loaded to check the
                // password, and the shared object is then placed on the session.
                user.LoadByUsernameAndPassword(strUsername, strPassword);

                // This exception is not a UserNotFoundException, so it passes through the catch
                // below unchanged.
                if (!user.IsActivated || user.Username == User.SYSTEM_USERNAME)
                {
                    throw new AuthenticationException("The user account is disabled", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);
                }
            }
            catch (UserNotFoundException)
            {
                m_nlog.Info("Authentication failed Username = {0}", strUsername);
                throw new AuthenticationException("Wrong username or password", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD);
            }

            //Create session
            sessCustom.SourceAddress = strSourceAddress;
            sessCustom.User = (bIsShared) ? usrShared : user;
            sessCustom.Update();

            m_nlog.Info("Authentication OK: Username = {0}", strUsername);
            Session.StartSessionRoundTrip(sessCustom);
            return sessCustom;
        }

        /// <summary>
        /// Authenticate the user and set session state.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strPassword">Password</param>
        /// <returns>Session</returns>
        public virtual Session Authenticate(string strUsername, string strPassword, string strSourceAddress)
        {
            return Authenticate(strUsername, strPassword, strSourceAddress, null, null);
        }

        /// <summary>
        /// Authenticate Anonymous User
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="strSourceAddress"></param>
        /// <returns></returns>
        public virtual Session AuthenticateAnonymous(int iApplicationID, string strPrefix, string strSourceAddress)
        {
            User user = new User();
            Session session = new Session();

            // Anonymous accounts are looked up by name, made from the prefix, the caller's part
            // and the application id; for example a part "web" and application 12 give the prefix
            // followed by "web12".
            string strUsername = User.ANONYMOUS_PREFIX + strPrefix + iApplicationID;

            //Try to load the user
            try
            {
                user.LoadByUsername(strUsername);
            }
            catch (UserNotFoundException)
            {
                m_nlog.Info("Authentication failed Username = {0}", strUsername);

                throw new AuthenticationException("Wrong username or password", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD);
            }

            //Create session
            session.SourceAddress = strSourceAddress;
            session.User = user;
            // The session is saved before the application check, because the _AnonymousLogin
            // privilege check runs against the session.
            session.Update();

            // Try load application - if user is not in application or application is expired throw an exception
            session.Application = m_TryLoadApplication(iApplicationID, user);

            // An inactive anonymous account is allowed only when the application grants
            // _AnonymousLogin; the system user is always refused.
            if ((!user.IsActivated && !session.CheckApplicationPrivilege("_AnonymousLogin")) || user.Username == User.SYSTEM_USERNAME)
            {
                throw new AuthenticationException("The user account is disabled", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);
            }


            Session.StartSessionRoundTrip(session);
            m_AddSessionToCache(session);
            return session;
        }

        /// <summary>
        /// Authenticate the user and set session state using Active Directory
        /// </summary>
        /// <param name="identityUser">Identity of the user</param>
        /// <param name="userHostAddress">Client source of login</param>
        /// <returns>Session</returns>
        public virtual Session AuthenticateActiveDirectory(IIdentity identityUser, string userHostAddress)
        {
            SiteSettings settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

            int iIndexFound = -1;
            
            if((iIndexFound = identityUser.Name.IndexOf("\\")) > -1)
            {
                string strDomain = identityUser.Name.Substring(0, iIndexFound);
                string strUserName = identityUser.Name.Substring(iIndexFound + 1);

                if (identityUser.IsAuthenticated)
                {
                    // The setting must exist and parse as true; a missing DomainName setting fails
                    // on the next line.
                    if (settings.GetValue("IsActiveDirectoryEnabled") != null && bool.Parse(settings.GetValue("IsActiveDirectoryEnabled", typeof(bool)).ToString()))
                    {
                        // The domain comparison is exact and case-sensitive.
                        if (settings.GetValue("DomainName").ToString().CompareTo(strDomain) == 0)
                        {
                            User user = new User();
                            // A domain user with no matching local account makes LoadByUsername
                            // throw, and that exception is passed through unchanged.
                            user.LoadByUsername(strUserName);
                            
                            if (!user.IsActivated || user.Username == User.SYSTEM_USERNAME)
                            {
                                throw new AuthenticationException("The user account is disabled", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);
                            }

                            // Domain sessions get no application and are not added to the cache.
                            return CreateSession(user, userHostAddress);
                        }
                        else
                        {
                            throw new AuthenticationException(String.Format("The domain {0} is not enabled", strDomain));
                        }
                    }
                    else
                    {
                        throw new AuthenticationException("Login with active directory is not enabled");
                    }
                }
                else
                {
                    throw new AuthenticationException("User is not authentificated"); 
                }
            }
            else
            {
                throw new AuthenticationException("Windows Authentication must be enabled");
            }
        }

        private Application m_TryLoadApplication(int iApplicationID, User user)
        {
            Application application = null;
            try
            {
                // A missing application is reported with its own exception type, so callers can
                // tell it apart from an authentication failure.
                application = (Application)BOItem.CreateBoItem("applications", "application_id", iApplicationID);
            }
            catch (NotFoundException)
            {
                throw new ApplicationNotFoundException(String.Format("Application ID = {0} Not found", iApplicationID));
            }

            // Membership is required even for anonymous users; an expiry check is left to the
            // caller.
            if (!application.IsInApplication(user.ID))
            {
                m_nlog.Warn("Authentication failed Username = {0} not in Application = {1}",
                    user.Username, application);
                
                throw new AuthenticationException("You are not in the specified application",
                    AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTINAPP);
            }
            return application;
        }
        
        private void m_AddSessionToCache(Session session)
        {
            if(!CacheDisabled)
            {
                SessionCache.AddSession(session);
            }
        }

        protected bool CacheDisabled
        {
            get
            {
                // The setting is read once per process under a double-checked lock; a later change
                // to the site setting only takes effect after a restart.
                if (m_CacheDisabled == null)
                {
                    using (TimedLock.Lock(m_cacheEnabledLock))
                    {
                        if (m_CacheDisabled == null)
                            m_CacheDisabled = Convert.ToBoolean(SettingsManager.GetSiteSettings().GetValue("DISABLE_SESSION_CACHE"));
                    }
                }
                return m_CacheDisabled.Value;
            }
        }

        /// <summary>
        /// Creates a session from a user.
        /// </summary>
        public virtual Session CreateSession(User userAuth, string strIdentifier)
        {
            return CreateSession(userAuth, strIdentifier, 0);
        }

        /// <summary>
        /// Creates a session from a user. Also specifying source address and device id
        /// </summary>
        public virtual Session CreateSession(User userAuth, string strIdentifier, int iDeviceID)
        {
            //Create session
            var session = new Session();
            session.SourceAddress = strIdentifier;
            session.User = userAuth;
            // A device id of zero means the session has no device.
            if (iDeviceID != 0)
                session.DeviceID = iDeviceID;
            session.Update();
            Session.StartSessionRoundTrip(session);
            return session;
        }

        /// <summary>
        /// Creates a session from a user.
        /// </summary>
        public virtual Session CreateSession(int iUserID, string strIdentifier, int iApplicationID)
        {
            User user = new User();
            // The user is loaded before the application, so an inactive account fails before any
            // application lookup.
            user.LoadByID(iUserID);

            if (!user.IsActivated || user.Username == User.SYSTEM_USERNAME)
            {
                throw new AuthenticationException("The user account is disabled", 
                    AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_ACOUNTDISABLED);
            }
            // The application is loaded before the session is saved, so a user outside the
            // application never gets a stored session.
            Application application = m_TryLoadApplication(iApplicationID, user);

            //Create session
            var session = new Session();
            session.User = user;
            session.SourceAddress = strIdentifier;
            session.Update();

            // Try load application - if user is not in application or application is expired throw an exception
            session.Application = application;

            Session.StartSessionRoundTrip(session);
            m_AddSessionToCache(session);

            // Check if the user was authenticated to close other sessions
            m_CheckCloseSessions(session);

            return session;
        }

        /// <summary>
        /// Close the other sessions matching with the same application
        /// when using single login mode
        /// </summary>
        /// <param name="session">The current session</param>
        private void m_CheckCloseSessions(Session session)
        {
            // Single login applies only to sessions that have an application granting
            // _UseSingleLogin.
            if (session != null && session.Application != null && session.CheckApplicationPrivilege("_UseSingleLogin"))
            {

                // Only cached sessions are seen, so other sessions are not closed when the cache
                // is disabled.
                List<Session> lstSessionsToClose = GetSessions().FindAll(s => s.ID != session.ID &&
                                                                s.ApplicationID == session.ApplicationID &&
                                                                s.UserID == session.UserID);

                foreach (Session s in lstSessionsToClose)
                {
                    s.Close();
                }
            }
        }

        void ICache.Clear()
        {
            AuthenticationManager.Clear();
        }

        /// <summary>
        /// Any key removal empties the whole session cache, because entries are not addressed by
        /// the caller's key.
        /// </summary>
        void ICache.Remove(string strKey)
        {
            AuthenticationManager.Clear();
        }

        private class SessionCache
        {
            #region Static Variables
            /// <summary>
            /// The cleaner runs every 300000 ms, which is five minutes.
            /// </summary>
            private static int m_GCTimeout = 300000;

            private static System.Timers.Timer m_Timer = null;

            private static Dictionary<string, Session> m_sessionCache;

            private static System.Threading.ReaderWriterLock m_rwLock = new System.Threading.ReaderWriterLock(); 
            #endregion

            #region Static-Private-Methods
            private static void m_InitSessionCache()
            {
                // first if check is for perfomance but may in odd cases create a 
                // dictionary to much if if two threads ented within it
                if (m_sessionCache == null)
                {
                    // The timer is created inside the same lock as the dictionary, so only one
                    // cleaner timer is ever started.
                    using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.GetSession"))
                    {
                        if (m_sessionCache == null)
                        {                                
                            m_sessionCache = new Dictionary<string, Session>();

                            m_Timer = new System.Timers.Timer(m_GCTimeout);
                            m_Timer.Elapsed += new ElapsedEventHandler(m_Timer_Elapsed);
                            m_Timer.Start(); 
                        }
                    }
                }
            }
            
            #endregion

            #region Public-Static-Methods

            public static Session GetSession(long sessionID, int iApplicationID, string strSourceAddress)
            {
                Session sessReturn = null;
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.GetSession"))
                {
                    if(m_sessionCache != null)
                    {
                        // The key must be built exactly as in AddSession; a different source
                        // address or application id misses the entry.
                        m_sessionCache.TryGetValue(m_GetCacheKey(sessionID, iApplicationID, strSourceAddress), out sessReturn);
                  }
                }
                return sessReturn;
            }

            public static void AddSession(Session session)
            {
                m_InitSessionCache();

                string strKey = m_GetCacheKey(session.ID, session.ApplicationID, session.SourceAddress);
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.AddSession"))
                {       
                    m_sessionCache[strKey] = session;
                }
            }

            /// <summary>
            /// Only the single entry for this id, application and address is removed;
            /// RemoveSession(long) removes every entry with the id.
            /// </summary>
            public static void RemoveSession(long sessionID, int iApplicationID, string strSourceAddress)
            {
                string strKey = m_GetCacheKey(sessionID, iApplicationID, strSourceAddress);
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.RemoveSession"))
                {
                    if(m_sessionCache != null)
                    {                        
                        m_sessionCache.Remove(strKey);
                    }
                }
            }

            public static void RemoveSession(long sessionID)
            {
                List<string> lstKeysToRemove = new List<string>();
                // Matching keys are collected under the reader lock and removed under the writer
                // lock, so a Session can be added in between and survive.
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.RemoveSession_read"))
                {                
                    if(m_sessionCache != null)
                    {                       
                        // remove all session of the session id
                        foreach (var kvSession in m_sessionCache)
                        {
                            if (kvSession.Value.ID == sessionID)
                            {
                                lstKeysToRemove.Add(kvSession.Key);
                            }
                        }
                    }
                }
                // and under a writerlock 
                if (lstKeysToRemove.Count > 0)
                {
                    using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.RemoveSession_write"))
                    {
                        if (m_sessionCache != null)
                        {
                            foreach (var strKey in lstKeysToRemove)
                            {
                                m_sessionCache.Remove(strKey);
                            }
                        }
                    }
                }
            }

            public static void Clear(int iUserID)
            {
                List<string> lstKeysToRemove = new List<string>();
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.ClearingSession_read"))
                {                
                    if(m_sessionCache != null)
                    {                       
                        // remove all session of the user id
                        foreach (var kvSession in m_sessionCache)
                        {
                            if (kvSession.Value.UserID == iUserID)
                            {
                                lstKeysToRemove.Add(kvSession.Key);
                            }
                        }
                    }
                }
                // remove under writerlock 
                if (lstKeysToRemove.Count > 0)
                {
                    using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.ClearingSession_write"))
                    {
                        if (m_sessionCache != null)
                        {
                            foreach (var strKey in lstKeysToRemove)
                            {
                                m_sessionCache.Remove(strKey);
                            }
                        }
                    }
                }
            }

            public static void Clear()
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.ClearingAllSession"))
                {
                    if(m_sessionCache != null)
                    {                        
                        m_sessionCache.Clear();
                    }
                }
            }

            /// <summary>
            /// A session whose expiry equals the current time is removed.
            /// </summary>
            public static void Clean()
            {
                // remove old stuff and session that has expired, this could be run as a
                // timer every hour or so.
                List<string> lstKeysToRemove = null;
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.Clean"))
                {
                    if(m_sessionCache != null)
                    {
                        lstKeysToRemove = new List<string>();
                        // remove all expired
                        foreach (var kvSession in m_sessionCache)
                        {
                            if (kvSession.Value.Expires <= DateTime.UtcNow)
                            {
                                lstKeysToRemove.Add(kvSession.Key);
                            }
                        }
                    }
                }                

                using (TimedReaderWriterLock.WriterLock(m_rwLock, "AuthenticationManager.Clean"))
                {
                    if (lstKeysToRemove != null && m_sessionCache != null)
                    {
                        foreach (var strKey in lstKeysToRemove)
                        {
                            m_sessionCache.Remove(strKey);
                        }
                        if (lstKeysToRemove.Count > 0)
                        {
                            AuthenticationManager.m_nlog.Info("Removed {0} expired sessions from cache.", lstKeysToRemove.Count);
                        }
                        lstKeysToRemove = null;
                    }
                }

            }

            public static List<Session> GetSessions()
            {
                List<Session> lstSessionsReturn = new List<Session>();                
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.GetSessions"))
                {
                    if(m_sessionCache != null)
                    {
                        lstSessionsReturn.AddRange(m_sessionCache.Values);
                    }
                }
                return lstSessionsReturn;
            }

            public static void CloseSessions(IEnumerable<long> lstIDs)
            {
                List<long> lstIDList = new List<long>(lstIDs);
                if (lstIDList.Count == 0)
                    return;

                // Closing happens on a snapshot outside the lock, so Close may change the cache
                // without deadlocking on it.
                foreach (var session in m_GetSnapshot())
                {
                    Session sessLocal = session.Value;
                    if (lstIDList.Contains(sessLocal.ID))
                    {
                        sessLocal.Close();
                    }
                }
            }
            #endregion

            #region Static-Private-Methods
            private static void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                // Exceptions are swallowed so a failing clean cannot stop the timer or crash the
                // timer thread.
                try
                {
                    SessionCache.Clean();
                }
                catch
                {
                }
            }

            private static string m_GetCacheKey(long SessionID, int iApplicationID, string strSourceAddress)
            {
                return SessionID + "_" + iApplicationID + "_" + (strSourceAddress != null ? strSourceAddress : "");
            }

            private static List<KeyValuePair<string, Session>> m_GetSnapshot()
            {
                List<KeyValuePair<string, Session>> lstReturn = new List<KeyValuePair<string, Session>>();
                using (TimedReaderWriterLock.ReaderLock(m_rwLock, "AuthenticationManager.m_GetSnapshot"))
                {
                    if (m_sessionCache != null)
                    {
                        lstReturn.AddRange(m_sessionCache);
                    }                    
                }                
                return lstReturn;
            }
            #endregion
            
        }

        /// <summary>
        /// Context that will create an user context based on the user given in the constructor.
        /// It will use the AuthenticationManager to create and close the su-do session so the
        /// session cache is updated correctly
        /// </summary>
        public class SuDoContext : IDisposable
        {
            /// <summary>
            /// The session in context before the this context was created. This will be restored when this
            /// context gets disposed
            /// </summary>
            private Session m_PreviousSession;
            /// <summary>
            /// The su-do session within the context (the Session processes should use for execution)
            /// </summary>
            private Session m_SuDoSession;

            public SuDoContext(User user)
                :this(user, 0)
            {
            }

            public SuDoContext(User user, int iApplicationID)
            {
                if (user == null) throw new ArgumentNullException("user cannot be null");
                User impersonatingUser = null;

                // The caller's session is detached from the thread so the su-do session can become
                // current; Dispose reattaches it.
                if (Session.TryGetCurrentSession(out m_PreviousSession))
                {
                    impersonatingUser = m_PreviousSession.User;
                    Session.EndSessionRoundTrip();
                }

                // The su-do session is created outside the cache and without an application.
                m_SuDoSession = new AuthenticationManager().CreateSession(user, "void");

                // keep track of the user we impersonate
                if(impersonatingUser != null)
                {
                    m_SuDoSession.UnimpersonatedUser = impersonatingUser;
                }

                // An explicit application id wins; otherwise the previous session's application is
                // inherited.
                if (iApplicationID > 0)
                {
                    m_SuDoSession.ApplicationID = iApplicationID;
                }
                else if (m_PreviousSession != null)
                {
                    m_SuDoSession.Application = m_PreviousSession.Application;
                }
            }

            public Session Session
            {
                get
                {
                    return m_SuDoSession;
                }
            }

            public Session OriginalSession
            {
                get
                {
                    return m_PreviousSession;
                }
            }

            #region IDisposable Members

            /// <summary>
            /// The su-do session is only detached from the thread; Close is not called on it here.
            /// </summary>
            public void Dispose()
            {
                if (m_SuDoSession != null)
                {
                    Session.EndSessionRoundTrip();
                    // this should close the su-do session
                    m_SuDoSession = null;
                }
                // The previous session is restored even when the su-do session was never set.
                if(m_PreviousSession != null)
                {
                    Session.StartSessionRoundTrip(m_PreviousSession);
                }
            }

            #endregion
        }

    }
}
