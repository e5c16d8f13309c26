/*
 * Runs the mobile login. On OnLogin it loads the user by username and password and keeps only
 * applications whose business-object type is VehicleTrackerApplication. It then logs straight in,
 * offers a choice, or logs a warning. Choosing an application raises OnApplicationSelected, which
 * logs in to that one. A successful login passes the application and the new session ID to the
 * view with the "summary" destination. Errors are logged and shown through DisplayError.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.MVP;
using System.Security;
using Privitix.Directory.Security;
using System.Threading;
using NLog;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    /// <summary>
    /// Handles functionality for the login page of the mobile view.
    /// </summary>
    public class LoginPresenter : BasePresenter
    {
        ILoginView m_view;
        private Logger m_nlog = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Initializes a new instance of the <see cref="LoginPresenter"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public LoginPresenter(IBaseView view)
            : base(view)
        {
            // Runs after the base constructor. The view must implement ILoginView or the cast
            // throws.
            m_view = (ILoginView)view;
            
            m_view.OnLogin += new EventHandler(view_OnLogin);
            m_view.OnApplicationSelected += new EventHandler(view_OnApplicationSelected);
        }
        
        /// <summary>
        /// No authentication required on the login page.
        /// </summary>
        protected override bool RequireAuthentication
        {
            get
            {
                // Because this is false, the base constructor never builds a context, so Context
                // stays null for this presenter.
                return false;
            }
        }

        private void view_OnApplicationSelected(object sender, EventArgs e)
        {
            try
            {   
                // Credentials are read again from the view, so its fields must still hold what was
                // typed at the first step.
                DoLogin(m_view.SelectedApplication, m_view.Username, m_view.Password);                
            }
            catch (ThreadAbortException)
            {
                // This is normal
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error logging in to Mobile VT. Message = {0}", ex.Message);
                m_view.DisplayError(ex.Message);
            }

        }

        private void view_OnLogin(object sender, System.EventArgs e)
        {
            
            try
            {
                GateUser user = new GateUser();
                
                try
                {
                    user.LoadByUsernameAndPassword(m_view.Username, m_view.Password);
                }
                catch (UserNotFoundException ex)
                {
                    m_view.DisplayError(ex.LanguageKey);
                }

                ApplicationSearch search = new ApplicationSearch();
                search.LoadApplicationsByUser(user);
                
                List<Privitix.Directory.Application> applications = new List<Privitix.Directory.Application>();
                foreach (Privitix.Directory.Application app in search.Applications)
                {
                    // The comparison is on the full type name string, so only applications
                    // registered with exactly that name qualify.
                    if (app.BOType == typeof(VehicleTrackerApplication).FullName)
                    {
                        applications.Add(app);
                    }
                }


                // Exactly one match skips the choice list. For example, with two matching
                // applications both are listed and the login waits for OnApplicationSelected.
                if (applications.Count == 0)
                {
                    // With no applications, only a log entry is written; the view gets no error
                    // message.
                    m_nlog.Warn("User is not member of vehicle tracker");
                }
                else if (applications.Count > 1)
                {
                    m_view.ListApplications(applications);
                }
                else
                {
                    DoLogin(applications[0].ID, m_view.Username, m_view.Password);
                }
            }
            catch (AuthenticationException ex)
            {
                m_nlog.Warn(ex.Message);
                m_view.DisplayError(ex.LanguageKey);
            }
            catch (ThreadAbortException)
            {
                // This is normal
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error logging in to Mobile VT. Message = {0}", ex.Message);
                m_view.DisplayError(ex.Message);
            }
        }


        /// <summary>
        /// Performs the login action.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <param name="strUsername">The username.</param>
        /// <param name="strPassword">The password.</param>
        protected virtual void DoLogin(int iApplicationID, string strUsername, string strPassword)
        {
            AuthenticationManager manager = new AuthenticationManager();
            // The ID of the returned session is forwarded to the view. The session identifier is
            // taken from the view.
            Session session = manager.Authenticate(strUsername, strPassword, m_view.SessionIdentifier, iApplicationID);
            m_view.PostLoginView("summary", iApplicationID, session.ID);
        }

    }
}
