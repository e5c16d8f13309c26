using System;

using Privitix.Buffer;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.Fendavo
{
    /// <summary>
    /// An implementation of IParser specific to the Fendavo devices' specifications
    /// </summary>
    public class FendavoParser : Parser
    {
        /// <summary>
        /// Every packet starts with two 0x29 bytes and ends with a single 0x0D byte.
        /// </summary>
        public static readonly byte[] bArrPacketHeader = {0x29,0x29};
        public static readonly byte[] bArrPacketEnd = { 0x0D };

        /// <summary>
        /// Holds bytes across writes so a packet split over several reads can still be assembled.
        /// </summary>
        private Circular m_circBuffer = new Circular(8000);

        /// <summary>
        /// Gets the next message in the parser buffer
        /// </summary>
        /// <returns>Returns null if no message was available or an Fendavo report</returns>
        public FendavoReport NextReport()
        {
            try
            {
                FendavoReport report = null;

                if (m_circBuffer.UsedLength > 0)
                {
                    // The end is given by the big-endian length in bytes 3-4, which counts the bytes
                    // after it up to and including the end byte; an incomplete packet waits for more.
                    int iStartIndex = m_circBuffer.FindData(bArrPacketHeader);
                    byte[] bArrLength = iStartIndex > -1 ? m_circBuffer.Peek(iStartIndex + 3, 2) : null;
                    int iEndIndex = bArrLength != null ? iStartIndex + ((bArrLength[0] << 8) | bArrLength[1]) + 4 : -1;

                    if (iStartIndex > -1 && iEndIndex > iStartIndex && iEndIndex < m_circBuffer.UsedLength)
                    {
                        // Bytes before the header are discarded; the packet is then read including
                        // its end byte.
                        m_circBuffer.Seek(iStartIndex);//Seek till found header
                        report = new FendavoReport(m_circBuffer.Read(iEndIndex - iStartIndex + 1));
                    }
                }
                return report;
            }
            catch (Exception ex)
            {
                // Any parse failure, including a checksum mismatch, is raised as a
                // FormatException.
                throw new FormatException("Could not parse message", ex);
            }
        }

        public void Write(byte[] bArrPacket)
        {
            m_circBuffer.Write(bArrPacket);
        }
    }
}
