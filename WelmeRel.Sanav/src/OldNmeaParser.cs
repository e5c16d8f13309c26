using Privitix.Buffer;
using Privitix.Nmea;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// NMEA parser of the old kind: a sentence runs from '$' or '!' to the '*' and the two
    /// checksum digits, whatever follows them (Sanav reports put their status fields after the
    /// checksum of the RMC on the same line), and must carry a valid checksum. Bytes up to the
    /// next start are skipped.
    /// </summary>
    public class OldNmeaParser : Parser
    {
        private static readonly byte[][] m_arrStartPrefix = new byte[][] { new byte[] { (byte)'$' }, new byte[] { (byte)'!' } };
        private static readonly byte[] m_arrCrLf = new byte[] { 13, 10 };

        private Circular m_cirBuf = new Circular(8192);

        public override int Write(byte[] arrData, int iStartIndex, int iLength)
        {
            if (m_cirBuf.UsedLength + iLength > m_cirBuf.Length)
                m_cirBuf.Reset();

            return m_cirBuf.Write(arrData, iStartIndex, iLength);
        }

        /// <summary>
        /// The next sentence, returned as "$...*hh" and CR LF; null until one is complete. A
        /// sentence whose checksum is wrong is dropped.
        /// </summary>
        public override Sentence NextSentence()
        {
            while (true)
            {
                int iStart = m_cirBuf.FindData(m_arrStartPrefix);
                if (iStart == -1)
                {
                    m_cirBuf.Reset();
                    return null;
                }
                m_cirBuf.Seek(iStart);

                int iStar = m_cirBuf.FindData((byte)'*');
                if (iStar == -1 || m_cirBuf.UsedLength < iStar + 3)
                    return null;

                // A new start before the '*' means the first sentence was cut short.
                int iNext = m_cirBuf.FindData(m_arrStartPrefix, 1);
                if (iNext != -1 && iNext < iStar)
                {
                    m_cirBuf.Seek(iNext);
                    continue;
                }

                byte[] arrSentence = m_cirBuf.ReadAndAppend(iStar + 3, m_arrCrLf);
                if (ValidateSentence(arrSentence))
                    return CreateSentence(arrSentence);
            }
        }

        public override void Reset()
        {
            m_cirBuf.Reset();
        }

        public override byte[] ReadBuffer()
        {
            return m_cirBuf.UsedLength > 0 ? m_cirBuf.Read(m_cirBuf.UsedLength) : null;
        }
    }
}
