/*
 * Decodes one MTP message body into a message ID and a table of fields keyed by field ID number.
 * MtpParser supplies the body, along with the device ID it read from the surrounding frame, and
 * callers read the result through GetField and MtpField's accessors.
 */
using System;
using System.Collections.Generic;
using Privitix.Buffer;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.Sierra
{
    public class MtpPacket
    {
        int m_iDeviceID = 0;
        MtpMessageID m_msgID = MtpMessageID.MT_SUM_REG_IND;
        /// <summary>
        /// Keyed by the numeric field ID, so MT_SR_MP_NAME and MT_ARI_DIO_ALM_ACK, which are both
        /// 1, share one slot, and a repeated ID keeps its last occurrence.
        /// </summary>
        Dictionary<int, MtpField> m_dicFields = new Dictionary<int, MtpField>();

        byte[] m_arrPacket = null;

        public MtpPacket(int iDeviceID, byte[] arrPacket)
        {
            m_iDeviceID = iDeviceID; // Usually the serial number
            m_Parse(arrPacket);
            m_arrPacket = arrPacket;
        }

        public int DeviceID
        {
            get { return m_iDeviceID; }
        }

        public MtpMessageID MessageID
        {
            get{ return m_msgID; }
        }

        public MtpField GetField( MtpFieldID fieldID )
        {
            MtpField field = null;
            if (m_dicFields.ContainsKey((int)fieldID))
            {
                field = m_dicFields[(int)fieldID];
            }
            // Null when the packet had no field with this ID.
            return field;
        }

        void m_Parse(byte[] arrPacket)
        {
            try
            {
                Privitix.Buffer.Circular cirBuf = new Privitix.Buffer.Circular(arrPacket.Length);
                cirBuf.Write(arrPacket);
                m_msgID = (MtpMessageID)cirBuf.ReadByte();
                // The loop below is driven by the bytes left in the buffer, not by this count.
                int iFieldCount = cirBuf.ReadShort(true);
                while (cirBuf.UsedLength > 0)
                {
                    MtpFieldID fieldID = (MtpFieldID)cirBuf.ReadByte();
                    // Each field header has the same layout as in MtpField.ToByteArray: one ID
                    // byte, then a two-byte length.
                    int iCount = cirBuf.ReadShort(true);
                    // Is there enough data to read this field?
                    if (iCount <= cirBuf.UsedLength)
                    {
                        byte[] arrArg = cirBuf.Read(iCount);
                        MtpField field = new MtpField(fieldID, arrArg);
                        string strX = field.ToString();
                        m_dicFields[(int)fieldID] = field;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception raised while parsing comes out as this one, without the original
                // as its inner exception.
                throw new MtpFormatException("Could not parse MTP packet content");
            }
        }
    }
}
