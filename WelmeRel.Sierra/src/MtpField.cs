using System;
using System.Collections.Generic;
using System.Text;


namespace WelmeRel.Sierra
{
    /// <summary>
    /// MT_ARI_DIO_ALM_ACK has the same value as MT_SR_MP_NAME, so both names encode to the same
    /// byte and share one key in MtpPacket.
    /// </summary>
    public enum MtpFieldID
    {
        MT_UNKNOWN = -1, 
        MT_ENGINE_ID = 0,                           /** Engine Id field */
        MT_SR_MP_NAME = 1,                          /** Field for profile name */
        MT_SR_GPS_TAIP,                             /** Field of GPS report in TAIP Format  */
        MT_SR_GPS_NMEA,                             /** Field of GPS report in NMEA Format  */
        MT_SR_RSSI_MEAS,                            /** Field for RSSI measurement */
        MT_SR_IO_STATUS,                            /** Field of I/O status information */
        MT_ARI_DIO_ALM_ACK = 1                      /** Alarm acknowledge field - ARI DIO module  */ 
    }

    /// <summary>
    /// One MTP field: an ID byte and its argument bytes. The wire form and the text form are built
    /// once and then cached.
    /// </summary>
    public class MtpField
    {
        MtpFieldID m_fieldID = MtpFieldID.MT_UNKNOWN;
        byte[] m_arrArgument = null;
        byte[] m_arrComplete = null;
        Dictionary<string, object> m_dicStatus = null;
        string m_strToString = null;

        public MtpField(MtpFieldID fieldID, byte[] arrArgument)
        {
            if (arrArgument == null)
            {
                throw new ArgumentException("MTP field argument cannot be null");
            }
            m_fieldID = fieldID;
            // The caller's array is kept as it is. Later changes to it show up in the getters, but
            // not in an already cached ToByteArray or ToString result.
            m_arrArgument = arrArgument;
        }

        public MtpField(MtpFieldID fieldID, byte bData) : this(fieldID, new byte[] { bData }) { }

        public MtpField(MtpFieldID fieldID, string strData, Encoding enc)
        {
            m_fieldID = fieldID;
            m_arrArgument = enc.GetBytes(strData);
        }

        /// <summary>
        /// Returns the raw bytes of this field
        /// </summary>
        /// <returns></returns>
        public byte[] GetAsByteArray(){
            return m_arrArgument;
        }

        /// <summary>
        /// Returns this field parsed as a byte value
        /// </summary>
        /// <returns></returns>
        public byte GetAsByte()
        {
            // Throws IndexOutOfRangeException on an empty argument.
            return m_arrArgument[0];
        }

        /// <summary>
        /// Returns this field parsed as LE unicode text
        /// </summary>
        /// <returns></returns>
        public string GetAsUnicode()
        {
            return Encoding.Unicode.GetString(m_arrArgument);
        }

        /// <summary>
        /// Returns this field parsed as ascii text
        /// </summary>
        /// <returns></returns>
        public string GetAsAscii()
        {
            return Encoding.ASCII.GetString(m_arrArgument);
        }

        /// <summary>
        /// Returns this field parsed as a short value
        /// </summary>
        /// <returns></returns>
        public short GetAsShort()
        {
            // Big-endian and needs at least 2 bytes. For example, 0x01 0x02 gives 258, and 0xFF
            // 0xFF gives -1 after the cast to short.
            return (short)((m_arrArgument[0] << 8) + m_arrArgument[1]);
        }

        /// <summary>
        /// Returns this field parsed as a integer value
        /// </summary>
        /// <returns></returns>
        public int GetAsInteger()
        {
            // Big-endian and needs at least 4 bytes. For example, 0x00 0x00 0x01 0x00 gives 256.
            return (m_arrArgument[0] << 24) + (m_arrArgument[1] << 16) + (m_arrArgument[2] << 8) + m_arrArgument[3];
        }

        /// <summary>
        /// Returns this field parsed as status enumeration
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> Status
        {
            get
            {
                // The same dictionary instance is returned on every call. Keys are overwritten but
                // never removed.
                if (m_dicStatus == null)
                {
                    m_dicStatus = new Dictionary<string, object>();
                }
                // Convert enums to strings
                Dictionary<MtpStatus, object> dicStatus = GetAsStatusDictionary();
                foreach (MtpStatus status in dicStatus.Keys)
                {
                    m_dicStatus[status.ToString()] = dicStatus[status];
                }
                return m_dicStatus;
            }
        }

