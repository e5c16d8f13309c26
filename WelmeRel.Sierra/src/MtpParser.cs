using System;
using Privitix.Buffer;

namespace WelmeRel.Sierra
{
    /// <summary>
    /// Splits a byte stream into RNAP frames. Each frame is a 2-byte length, a 10-byte header, then
    /// the MTP body.
    /// </summary>
    public class MtpParser
    {
        Circular m_cirBuf = new Circular(2048);
        /// <summary>
        /// This is the length of the frame being assembled; 0 means the next 2 bytes are a length
        /// prefix. It persists across calls, so a frame may arrive split over several writes.
        /// </summary>
        int m_iRnapLength = 0;

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public void Write(byte[] arrData, int iStartIndex, int iLength)
        {
            m_cirBuf.Write(arrData, iStartIndex, iLength);
        }

        public void Write(byte[] arrData)
        {
            Write(arrData, 0, arrData.Length);
        }

        /// <summary>
        /// Returns at most one packet per call, so callers loop until it returns null.
        /// </summary>
        public MtpPacket NextPacket()
        {
            MtpPacket packet = null;
            int iLastLen = 0;
            while (! (m_iRnapLength == 0 && m_cirBuf.UsedLength < 2))
            {
                // Some senders count the 2-byte prefix in the length. For example, a prefix of 50
                // with exactly 48 bytes buffered is treated as 48.
                if (!(m_iRnapLength == 0) && m_iRnapLength == (m_cirBuf.UsedLength + 2))
                    m_iRnapLength -= 2;
                // Bail out? There is not enough data to build a packet
                if (m_iRnapLength > m_cirBuf.UsedLength)
                    break;
                // No data consumed since the last round, give up
                if (iLastLen == m_cirBuf.UsedLength)
                {
                    m_nlog.Warn("Parser got into endless loop");
                    m_cirBuf.Reset();
                    break;
                }
                iLastLen = m_cirBuf.UsedLength;
                // New RNAP packet, length is 2 bytes
                if (m_iRnapLength == 0)
                {
                    int iLen = m_cirBuf.ReadShort(true);
                    // Lengths outside 11 to 1420 are treated as garbage, and the whole buffer is
                    // discarded.
                    if ( iLen <= 1420 && iLen > 10 )
                    {
                        m_iRnapLength = iLen;
                    }
                    else
                    {
                        m_cirBuf.Reset();
                        break;
                    }
                }
                else
                {                   
                    // 0 Destination cast ID = 1 byte <br>
                    // 1 Version = 1 byte <br>
                    // 2-5 Device ID = 4 bytes <br>
                    // 6-9 Seq # = 4 bytes <br>
                    // 10-End MTP message = Variable <br>
                    m_cirBuf.Seek(1);
                    int iVer = m_cirBuf.ReadByte();
                    // Any version other than 1 discards the whole buffer.
                    if (iVer != 1)
                    {
                        m_nlog.Warn("Unexpected MTP applicaiton ID {0}", iVer);
                        m_cirBuf.Reset();
                        break;
                    }
                    int iDeviceID = m_cirBuf.ReadInteger(true);
                    // This skips the sequence number.
                    m_cirBuf.Seek(4);
                    // Read the MTP packet
                    try
                    {
                        // The body is the frame length minus the 10 header bytes.
                        packet = new MtpPacket(iDeviceID, m_cirBuf.Read(m_iRnapLength - 10));
                    }
                    catch (System.Exception ex)
                    {
                        m_nlog.Error(ex.GetType().ToString(), ex);

                    }
                    // The frame is consumed even when parsing failed, so the next round reads a
                    // fresh length prefix.
                    m_iRnapLength = 0;
                }
                // Succeeded in extracting a packet?
                if (packet != null)
                {
                    // Yes, return the MTP packet
                    break;
                }
            }
            return packet;
        }
    }
}
