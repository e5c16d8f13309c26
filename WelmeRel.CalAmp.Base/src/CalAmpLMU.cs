/*
 * Decodes one binary report in the constructor, so an instance is either filled in or construction
 * throws FormatException. Parse walks a running offset through a header of indicator byte,
 * optional mobile ID, optional equipment ID, service type, message type and sequence number. It
 * reads the position and status body only for message type 2. Results go to the mobile ID, a track
 * point and a status dictionary named like the fields of CalAmpDeviceDefinitionGenericBase. For
 * service type 1 they also include an acknowledgement from CalAmpBuilder, which CalAmpProtocolBase
 * sends back.
 */
using System;
using Privitix.Geo;
using System.Collections.Generic;

namespace WelmeRel.CalAmp.Base
{
    public class CalAmpLMU
    {
        private string m_strMobileID = null;
        private TrackPoint m_tp = null;
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

        private byte[] m_arrResponse = null;

        private int m_iSequenceNumber = 0;
        private int m_iMessageType = 0;

        #region Constructor
        public CalAmpLMU(byte[] arrData)
        {
            Parse(arrData);
        }
        #endregion

        public string MobileID
        {
            get { return m_strMobileID; }
        }

        protected void SetMobileID(string strMobileID)
        {
            m_strMobileID = strMobileID;
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        protected void AddStatus(string strName, object oValue)
        {
            m_dicStatus[strName] = oValue;
        }

        public int SequenceNumber
        {
            get { return m_iSequenceNumber; }
        }

        public int MessageType
        {
            get { return m_iMessageType; }
        }

        public byte[] Response
        {
            get { return m_arrResponse; }
        }

        protected void Parse(byte[] arrData)
        {
            try
            {
                int iPos = 0;
                int iLength = 0;

                int iIndicator = arrData[iPos++];
                // Bit 0x01 flags a mobile ID and bit 0x02 an equipment ID. Each is a length byte
                // followed by that many bytes, so indicator 0x03 means both are present, mobile ID
                // first.
                bool hasMobileID = ((iIndicator & 0x01) != 0);
                if (hasMobileID)
                {
                    iLength = arrData[iPos++];
                    // A length of 8 gives a 16-character hex string. With bit 0x01 clear, MobileID
                    // stays null and no lookup by ID happens.
                    SetMobileID(CalAmpParser.ParseBCDString(arrData, iPos, iLength));
                    iPos += iLength;
                }
                bool hasEquipmentID = ((iIndicator & 0x02) != 0);
                if (hasEquipmentID)
                {
                    iLength = arrData[iPos++];
                    iPos += iLength;
                }
                int iServiceType = arrData[iPos++];


                m_iMessageType = arrData[iPos++];
                m_iSequenceNumber = CalAmpParser.ParseUInt16(arrData, iPos);
                iPos += 2;

                // Reports of other types keep these defaults: a track point at 0,0,0 with speed 0,
                // DateTime.MinValue and isLastGood false, and an empty status dictionary.
                DateTime dtUtcDevice = DateTime.MinValue;

                double dLongitude = 0;
                double dLatitude = 0;
                double dAltitude = 0;
                double dSpeed = 0;
                double dBearing = 0;
                bool isLastGood = false;

                if (m_iMessageType == 2)
                {
                    dtUtcDevice = CalAmpParser.ParseDateTime(arrData, iPos);
                    iPos += 4;

                    DateTime dtUtcGps = CalAmpParser.ParseDateTime(arrData, iPos);
                    iPos += 4;

                    TimeSpan ts = (dtUtcDevice - dtUtcGps);
                    // The fix counts as current when the update time is less than 60 seconds after
                    // the fix time. A fix time later than the update time gives a negative span
                    // and also passes.
                    isLastGood = (ts.TotalSeconds < 60);

                    // Coordinates are signed and scaled by 1e-7, so a raw -1234567890 becomes
                    // -123.456789.
                    dLongitude = CalAmpParser.ParseInt32(arrData, iPos) * 0.0000001;
                    iPos += 4;

                    dLatitude = CalAmpParser.ParseInt32(arrData, iPos) * 0.0000001;
                    iPos += 4;

                    // Altitude and speed are signed 32-bit values scaled by 0.01, so a raw 12345
                    // becomes 123.45.
                    dAltitude = CalAmpParser.ParseInt32(arrData, iPos) * 0.01;
                    iPos += 4;

                    dSpeed = CalAmpParser.ParseInt32(arrData, iPos) * 0.01;
                    iPos += 4;

                    dBearing = CalAmpParser.ParseUInt16(arrData, iPos);
                    iPos += 2;

                    // Number of SVs
                    AddStatus("SatelliteCount", (double)(arrData[iPos++]));

                    // One byte is passed over unread here, two more on the next line and one
                    // before HDOP. Removing any of these skips shifts every field after it.
                    iPos++;

                    iPos += 2;

                    // RSSI
                    AddStatus("RSSI", (double)CalAmpParser.ParseInt16(arrData, iPos));
                    iPos += 2;

                    iPos++;

                    // HDOP 
                    AddStatus("HDOP", (arrData[iPos++] * 0.1));

                    // Input/Output bytes 
                    int iIO = (int)(arrData[iPos++]);
                    AddStatus("Ignition", ((iIO & 0x01) != 0));
                    AddStatus("Input1", (iIO & 0x02) != 0);
                    AddStatus("Input2", (iIO & 0x04) != 0);
                    AddStatus("Input3", (iIO & 0x08) != 0);
                    AddStatus("Input4", (iIO & 0x10) != 0);
                    AddStatus("Input5", (iIO & 0x20) != 0);
                    AddStatus("Input6", (iIO & 0x40) != 0);
                    AddStatus("Input7", (iIO & 0x80) != 0);

                    int iStatus = (int)(arrData[iPos++]);
                    AddStatus("GPSAntennaError", ((iStatus & 0x02) != 0));

                    int iEventIndex = (int)(arrData[iPos++]);
                    AddStatus("EventIndex", (double)iEventIndex);

                    int iEventCode = (int)(arrData[iPos++]);
                    AddStatus("EventCode", (double)iEventCode);

                    // After one further unread byte, each accumulator takes four bytes. A count of
                    // 0 adds no Accum entries, and a count beyond the bytes present ends in
                    // FormatException.
                    int iNumberAccelerators = (int)(arrData[iPos++]);

                    iPos++;

                    for (int i = 0; i < iNumberAccelerators; i++)
                    {
                        AddStatus("Accum" + i, (double)CalAmpParser.ParseUInt32(arrData, iPos));
                        iPos += 4;
                    }
                }

                // The track point is built for every message type. Position takes latitude first
                // although the report stores longitude first.
                SetTrackPoint(new TrackPoint(
                    new Position(dLatitude, dLongitude, dAltitude),
                    new Velocity(dSpeed, dBearing),
                    dtUtcDevice,
                    isLastGood));

                if (iServiceType == 1)
                {
                    // Ack the report
                    m_arrResponse = CalAmpBuilder.BuildACK(SequenceNumber, MessageType);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as reading past the end of a truncated datagram, is rethrown
                // as FormatException with the original as the inner exception.
                throw new FormatException("Could not parse data", ex);
            }
        }
    }
}
