/*
 * Immutable serializable value that bundles a session, server info, locale and privileges bag into
 * one context. Each part is set once in a constructor and afterwards only read through its getter.
 * The Serialize attributes on the getters give the names the parts are written under.
 */
using Privitix.Serialization;

namespace Privitix.Directory
{
    [Serialize]
    public struct ContextBag
    {
        SessionBag m_Session;
        ServerInfoBag m_Server;
        LocaleBag m_Locale;
        PrivilegesBag m_Privileges;

        public ContextBag(SessionBag session, ServerInfoBag server, LocaleBag locale, PrivilegesBag privileges)
        {
            m_Session = session;
            m_Server = server;
            m_Locale = locale;
            m_Privileges = privileges;
        }

        /// <summary>
        /// Callers without privileges get a PrivilegesBag built from null, which holds an empty
        /// dictionary rather than a null one.
        /// </summary>
        public ContextBag(SessionBag session, ServerInfoBag server, LocaleBag locale)
            : this(session, server, locale, new PrivilegesBag(null))
        {
        }

        [Serialize("Session")]
        public SessionBag Session
        {
            get { return m_Session; }
        }
        [Serialize("Server")]
        public ServerInfoBag Server
        {
            get { return m_Server; }
        }
        [Serialize("Locale")]
        public LocaleBag Locale
        {
            get { return m_Locale; }
        }
        
        [Serialize("Privileges")]
        public PrivilegesBag Privileges
        {
            get { return m_Privileges; }
        }
    }
}
