using System;
using Privitix.Message;
using System.Collections.Generic;
using System.Text;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Bundles one device record as a value type. Each field is set once in the 30-parameter
    /// constructor, and every other constructor ends up there. After construction, the only field
    /// any member writes is ToString's cached text. Values are read back only through getter-only
    /// properties.
    /// </summary>
    [Serialize("Device")]
    public struct DeviceBag
    {
        /// <summary>
        /// Exposed by the ID property, which is serialized under the name "id".
        /// </summary>
        private int m_iID;
        private DateTime m_dtCreated;

        private string m_strDeviceName;
        private bool m_bHidePosition;
        /// <summary>
        /// Stored and returned unchanged as Proximity; nothing in this struct reads or checks its
        /// range.
        /// </summary>
        private double m_dblProximity;
        private string m_strIMEI;

        /// <summary>
        /// Read only by the MSISDN getter and by ToString, which skips it when IsEmpty() reports
        /// true.
        /// </summary>
        private MSISDN m_msisdn;

        private string m_strEmail;

        private string m_strAPN;
        private string m_strGPRSUsername;
        private string m_strGPRSPassword;
        /// <summary>
        /// LastIP and LastPort form one address pair, and StaticIP and StaticPort form another; the
        /// constructors fill them from separate parameters and never derive one pair from the
        /// other.
        /// </summary>
        private string m_strLastIP;
        private int m_iLastPort;
        private string m_strStaticIP;
        private int m_iStaticPort;
        private string m_strProtocolID;
        /// <summary>
        /// Four of the seven constructors take this value; the shortest overload fills it with 0.
        /// </summary>
        private int m_intProfileId;
        private int m_iProtocolVersionID;
        private int m_iMsgFieldDictionaryID;
        private int m_iDeviceDefinitionID;
        private int m_iMobileNetworkID;
        /// <summary>
        /// Longitude and latitude are double.MinValue when the bag comes from an overload without
        /// coordinates; the constructors at 48, 60, 72 and 86 supply that value.
        /// </summary>
        double m_dblLongitude;
        double m_dblLatitude;
        /// <summary>
        /// Holds DateTime.MinValue when built through the overloads at 48, 60 or 72; the one at 86
        /// takes a real time stamp while leaving both coordinates at double.MinValue.
        /// </summary>
        DateTime m_dtTimeStamp;
        private int m_iOwnerID;
        private string m_strOwnerUsername;
        private string m_strOwnerName;
        private string m_strOwnerEmail;
        private string m_strDevicePassword;
        /// <summary>
        /// Holds null when built through the overloads at 48, 60, 98 or 110, because the chain
        /// reaches the full constructor with a null list.
        /// </summary>
        private IEnumerable<OneWireBag> m_lstOneWireVariables;

        /// <summary>
        /// Shortest overload. It fixes the profile id at 0, both coordinates at double.MinValue and
        /// the time stamp at DateTime.MinValue, and the three owner strings and the device password
        /// at String.Empty. It then passes these 29 arguments to the overload at 110, which adds a
        /// null one-wire list.
        /// </summary>
        public DeviceBag( int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition, 
            double dblProximity, string strIMEI, MSISDN msisdn, 
            string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword, 
            string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
            int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork, 
            int iOwnerID) : this( iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,  
            strAPN, strGPRSUsername, strGPRSPassword,0,strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID, 
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, double.MinValue, double.MinValue, DateTime.MinValue, iOwnerID, String.Empty, String.Empty, String.Empty, String.Empty)
        {

        }

        /// <summary>
        /// Same path as the overload above, but the caller supplies the profile id instead of 0.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
           double dblProximity, string strIMEI, MSISDN msisdn,
           string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
           int intProfileId,string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
           int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork,
           int iOwnerID)
            : this(iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,
            strAPN, strGPRSUsername, strGPRSPassword, intProfileId,strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID,
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, double.MinValue, double.MinValue, DateTime.MinValue, iOwnerID, String.Empty, String.Empty, String.Empty, String.Empty)
        {

        }
        /// <summary>
        /// Goes straight to the full constructor with no position, empty owner strings, and the
        /// caller's password and one-wire list. The List is stored as an IEnumerable reference, not
        /// copied, so later changes to that list show through OneWireVariables.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
            double dblProximity, string strIMEI, MSISDN msisdn,
            string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
            int intProfileId, string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
            int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork,
            int iOwnerID,
            string strDevicePassword,
            List<OneWireBag> lstOneWireVariables)
            : this(iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,
            strAPN, strGPRSUsername, strGPRSPassword, intProfileId, strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID,
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, double.MinValue, double.MinValue, DateTime.MinValue, iOwnerID, String.Empty, String.Empty, String.Empty, strDevicePassword, lstOneWireVariables)
        {

        }
        /// <summary>
        /// Differs from the overload above only in taking a time stamp. A bag built here can report
        /// a real TimeStamp while Longitude and Latitude still hold double.MinValue.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
            double dblProximity, string strIMEI, MSISDN msisdn,
            string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
            int intProfileId, string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
            int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork, DateTime dtTimeStamp,
            int iOwnerID,string strDevicePassword, IEnumerable<OneWireBag> lstOneWireVariables)
            : this(iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,
            strAPN, strGPRSUsername, strGPRSPassword, intProfileId, strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID,
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, double.MinValue, double.MinValue, dtTimeStamp, iOwnerID, String.Empty, String.Empty, String.Empty, strDevicePassword, lstOneWireVariables)
        {

        }
        /// <summary>
        /// Takes a position and owner details but no password. It passes String.Empty as the device
        /// password to the overload at 110, so OneWireVariables ends up null.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
          double dblProximity, string strIMEI, MSISDN msisdn,
          string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
          int intProfileId, string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
          int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork, 
          double dblLongitude, double dblLatitude, DateTime dtTimeStamp, int iOwnerID,
           string strOwnerUsername, string strOwnerName,string strOwnerEmail)
            : this(iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,
            strAPN, strGPRSUsername, strGPRSPassword, intProfileId, strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID,
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, dblLongitude, dblLatitude, dtTimeStamp, iOwnerID, strOwnerUsername, strOwnerName, strOwnerEmail, String.Empty)
        {
        }
        /// <summary>
        /// Adds the device password to the overload above and forwards null as the one-wire list.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
          double dblProximity, string strIMEI, MSISDN msisdn,
          string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
          int intProfileId, string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID,
          int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork,
          double dblLongitude, double dblLatitude, DateTime dtTimeStamp, int iOwnerID,
           string strOwnerUsername, string strOwnerName, string strOwnerEmail,string strDevicePassword)
            : this(iID, dtCreated, strDeviceName, bHidePosition, dblProximity, strIMEI, msisdn, strEmail,
            strAPN, strGPRSUsername, strGPRSPassword, intProfileId, strLastIP, iLastPort, strStaticIP, iStaticPort, strProtocolID,
            iProtocolVersionID, iMsgFieldDictionaryID, iDeviceDefinitionID, iMobileNetwork, dblLongitude, dblLatitude, dtTimeStamp, iOwnerID, strOwnerUsername, strOwnerName, strOwnerEmail, strDevicePassword, null)
        {
        }

        /// <summary>
        /// The only constructor that assigns fields; every other overload reaches it in one or two
        /// hops. Parameters map one to one onto fields, with no checks, so null strings and
        /// sentinel numbers are kept as given.
        /// </summary>
        public DeviceBag(int iID, DateTime dtCreated, string strDeviceName, bool bHidePosition,
            double dblProximity, string strIMEI, MSISDN msisdn,
            string strEmail, string strAPN, string strGPRSUsername, string strGPRSPassword,
            int intProfileId,string strLastIP, int iLastPort, string strStaticIP, int iStaticPort, string strProtocolID, 
            int iProtocolVersionID, int iMsgFieldDictionaryID, int iDeviceDefinitionID, int iMobileNetwork,
            double dblLongitude, double dblLatitude, DateTime dtTimeStamp,  int iOwnerID,
           string strOwnerUsername, string strOwnerName, string strOwnerEmail,string strDevicePassword,IEnumerable<OneWireBag> lstOneWireVariables)
        {
            m_iID = iID;
            m_dtCreated = dtCreated;
            m_strDeviceName = strDeviceName;
            m_bHidePosition = bHidePosition;
            m_dblProximity = dblProximity;
            m_strIMEI = strIMEI;
            m_msisdn = msisdn;
            m_strEmail = strEmail;
            m_strAPN = strAPN;
            m_strGPRSUsername = strGPRSUsername;
            m_strGPRSPassword = strGPRSPassword;
            m_intProfileId = intProfileId;
            m_strLastIP = strLastIP;
            m_iLastPort = iLastPort;
            m_strStaticIP = strStaticIP;
            m_iStaticPort = iStaticPort;
            m_strProtocolID = strProtocolID;
            m_iProtocolVersionID = iProtocolVersionID;
            m_iMsgFieldDictionaryID = iMsgFieldDictionaryID;
            m_iDeviceDefinitionID = iDeviceDefinitionID;
            // The parameter named iMobileNetwork lands in the field read by MobileNetworkID.
            m_iMobileNetworkID = iMobileNetwork;
            m_dblLongitude = dblLongitude;
            m_dblLatitude = dblLatitude;
            m_dtTimeStamp = dtTimeStamp;
            m_iOwnerID = iOwnerID;
            m_strOwnerUsername = strOwnerUsername;
            m_strOwnerName = strOwnerName;
            m_strOwnerEmail = strOwnerEmail;
            m_strDevicePassword = strDevicePassword;
            // A struct constructor has to assign every field, so the cache is set here too. Null
            // is also what tells ToString that the text has not been built yet for this value.
            m_strToString = null;
            // The reference is kept as passed and may be null.
            m_lstOneWireVariables = lstOneWireVariables;
        }
        #region Properties
        [Serialize("id")]
        public int ID
        {
            get { return m_iID; } 
        }
        [Serialize]
        public DateTime Created
        {
            get { return m_dtCreated; }
        }
        [Serialize]
        public String Name
        {
            get { return m_strDeviceName; }
        }
        [Serialize("hidePosition")]
        public bool HidePosition
        {
            get { return m_bHidePosition; }
        }
        [Serialize]
        public double Proximity
        {
            get {  return m_dblProximity ; }
        }
        [Serialize("imei")]
        public string IMEI
        {
            get { return m_strIMEI; }
        }
        [Serialize("msisdn")]
        public MSISDN MSISDN
        {
            get {  return m_msisdn ; }
        }
        [Serialize]
        public string Email
        {
            get { return m_strEmail; }
        }
        [Serialize("apn")]
        public string APN
        {
            get {  return m_strAPN ; }
        }
        [Serialize("gprsUsername")]
        public string GPRSUsername
        {
            get {  return m_strGPRSUsername ; }
        }
        [Serialize("gprsPassword")]
        public string GPRSPassword
        {
            get {  return m_strGPRSPassword ; }
        }
        [Serialize]
        public string LastIP
        {
            get { return m_strLastIP; }
        }
        [Serialize]
        public int LastPort
        {
            get { return m_iLastPort; }
        }
        [Serialize]
        public string StaticIP
        {
            get { return m_strStaticIP; }
        }
        [Serialize]
        public int StaticPort
        {
            get { return m_iStaticPort; }
        }
        [Serialize]
        public string ProtocolID
        {
            get { return m_strProtocolID; }
        }
        [Serialize]
        public int ProfileId
        {
            get { return m_intProfileId; }
        }
        [Serialize]
        public int ProtocolVersionID
        {
            get { return m_iProtocolVersionID; }
        }
        [Serialize]
        public int MsgFieldDictionaryID
        {
            get { return m_iMsgFieldDictionaryID; }
        }
        [Serialize]
        public int DeviceDefinitionID
        {
            get { return m_iDeviceDefinitionID; }
        }
        [Serialize]
        public int MobileNetworkID
        {
            get { return m_iMobileNetworkID; }
        }

        /// <summary>
        /// If the device has sent a position the last reported logitude of the device is returned.
        /// If no position has been sent at all Double.MinValue is returned.
        /// </summary>
        [Serialize]
        public double Longitude
        {
            // The double.MinValue case described above comes only from the constructor chain; the
            // getter itself does no check or conversion.
            get { return m_dblLongitude; }
        }

        /// <summary>
        /// If the device has sent a position the last reported latitude of the device is returned.
        /// If no position has been sent at all Double.MinValue is returned.
        /// </summary>
        [Serialize]
        public double Latitude
        {
            get { return m_dblLatitude; }
        }
        [Serialize]
        public DateTime TimeStamp
        {
            // Pair this with the coordinate sentinels when deciding whether a position exists,
            // since the overload at 86 sets a time without coordinates.
            get { return m_dtTimeStamp; }
        }
        [Serialize]
        public int OwnerID
        {
            get { return m_iOwnerID; }
        }
        [Serialize]
        public string OwnerUsername
        {
            get
            {
                return m_strOwnerUsername;
            }
        }
        [Serialize]
        public string OwnerName
        {
            get
            {
                return m_strOwnerName;
            }
        }
        [Serialize]
        public string OwnerEmail
        {
            get
            {
                return m_strOwnerEmail;
            }
        }
        [Serialize]
        public string DevicePassword
        {
            get
            {
                return m_strDevicePassword;
            }
        }
        [Serialize]
        public IEnumerable<OneWireBag> OneWireVariables
        {
            get
            {
                // Callers should expect null here for bags built through the overloads at 48, 60,
                // 98 and 110.
                return m_lstOneWireVariables;
            }
        }
        #endregion

        /// <summary>
        /// Lazily built result of ToString; null means not built yet. Because DeviceBag is a
        /// struct, the cache lives in whichever copy ToString runs on. Copies taken before the
        /// first call still hold null and build their own text.
        /// </summary>
        private string m_strToString;
        /// <summary>
        /// Joins the owner username, IMEI, MSISDN, email and static IP into one line, leaving out
        /// empty pieces. It builds the text on the first call and returns the stored string
        /// afterwards.
        /// </summary>
        public override string ToString()
        {
            // An all-empty record produces String.Empty, which is not null, so even that result is
            // cached and not rebuilt.
            if (m_strToString == null)
            {
                StringBuilder sb = new StringBuilder();
                // The username is written with no separator, and every later piece brings its own
                // leading space. For example, username "u1" with IMEI "35" gives "u1 IMEI=35",
                // while an empty username with the same IMEI gives " IMEI=35", with a leading
                // space.
                if (!String.IsNullOrEmpty(m_strOwnerUsername))
                {
                    sb.Append(m_strOwnerUsername);
                }

                // Only the IMEI gets a label; the MSISDN, email and static IP follow with a bare
                // space.
                if (!String.IsNullOrEmpty(m_strIMEI))
                {
                    sb.Append(" IMEI=");
                    sb.Append(m_strIMEI);
                }

                // The MSISDN is appended in whatever form StringBuilder renders that type;
                // emptiness is decided by its IsEmpty method rather than by a string test.
                if (!this.m_msisdn.IsEmpty())
                {
                    sb.Append(" ");
                    sb.Append(m_msisdn);
                }
                if (!String.IsNullOrEmpty(m_strEmail))
                {
                    sb.Append(" ");
                    sb.Append(m_strEmail);
                }
                
                // Only the static address goes into the text; the last IP, the ports and every
                // password are left out.
                if (!String.IsNullOrEmpty(m_strStaticIP))
                {
                    sb.Append(" ");
                    sb.Append(m_strStaticIP);
                }
                // No field changes after construction, so the stored text stays in step with the
                // values of this copy for as long as it lives.
                m_strToString = sb.ToString();
            }
            return m_strToString;
            
        }
    }
}
