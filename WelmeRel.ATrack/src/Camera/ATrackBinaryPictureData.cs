/*
 * Decodes one binary ATrack camera packet: a 24-byte header followed by a block of picture bytes.
 * The constructor keeps the buffer and its count of valid bytes, then Parse reads the header at
 * fixed offsets and copies the picture block into its own array. Because of that copy, later reuse
 * of the buffer cannot change PictureData. IsPictureData is a static check on a whole array, and
 * MessageAsHexString dumps the valid bytes for logging.
 */
using System;
using System.Text;


namespace WelmeRel.ATrack.Camera
{
    public class ATrackBinaryPictureData
    {
        #region Constructors
        /// <summary>
        /// length is the count of valid bytes in arrData, which can be a larger reused buffer; it
        /// bounds parsing and MessageAsHexString.
        /// </summary>
        public ATrackBinaryPictureData(byte[] arrData, int length)
        {
            m_arrBinData = arrData;
            m_binDataLength = length;

            Parse(arrData);
        }
        #endregion

        #region Public methods
        public static bool IsPictureData(byte[] arrData)
        {
            // True only for more than 24 bytes that start with '@R' and whose declared picture
            // size at offset 22 fits in the rest. For a 100-byte array the size may be at most 76.
            // This checks arrData.Length, not a count of valid bytes.
            return ((arrData != null) && (arrData.Length > 24) &&
               (arrData[0] == '@') && (arrData[1] == 'R') &&
              // Length of following packet data can verified

                !((ATrackBinaryParser.ParseUInt16(arrData, 22) > (arrData.Length - 24))));
        }
        #endregion

        #region Public properties
        public string UnitID
        {
            get { return m_strUnitID; }
        }

        public int SeqID
        {
            get { return m_iSeqID; }
        }

        public DateTime RTC
        {
            get { return m_dtRTC; }
        }

        public byte PackageIndex
        {
            get { return m_bPackageIndex; }
        }

        public byte TotalPackages
        {
            get { return m_bTotalPackages; }
        }

        public int PackageSize
        {
            get { return m_iPictureDataSize; }
        }

        public byte[] PictureData
        {
            get { return m_arrPictureData; }
        }

        public string MessageAsHexString
        {
            get
            {
                if (m_arrBinData == null) return string.Empty;

                // Each byte becomes five characters such as "0x4a,", including a comma after the
                // last byte. Only the first m_binDataLength bytes are written.
                StringBuilder sb = new StringBuilder(m_arrBinData.Length * 5);
                for (int i = 0; i < m_binDataLength; i++)
                    sb.AppendFormat("0x{0:x2},", m_arrBinData[i]);

                return sb.ToString();
            }
        }

        #endregion

        #region Protected methods

        protected void Parse(byte[] arrData)
        {
            if (arrData == null) throw new ArgumentNullException("arrData");

            // Data of 24 valid bytes or fewer is left unparsed, and every field keeps its default.
            if (m_binDataLength > 24)
            {
                // Header layout read here: sequence at offset 6, unit ID as a 64-bit number at 8
                // (rendered as decimal text), Unix time at 16, package index at 20, package count
                // at 21, picture size at 22.
                m_iSeqID = ATrackBinaryParser.ParseInt16(arrData, 6);
                m_strUnitID = ATrackBinaryParser.ParseUInt64(arrData, 8).ToString();
                m_dtRTC = ATrackBinaryParser.ParseUnixTime(arrData, 16);
                m_bPackageIndex = arrData[20];
                m_bTotalPackages = arrData[21];
                m_iPictureDataSize = ATrackBinaryParser.ParseUInt16(arrData, 22);

                // The declared size must fit in the valid bytes after the header, otherwise the
                // constructor throws. With length 1030 and size 1000, the copy takes bytes 24 to
                // 1023.
                if (m_binDataLength - 24 >= m_iPictureDataSize)
                {
                    m_arrPictureData = new byte[m_iPictureDataSize];
                    Buffer.BlockCopy(arrData, 24, m_arrPictureData, 0, m_iPictureDataSize);

                    m_iReportLength = 24 + m_iPictureDataSize;
                }
                else
                {
                    throw new InvalidOperationException("Incomplete ATrack picture data packet.");
                }
            }
        }
        #endregion
        #region Member variables

        private byte[] m_arrBinData;
        private int m_binDataLength;
        private int m_iReportLength = 0;

        private int m_iSeqID = 0;
        private DateTime m_dtRTC;
        private byte m_bPackageIndex;
        private byte m_bTotalPackages;

        private int m_iPictureDataSize;
        private byte[] m_arrPictureData;
        private string m_strUnitID;
        #endregion



    }
}
