/*
 * Decodes a unit's binary position report into a message length, IMEI, track point and named
 * status values. IsReport checks the header bytes and the declared length. Parse calls it again,
 * throws FormatException if it fails, then runs the base Parse before reading fields at fixed byte
 * offsets. Bytes up to 61 carry the common block: times, position, motion, odometer, satellite
 * data and I/O bits. Bytes from 62 on are decoded by message ID or, when no ID matches, by total
 * length. Any other exception is rethrown wrapped in a FormatException.
 */
using System;
using System.Text;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.CydaTro
{
    public class CydaTroBinaryReport : CydaTroBinaryBase
    {
        public CydaTroBinaryReport(byte[] arrData) : base(arrData) { }

        /// <summary>
        /// Returns false for null, for arrays under 61 bytes, for a wrong type byte at 2 or sender
        /// byte at 3, and for arrays shorter than 16 plus the 16-bit length at offset 14. For
        /// example, a length field of 45 needs at least 61 bytes.
        /// </summary>
        public static bool IsReport(byte[] arrData)
        {
            bool fIsReport = false;

            // The && chain short-circuits, so the length field at offset 14 is only read once the
            // array is known to hold at least 61 bytes.
            if (arrData != null
                && arrData.Length >= 61
                && arrData[2] == CydaTroBinaryParser.TYPE_REPORT && arrData[3] == FROM_UNIT
                && arrData.Length >= 16 + CydaTroBinaryParser.ParseUInt16(arrData, 14) // Not enough data
                )
            {
                fIsReport = true;
            }

            return fIsReport;
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                if (!IsReport(arrData))
                {
                    throw new FormatException("Expected 0x00, 0x02 This is not a position report");
                }

                base.Parse(arrData);

                // The message length is the 16-byte header plus the payload length at offset 14;
                // the array may be longer, since IsReport only requires it to be at least this
                // long.
                SetMessageLength(16 + CydaTroBinaryParser.ParseUInt16(arrData, 14));
                // The IMEI is the unsigned 64-bit value in bytes 4 to 11, written as decimal text.
                SetIMEI(CydaTroBinaryParser.ParseUInt64(arrData, 4).ToString());

                int iMessageID = CydaTroBinaryParser.ParseUInt16(arrData, 12);
                AddStatus("MessageID", (double)iMessageID);

                // A timestamp that fails to parse stays DateTime.MinValue instead of aborting the
                // report; the validity test below relies on that value.
                DateTime dtTime = DateTime.MinValue;
                try
                {
                    dtTime = CydaTroBinaryParser.ParseDateTime(arrData, 16);
                }
                catch (Exception) { }

                DateTime dtGPSTime = DateTime.MinValue;
                try
                {
                    dtGPSTime = CydaTroBinaryParser.ParseDateTime(arrData, 50);
                }
                catch (Exception) { }

                // The fix counts as valid only if the GPS time parsed and lies within 30 seconds
                // of the report time. A report at 12:00:00 with GPS time 11:59:45 (15 s) is valid;
                // with 11:59:00 (60 s) it is not. If only the report time failed, the gap from
                // MinValue is huge, so the fix is invalid.
                bool bPosValid = false;
                if (dtGPSTime != DateTime.MinValue)
                {
                    bPosValid = (Math.Abs((dtGPSTime - dtTime).TotalSeconds) <= 30);
                }

                // These three IDs mark the fix valid whatever the time check gave, though the
                // latitude range check below can still clear it.
                if (iMessageID == 201 || iMessageID == 193 || iMessageID == 194)
                {
                    bPosValid = true;
                }

                // Coordinates are signed 32-bit values in units of 0.00001 degree, so 5912345
                // becomes 59.12345. A first byte of 0x7F means no value and yields 0. Altitude,
                // speed and heading below are gated on the latitude byte at 22.
                double dLat = arrData[22] != 0x7F ? CydaTroBinaryParser.ParseInt32(arrData, 22) * 0.00001 : 0;
                double dLon = arrData[26] != 0x7F ? CydaTroBinaryParser.ParseInt32(arrData, 26) * 0.00001 : 0;
                // Altitude is a raw 24-bit value at offset 30. Speed and heading are 16-bit values
                // in tenths, so 123 becomes 12.3.
                double dAlt = arrData[22] != 0x7F ? CydaTroBinaryParser.ParseInt24(arrData, 30) : 0;
                double dSpeed = arrData[22] != 0x7F ? (CydaTroBinaryParser.ParseUInt16(arrData, 33) * 0.1) : 0;
                double dHeading = arrData[22] != 0x7F ? (CydaTroBinaryParser.ParseUInt16(arrData, 35) * 0.1) : 0;

                // A latitude outside ±90 zeroes every position and motion value and marks the
                // point invalid; longitude gets no range check.
                if (dLat > 90 || dLat < -90)
                {
                    dSpeed = dHeading = dLon = dAlt = dLat = 0;
                    bPosValid = false;

                }

                // Position takes longitude before latitude.
                SetTrackPoint(new TrackPoint(new Position(dLon, dLat, dAlt), new Velocity(dSpeed, dHeading), dtGPSTime, bPosValid));

                double dValue = 0;


                // The odometer is a signed 32-bit value at 37. HDOP is stored in tenths, so byte
                // value 12 gives 1.2. The satellite count is the raw byte at 42.
                AddStatus("OdometerAcc", (double)CydaTroBinaryParser.ParseInt32(arrData, 37));
                AddStatus("HDOP", arrData[41] / 10.0);
                AddStatus("SatelliteCount", (double)arrData[42]);

                // The 16-bit status word at 43 holds ignition and inputs 1 to 7 in bits 0 to 7,
                // and outputs 1 to 8 in bits 8 to 15. For example, 0x0101 sets Ignition and
                // Output1 true and all others false.
                int iStatusSecond = CydaTroBinaryParser.ParseUInt16(arrData, 43);
                AddStatus("Ignition", (iStatusSecond & 0x0001) != 0);
                AddStatus("Input1", (iStatusSecond & 0x0002) != 0);
                AddStatus("Input2", (iStatusSecond & 0x0004) != 0);
                AddStatus("Input3", (iStatusSecond & 0x0008) != 0);
                AddStatus("Input4", (iStatusSecond & 0x0010) != 0);
                AddStatus("Input5", (iStatusSecond & 0x0020) != 0);
                AddStatus("Input6", (iStatusSecond & 0x0040) != 0);
                AddStatus("Input7", (iStatusSecond & 0x0080) != 0);

                AddStatus("Output1", (iStatusSecond & 0x0100) != 0);
                AddStatus("Output2", (iStatusSecond & 0x0200) != 0);
                AddStatus("Output3", (iStatusSecond & 0x0400) != 0);
                AddStatus("Output4", (iStatusSecond & 0x0800) != 0);
                AddStatus("Output5", (iStatusSecond & 0x1000) != 0);
                AddStatus("Output6", (iStatusSecond & 0x2000) != 0);
                AddStatus("Output7", (iStatusSecond & 0x4000) != 0);
                AddStatus("Output8", (iStatusSecond & 0x8000) != 0);

                // In byte 45, bit 0 is engine and bit 1 is motion.
                int iStatusThird = arrData[45];
                AddStatus("Engine", (iStatusThird & 0x01) != 0);
                AddStatus("Motion", (iStatusThird & 0x02) != 0);

                // Both analog words are in thousandths, so 12450 gives 12.45, and each value is
                // stored under two status names.
                dValue = CydaTroBinaryParser.ParseUInt16(arrData, 46) * 0.001;
                AddStatus("AnalogInput1", dValue);
                AddStatus("PowerVoltage", dValue);

                dValue = CydaTroBinaryParser.ParseUInt16(arrData, 48) * 0.001;
                AddStatus("AnalogInput2", dValue);
                AddStatus("BatteryVoltage", dValue);

                // Harsh-driving flags are only added, as true, for their own message ID; otherwise
                // the status is absent rather than false.
                if (iMessageID == 206)
                    AddStatus("HarshAcceleration", true);

                if (iMessageID == 208)
                    AddStatus("HarshBraking", true);

                if (iMessageID == 227)
                    AddStatus("HarshCornering", true);


                // Only the first matching branch decodes the bytes from 62 on. The length-98 and
                // extra-data branches only run for IDs not handled earlier. 021 is decimal 21.
                // Text starts at 62, so byte 61 is not read, and RFID keeps only the text before
                // the first CR or LF, skipping it when that part is empty.
                if (iMessageID == 021 && arrData.Length > 61)
                {
                    string strRFID = Encoding.ASCII.GetString(arrData, 62, arrData.Length - 62);
                    string[] arrRFIDSplit = strRFID.Split('\r', '\n');
                    if (arrRFIDSplit[0].Length > 0)
                        AddStatus("RFID", arrRFIDSplit[0]);
                }
                else if (iMessageID == 35 && arrData.Length > 61)
                {
                    // Unlike RFID, the barcode keeps the whole tail, including any line endings.
                    string strBarcode = Encoding.ASCII.GetString(arrData, 62, arrData.Length - 62);
                    AddStatus("Barcode", strBarcode);
                }
                else if (iMessageID == 195)
                {
                    // The fuel level is the raw 16-bit value at 66. There is no length check here,
                    // so any exception the read raises is rewrapped as a FormatException by the
                    // outer catch.
                    double dFuelLevel = CydaTroBinaryParser.ParseUInt16(arrData, 66);
                    AddStatus("FuelLevel", dFuelLevel);
                }
                else if (iMessageID == 221)
                {
                    // Four 10-byte records start at 62, each an 8-byte sensor ID followed by a
                    // 16-bit value. The ID and value pairs sit at 62/70, 72/80, 82/90 and 92/100.
                    for (int iSensorIndex = 0; iSensorIndex < 4; iSensorIndex++ )
                        AddOneWire(CydaTroBinaryParser.ParseUInt64(arrData, 62 + iSensorIndex * 10).ToString(), CydaTroBinaryParser.ParseUInt16(arrData, 70 + iSensorIndex * 10));
                }
                else if (iMessageID == 241 || (iMessageID >= 246 && iMessageID <= 249))
                {
                    // The picture name, for ID 241 and IDs 246 to 249, is every byte from 62 to
                    // the end.
                    string strPictureName = Encoding.ASCII.GetString(arrData, 62, arrData.Length - 62);
                    AddStatus("PictureName", strPictureName);
                }
                else if (iMessageID == 300)
                {
                    // These use the standard OBD-II PID formulas. In byte 62, bit 7 is the MIL and
                    // the low 7 bits are the code count. Percentages are byte/2.55, so 255 gives
                    // 100. Temperatures are byte minus 40, so 130 gives 90. RPM is the word
                    // divided by 4, so 3200 gives 800.
                    AddStatus("OBDII_MIL", (arrData[62] & 0x80) != 0);
                    AddStatus("OBDII_DTC_Count", (double)(arrData[62] & 0x7F));
                    AddStatus("OBDII_CalculatedEngineLoadValue", arrData[63] / 2.55);
                    AddStatus("OBDII_EngineCoolantTemperature", arrData[64] - 40.0);
                    AddStatus("OBDII_FuelPressure", arrData[65] * 3.0);
                    AddStatus("OBDII_IntakeManifoldAbsolutePressure", (double)arrData[66]);
                    AddStatus("OBDII_EngineRPM", CydaTroBinaryParser.ParseUInt16(arrData, 67) / 4.0);
                    AddStatus("OBDII_VehicleSpeed", (double)arrData[69]);
                    AddStatus("OBDII_IntakeAirTemperature", arrData[70] - 40.0);
                    AddStatus("OBDII_MAF_AirFlowRate", CydaTroBinaryParser.ParseUInt16(arrData, 71) / 100.0);
                    AddStatus("OBDII_ThrottlePosition", arrData[73] / 2.55);
                    AddStatus("OBDII_RunTimeSinceEngineStart", (double)CydaTroBinaryParser.ParseUInt16(arrData, 74));
                    AddStatus("OBDII_DistanceWithMIL", (double)CydaTroBinaryParser.ParseUInt16(arrData, 76));
                    AddStatus("OBDII_FuelLevel", arrData[78] / 2.55);
                    AddStatus("OBDII_BarometicPressure", (double)arrData[79]);
                    AddStatus("OBDII_ControlModuleVoltage", CydaTroBinaryParser.ParseUInt16(arrData, 80) / 1000.0);
                    // A raw 0 would read as −40, and the status is then left out.
                    if (arrData[82] != 0)
                        AddStatus("OBDII_AmbientAirTemperature", arrData[82] - 40.0);
                    AddStatus("OBDII_AccelerationPedalPosition", arrData[83] / 2.55);
                    AddStatus("OBDII_TotalFuelUsed", CydaTroBinaryParser.ParseUInt16(arrData, 84) * 0.1);
                    // The odometer is a 16-bit value multiplied by 1000.
                    AddStatus("OBDII_Odometer", CydaTroBinaryParser.ParseUInt16(arrData, 86) * 1000.0);
                }
                else if (iMessageID == 301)
                {
                    // ID 301 scales differently: pedal and fuel are 0.4 per bit (250 gives 100),
                    // coolant is doubled, and RPM is 0.125 per bit (8000 gives 1000).
                    AddStatus("OBDII_AccelerationPedalPosition", arrData[62] * 0.4);
                    AddStatus("OBDII_FuelLevel", arrData[63] * 0.4);
                    AddStatus("OBDII_EngineCoolantTemperature", arrData[65] * 2.0);
                    AddStatus("OBDII_EngineRPM", CydaTroBinaryParser.ParseUInt16(arrData, 70) * 0.125);
                }
                else if (iMessageID == 320)
                {
                    // The full count is reported, but at most four codes are read, from bytes 63,
                    // 65, 67 and 69. Each two-byte code becomes four hex digits, so 0x01 0x33
                    // gives "0133".
                    int iCount = arrData[62];
                    AddStatus("OBDII_DTC_Count", (double)iCount);
                    for (int iDTCIndex = 0; iDTCIndex < (iCount > 4 ? 4 : iCount); iDTCIndex++)
                        AddStatus("OBDII_DTC_Code_" + (iDTCIndex + 1), arrData[63 + iDTCIndex * 2].ToString("X2") + arrData[63 + iDTCIndex * 2 + 1].ToString("X2"));
                }
                else if (iMessageID == 325)
                {
                    // The VIN is every byte from 62 to the end.
                    AddStatus("VIN", Encoding.ASCII.GetString(arrData, 62, arrData.Length - 62));
                }
                else if (arrData.Length == 98)
                {
                    // 98-byte frames with an unmatched ID hold raw 16-bit values; only speed is
                    // scaled, divided by 3.6.
                    AddStatus("OBDII_VehicleSpeed", CydaTroBinaryParser.ParseUInt16(arrData, 62) / 3.6);
                    AddStatus("OBDII_EngineRPM", (double)CydaTroBinaryParser.ParseUInt16(arrData, 64));
                    AddStatus("OBDII_EngineCoolantTemperature", (double)CydaTroBinaryParser.ParseUInt16(arrData, 66));
                    AddStatus("OBDII_ThrottlePosition", (double)CydaTroBinaryParser.ParseUInt16(arrData, 70));
                    AddStatus("OBDII_MAF_AirFlowRate", (double)CydaTroBinaryParser.ParseUInt16(arrData, 76));
                    AddStatus("OBDII_OxygenSensorOutputVoltage", (double)CydaTroBinaryParser.ParseUInt16(arrData, 80));
                    AddStatus("OBDII_FuelLevel", (double)CydaTroBinaryParser.ParseUInt16(arrData, 82));
                    AddStatus("OBDII_RunTimeSinceEngineStart", (double)CydaTroBinaryParser.ParseUInt16(arrData, 88));
                    AddStatus("OBDII_BarometicPressure", (double)CydaTroBinaryParser.ParseUInt16(arrData, 92));
                    AddStatus("OBDII_ControlModuleVoltage", (double)CydaTroBinaryParser.ParseUInt16(arrData, 94));
                    AddStatus("OBDII_AmbientAirTemperature", (double)CydaTroBinaryParser.ParseUInt16(arrData, 96));
                }
                else if (arrData.Length > 64 && iMessageID != 59 && iMessageID != 60 && iMessageID != 61 && iMessageID != 62) // Extra data
                {
                    // Runs for arrays over 64 bytes, except IDs 59 to 62. A 16-bit mask at 62 says
                    // which optional fields follow, in a fixed order. Each field is read only if
                    // its bit is set and enough bytes remain, and iCounter moves past only the
                    // fields read. Mask 0x13, for example, puts power at 64, battery at 66 and GSM
                    // level at 68.
                    int iCounter = 62;

                    int iExtraDataType = CydaTroBinaryParser.ParseUInt16(arrData, iCounter);
                    iCounter += 2;

                    // External power
                    if ((iCounter + 2) <= arrData.Length && (iExtraDataType & 0x1) != 0)
                    {
                        AddStatus("ExtraData_PowerVoltage", CydaTroBinaryParser.ParseUInt16(arrData, iCounter) / 1000.0);
                        iCounter += 2;
                    }

                    // Internal power
                    if ((iCounter + 2) <= arrData.Length && (iExtraDataType & 0x2) != 0)
                    {
                        AddStatus("ExtraData_BatteryVoltage", CydaTroBinaryParser.ParseUInt16(arrData, iCounter) / 1000.0);
                        iCounter += 2;
                    }

                    // External voltage
                    if ((iCounter + 6) <= arrData.Length && (iExtraDataType & 0x4) != 0)
                    {
                        // The 6 external-voltage bytes are skipped, not reported.
                        iCounter += 6;
                    }

                    // Input 1 counter
                    if ((iCounter + 4) <= arrData.Length && (iExtraDataType & 0x8) != 0)
                    {
                        AddStatus("ExtraData_Input1_PulseCounter", (double)CydaTroBinaryParser.ParseUInt32(arrData, iCounter));
                        iCounter += 4;
                    }

                    // GSM signal level
                    if ((iCounter + 1) <= arrData.Length && (iExtraDataType & 0x10) != 0)
                    {
                        AddStatus("ExtraData_GsmSignalLevel", (double)arrData[iCounter]);
                        iCounter += 1;
                    }

                    // Cell info
                    if ((iCounter + 4) <= arrData.Length && (iExtraDataType & 0x40) != 0)
                    {
                        // The cell ID width depends on what remains. With exactly 8 bytes left (a
                        // 2-byte ID, 2-byte LAC and 4 bytes of MCC/MNC), it is 16-bit; otherwise
                        // it is 32-bit. So an 80-byte frame with iCounter at 72 takes 2 bytes.
                        if (iCounter + 8 == arrData.Length)
                        {
                            AddStatus("CellID", (double)CydaTroBinaryParser.ParseUInt16(arrData, iCounter));
                            iCounter += 2;
                        }
                        else
                        {
                            AddStatus("CellID", (double)CydaTroBinaryParser.ParseUInt32(arrData, iCounter));
                            iCounter += 4;
                        }

                        if ((iCounter + 2) <= arrData.Length)
                        {
                            AddStatus("LAC", (double)CydaTroBinaryParser.ParseUInt16(arrData, iCounter));
                            iCounter += 2;
                        }

                    }

                    // MCC/MNC
                    if ((iCounter + 4) <= arrData.Length && (iExtraDataType & 0x80) != 0)
                    {
                        // MCC and MNC are consecutive 16-bit values.
                        AddStatus("MCC", (double)CydaTroBinaryParser.ParseUInt16(arrData, iCounter));
                        iCounter += 2;

                        AddStatus("MNC", (double)CydaTroBinaryParser.ParseUInt16(arrData, iCounter));
                        iCounter += 2;
                    }


                }
            }
            catch (FormatException)
            {
                // FormatExceptions, including the one from the IsReport check, pass through
                // unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // All other failures are wrapped, with the original kept as the inner exception.
                throw new FormatException("Could parse binary data", ex);
            }
        }


        protected override byte[] Build()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

    }
}
