/*
 * Builds one MTP packet as a byte array from a message ID, a device ID and an ordered list of
 * fields. Callers set the two properties and add fields, then call ToByteArray. ToByteArray writes
 * a 15-byte header and then each field's bytes in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Sierra
{
    public class MtpBuilder
    {
        MtpMessageID m_mtpMessageID;
        int m_iDeviceID = 0;
        List<MtpField> m_listField = new List<MtpField>();
        public MtpMessageID MessageID
        {
            set
            {
                m_mtpMessageID = value;
            }
        }
        public Int32 DeviceID
        {
            set
            {
                m_iDeviceID = value;
            }
        }

        public void AddField(MtpField filed)
        {
            m_listField.Add( filed);
        }

       
        /// <summary>
        /// Each field's ToByteArray runs twice, once to size the buffer and once to copy. It must
        /// return the same length both times, or the copy overruns or leaves trailing zeros.
        /// </summary>
        public  byte[] ToByteArray()
        {
            int totalFiledLength = 0;
            foreach(MtpField filed in m_listField)
            {
                totalFiledLength += filed.ToByteArray().Length;
            }
            // The length prefix counts the 13 header bytes after itself plus the field bytes. For
            // example, one 4-byte field gives 17, a 19-byte buffer, and field data at index 15.
            int packetLength = totalFiledLength+13;
            byte[] DataBuffer=new byte[packetLength+2];
            // Both lengths are written big-endian, and only their low 16 bits are kept.
            DataBuffer[0]=(byte)(packetLength >> 8);
            DataBuffer[1]=(byte)(packetLength);
            DataBuffer[2]=0; //Version
            DataBuffer[3]=1; //Reserved
            // The device ID is written big-endian over bytes 4–7. It is 0 if DeviceID was never
            // set.
            DataBuffer[4]=(byte)(m_iDeviceID >> 24 & 0xff);
            DataBuffer[5]=(byte)(m_iDeviceID >> 16 & 0xff);
            DataBuffer[6]=(byte)(m_iDeviceID >> 8 & 0xff );
            DataBuffer[7]=(byte)(m_iDeviceID  & 0xff );
            DataBuffer[8]= 0; //SEQUENCE
            DataBuffer[9]= 0; //SubSeq
            DataBuffer[10]= 0; //TOTAL
            DataBuffer[11]= 0;
            // Only the low 8 bits of the message ID are written.
            DataBuffer[12]=(byte)m_mtpMessageID;
            DataBuffer[13]=(byte)(totalFiledLength >> 8 & 0xff);
            DataBuffer[14]=(byte)(totalFiledLength  & 0xff );
            Int32 index = 15;
            foreach(MtpField field in m_listField)
            {
                byte[] currentBytes = field.ToByteArray();
                for (int i = 0; i < currentBytes.Length; i++)
                {
                    DataBuffer[index++] = currentBytes[i];
                }
            }
            return DataBuffer;
        }
    }
}
