/*
 * Serializable transport object holding one provider's settings. It carries the provider's
 * identity, type, creation time, URL and credentials, call interval, timeout, route label, two
 * custom values, and the enabled, default and started flags. Everything is set by the constructor
 * and exposed read-only. Afterwards only SetID, SetTypeID and SetCreated can change a field, and
 * each of them writes only while that field still holds its default.
 */
using System;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// WelmeRel.Net.ProviderBag is a transport object containing information about providers.
    /// </summary>
    [Serializable()]
    public class ProviderBag
    {
        /// <summary>
        /// 0 means the ID has not been assigned yet; SetID depends on this.
        /// </summary>
        private int m_iID = 0;
        private string m_strBoType = null;
        private string m_strName = null;
        private bool m_bEnabled = false;
        /// <summary>
        /// 0 means the type has not been assigned yet; SetTypeID depends on this.
        /// </summary>
        private int m_iTypeID = 0;
        /// <summary>
        /// DateTime.MinValue means the creation time has not been set yet; SetCreated depends on
        /// this.
        /// </summary>
        private DateTime m_dtCreated = DateTime.MinValue;
        private string m_strUrl = null;
        private string m_strUsername = null;
        private string m_strPassword = null;
        private int m_iCallInterval = 0;
        private long m_lngCustomLong = 0;
        private string m_strCustomString = null;
        private int m_iTimeout = 0;
        private string m_strRouteLabel = null;
        private bool m_bDefaultProvider = false;
        private bool m_bIsStarted = false;

        public ProviderBag(int iID, string strBoType, string strName, bool bEnabled,
               int iTypeID, DateTime dtCreated, string strUrl, string strUsername,
               string strPassword, int iCallInterval, long lngCustomLong,
               string strCustomString, int iTimeout, string strRouteLabel,
               bool bDefaultProvider, bool bIsStarted)
        {

            m_iID = iID;
            m_strBoType = strBoType;
            m_strName = strName;
            m_bEnabled = bEnabled;
            m_iTypeID = iTypeID;
            m_dtCreated = dtCreated;
            m_strUrl = strUrl;
            m_strUsername = strUsername;
            m_strPassword = strPassword;
            m_iCallInterval = iCallInterval;
            m_lngCustomLong = lngCustomLong;
            m_strCustomString = strCustomString;
            m_iTimeout = iTimeout;
            m_strRouteLabel = strRouteLabel;
            m_bDefaultProvider = bDefaultProvider;
            m_bIsStarted = bIsStarted;
        }

        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        /// <summary>
        /// Assigns the ID only once. With m_iID at 0, SetID(7) stores 7, and a later SetID(9)
        /// leaves 7 in place. Passing 0 keeps the ID unassigned.
        /// </summary>
        internal void SetID(int iID)
        {
            if (m_iID == 0)
            {
                m_iID = iID;
            }
        }

        public string BoType
        {
            get
            {
                return m_strBoType;
            }
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
        }

        public int TypeID
        {
            get
            {
                return m_iTypeID;
            }
        }

        /// <summary>
        /// Same one-time rule as SetID, but public: the first nonzero type ID is kept and later
        /// calls are ignored.
        /// </summary>
        public void SetTypeID(int iTypeID)
        {
            if (m_iTypeID == 0)
            {
                m_iTypeID = iTypeID;
            }
        }

        public DateTime Created
        {
            get
            {
                return m_dtCreated;
            }
        }

        /// <summary>
        /// Sets the creation time only while it is still DateTime.MinValue; once set, later calls
        /// are ignored.
        /// </summary>
        internal void SetCreated(DateTime dtCreated)
        {
            if (m_dtCreated == DateTime.MinValue)
            {
                m_dtCreated = dtCreated;
            }
        }

        public string Url
        {
            get
            {
                return m_strUrl;
            }
        }

        public string Username
        {
            get
            {
                return m_strUsername;
            }
        }

        public string Password
        {
            get
            {
                return m_strPassword;
            }
        }

        public int CallInterval
        {
            get
            {
                return m_iCallInterval;
            }
        }

        public long CustomLong
        {
            get
            {
                return m_lngCustomLong;
            }
        }

        public string CustomString
        {
            get
            {
                return m_strCustomString;
            }
        }

        public int Timeout
        {
            get
            {
                return m_iTimeout;
            }
        }

        public string RouteLabel
        {
            get
            {
                return m_strRouteLabel;
            }
        }

        public bool DefaultProvider
        {
            get
            {
                return m_bDefaultProvider;
            }
        }

        public bool IsStarted
        {
            get
            {
                return m_bIsStarted;
            }
        }

        /// <summary>
        /// Always empty in this class. It is virtual, so subclasses may return a path.
        /// </summary>
        public virtual string VirtualASCXFilePath
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
