using Privitix.Buffer;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using System.Text;
namespace WelmeRel.Sanav
{
    /// <summary>
    /// Scans buffered raw bytes for runs of digits that parse as an IMEI and returns them one at a
    /// time.
    /// </summary>
    public class IMEIParser : IPoolParser
    {
        /// <summary>
        /// Longest digit run kept; once a run reaches this length, the next digit restarts
        /// collection at zero.
        /// </summary>
        private const int m_iIMEIMaxLength = 17;
        // If it is less than 14 then it is only the serial number (data is separated by commas, so there is a comma after IMEI)
        private const int m_iIMEIMinLength = 14;
        private Circular m_cirBuf = null;
        private byte[] m_arrIMEI = new byte[m_iIMEIMaxLength];
        private int m_iIMEIIndex = 0;
        private bool m_bAllowUnsafe = false;
        

        public IMEIParser()
        {
            // Incoming data is held in a 1024-byte circular buffer; Write reports how much
            // actually fit.
            m_cirBuf = new Circular(1024);
        }

        /// <summary>
        /// Writes a byte array to the buffer.
        /// </summary>
        /// <returns>Number of bytes actually written.</returns>
        public int Write(byte[] arrBuf)
        {
            return m_cirBuf.Write(arrBuf);
        }

        /// <summary>
        /// Converts the string to a byte array and writes the result to the buffer
        /// using ASCII encoding.
        /// </summary>
        /// <returns>Number of bytes actually written.</returns>
        public int Write(string strData)
        {
            int iRetVal = 0;

            if (strData != null)
            {
                iRetVal = Write(Encoding.ASCII.GetBytes(strData));
            }

            return iRetVal;
        }

        /// <summary>
        /// Resets the buffer and therefor empties it.
        /// </summary>
        public void Reset()
        {
            // The partial digit run is cleared together with the buffer so stale digits cannot
            // join new data.
            m_iIMEIIndex = 0;
            m_cirBuf.Reset();
        }

        /// <summary>
        /// Returns all the data in the buffer as a byte array. The buffer will be
        /// empty after the call.
        /// </summary>
        public byte[] ReadBuffer()
        {
            return m_cirBuf.Read(m_cirBuf.UsedLength);
        }

        public int EmptyLength
        {
            get
            {
                return m_cirBuf.EmptyLength;
            }
        }

        public bool AllowUnsafe
        {
            get
            {
                return m_bAllowUnsafe;
            }

            set
            {
                m_bAllowUnsafe = value;
            }
        }

        /// <summary>
        /// Extracts a complete sentence from the internal buffer. The buffer will
        /// be updated so that the returned sentence will be removed.
        /// </summary>
        /// <returns>One IMEI or null if there is nothing to return.</returns>
        public string NextIMEI()
        {
            string strSentence = null;
            byte[] arrByte = new byte[1];

            // Consumes one byte per pass until an IMEI is found or the buffer is empty; consumed
            // bytes are not put back.
            while (m_cirBuf.UsedLength > 0 && strSentence == null)
            {
                m_cirBuf.Read(arrByte, 0 , 1);

                char inByte = (char)arrByte[0];

                if (inByte >= '0' && inByte <= '9')
                {
                    if (m_iIMEIIndex < m_iIMEIMaxLength)
                    {
                        m_arrIMEI[m_iIMEIIndex] = arrByte[0];
                        m_iIMEIIndex++;
                    }
                    else
                    {
                        m_iIMEIIndex = 0;
                    }
                    
                    // From 14 to 17 digits each extra digit triggers a parse attempt, so the first
                    // valid prefix found is returned. Example: with 15 digits buffered, a 14-digit
                    // prefix that parses is returned first.
                    if (m_iIMEIIndex >= m_iIMEIMinLength &&
                        m_iIMEIIndex <= m_iIMEIMaxLength)
                    {
                        string tempIMEI = Encoding.ASCII.GetString(m_arrIMEI, 0, m_iIMEIIndex);
                        
                        IMEI? result;

                        if (IMEI.TryParse(tempIMEI, out result))
                        {
                            strSentence = tempIMEI;

                            // The run ends with the IMEI found, so digits after it start a new
                            // run on the next call.
                            m_iIMEIIndex = 0;
                            break;
                        }
                    }
                }
                else
                {
                    // With AllowUnsafe, any run of 8 or more digits ended by a non-digit is
                    // returned without IMEI validation.
                    if (m_bAllowUnsafe && m_iIMEIIndex >= 8)
                    {
                        strSentence = Encoding.ASCII.GetString(m_arrIMEI, 0, m_iIMEIIndex);
                    }
                    
                    // Any non-digit ends the current run, so an IMEI must be a contiguous digit
                    // sequence.
                    m_iIMEIIndex = 0;
                }
            }

            return strSentence;
        }
    }
}
