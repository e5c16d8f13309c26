using System;
using Privitix.Geo;

namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// G797 binary report, framed by 0xF8 and already unescaped. Layout: [0] 0xF8, [1] protocol
    /// version, [2] device type, [3..10] IMEI (BCD, 16 digits with a leading pad digit), then
    /// records up to the 2-byte checksum and the closing 0xF8. A record is a 4-byte time (seconds
    /// since 2000-01-01 UTC, see ZalmeNexParser.ParseDateTimeG797), a section mask byte and, for
    /// each set bit in bit order, a section of one length byte plus that many bytes:
    /// bit 0 GPS (flags: 0x80 valid fix; latitude and longitude as signed
    /// millionths of a degree; speed km/h, course, altitude m as 16-bit values),
    /// bit 1 GSM (MCC, MNC, LAC 16-bit, cell ID 32-bit), bit 2 odometer (32-bit, m),
    /// bit 3 power voltage (16-bit, mV), bit 4 trouble codes (2 bytes each, at most five kept),
    /// bit 5 status (16-bit status word and an alarm byte), bit 6 OBD (RPM 16-bit, vehicle speed
    /// km/h and coolant temperature + 40 as single bytes). All values are big-endian; bytes a
    /// section has beyond those read are skipped.
    /// </summary>
    public class ZalmeNexBinaryReportF8 : ZalmeNexBinaryReport {
        public ZalmeNexBinaryReportF8(byte[] arrData)
            : base(arrData) {
        }

        protected override void Parse(byte[] arrData) {
            if (arrData == null || arrData.Length < 14 || arrData[0] != 0xF8 || arrData[arrData.Length - 1] != 0xF8)
                throw new FormatException("Not a G797 binary report");

            try {
                string strIMEI = ZalmeNexParser.ParseBCDString(arrData, 3, 8);
                SetDeviceID(strIMEI.Substring(1));

                int iEnd = arrData.Length - 3;
                int iIndex = 11;
                while (iIndex + 5 <= iEnd) {
                    DateTime dtUtc = ZalmeNexParser.ParseDateTimeG797(arrData, iIndex);
                    int iMask = arrData[iIndex + 4];
                    iIndex += 5;

                    NewRecord();
                    TrackPoint tp = null;
                    for (int iBit = 0; iBit < 8; iBit++) {
                        if ((iMask & (1 << iBit)) == 0)
                            continue;

                        int iLength = arrData[iIndex];
                        int iSection = iIndex + 1;
                        if (iSection + iLength > iEnd)
                            throw new FormatException("Section longer than the report");

                        switch (iBit) {
                            case 0:
                                tp = m_ParseGps(arrData, iSection, dtUtc);
                                break;
                            case 1:
                                AddStatus("MCC", (double)ZalmeNexParser.ParseUInt16(arrData, iSection));
                                AddStatus("MNC", (double)ZalmeNexParser.ParseUInt16(arrData, iSection + 2));
                                AddStatus("LAC", (double)ZalmeNexParser.ParseUInt16(arrData, iSection + 4));
                                AddStatus("CellID", (double)ZalmeNexParser.ParseUInt32(arrData, iSection + 6));
                                break;
                            case 2:
                                AddStatus("OdometerAcc", (double)ZalmeNexParser.ParseUInt32(arrData, iSection));
                                break;
                            case 3:
                                AddStatus("PowerVoltage", ZalmeNexParser.ParseUInt16(arrData, iSection) / 1000.0);
                                break;
                            case 4:
                                for (int i = 0; i < iLength / 2 && i < 5; i++) {
                                    AddStatus("DTC0" + (i + 1), ZalmeNexParser.ParseDTC(arrData, iSection + i * 2));
                                }
                                break;
                            case 5:
                                m_ParseStatus(ZalmeNexParser.ParseUInt16(arrData, iSection), arrData[iSection + 2]);
                                break;
                            case 6:
                                AddStatus("OBDII_EngineRPM", (double)ZalmeNexParser.ParseUInt16(arrData, iSection));
                                AddStatus("OBDII_VehicleSpeed", arrData[iSection + 2] / SpeedUnits.Kph);
                                AddStatus("OBDII_EngineCoolantTemperature", (double)(arrData[iSection + 3] - 40));
                                break;
                        }
                        iIndex = iSection + iLength;
                    }

                    // A record without a GPS section carries only its status, at the record time.
                    if (tp == null)
                        tp = new TrackPoint(new Position(0d, 0d), null, dtUtc, false);
                    SetTrackPoint(tp);
                }
            } catch (Exception ex) {
                throw new FormatException("Could not parse data", ex);
            }
        }

        private TrackPoint m_ParseGps(byte[] arrData, int iIndex, DateTime dtUtc) {
            bool bValid = (arrData[iIndex] & 0x80) != 0;
            double dLat = ZalmeNexParser.ParseCoordinateG797(arrData, iIndex + 1);
            double dLon = ZalmeNexParser.ParseCoordinateG797(arrData, iIndex + 5);
            double dSpeed = ZalmeNexParser.ParseUInt16(arrData, iIndex + 9);
            double dCourse = ZalmeNexParser.ParseUInt16(arrData, iIndex + 11);
            double dAlt = (short)ZalmeNexParser.ParseUInt16(arrData, iIndex + 13);
            return new TrackPoint(new Position(dLon, dLat, dAlt), new Velocity(dSpeed, dCourse, SpeedUnits.Kph), dtUtc, bValid);
        }

        /// <summary>
        /// The status word has the bit positions of the GS report's STT word; the alarm byte
        /// holds power disconnect, overspeeding, interference and geofence in bits 0 to 3.
        /// </summary>
        private void m_ParseStatus(int iStatus, int iAlarm) {
            AddStatus("InternalPower", (iStatus & 0x1) != 0);
            AddStatus("Movement", (iStatus & 0x2) != 0);
            AddStatus("OverSpeed", (iStatus & 0x4) != 0);
            AddStatus("Jamming", (iStatus & 0x8) != 0);
            AddStatus("GeofenceStatus", (iStatus & 0x10) != 0);
            AddStatus("BreakerOutput", (iStatus & 0x20) != 0);
            AddStatus("Ignition", (iStatus & 0x40) != 0);
            AddStatus("UrgencyAcceleration", (iStatus & 0x80) != 0);
            AddStatus("SOS", (iStatus & 0x100) != 0);
            AddStatus("DirectionChange", (iStatus & 0x200) != 0);
            AddStatus("ExternalPower", (iStatus & 0x400) != 0);
            AddStatus("AccidentAcceleration", (iStatus & 0x800) != 0);
            AddStatus("ODBIIErrorCode", (iStatus & 0x1000) != 0);
            AddStatus("SpeedChange", (iStatus & 0x2000) != 0);
            AddStatus("NationalRoaming", (iStatus & 0x4000) != 0);
            AddStatus("InternationalRoaming", (iStatus & 0x8000) != 0);

            AddStatus("AlarmPowerDisconnect", (iAlarm & 0x1) != 0);
            AddStatus("AlarmOverSpeeding", (iAlarm & 0x2) != 0);
            AddStatus("AlarmInterference", (iAlarm & 0x4) != 0);
            AddStatus("AlarmGeofence", (iAlarm & 0x8) != 0);
        }
    }
}
