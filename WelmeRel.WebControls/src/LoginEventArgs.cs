using System;
using Privitix.Directory;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Event arguments for LogedIn event
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        private Session m_session = null;
        /// <summary>
        /// LoginControl reads Cancel only after every LogedIn handler has run. When it is true, the
        /// new session is closed and the session cookie is cleared.
        /// </summary>
        private bool bCancel = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">Session</param>
        public LoginEventArgs( Session session )
        {
            m_session = session;
        }

        /// <summary>
        /// Gets or sets value that indicates if subsequent event handlers should be called
        /// Default is false
        /// </summary>
        public bool Cancel
        {
            get
            {
                return bCancel; 
            }
            set
            {
                bCancel = value;
            }
        }

        /// <summary>
        /// Gets or sets the session
        /// </summary>
        public Session Session
        {
            get
            {
                return m_session;
            }
            set
            {
                m_session = value;
            }
        }
    }
}
