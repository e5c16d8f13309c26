/*
 * Holds one client activity record: the activity, session and application identifiers, the client
 * IP, the interface, start and last timestamps, login and logout flags, the username and the
 * application name. The constructor sets every value. Afterwards the identifiers and both flags
 * are read-only, while the other values can be overwritten through their setters.
 */
using System;

namespace Privitix.Directory.Activity
{
    /// <summary>
    /// Data bag for client activities.
    /// </summary>
    public class ActivityBag
    {
        private int m_iID;
        private int m_iSessionID;
        private int m_iApplicationID;

        private String m_strIP;
        private String m_strInterfaceType;

        private DateTime m_dtStart;
        private DateTime m_dtTimestamp;

        /// <summary>
        /// Set only through the constructor; neither flag has a setter, so they describe the record
        /// as it was created.
        /// </summary>
        private Boolean m_bStartIsLogin;
        private Boolean m_bLoggedOut;

        private String m_strUsername;
        private String m_strApplicationName;

        public ActivityBag(int iID, int iSessionID, int iApplicationID, 
            String strIP, InterfaceType interfaceType, 
            DateTime dtStart, DateTime dtTimestamp, 
            Boolean bStartIsLogin, Boolean bLoggedOut, 
            String strUsername, String strApplicationName)
        {
            m_iID = iID;
            m_iSessionID = iSessionID;
            m_iApplicationID = iApplicationID;

            m_strIP = strIP;
            // The enum is stored as its "g"-format string, which is the member name for a defined
            // value. Interface therefore exposes text, and its setter accepts any string, not just
            // enum names.
            m_strInterfaceType = interfaceType.ToString("g");
            
            m_dtStart = dtStart;
            m_dtTimestamp = dtTimestamp;

            m_bStartIsLogin = bStartIsLogin;
            m_bLoggedOut = bLoggedOut;

            m_strUsername = strUsername;
            m_strApplicationName = strApplicationName;
        }

        public int ID 
        {
            get { return m_iID; }
        }
        public int SessionID
        {
            get { return m_iSessionID; }
        }
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        public String IP
        {
            get { return m_strIP; }
            set { m_strIP = value; }
        }
        public String Interface
        {
            get { return m_strInterfaceType; }
            set { m_strInterfaceType = value; }
        }

        public DateTime Start
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }
        public DateTime Timestamp
        {
            get { return m_dtTimestamp; }
            set { m_dtTimestamp = value; }
        }

        public bool StartIsLogin
        {
            get { return m_bStartIsLogin; }
        }
        public bool LoggedOut
        {
            get { return m_bLoggedOut; } 
        }

        public String Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }
        public String ApplicationName
        {
            get { return m_strApplicationName; }
            set { m_strApplicationName = value; }
        }
    }
}
