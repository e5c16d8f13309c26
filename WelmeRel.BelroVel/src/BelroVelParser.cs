using System;
using System.Text;
using WelmeRel.Online.Net;
using Privitix.Buffer.CRC;
using Privitix.Buffer;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;

namespace WelmeRel.BelroVel
{
	public class BelroVelParser : Privitix.Nmea.IPoolParser
	{
        /// <summary>
        /// Expects yyyyMMddHHmmss and returns UTC. A year of 2000 or below, or a length other than
        /// 14, gives DateTime.MinValue. The year is read first, so a string shorter than 4
        /// characters throws.
        /// </summary>
        public static DateTime BelroVelParseDateTime(string strDateTime)
        {
            // Check to make sure that the date is valid
            // Protection against buffer overflow
            int iYear = Int32.Parse(strDateTime.Substring(0, 4));
            if (!(iYear > 2000))
                return DateTime.MinValue;

            if (strDateTime.Length != 14)
                return DateTime.MinValue;
            
            return new DateTime(Int32.Parse(strDateTime.Substring(0, 4)), Int32.Parse(strDateTime.Substring(4, 2)), Int32.Parse(strDateTime.Substring(6, 2)), Int32.Parse(strDateTime.Substring(8, 2)), Int32.Parse(strDateTime.Substring(10, 2)), Int32.Parse(strDateTime.Substring(12, 2)), DateTimeKind.Utc);
        }

        /// <summary>
        /// Big-endian: bytes 01 02 give 258.
        /// </summary>
        public static int ParseUInt16(byte[] arrData, int iIndex)
        {
            return (arrData[iIndex] << 8) | arrData[iIndex + 1];
        }

        /// <summary>
        /// Big-endian: a first byte of 0x80 or more gives a negative int.
        /// </summary>
        public static int ParseInt32(byte[] arrData, int iIndex)
        {
            return (arrData[iIndex] << 24) | (arrData[iIndex + 1] << 16) | (arrData[iIndex + 2] << 8) | arrData[iIndex + 3];
        }


        private static byte[] m_arrPrefix1 = System.Text.Encoding.ASCII.GetBytes("$$");
        private static byte[] m_arrPrefix2 = System.Text.Encoding.ASCII.GetBytes("$T");
        private static byte[] m_arrPostfix1 = System.Text.Encoding.ASCII.GetBytes("\r\n");
        /// <summary>
        /// Holds all incoming bytes until a complete frame is found. Write discards the contents
        /// rather than overflow its 2048 bytes.
        /// </summary>
        private Privitix.Buffer.Circular m_cirbuf = new Privitix.Buffer.Circular(2048);

