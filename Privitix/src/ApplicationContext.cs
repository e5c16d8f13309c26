/*
 * Holds an optional application and locale. Each property returns the stored value when one is
 * set, and otherwise falls back to the current session's value. Session always reads the current
 * session.
 */
using Privitix.Directory;
using Privitix.Localization;

namespace Privitix
{
    public class ApplicationContext
    {
        private Locale m_locale = null;
        private Application m_application = null;

        public ApplicationContext()
            : this(null, null, null)
        {
        }
        public ApplicationContext(Session session, Application application, Locale locale)
        {
            m_application = application;
            m_locale = locale;
        }

        public Application Application
        {
            get
            {
                // The fallback is resolved on every read, so a context built with nulls follows
                // whichever session is current at that moment.
                return (m_application != null) ? m_application : Session.CurrentSession.Application;
            }
        }
        public Session Session
        {
            get
            {
                return Session.CurrentSession;
            }
        }

        public Locale Locale
        {
            get 
            { 
                return (m_locale != null) ? m_locale : Session.CurrentSession.Locale; 
            }
        }
    }
}
