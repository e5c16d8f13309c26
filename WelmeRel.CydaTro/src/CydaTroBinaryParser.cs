using System;
using Privitix.Buffer;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Cuts the byte stream of a unit in binary format into messages (see CydaTroBinaryBase for
    /// the frame), and reads the big-endian numbers and times of the frames.
    /// </summary>
    public class CydaTroBinaryParser
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Message types (offset 2) of the frames from the unit.
        /// </summary>
        public const byte TYPE_REPORT = 0x00;
        public const byte TYPE_AT = 0x01;
        public const byte TYPE_TEXT = 0x02;
        public const byte TYPE_HEARTBEAT = 0x03;
        public const byte TYPE_GARMIN = 0x04;
        public const byte TYPE_REPORT_MSG = 0x05;
        public const byte TYPE_ERROR = 0x06;

        private Circular m_cirBuf = new Circular(8192);

        #region Numbers

        public static int ParseUInt16(byte[] arrData, int iOffset)
        {
            return (arrData[iOffset] << 8) | arrData[iOffset + 1];
        }

        /// <summary>
        /// Signed 24 bit, e.g. altitude below sea level.
        /// </summary>
        public static int ParseInt24(byte[] arrData, int iOffset)
        {
            int iValue = (arrData[iOffset] << 16) | (arrData[iOffset + 1] << 8) | arrData[iOffset + 2];
            if ((iValue & 0x800000) != 0)
            {
                iValue -= 0x1000000;
            }
            return iValue;
        }

        public static int ParseInt32(byte[] arrData, int iOffset)
        {
            return (arrData[iOffset] << 24) | (arrData[iOffset + 1] << 16) | (arrData[iOffset + 2] << 8) | arrData[iOffset + 3];
        }

        public static long ParseUInt32(byte[] arrData, int iOffset)
        {
            return (uint)ParseInt32(arrData, iOffset);
        }

        public static ulong ParseUInt64(byte[] arrData, int iOffset)
        {
            return ((ulong)(uint)ParseInt32(arrData, iOffset) << 32) | (uint)ParseInt32(arrData, iOffset + 4);
        }

        /// <summary>
        /// Six bytes: year after 2000, month, day, hour, minute, second (UTC). Throws on a date
        /// that does not exist, such as all zeros.
        /// </summary>
        public static DateTime ParseDateTime(byte[] arrData, int iOffset)
        {
            return new DateTime(2000 + arrData[iOffset], arrData[iOffset + 1], arrData[iOffset + 2],
                arrData[iOffset + 3], arrData[iOffset + 4], arrData[iOffset + 5], DateTimeKind.Utc);
        }

        #endregion

        public void Write(byte[] arrData)
        {
            if (arrData == null)
                return;
            // Data that does not fit drops what is buffered, as the ASCII parsers do.
            if (m_cirBuf.UsedLength + arrData.Length > m_cirBuf.Length)
            {
                m_cirBuf.Reset();
            }
            m_cirBuf.Write(arrData);
        }

        public void Reset()
        {
            m_cirBuf.Reset();
        }

        /// <summary>
        /// The buffered bytes not yet returned as messages, left in the buffer.
        /// </summary>
        public byte[] PeekBuffer()
        {
            return m_cirBuf.UsedLength > 0 ? m_cirBuf.Peek(0, m_cirBuf.UsedLength) : null;
        }

        /// <summary>
        /// The next complete message, or null until more data arrives. Data that is not a frame
        /// from the unit (for example ASCII sentences) is dropped; a frame that does not parse is
        /// logged and skipped.
        /// </summary>
        public CydaTroBinaryBase NextMessage()
        {
            while (m_cirBuf.UsedLength >= 6)
            {
                // A sync message is answered on the ASCII path; here it is passed over.
                if (m_cirBuf.UsedLength >= 8 && CydaTroSyncMessage.IsSyncMessage(m_cirBuf.Peek(0, 8)))
                {
                    m_cirBuf.Seek(8);
                    continue;
                }

                byte[] arrHeader = m_cirBuf.Peek(0, 6);
                byte bType = arrHeader[2];
                if (arrHeader[3] != CydaTroBinaryBase.FROM_UNIT || bType > TYPE_ERROR)
                {
                    m_cirBuf.Reset();
                    return null;
                }

                int iLength;
                if (bType == TYPE_REPORT)
                {
                    if (m_cirBuf.UsedLength < 16)
                        return null;
                    iLength = 16 + ParseUInt16(m_cirBuf.Peek(0, 16), 14);
                }
                else
                {
                    iLength = 6 + ParseUInt16(arrHeader, 4);
                }

                if (iLength > m_cirBuf.Length)
                {
                    m_cirBuf.Reset();
                    return null;
                }
                if (m_cirBuf.UsedLength < iLength)
                    return null;

                byte[] arrFrame = m_cirBuf.Read(iLength);
                try
                {
                    return m_Create(bType, arrFrame);
                }
                catch (FormatException ex)
                {
                    m_nlog.ErrorException(string.Format("Skipped binary frame of type {0}", bType), ex);
                }
            }
            return null;
        }

        private static CydaTroBinaryBase m_Create(byte bType, byte[] arrFrame)
        {
            switch (bType)
            {
                case TYPE_REPORT: return new CydaTroBinaryReport(arrFrame);
                case TYPE_AT: return new CydaTroBinaryATResponse(arrFrame);
                case TYPE_TEXT: return new CydaTroBinaryText(arrFrame);
                case TYPE_HEARTBEAT: return new CydaTroBinaryHeartbeat(arrFrame);
                case TYPE_GARMIN: return new CydaTroBinaryGarminFMI(arrFrame);
                case TYPE_REPORT_MSG: return new CydaTroBinaryReportMSG(arrFrame);
                default: return new CydaTroBinaryError(arrFrame);
            }
        }
    }
}
