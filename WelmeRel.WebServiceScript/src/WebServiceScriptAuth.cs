/*
 * Provides the auth object through which scripts log in. The abstract base declares login by
 * credentials and by session ID; DoLogin, shared by both subclasses, checks the login privilege
 * and returns the session ID in encrypted form. One subclass uses a session fixed at construction,
 * and the other authenticates against the application and source address, reusing a live session
 * where it can. On failure each subclass ends the session round trip and rethrows.
 */
using System;
using Privitix.Directory;
using Privitix.DAO;
using Jint;
using Jint.Native;
using WelmeRel.Online.Scripting;

namespace WelmeRel.WebServiceScript
{
    [TopEditorObject("auth")]
    public abstract class WebServiceScriptAuth : Exposable
    {
        #region methods

        [EditorDescription("Login with username and password.")]
        public abstract string login(string strUsername, string strPassword);

        [EditorDescription("Login with session id.")]
        public abstract void loginSession(string strSessionID);

        [HiddenFromEditor]
        public override string toJSON()
        {
            return base.toJSON();
        }
        #endregion

        protected string DoLogin(Session session)
        {
            // Throws unless the session's user holds the _WebServiceScriptLogin application
            // privilege, so valid credentials alone are not enough.
            session.AssertApplicationPrivileges("_WebServiceScriptLogin");
            return DAOBase.EncryptID(session.ID);
        }
    }

    /// <summary>
    /// Class used to override authentication in editor environment.
    /// </summary>
    public class WebServiceScriptAuthOverride : WebServiceScriptAuth
    {
        /// <summary>
        /// Used for every login call, whatever credentials or session ID the script passes.
        /// </summary>
        private readonly Session m_session;
        
        public WebServiceScriptAuthOverride(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            m_session = session;
        }

        public override string login(string strUsername, string strPassword)
        {
            try
            {
                // The round trip started here stays open after a successful login; only a failure
                // ends it before rethrowing.
                Session.StartSessionRoundTrip(m_session);
                return this.DoLogin(m_session);
            }
            catch (Exception)
            {
                Session.EndSessionRoundTrip();
                throw;
            }
        }

        public override void loginSession(string strSessionID)
        {
            try
            {
                Session.StartSessionRoundTrip(m_session);
                // The string session ID is ignored, and the encrypted ID from DoLogin is
                // discarded.
                this.DoLogin(m_session);
            }
            catch (Exception)
            {
                Session.EndSessionRoundTrip();
                throw;
            }
        }
    }

    public class WebServiceScriptAuthBasic : WebServiceScriptAuth
    {
        #region attributes

        private readonly int m_iApplicationID;
        /// <summary>
        /// Part of the reuse match, so a session opened from another address is never reused here.
        /// </summary>
        private readonly string m_strSourceAddress;
        #endregion

        #region ctor

        public WebServiceScriptAuthBasic(int iApplicationID, string strSourceAddress)
        {
            if (iApplicationID <= 0) throw new ArgumentOutOfRangeException("ApplictionID");
            if (strSourceAddress == null || strSourceAddress == String.Empty) throw new ArgumentNullException("SourceAddress");

            m_iApplicationID = iApplicationID;
            m_strSourceAddress = strSourceAddress;
        }
        #endregion

        public override string login(string strUsername, string strPassword)
        {
            if (strUsername == null || strUsername == string.Empty) throw new ArgumentNullException("Username");
            if (strPassword == null || strPassword == string.Empty) throw new ArgumentNullException("Password");
            
            try
            {
            
                // check if we have a session with the same username and password for this
                // host and application id.
                Session session = m_AuthenticateWithReuse(strUsername, strPassword, m_strSourceAddress, m_iApplicationID);
                return this.DoLogin(session);
            }
            catch (Exception)
            {
                Session.EndSessionRoundTrip();
                throw;
            }
        }

        public override void loginSession(string strSessionID)
        {
            if (strSessionID == null || strSessionID == string.Empty) throw new ArgumentNullException("SessionID");

            // Decryption runs outside the try block, so any exception it raises propagates without
            // EndSessionRoundTrip.
            int iSessionID = DAOBase.DecryptID(strSessionID);

            try
            {
                AuthenticationManager authMgr = new AuthenticationManager();

                // The decrypted ID is authenticated together with this object's source address and
                // application ID.
                Session session = authMgr.Authenticate(iSessionID, m_strSourceAddress, m_iApplicationID);
                this.DoLogin(session);
            }
            catch (Exception)
            {
                Session.EndSessionRoundTrip();
                throw;
            }
        }

        #region helper methods

        /// <summary>
        /// Scans the live sessions for one in the same application and from the same source address
        /// whose activated user matches the username case-insensitively. Expired matches are
        /// removed as they are met, and the scan continues. A reused session must still pass the
        /// password check and is then started as the current round trip; without a match, a fresh
        /// authentication is done. Example: sessions for user1 (expired) and USER1 (live) from the
        /// same address make a login as user1 drop the first and reuse the second.
        /// </summary>
        private Session m_AuthenticateWithReuse(string strUsername, string strPassword, string strSourceAddress, int iApplicationID)
        {
            Session retSession = null;

            foreach (Session session in AuthenticationManager.GetSessions())
            {
                if (session.ApplicationID == iApplicationID && session.SourceAddress == strSourceAddress && session.User.IsActivated &&
                    string.Compare(session.User.Username, strUsername, true) == 0)
                {
                    try
                    {
                        session.CheckExpire();
                        retSession = session;
                        break;
                    }
                    catch (SessionExpiredException)
                    {
                        AuthenticationManager.RemoveSession(session.ID);
                    }
                }
            }

            if (retSession != null)
            {
                if (!retSession.User.Credentials.CheckPassword(strPassword))
                {
                    // A wrong password on a reused session reports the user as not found.
                    throw new Privitix.Directory.DAO.UserNotFoundException("The user was not found.");
                }

                Session.StartSessionRoundTrip(retSession);
            }
            else
            {
                AuthenticationManager authMgr = new AuthenticationManager();
                retSession = authMgr.Authenticate(strUsername, strPassword, strSourceAddress, iApplicationID);
            }

            return retSession;
        }
        #endregion
    }
}
