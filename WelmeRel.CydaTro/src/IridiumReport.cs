using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// A mobile originated message of a unit's Iridium modem as the Iridium gateway delivers it
    /// (SBD DirectIP): protocol revision 1, the overall length (2 bytes), then information
    /// elements (ID 1 byte, length 2 bytes, big-endian): 0x01 header (CDR reference 4, IMEI 15
    /// ASCII digits, session status 1, MOMSN 2, MTMSN 2, session time 4 s since 1970), 0x03
    /// location (flags 1, latitude degrees 1 and thousandths of minutes 2, longitude likewise,
    /// CEP radius 4 km) and 0x02 payload.
    /// </summary>
    public class IridiumReport
    {
        private const byte PROTOCOL_REVISION = 0x01;
        private const byte IEI_HEADER = 0x01;
        private const byte IEI_PAYLOAD = 0x02;
        private const byte IEI_LOCATION = 0x03;

        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        private TrackPoint m_tp = null;
        private string m_strIMEI = null;

        public static bool IsIridiumReport(byte[] arrData)
        {
            return arrData != null && arrData.Length >= 6
                && arrData[0] == PROTOCOL_REVISION
                && arrData.Length == 3 + ((arrData[1] << 8) | arrData[2])
                && arrData[3] == IEI_HEADER;
        }

        public IridiumReport(byte[] arrData)
        {
            if (!IsIridiumReport(arrData))
            {
                throw new FormatException("Not an Iridium message");
            }
            try
            {
                DateTime dtSession = DateTime.MinValue;
                Position pos = null;
                int iOffset = 3;
                while (iOffset + 3 <= arrData.Length)
                {
                    byte bIEI = arrData[iOffset];
                    int iLength = (arrData[iOffset + 1] << 8) | arrData[iOffset + 2];
                    int iData = iOffset + 3;
                    if (bIEI == IEI_HEADER)
                    {
                        m_strIMEI = Encoding.ASCII.GetString(arrData, iData + 4, 15);
                        m_dicStatus["MOMSN"] = (double)((arrData[iData + 20] << 8) | arrData[iData + 21]);
                        dtSession = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(CydaTroBinaryParser.ParseUInt32(arrData, iData + 24));
                    }
                    else if (bIEI == IEI_LOCATION)
                    {
                        byte bFlags = arrData[iData];
                        double dLat = arrData[iData + 1] + CydaTroBinaryParser.ParseUInt16(arrData, iData + 2) / 60000.0;
                        double dLon = arrData[iData + 4] + CydaTroBinaryParser.ParseUInt16(arrData, iData + 5) / 60000.0;
                        // Bit 1 set: south, bit 0 set: west.
                        if ((bFlags & 0x02) != 0) dLat = -dLat;
                        if ((bFlags & 0x01) != 0) dLon = -dLon;
                        pos = new Position(dLon, dLat);
                        m_dicStatus["CEPRadius"] = (double)CydaTroBinaryParser.ParseUInt32(arrData, iData + 7);
                    }
                    iOffset = iData + iLength;
                }
                if (pos != null)
                {
                    m_tp = new TrackPoint(pos, null, dtSession, true);
                }
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse Iridium message", ex);
            }
        }

        public string IMEI
        {
            get { return m_strIMEI; }
        }

        /// <summary>
        /// The position the Iridium network located the modem at, null without a location element.
        /// </summary>
        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }
    }
}
