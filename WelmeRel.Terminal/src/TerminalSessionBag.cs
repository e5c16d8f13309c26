/*
 * Holds one terminal session as a read-only, serializable record: session ID, user, last use, an
 * optional device, phone, IMEI, and listener port and transport. Values come either from the
 * constructors or from a parsed row, and afterwards only getters expose them. The protocol is
 * stored in one of two places depending on whether a device is present, and the Protocol getter
 * reads from the matching place.
 */
using Privitix.Nmea;
using Privitix.Serialization;
using System;
using WelmeRel.Online.Directory;

namespace WelmeRel.Terminal
{
    [Serialize("TerminalSession")]
    public class TerminalSessionBag
    {
        long m_lngID = 0;
        /// <summary>
        /// Nullable struct; when it is set, the device carries the protocol and
        /// m_strConnectionProtocol stays null.
        /// </summary>
        DeviceBag? m_bagDevice = null;
        string m_strUsername = null;
        DateTime m_dtLastUsed = DateTime.MinValue;
        /// <summary>
        /// Only the direct constructors fill this; the row constructor leaves it null.
        /// </summary>
        int[] m_arrAppIDs = null;
        /// <summary>
        /// Phone and IMEI are filled only from a row; both direct constructors leave them null.
        /// </summary>
        string m_strPhone = null;
        string m_strIMEI = null;
        string m_strConnectionProtocol = null;
        /// <summary>
        /// 0 means no listener port; the row constructor keeps it at 0 unless the field parses to a
        /// positive integer.
        /// </summary>
        int m_iListenerPort = 0;
        string m_strListenerTransport = null;

        /// <summary>
        /// Shorthand for a session without listener settings: it passes port 0 and transport null.
        /// </summary>
        public TerminalSessionBag(long lngID, DeviceBag? bagDevice, string strUsername, DateTime dtLastUsed, int[] arrAppIDs, string strConnectionProtocol)
            : this(lngID, bagDevice, strUsername, dtLastUsed, arrAppIDs, strConnectionProtocol, 0, null)
        {
        }

        public TerminalSessionBag(long lngID, DeviceBag? bagDevice, string strUsername, DateTime dtLastUsed, int[] arrAppIDs, string strConnectionProtocol, int iListenerPort, string strListenerTransport)
        {
            this.m_lngID = lngID;
            this.m_bagDevice = bagDevice;
            this.m_strUsername = strUsername;
            this.m_dtLastUsed = dtLastUsed;
            this.m_arrAppIDs = arrAppIDs;
            this.m_strConnectionProtocol = strConnectionProtocol;
            this.m_iListenerPort = iListenerPort;
            this.m_strListenerTransport = strListenerTransport;
        }

        public TerminalSessionBag(FRROW row)
        {
            // long.Parse throws when the field is not a valid integer, so a row without a usable
            // session ID cannot be loaded.
            m_lngID = long.Parse(row.GetField("TerminalSessionID"));

            int iDeviceID = 0;
            // A device is built only for an ID above 0; for example "0", "-3" or text that doesn't
            // parse all take the else branch.
            if (int.TryParse(row.GetField("DeviceID"), out iDeviceID) && iDeviceID > 0)
            {
                // Only the ID, name and protocol come from the row; every other argument is passed
                // as MinValue, null or default.
                m_bagDevice = new DeviceBag(iDeviceID, DateTime.MinValue, row.GetField("DeviceName"), false, double.MinValue, null, default(Privitix.Message.MSISDN), null, null, null, null, null, int.MinValue, null, int.MinValue, row.GetField("Protocol"), int.MinValue, int.MinValue, int.MinValue, int.MinValue, int.MinValue);
            }
            else
            {
                m_bagDevice = null;
                // Without a device, the row protocol is kept here so the Protocol getter still has
                // a value.
                this.m_strConnectionProtocol = row.GetField("Protocol");
            }

            m_strUsername = row.GetField("Username");
            m_dtLastUsed = (DateTime)FRVAL.ToValue(row.GetField("LastUsed"), typeof(DateTime));
            m_arrAppIDs = null;

            m_strPhone = row.GetField("PhoneNumner");
            m_strIMEI = row.GetField("IMEI");

            int iParsedValue = 0;
            // Zero, negative or unparsable ports are ignored, leaving the field at 0.
            if (int.TryParse(row.GetField("ListenerPort"), out iParsedValue) && iParsedValue > 0)
            {
                this.m_iListenerPort = iParsedValue;
            }
            this.m_strListenerTransport = row.GetField("ListenerTransport");
        }

        [Serialize("id")]
        public long ID
        {
            get { return m_lngID; }
        }

        [Serialize]
        public DeviceBag? Device
        {
            get { return m_bagDevice; }
        }

        [Serialize]
        public string Username
        {
            get { return m_strUsername; }
        }

        [Serialize]
        public DateTime LastUsed
        {
            get { return m_dtLastUsed; }
        }

        [Serialize]
        public int[] AppIDs
        {
            get { return m_arrAppIDs; }
        }

        [Serialize]
        public string Phone
        {
            get { return m_strPhone; }
        }

        [Serialize]
        public string IMEI
        {
            get { return m_strIMEI; }
        }

        /// <summary>
        /// Device protocol if Device != null, else the connection protocol
        /// </summary>
        [Serialize]
        public string Protocol
        {
            // Value is read only after the null check, because reading Value on an empty nullable
            // throws.
            get { return this.m_bagDevice != null ? this.m_bagDevice.Value.ProtocolID : this.m_strConnectionProtocol; }
        }

        [Serialize]
        public int ListenerPort
        {
            get { return m_iListenerPort; }
        }

        [Serialize]
        public string ListenerTransport
        {
            get { return m_strListenerTransport; }
        }

        public override string ToString()
        {
            // Reports DeviceID 0 for a session without a device, for example "Session for admin
            // DeviceID 0".
            return string.Format("Session for {0} DeviceID {1}", m_strUsername, (m_bagDevice != null ? m_bagDevice.Value.ID : 0));
        }
    }
}
