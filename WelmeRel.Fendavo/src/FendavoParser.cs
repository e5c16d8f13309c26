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
                    // The first 0x0D after the header is taken as the end, so a 0x0D inside the
                    // payload or checksum cuts the packet short and it fails to parse.
                    int iStartIndex = m_circBuffer.FindData(bArrPacketHeader);
                    int iEndIndex = iStartIndex > -1 ? m_circBuffer.FindData(bArrPacketEnd, iStartIndex) : -1;

                    if (iStartIndex > -1 && iEndIndex > iStartIndex)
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
