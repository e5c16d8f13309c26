/*
 * Recognises keep-alive packets, which are 10 or 12 bytes long and start with 0xFE 0x02. The
 * constructor parses the packet: for the 12-byte form, bytes 2 to 9 become a decimal UnitID, and
 * for the 10-byte form UnitID stays null. Response is the received array itself.
 */
using System;

namespace WelmeRel.ATrack
{
    public class ATrackKeepAlive
    {
        private byte[] m_arrResponse = null;
        private string m_strUnitID = null;

        public ATrackKeepAlive(byte[] arrData)
        {
            m_Parse(arrData);
        }

        #region Properties

        public static bool IsKeepAlive(byte[] arrData)
        {
            // Keep alive works for both RCU (12) and iTrack/iCAN (10)
            return arrData != null && (arrData.Length == 12 || arrData.Length == 10) && arrData[0] == 0xFE && arrData[1] == 0x02;
        }

        /// <summary>
        /// A 24-byte packet with the same 0xFE 0x02 start is reported separately and is not
        /// accepted by IsKeepAlive.
        /// </summary>
        public static bool IsInvalidKeepAlive(byte[] arrData)
        {
            return arrData != null && arrData.Length == 24 && arrData[0] == 0xFE && arrData[1] == 0x02;
        }

        public string UnitID
        {
            get
            {
                return m_strUnitID;
            }
        }

        public byte[] Response
        {
            get
            {
                return m_arrResponse;
            }
        }

        #endregion

        #region Helper methods

        private void m_Parse(byte[] arrData)
        {
            // The constructor does not call IsKeepAlive, so any length other than 12 leaves UnitID
            // null.
            if (arrData.Length == 12)
            {
                // Unit ID can assume 64 bits of value.
                byte[] bUnitID = new byte[8];
                Array.Copy(arrData, 2, bUnitID, 0, 8);

                // The Unit ID is sent in big endian order,
                // so reverse it on little endian machines.
                if (BitConverter.IsLittleEndian)
                {                    
                    Array.Reverse(bUnitID);
                }

                // Example: bytes 2 to 9 of 00 00 00 00 00 00 01 2C read big-endian as 300, giving
                // UnitID "300".
                m_strUnitID = BitConverter.ToUInt64(bUnitID, 0).ToString();               
            }

            // This stores a reference to the caller's array, not a copy.
            m_arrResponse = arrData;
        }

        #endregion
    }
}
