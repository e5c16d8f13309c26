/*
 * Holds one mobile network's connection settings as a read-only value, with every field set only
 * through the constructor and exposed through a getter that carries SerializeAttribute for the
 * Privitix serializer.
 */
using Privitix.Serialization;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// ID, APN, DNS1 and DNS2 carry explicit lowercase serialized names, while the other properties
    /// use the attribute without a name. default(MobileNetworkBag) has ID 0 and every string null.
    /// </summary>
    [SerializeAttribute("MobileNetwork")]
    public struct MobileNetworkBag
    {
        private int m_iID;
        private string m_strCountry;
        private string m_strOperator;
        private string m_strUsername;
        private string m_strPassword;
        private string m_strAPN;
        private string m_strDNS1;
        private string m_strDNS2;
        private string m_strDescription;

        /// <summary>
        /// Stores each argument as given with no validation, so null or empty strings come back
        /// unchanged from the getters.
        /// </summary>
        public MobileNetworkBag(int iID, string strCountry, string strOperator, string strUsername, string strPassword, string strAPN, string strDNS1, string strDNS2, string strDescription)
        {
            m_iID = iID;
            m_strCountry = strCountry;
            m_strOperator = strOperator;
            m_strUsername = strUsername;
            m_strPassword = strPassword;
            m_strAPN = strAPN;
            m_strDNS1 = strDNS1;
            m_strDNS2 = strDNS2;
            m_strDescription = strDescription;
        }

        [SerializeAttribute("id")]
        public int ID
        {
            get { return m_iID; }
        }

        [SerializeAttribute]
        public string Country
        {
            get { return m_strCountry; }
        }

        [SerializeAttribute]
        public string Operator
        {
            get { return m_strOperator; }
        }

        [SerializeAttribute]
        public string Username
        {
            get { return m_strUsername; }
        }

        [SerializeAttribute]
        public string Password
        {
            get { return m_strPassword; }
        }

        [SerializeAttribute("apn")]
        public string APN
        {
            get { return m_strAPN; }
        }

        [SerializeAttribute("dns1")]
        public string DNS1
        {
            get { return m_strDNS1; }
        }

        [SerializeAttribute("dns2")]
        public string DNS2
        {
            get { return m_strDNS2; }
        }

        [SerializeAttribute]
        public string Description
        {
            get { return m_strDescription; }
        }

    }
}
