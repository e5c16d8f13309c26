using System;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Sync message an X8 unit sends on its GPRS connection at the sync interval to keep it open:
    /// 0xFA 0xF8, a sequence number (2 bytes) and the unit ID (4 bytes), little-endian. The server
    /// echoes it back as the acknowledgement.
    /// </summary>
    public class CydaTroSyncMessage
    {
        private const int LENGTH = 8;

        private byte[] m_arrData = null;
        private int m_iSequence = 0;
        private string m_strUnitID = null;

        public static bool IsSyncMessage(byte[] arrData)
        {
            return arrData != null && arrData.Length >= LENGTH && arrData[0] == 0xFA && arrData[1] == 0xF8;
        }

        public CydaTroSyncMessage(byte[] arrData)
        {
            if (!IsSyncMessage(arrData))
            {
                throw new FormatException("Not a sync message");
            }
            m_arrData = new byte[LENGTH];
            Array.Copy(arrData, m_arrData, LENGTH);
            m_iSequence = arrData[2] | (arrData[3] << 8);
            m_strUnitID = ((uint)(arrData[4] | (arrData[5] << 8) | (arrData[6] << 16) | (arrData[7] << 24))).ToString();
        }

        /// <summary>
        /// The unit ID, e.g. "1012345678" ("10" and the last 8 IMEI digits, as the GPRS setup
        /// command sets it).
        /// </summary>
        public string UnitID
        {
            get { return m_strUnitID; }
        }

        public int Sequence
        {
            get { return m_iSequence; }
        }

        public byte[] ToByteArray()
        {
            return m_arrData;
        }

        public override string ToString()
        {
            return string.Format("Sync {0} unit {1}", m_iSequence, m_strUnitID);
        }
    }
}