        /// <summary>
        /// Returns this field parsed as a status dictionary
        /// </summary>
        /// <returns></returns>
        public Dictionary<MtpStatus, object> GetAsStatusDictionary()
        {
            // A key is present only when its byte exists, so an empty argument gives an empty
            // dictionary.
            if (m_fieldID != MtpFieldID.MT_SR_IO_STATUS)
            {
                throw new InvalidOperationException("Cannot get status from a non MT_SR_IO_STATUS field");
            }
            Dictionary<MtpStatus, object> dicStatus = new Dictionary<MtpStatus, object>();
            int iStatus = 0;
            // Get the first status byte
            if (m_arrArgument.Length >= 1)
            {
                iStatus = m_arrArgument[0];
                // Set status bits
                dicStatus[MtpStatus.Digital1] = ((iStatus & 0x01) == 0);
                dicStatus[MtpStatus.Digital2] = ((iStatus & 0x02) == 0);
                dicStatus[MtpStatus.Digital3] = ((iStatus & 0x04) == 0);
                dicStatus[MtpStatus.Digital4] = ((iStatus & 0x08) == 0);
            }
            if (m_arrArgument.Length >= 2)
            {
                // Get the second status byte
                iStatus = m_arrArgument[1];
                // Set status bits
                dicStatus[MtpStatus.Alarm1] = ((iStatus & 0x10) == 0x10);
                dicStatus[MtpStatus.Alarm2] = ((iStatus & 0x20) == 0x20);
                dicStatus[MtpStatus.Alarm3] = ((iStatus & 0x40) == 0x40);
                dicStatus[MtpStatus.Alarm4] = ((iStatus & 0x80) == 0x80);
            }
            if (m_arrArgument.Length >= 3)
            {
                // Get the third status byte
                iStatus = m_arrArgument[2];
                // Set status bits
                dicStatus[MtpStatus.BatteryLow] = ((iStatus & 0x01) == 0x01);
            }
            if (m_arrArgument.Length >= 4)
            {
                // Get the fourt status byte
                iStatus = m_arrArgument[3];
                // Invert ignition (MTP true = off, GG true = on)
                dicStatus[MtpStatus.Ignition] = (iStatus == 0);
            }
            return dicStatus;
        }

        /// <summary>
        /// Returns a byte array with the complete field, incl field header
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            // The layout is the ID byte, a big-endian 16-bit length, then the data. For example, a
            // 5-byte argument of field 4 gives 04 00 05 followed by the 5 bytes, 8 bytes in all.
            if (m_arrComplete == null)
            {
                // Create the complete byte block
                m_arrComplete = new byte[m_arrArgument.Length + 3];
                int iLength = m_arrArgument.Length;
                m_arrComplete[0] = (byte)m_fieldID;
                // Only the low 16 bits of the length are written, so arguments longer than 65535
                // bytes are not represented.
                m_arrComplete[1] = (byte)((iLength >> 8) & 0xFF);
                m_arrComplete[2] = (byte)(iLength & 0xFF);
                for (int i = 0; i < iLength; i++ )
                {
                    m_arrComplete[i + 3] = m_arrArgument[i];
                }
            }
            // The cached array is shared by every caller.
            return m_arrComplete;
        }

        public override string ToString()
        {
            if (m_strToString == null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(m_fieldID);
                sb.Append(" ");
                // MT_SR_MP_NAME prints only its name. Arguments of length 1, 2 and 4 print as
                // numbers, and any other length prints as ASCII.
                if (m_fieldID == MtpFieldID.MT_SR_MP_NAME)
                {
                    sb = new StringBuilder();
                    sb.Append("MT_SR_MP_NAME ");
                }
                else if (m_arrArgument.Length == 1)
                {
                    sb.Append(GetAsByte());
                }
                else if (m_arrArgument.Length == 2)
                {
                    sb.Append(GetAsShort());
                }
                else if (m_arrArgument.Length == 4)
                {
                    sb.Append(GetAsInteger());
                }
                else
                {
                    sb.Append(GetAsAscii());
                }
                m_strToString = sb.ToString();
            }
            return m_strToString;
        }
    }
}
