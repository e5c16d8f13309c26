/*
 * Decodes one complete Fendavo packet, as cut from the stream by FendavoParser, into a command
 * type, serial number and checksum and, for position uploads, a TrackPoint plus a Status
 * dictionary. The layout is 0x29 0x29, command byte, big-endian length, four serial bytes,
 * payload, XOR checksum and end byte. The constructor parses first and builds the reply second,
 * because the reply needs CommandType and CheckSum. A short packet or bad checksum throws
 * FormatException; FendavoProtocol sends GetAck to the device when it is not null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Privitix.Geo;

namespace WelmeRel.Fendavo
{
    /// <summary>
    /// An enumeration of the Command type values accepted on the Ack and Command messages
    /// </summary>
    public enum FendavoCommands : int
    {
        /// <summary>
        /// Unlisted command bytes still convert to a FendavoCommands value; ParseReportData then
        /// skips the payload and GenerateAck builds no reply, but the serial number and checksum
        /// are still read and checked.
        /// </summary>
        Login = 0xB1,
        LoginConfirmation = 0x21,
        PositionDataUpload = 0x80,
    }

    /// <summary>
    /// A representation of an Fendavo message report
    /// </summary>
    public class FendavoReport
    {
        private byte[] m_bArrData = null;
        private byte[] m_bArrAckData = null;

        #region Properties
            public FendavoCommands CommandType { get; private set; }
            public string DeviceSerialNumber { get; private set; }
            public int CheckSum { get; private set; }
            public TrackPoint TrackPoint { get; private set; }
            /// <summary>
            /// Like TrackPoint, stays null except for PositionDataUpload, so callers check
            /// HasTrackPoint or HasStatusData before use.
            /// </summary>
            public Dictionary<string, Object> Status { get; private set; }

            public bool HasTrackPoint { get { return TrackPoint != null; } }
            public bool HasStatusData { get { return Status != null; } }
        #endregion Properties

        public FendavoReport(byte[] bArrData)
        {
            // The array reference is kept as passed, and ToByteArray hands back this same array.
            m_bArrData = bArrData;
            
            ParseReportData();
            GenerateAck();
        }

        private void GenerateAck()
        {
            byte[] bArrAckData = null;

            // Only Login yields a reply; for every other type m_bArrAckData stays null and GetAck
            // returns null, so the protocol sends nothing.
            switch (CommandType)
            {
                case FendavoCommands.Login:
                    bArrAckData = GenerateLoginConfirmation();
                    break;
                case FendavoCommands.PositionDataUpload:
                    break;
                default:
                    break;
            }


            m_bArrAckData = bArrAckData;
        }

        private byte[] GenerateLoginConfirmation()
        {
            // The length counts the five bytes after the length field: echoed checksum, login
            // command, 0x06, new checksum and end byte, giving a 10-byte reply.
            short sLength = 5;
            List<byte> bConfirmation = new List<byte>();

            bConfirmation.AddRange(new byte[] { 0x29, 0x29 });//Header
            bConfirmation.Add((byte)FendavoCommands.LoginConfirmation);//Commmand Type
            byte[] bLength = BitConverter.GetBytes(sLength);
            // BitConverter gives host byte order; on a little-endian host the reversal yields 0x00
            // 0x05, the high-byte-first order the parser reads.
            Array.Reverse(bLength);
            bConfirmation.AddRange(bLength); // Length
            bConfirmation.Add((byte)CheckSum); // Checksum of the received report
            bConfirmation.Add((byte)FendavoCommands.Login); // Login Command Type
            bConfirmation.Add(0x06);//Alwais 0x06 for login confirmation
            byte bChecksum = 0;
            // XOR over all eight bytes added so far, header included; the end byte is appended
            // afterwards, so it is not covered.
            for (int i = 0; i < bConfirmation.Count; i++)
            {
                bChecksum ^= bConfirmation[i];
            }
            bConfirmation.Add(bChecksum); // Checksum
            bConfirmation.Add(0x0D);

            return bConfirmation.ToArray();
        }

        /// <summary>
        /// Parses all the data of the report
        /// </summary>
        private void ParseReportData()
        {
            int iCheckSum = 0;
            string sbDeviceNumber = "";

            //Header, command type, length, serial number, checksum and end byte
            EnsureLength(11);

            int iPosition = 0;
            iPosition += 2;//Duplicated header

            CommandType = (FendavoCommands)Enum.ToObject(typeof(FendavoCommands), m_bArrData[iPosition++]);//Command type
            // Big-endian, e.g. 0x00 0x28 gives 40, so the packet must then be at least 45 bytes.
            int iCommandLength = (m_bArrData[iPosition++] << 8) | m_bArrData[iPosition++];

            //The length counts the bytes following the length field, up to and including the end byte
            EnsureLength(iCommandLength + 5);

            // Each serial byte becomes at least two decimal digits, the middle two after flipping
            // bit 7 with XOR 0x80; e.g. 0x0C 0x8D 0x96 0x21 gives 12, 13, 22, 33 and the serial
            // "12132233". A value over 99 gives three digits.
            sbDeviceNumber += string.Format("{0:D2}", m_bArrData[iPosition++]);
            sbDeviceNumber += string.Format("{0:D2}", m_bArrData[iPosition++] ^ 0x80);
            sbDeviceNumber += string.Format("{0:D2}", m_bArrData[iPosition++] ^ 0x80);
            sbDeviceNumber += string.Format("{0:D2}", m_bArrData[iPosition++]);


            DeviceSerialNumber = sbDeviceNumber;

            switch (CommandType)
            {
                case FendavoCommands.PositionDataUpload:
                    ParsePositionData(iPosition);
                    break;
                case FendavoCommands.Login:
                default:
                    break;
            }

            // Covers every byte but the last two (the checksum itself and the end byte), and runs
            // only after the payload is parsed, so a payload error surfaces before a checksum
            // mismatch.
            for (int i = 0; i < m_bArrData.Length - 2; i++)
            {
                iCheckSum ^= m_bArrData[i];
            }
            CheckSum = iCheckSum;

            if (CheckSum != m_bArrData[m_bArrData.Length - 2]) throw new FormatException("Unexpected Checksum value");
        }

        /// <summary>
        /// Parses the Position data of a report
        /// </summary>
        /// <param name="iStartPosition"></param>
        private void ParsePositionData(int iStartPosition)
        {
            //Position and status data, followed by checksum and end byte
            EnsureLength(iStartPosition + 25 + 2);

            // The 25 bytes checked above are 6 date, 4 latitude, 4 longitude, 2 speed, 2 heading,
            // one alarm byte, 3 mileage and 3 status bytes.
            DateTime dtReportTime = ParseDateTime(iStartPosition);
            iStartPosition += 6;
            double dLatitude = ParseCoordinate(iStartPosition);
            iStartPosition += 4;
            double dLongitude = ParseCoordinate(iStartPosition);
            iStartPosition += 4;
            //2 data bytes each for speed and heading in BCD
            double dSpeed = ReadIntFromBCD(m_bArrData[iStartPosition++]) * 100 + ReadIntFromBCD(m_bArrData[iStartPosition++]);
            // Each value is two BCD bytes with the first worth hundreds; e.g. 0x01 0x25 gives 125
            // km/h, and 0x03 0x15 a heading of 315.
            double dHeading = ReadIntFromBCD(m_bArrData[iStartPosition++]) * 100 + ReadIntFromBCD(m_bArrData[iStartPosition++]);

            // Position takes longitude first.
            TrackPoint = new TrackPoint(new Position(dLongitude,dLatitude), new Velocity(dSpeed, dHeading, SpeedUnits.Kph), dtReportTime);
            ParseStatusData(iStartPosition); 
        }

        private void ParseStatusData(int iStartPosition)
        {
            int iPosition = iStartPosition;

            if (Status == null) { Status = new Dictionary<string, object>(); }

            iPosition++; //Alarm status byte index
            double dMileage = (m_bArrData[iPosition++] << 16) | (m_bArrData[iPosition++] << 8) | (m_bArrData[iPosition++]);
            Status.Add("Mileage", dMileage);
            // Status bits are read inverted: a 0 bit gives true.
            Status.Add("ACC", !IsBitActive(m_bArrData[iPosition], 0));
            Status.Add("SelfDefineAlarm1", !IsBitActive(m_bArrData[iPosition], 1));
            Status.Add("SelfDefineAlarm2", !IsBitActive(m_bArrData[iPosition], 2));
            Status.Add("SelfDefineAlarm3", !IsBitActive(m_bArrData[iPosition], 3));
            Status.Add("SelfDefineAlarm4", !IsBitActive(m_bArrData[iPosition], 4));
            Status.Add("FuelPumpCut", !IsBitActive(m_bArrData[iPosition], 5));
            Status.Add("SignIn", !IsBitActive(m_bArrData[iPosition], 6));
            Status.Add("Defencing", !IsBitActive(m_bArrData[iPosition], 7));//byte 1 done

            iPosition++;
            
            Status.Add("SOS", !IsBitActive(m_bArrData[iPosition], 0));
            Status.Add("OverSpeed", !IsBitActive(m_bArrData[iPosition], 1));
            Status.Add("StopOverTime", !IsBitActive(m_bArrData[iPosition], 2));
            Status.Add("OutAreaAlarm", !IsBitActive(m_bArrData[iPosition], 3));
            Status.Add("InAreaAlarm", !IsBitActive(m_bArrData[iPosition], 4));
            Status.Add("SelfDefineAlarm5", !IsBitActive(m_bArrData[iPosition], 5));
            Status.Add("SelfDefineAlarm6", !IsBitActive(m_bArrData[iPosition], 6));
            Status.Add("SelfDefineAlarm7", !IsBitActive(m_bArrData[iPosition], 7));

            iPosition++;
            Status.Add("FatigueDriving", !IsBitActive(m_bArrData[iPosition], 0));
            Status.Add("NeedReply", (IsBitActive(m_bArrData[iPosition], 1)));
            Status.Add("AbnormalTemperature", !IsBitActive(m_bArrData[iPosition], 2));

        }

        private void EnsureLength(int iRequiredLength)
        {
            if (m_bArrData == null || m_bArrData.Length < iRequiredLength) throw new FormatException("Unexpected report length");
        }

        /// <summary>
        /// Masks the bit and shifts it down to 0 or 1, e.g. 0x04 with index 2 gives 1.
        /// </summary>
        private bool IsBitActive(byte bData, int iBitIndex)
        {
            return ((bData & (1 << iBitIndex)) >> iBitIndex) == 1;
        }

        /// <summary>
        /// Parses the DateTime data of a report
        /// </summary>
        /// <param name="iStartPosition"></param>
        private DateTime ParseDateTime(int iStartPosition)
        {
            // Six BCD bytes from year to second, with a year byte 0x00 to 0x99 mapping to 2000 to
            // 2099 and the time taken as UTC; an impossible value such as month 13 makes the
            // DateTime constructor throw, and NextReport wraps that in FormatException.
            int iYear = 2000 + ReadIntFromBCD(m_bArrData[iStartPosition++]);
            int iMonth = ReadIntFromBCD(m_bArrData[iStartPosition++]);
            int iDay = ReadIntFromBCD(m_bArrData[iStartPosition++]);
            int iHour = ReadIntFromBCD(m_bArrData[iStartPosition++]);
            int iMinute = ReadIntFromBCD(m_bArrData[iStartPosition++]);
            int iSecond = ReadIntFromBCD(m_bArrData[iStartPosition++]);
            return new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// Parses the Coordinates data of a report
        /// </summary>
        /// <param name="iStartPosition"></param>
        private double ParseCoordinate(int iStartPosition)
        {
            // Bit 7 of the first byte is the sign flag: when it is clear, masking leaves the byte
            // unchanged and the result is positive. The next three nibbles are degrees and the
            // last five are minutes in thousandths; e.g. 0x02 0x23 0x07 0x50 gives 22 degrees and
            // 30.750 minutes, so 22 + 30.75/60 = 22.5125.
            int iFirstByte = (m_bArrData[iStartPosition] & 0x7F);
            bool bNorthSouth = iFirstByte == m_bArrData[iStartPosition++];
            double dTmpLatitude = ((iFirstByte & 0x70) >> 4) * Math.Pow(10, 2) +
                                (iFirstByte & 0x0F) * Math.Pow(10, 1) +
                                ((m_bArrData[iStartPosition] & 0xF0) >> 4) * Math.Pow(10, 0);

            double dTmpLatitude2 = Convert.ToDouble((m_bArrData[iStartPosition++] & 0x0F) * Math.Pow(10, 4)) +
                                ((m_bArrData[iStartPosition] & 0xF0) >> 4) * Math.Pow(10, 3) +
                                (m_bArrData[iStartPosition++] & 0x0F) * Math.Pow(10, 2) +
                                ((m_bArrData[iStartPosition] & 0xF0) >> 4) * Math.Pow(10, 1) +
                                (m_bArrData[iStartPosition] & 0x0F) * Math.Pow(10, 0);
            dTmpLatitude2 /= 1000;

            double dLatitude = (bNorthSouth ? 1 : -1) * (dTmpLatitude + dTmpLatitude2 / 60);

            return dLatitude;
        }

        private int ReadIntFromBCD(byte bData)
        {
            // High nibble is tens and low nibble units, e.g. 0x59 gives 59.
            return Convert.ToInt32((bData & 0x0F) * Math.Pow(10, 0) + ((bData & 0xF0) >> 4) * Math.Pow(10, 1));
        }

        public byte[] ToByteArray()
        {
            return m_bArrData;
        }

        public byte[] GetAck()
        {
            return m_bArrAckData;
        }
    }
}
