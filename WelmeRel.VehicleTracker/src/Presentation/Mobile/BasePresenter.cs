/*
 * Base class for the mobile presenters. The constructor subscribes to the view's context request
 * and resolves a session from the view. When the subclass requires authentication, it builds an
 * application context from that session. A failure to authenticate or to build the context is
 * logged and switches to the "login" view, with a "msg" parameter holding a language key or
 * message. Subclasses read the result through Context, and the view's context requests get the
 * same object.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.MVP;
using NLog;
using System.Security;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public abstract class BasePresenter : IPresenter
    {
        
        IBaseView m_view;
        private Privitix.ApplicationContext m_Context;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Read inside the base constructor, before any subclass constructor body runs, so
        /// overrides must not depend on subclass fields.
        /// </summary>
        protected abstract bool RequireAuthentication
        {
            get;
        }

        public BasePresenter(IBaseView view)
        {
            m_view = view;            
            // The handler returns m_Context, which stays null when authentication is not required
            // or fails.
            m_view.OnRequestContext += new RequestContextHandler(view_OnRequestContext);
            
            try
            {
                Session session = GetSession();
                // When no authentication is required, a session that is found is ignored and no
                // context is built.
                if (session != null && RequireAuthentication)
                {
                    m_Context = m_CreateContext(session);
                }
                else if (RequireAuthentication)
                {
                    throw new AuthenticationException("Could not authenticate", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTAUTHENTICATED);
                }
            }
            catch (AuthenticationException ex)
            {
                m_nlog.WarnException(ex.GetType().ToString(), ex);
                Dictionary<string, string> param = new Dictionary<string, string>();
                // The language key is preferred so the login view can localize it; the raw message
                // is the fallback when the key is null.
                param.Add("msg", ex.LanguageKey == null ? ex.Message : ex.LanguageKey);
                m_view.ChangeView("login", param);
            }
            catch (DirectoryException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("msg", ex.LanguageKey == null ? ex.Message : ex.LanguageKey);
                m_view.ChangeView("login", param);
            }
            catch (WelmeRel.Online.CallaVexException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("msg", ex.LanguageKey == null ? ex.Message : ex.LanguageKey);
                m_view.ChangeView("login", param);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Exception init Presenter. Message = {0}", ex.Message );
                // Unexpected errors redirect only when authentication is required. Otherwise they
                // are logged and construction completes with a null context.
                if (RequireAuthentication)
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("msg", ex.Message);
                    m_view.ChangeView("login", param);
                }
            }
            

        }

        private Privitix.ApplicationContext view_OnRequestContext(object sender, EventArgs e)
        {
            return m_Context;
        }



        protected virtual Privitix.ApplicationContext Context
        {
            get
            {
                return m_Context;
            }
        }

        /// <summary>
        /// Gets a session based on the authentication hash from view.
        /// </summary>
        protected virtual Session GetSession()
        {
            Session ret = null;

            // A positive session ID takes precedence over the hash. With neither, null is
            // returned, which the constructor treats as not authenticated.
            if( m_view.SessionID > 0)
            {
                AuthenticationManager manager = new AuthenticationManager();
                ret = manager.Authenticate(m_view.SessionID, m_view.SessionIdentifier, m_view.ApplicationID);
            }
            else if (!string.IsNullOrEmpty(m_view.AuthenticationHash))
            {
                TemporaryCredentials credentials = new TemporaryCredentials();
                credentials.LoadByEncryptedID(m_view.AuthenticationHash);
                AuthenticationManager manager = new AuthenticationManager();
                ret = manager.Authenticate(credentials, m_view.SessionIdentifier);
            }

            return ret;
        }

        private Privitix.ApplicationContext m_CreateContext(Session session)
        {
            if (session == null)
                return null;

            // The locale is built from the session's application and user plus the view's resource
            // path.
            Privitix.ApplicationContext context = new Privitix.ApplicationContext(session, session.Application, Privitix.Localization.LocaleFactory.CreateLocale(session.Application, session.User, m_view.LocalizationResourcePath));
            return context;
        }
    }
}