        /// <summary>
        /// Returns one sentence per call, or null when none is ready, so callers loop until null.
        /// Whichever prefix appears first wins: "$$" text frames end at CR LF, and "$T" binary
        /// frames are sized by their length field.
        /// </summary>
        public BelroVelSentence NextSentence()
        {
            //24 start bit $$ (ASCII)
            //n+1 data length (n+1)
            //nAttribute variable
            //2 CRC check
            //2 ending $B (ASCII)



            // Find start bit in buffer
            // Find end bit(CRLR) in buffer
            // There could potentially be multiple start/end markers in a packet, so we will need to cycle through them
            // So read the packet, check CRC, if valid then return

            byte[] arrTotal = null; ;

            int iIndexWeFoundPrefix1 = m_cirbuf.FindData(m_arrPrefix1);
            int iIndexWeFoundPrefix2 = m_cirbuf.FindData(m_arrPrefix2);

            // Nothing buffered can start a frame, so it is discarded.
            if (iIndexWeFoundPrefix1 == -1 && iIndexWeFoundPrefix2 == -1)
            {
                m_cirbuf.Reset();

                return null;
            }

            if ((iIndexWeFoundPrefix2 == -1 || (iIndexWeFoundPrefix1<iIndexWeFoundPrefix2 && iIndexWeFoundPrefix1!=-1)))
            {
                // Set start index
                m_cirbuf.Seek(iIndexWeFoundPrefix1);

                // Find previous location of prefix
                int iIndexWeFoundPostfix = m_cirbuf.FindData(m_arrPostfix1);

                // The frame is incomplete; the bytes stay buffered until more data arrives.
                if (iIndexWeFoundPostfix == -1)
                {
                    return null;
                }

                // + 2 So we get {cr} {lf} 
                arrTotal = m_cirbuf.Read(iIndexWeFoundPostfix + 2);

                if (arrTotal != null)
                {
                    // A byte below 0x0A rejects the text frame. Its bytes are already consumed, so
                    // it is dropped.
                    foreach (byte b in arrTotal)
                    {
                        if (b < 0x0A)
                        {
                            arrTotal = null;
                            break;
                        }
                    }
                }
            }
            else
                if ((iIndexWeFoundPrefix1 == -1 || (iIndexWeFoundPrefix2 < iIndexWeFoundPrefix1 && iIndexWeFoundPrefix2 != -1)))
                {
                    // Set start index
                    m_cirbuf.Seek(iIndexWeFoundPrefix2);

                    // Since this is a binary type of message we can't search for {cr} {lf} but we can read the length
                    // first read all the available bytes in buffer and check that valid length
                    arrTotal = m_cirbuf.Peek(0, m_cirbuf.UsedLength);

                    // Wait until the start bits and the length field are in the buffer
                    if (arrTotal == null || arrTotal.Length < 4)
                        return null;

                    // The length at offset 2 counts everything after the prefix, so the whole
                    // frame is length + 2. For example, 00 40 gives 66 bytes.
                    int iLength = ParseUInt16(arrTotal, 2) + 2;

                    // A report must at least hold the CRC and the ending
                    if (iLength < 6)
                    {
                        // Skip the start bits so the rest of the buffer can be searched
                        m_cirbuf.Seek(m_arrPrefix2.Length);
                        return null;
                    }

                    // If all of message is in buffer than we may continue 
                    if (arrTotal.Length == iLength)
                    {
                        // Seek to the end of theATAV report
                        m_cirbuf.Seek(iLength);
                    }
                    else if (arrTotal.Length > iLength)
                    {
                        // Read from this spot
                        arrTotal = m_cirbuf.Read(iLength);
                    }
                    else
                        arrTotal = null;

                    // Check crc
                    if (arrTotal != null)
                    {
                        // The CRC covers all but the last six bytes, which are the four hex CRC
                        // characters and the ending. A mismatch drops the frame, which has already
                        // been consumed.
                        BelroVelCRC16 crc = new BelroVelCRC16();

                        ushort crc1 = crc.Calc(arrTotal, 0, arrTotal.Length - 6);
                        ushort crc2 = crc.GetCRCFromData(arrTotal);

                        if (crc1 != crc2)
                            arrTotal = null;
                    }
                }

            return (arrTotal == null ? null : new BelroVelSentence(arrTotal));
        }

		public void Reset()
		{
			m_cirbuf.Reset();
		}

        public byte[] ReadBuffer()
        {
            return m_cirbuf.Read(m_cirbuf.UsedLength);
        }

        // "*<cr><lf>" (* {cr} {lf})  >> Replace the {cr} {lf} after the * with spaces

        public int Write(byte[] arrData)
        {
            if (arrData == null)
                return 0;

            // we could potentially scan onlly the first 4 
            for (int i = 0; i < (arrData.Length-5); i++)
            {
                // A '*' followed two bytes later by CR LF has that CR LF turned into spaces, so it
                // cannot end a text sentence early. The caller's array is changed in place.
                if (arrData[i] == 0x2A && arrData[i + 3] == 0x0D && arrData[i + 4] == 0x0A)
                {
                    // replace the {cr} {lf} with spaces
                    arrData[i + 4] = arrData[i + 3] = 0x20; 
                }
            }

            // If the new data would not fit, everything buffered is discarded first.
            if (arrData.Length + m_cirbuf.UsedLength > m_cirbuf.Length)
            {
                m_cirbuf.Reset();
            }

            m_cirbuf.Write(arrData);
            return arrData.Length;
        }

        public void Write(string strData)
        {
            Write(System.Text.Encoding.ASCII.GetBytes(strData));
        }

		/// <summary>
		/// Returns null when the sentence is neither a report nor an RFID report.
		/// </summary>
		public static BelroVelBase CreateBase(BelroVelSentence tSen)
		{
			BelroVelBase tRsp = null;

            if (BelroVelReport.IsReport(tSen))
			{
				tRsp = new BelroVelReport(tSen);
			}
            else if (BelroVelReportRfid.IsReportRfid(tSen))
            {
                tRsp = new BelroVelReportRfid(tSen);
            }

            return tRsp;
		}
	}
}
