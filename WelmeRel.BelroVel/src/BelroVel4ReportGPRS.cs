/*
 * Decodes the body of a binary 0x80-format position report into named status values through
 * AddStatus. Parse skips a variable-length header block, then walks a chain of sections. Each
 * section is a two-byte length followed by that many payload bytes. One ref index is passed from
 * one section parser to the next, so each starts where the previous one ended. Every report gets
 * the LBS and status sections; only the AVL19 model also carries card reader, temperature, e-lock
 * and passenger-count sections, in a fixed order that must match the wire layout.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Net;
using Privitix.Buffer.CRC;
using Privitix.Buffer;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;

namespace WelmeRel.BelroVel
{
    /* ++ Data format of type 0x80 ++ */
    public class BelroVel4ReportGPRS : BelroVel4ReportBase
    {
        public BelroVel4ReportGPRS(byte[] arrData)
            : base(arrData)
        {
        }
        protected override void Parse(byte[] arrData)
        {
            // Any index or slicing error from a truncated or malformed message is rethrown as
            // FormatException with the original as the inner exception, so callers only ever see
            // one exception type.
            try
            {
                // Must be 0x80
                int iIndex = BelroVel4Parser.ParseUInt16(arrData, 26) + 28;
                // The two-byte length at offsets 26-27 gives the size of the block after it, so
                // the sections start at that length plus 28; a length of 10 puts the LBS section
                // at offset 38.
                ParseLBSInfo(arrData, ref iIndex);
                ParseStatusInfo(arrData, ref iIndex);
                // Sections are read back to back in wire order, so reordering these calls would
                // shift every later index. Other models stop after the status section and any
                // further bytes are left unread.
                if (base.DeviceHardwareModel == HardwareModel.AVL19)
                {
                    Parse125KInfo(arrData, ref iIndex);
                    ParseUHFCardInfo(arrData, ref iIndex);
                    ParseM1CardInfo(arrData, ref iIndex);
                    Parse2_4GCardInfo(arrData, ref iIndex);
                    ParseTemperatureTransmitter(arrData, ref iIndex);
                    Parse24GELOCK(arrData, ref iIndex);
                    ParseNumberOfKids(arrData, ref iIndex);
                }
            }
            catch(Exception ex)
            {
                throw new FormatException("Could not parse binary message", ex);
            }
        }

        /// <summary>
        /// LBS data is not decoded: the index jumps over the two-byte length and its payload, so a
        /// length of 20 moves it forward 22.
        /// </summary>
        private void ParseLBSInfo(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            index += iLength + 2;
        }

        /// <summary>
        /// Unlike the other sections, the index here advances by fixed per-model field sizes rather
        /// than by the declared length, so the layout below must match the device model.
        /// </summary>
        private void ParseStatusInfo(byte[] arrData, ref int iIndex)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, iIndex);
            iIndex += 2;

            // An empty section consumes only its length field and adds no status values.
            if (iLength == 0)
                return;

            // Two leading payload bytes are skipped before the output and input flag bytes.
            iIndex += 1; iIndex += 1;

            // AVL19 keeps outputs and inputs in separate bytes: bits 0-1 of the first byte are
            // OUT1 and OUT2, and bits 4-5 of the second are IN1 and IN2. For example, 0x03 then
            // 0x20 gives OUT1 and OUT2 on, IN1 off and IN2 on.
            if (base.DeviceHardwareModel == HardwareModel.AVL19)
            {
                // OUT1-2
                AddStatus("OUT1", (arrData[iIndex] & 0x1) == 0 ? false : true);
                AddStatus("OUT2", (arrData[iIndex] & 0x2) == 0 ? false : true);

                iIndex += 1;

                // IN12 + F0 01
                AddStatus("IN1", (arrData[iIndex] & 0x10) == 0 ? false : true);
                AddStatus("IN2", (arrData[iIndex] & 0x20) == 0 ? false : true);

                iIndex += 1;
            }
            else if (base.DeviceHardwareModel == HardwareModel.AVL05_3G)
            {
                // OUT1-3
                AddStatus("OUT1", (arrData[iIndex] & 0x1) == 0 ? false : true);
                // AVL05_3G packs everything into one byte: bits 0-2 are OUT1-3, bit 3 is SOS and
                // bits 4-6 are IN1-3, so 0x19 sets OUT1, SOS and IN1.
                AddStatus("OUT2", (arrData[iIndex] & 0x2) == 0 ? false : true);
                AddStatus("OUT3", (arrData[iIndex] & 0x4) == 0 ? false : true);
                AddStatus("SOS", (arrData[iIndex] & 0x8) == 0 ? false : true);
                // IN1-3
                AddStatus("IN1", (arrData[iIndex] & 0x10) == 0 ? false : true);
                AddStatus("IN2", (arrData[iIndex] & 0x20) == 0 ? false : true);
                AddStatus("IN3", (arrData[iIndex] & 0x40) == 0 ? false : true);

                // Skip F0 01
                iIndex += 1;
            }

            // Before these two skipped bytes the payload has used 4 bytes on AVL19, 3 on AVL05_3G
            // and 2 on other models, so the analogue fields start at payload offset 6, 5 or 4.
            iIndex += 1; iIndex += 1;

            // Backup battery
            AddStatus("BatteryVoltage", BelroVel4Parser.ParseUInt16(arrData, iIndex) * 0.01);
            // The three analogue words are read as hundredths, so a raw 1250 is stored as 12.5.
            iIndex += 2;
            // External battery
            AddStatus("ExternalBatteryVoltage", BelroVel4Parser.ParseUInt16(arrData, iIndex) * 0.01);
            iIndex += 2;
            // GPS Antenna
            AddStatus("ADA", BelroVel4Parser.ParseUInt16(arrData, iIndex) * 0.01);
            iIndex += 2;
            // GSM signal
            AddStatus("ADB", Convert.ToDouble(arrData[iIndex]));
            // The GSM value is a single byte but occupies two, so the index still moves by 2.
            iIndex += 2;

            // AVL19 has two more reserved bytes, which makes its status payload 16 bytes, against
            // 13 for AVL05_3G and 12 for other models.
            if (base.DeviceHardwareModel == HardwareModel.AVL19)
            {
                // Skip reserved
                iIndex += 2;
            }
        }

        /// <summary>
        /// Maps an alarm code to one status flag. Paired codes such as 0x42/0x43 or 0x60/0x61 set
        /// the same key to true or false, and any code not listed adds nothing.
        /// </summary>
        private void ParseAlarmType(byte value)
        {
            switch (value)
            {
                case 0x01:
                    // SOS
                    AddStatus("SOS", true);
                    break;
                case 0x09:
                    // AutoShutDown
                    AddStatus("AutoShutDown", true);
                    break;
                case 0x10:
                    // LowBatteryAlarm
                    AddStatus("LowBattery", true);
                    break;
                case 0x11:
                    // OverSpeedAlarm
                    AddStatus("OverSpeed", true);
                    break;
                case 0x13:
                    // RecoverFromOverSpeedAlarm
                    AddStatus("RecoverFromOverSpeed", true);
                    break;
                case 0x14:
                    // VibrationGoneAlarm 
                    AddStatus("Acceleration", false);
                    break;
                case 0x15:
                    // ImpactAlarm
                    AddStatus("Acceleration", true);
                    break;
                case 0x30:
                    // ParkingStatus
                    AddStatus("Parking", true);
                    break;
                case 0x42:
                    // Out_Geo_
                    AddStatus("OutGeofence", true);
                    break;
                case 0x43:
                    // In_Geo_
                    AddStatus("OutGeofence", false);
                    break;
                case 0x47:
                    // buttonC
                    AddStatus("ButtonC", true);
                    break;
                case 0x48:
                    // buttonB
                    AddStatus("ButtonB", true);
                    break;
                case 0x49:
                    // buttonA
                    AddStatus("ButtonA", true);
                    break;
                case 0x50:
                    // Input_1_off
                    AddStatus("IN1", false);
                    break;
                case 0x51:
                    // input_1_on
                    AddStatus("IN1", true);
                    break;
                case 0x52:
                    // Input_2_off
                    AddStatus("IN2", false);
                    break;
                case 0x53:
                    // input_2_on
                    AddStatus("IN2", true);
                    break;
                case 0x60:
                    // Charge
                    AddStatus("Charge", true);
                    break;
                case 0x61:
                    // Not in charge
                    AddStatus("Charge", false);
                    break;
                case 0x66:
                    // ReadDriverCard
                    AddStatus("ReadDriverCard", true);
                    break;
                case 0x77:
                    // AngleAlarm
                    AddStatus("AngleAlarm", true);
                    break;
                case 0x88:
                    // HearbeatAlarm
                    AddStatus("HearbeatAlarm", true);
                    break;
                case 0x91:
                    // IntoSleepMode
                    AddStatus("IntoSleepMode", true);
                    break;
                case 0x92:
                    // NotIntoSleepMode
                    AddStatus("IntoSleepMode", false);
                    break;
                case 0xA0:
                    // EnterSchoolgate
                    AddStatus("EnterSchoolgateData", true);
                    break;
                case 0xA1:
                    // NotEnterSchoolgate
                    AddStatus("EnterSchoolgateData", false);
                    break;
                case 0xAA:
                    // IntervalGPRSData
                    AddStatus("IntervalGPRSData", true);
                    break;
                case 0xBB:
                    // ImageData
                    AddStatus("ImageData", true);
                    break;
            }
        }

        /// <summary>
        /// Reads up to two 125 kHz card IDs. The payload starts with a card count and an ID length,
        /// and each card then takes (length + 1) / 2 bytes. Integer division makes the even and odd
        /// branches below compute the same byte count.
        /// </summary>
        private void Parse125KInfo(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            // The index is moved past the whole section before the payload is read. An empty
            // section, or one holding more cards than are decoded, therefore still leaves it at
            // the next section.
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            // At most two cards are decoded, even if the count is larger.
            for (int i = 0; i < (iNumOfCards > 2 ? 2 : iNumOfCards); ++i)
            {
                string sCardNo = null;

                // Card i starts at payload offset 2 + i * bytes-per-card. The bytes become hex
                // text, the dashes are removed and the first digit is dropped: ID length 5 reads 3
                // bytes 01 23 45, giving "012345" and then "12345".
                if ((iIDCodeLength % 2) == 0)
                    sCardNo = BitConverter.ToString(arrData, i * (iIDCodeLength / 2) + iReferenceIndex + 2, (iIDCodeLength / 2)).Replace("-", string.Empty).Remove(0, 1);
                else
                    sCardNo = BitConverter.ToString(arrData, i * ((iIDCodeLength + 1) / 2) + iReferenceIndex + 2, (iIDCodeLength + 1) / 2).Replace("-", string.Empty).Remove(0, 1);

                // Keys are numbered from 1, as 125K_Card1 and 125K_Card2.
                AddStatus("125K_Card" + (i + 1), sCardNo);
            }
        }

        /// <summary>
        /// Same layout and decoding as the 125 kHz section, stored under UHF_Card1 and UHF_Card2.
        /// </summary>
        private void ParseUHFCardInfo(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            for (int i = 0; i < (iNumOfCards > 2 ? 2 : iNumOfCards); ++i)
            {
                string sCardNo = null;

                if ((iIDCodeLength % 2) == 0)
                    sCardNo = BitConverter.ToString(arrData, i * (iIDCodeLength / 2) + iReferenceIndex + 2, (iIDCodeLength / 2)).Replace("-", string.Empty).Remove(0, 1);
                else
                    sCardNo = BitConverter.ToString(arrData, i * ((iIDCodeLength + 1) / 2) + iReferenceIndex + 2, (iIDCodeLength + 1) / 2).Replace("-", string.Empty).Remove(0, 1);

                AddStatus("UHF_Card" + (i + 1), sCardNo);
            }
        }

        /// <summary>
        /// Same layout and decoding as the 125 kHz section, stored under M1_Card1 and M1_Card2.
        /// </summary>
        private void ParseM1CardInfo(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            for (int i = 0; i < (iNumOfCards > 2 ? 2 : iNumOfCards); ++i)
            {
                string sCardNo = null;

                if ((iIDCodeLength % 2) == 0)
                    sCardNo = BitConverter.ToString(arrData, i * (iIDCodeLength / 2) + iReferenceIndex + 2, (iIDCodeLength / 2)).Replace("-", string.Empty).Remove(0, 1);
                else
                    sCardNo = BitConverter.ToString(arrData, i * ((iIDCodeLength + 1) / 2) + iReferenceIndex + 2, (iIDCodeLength + 1) / 2).Replace("-", string.Empty).Remove(0, 1);

                AddStatus("M1_Card" + (i + 1), sCardNo);
            }
        }

        /// <summary>
        /// 2.4 GHz cards use the same count, ID length and hex conversion. Here up to four cards
        /// are read, and each ID carries a two-digit status in front.
        /// </summary>
        private void Parse2_4GCardInfo(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            // The cap is four here, against two in the other card sections.
            for (int i = 0; i < (iNumOfCards > 4 ? 4 : iNumOfCards); ++i)
            {
                string sCardNo = null;

                if ((iIDCodeLength % 2) == 0)
                    sCardNo = BitConverter.ToString(arrData, i * (iIDCodeLength / 2) + iReferenceIndex + 2, (iIDCodeLength / 2)).Replace("-", string.Empty).Remove(0, 1);
                else
                    sCardNo = BitConverter.ToString(arrData, i * ((iIDCodeLength + 1) / 2) + iReferenceIndex + 2, (iIDCodeLength + 1) / 2).Replace("-", string.Empty).Remove(0, 1);

                // Example: ID length 11 reads 6 bytes 00 1A BC DE F0 12, and the hex text minus
                // its first digit is "01ABCDEF012". The card is then "ABCDEF012" and the prefix
                // "01" stores true. An ID length under 3 leaves fewer than two characters, so
                // Substring throws and Parse reports a FormatException.
                AddStatus("2_4G_Card" + (i + 1), sCardNo.Substring(2));
                AddStatus("2_4G_Card" + (i + 1) + "_Status", sCardNo.Substring(0, 2) == "01"); // 01 means go out, 02 means in
            }
        }

        /// <summary>
        /// Temperature transmitters use fixed 12-byte records after the two header bytes. Each
        /// record holds a 4-byte ID, a battery word in hundredths of a volt and three 2-byte
        /// temperature words, and at most two records are read.
        /// </summary>
        private void ParseTemperatureTransmitter(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            for (int i = 0; i < (iNumOfCards > 2 ? 2 : iNumOfCards); ++i)
            {
                int iCardIndex = iReferenceIndex + 2 + i * 12;

                // The ID is written as 8 hex digits with no digit dropped.
                AddStatus("TT_Card" + (i + 1), BitConverter.ToString(arrData, iCardIndex, 4).Replace("-", string.Empty));

                AddStatus("TT_Card" + (i + 1) + "_BatteryVoltage", BelroVel4Parser.ParseUInt16(arrData, iCardIndex + 4) * 0.01);

                AddStatus("TT_Card" + (i + 1) + "_Temperature1_Connected", !((arrData[iCardIndex + 6] & 0x80) == 1));
                // The temperature is taken from a copy, so the top two bits can be cleared without
                // altering arrData.
                byte[] arrTmp = new byte[] { arrData[iCardIndex + 6], arrData[iCardIndex + 7] };
                arrTmp[0] = (byte)(arrTmp[0] & 0x3F); // we should get rid of te 2 status bits in the 3rd byte
                // Bit 7 of the original first byte picks the sign: set gives +0.01 per unit and
                // clear gives -0.01, so a masked value of 2500 becomes 25.0 or -25.0.
                AddStatus("TT_Card" + (i + 1) + "_Temperature1_Value", BelroVel4Parser.ParseUInt16(arrTmp, 0) * ((((arrData[iCardIndex + 6] & 0x80) >> 7) == 0x01) ? 0.01 : -0.01));

                AddStatus("TT_Card" + (i + 1) + "_Temperature2_Connected", !((arrData[iCardIndex + 8] & 0x80) == 1));
                // Temperature 2 uses record bytes 8-9 and temperature 3 uses bytes 10-11, decoded
                // the same way.
                arrTmp = new byte[] { arrData[iCardIndex + 8], arrData[iCardIndex + 9] };
                arrTmp[0] = (byte)(arrTmp[0] & 0x3F); // we should get rid of te 2 status bits in the 3rd byte
                AddStatus("TT_Card" + (i + 1) + "_Temperature2_Value", BelroVel4Parser.ParseUInt16(arrTmp, 0) * ((((arrData[iCardIndex + 8] & 0x80) >> 7) == 0x01) ? 0.01 : -0.01));

                AddStatus("TT_Card" + (i + 1) + "_Temperature3_Connected", !((arrData[iCardIndex + 10] & 0x80) == 1));
                arrTmp = new byte[] { arrData[iCardIndex + 10], arrData[iCardIndex + 11] };
                arrTmp[0] = (byte)(arrTmp[0] & 0x3F); // we should get rid of te 2 status bits in the 3rd byte
                AddStatus("TT_Card" + (i + 1) + "_Temperature3_Value", BelroVel4Parser.ParseUInt16(arrTmp, 0) * ((((arrData[iCardIndex + 10] & 0x80) >> 7) == 0x01) ? 0.01 : -0.01));
            }
        }

        /// <summary>
        /// E-lock cards share the card layout but keep every hex digit. The last two digits are an
        /// attribute compared with "01".
        /// </summary>
        private void Parse24GELOCK(byte[] arrData, ref int index)
        {
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if(iLength==0)
                return;

            // How many cards
            int iNumOfCards = arrData[iReferenceIndex];

            // Length of ID code of a card
            int iIDCodeLength = arrData[iReferenceIndex + 1];

            for (int i = 0; i < (iNumOfCards > 2 ? 2 : iNumOfCards); ++i)
            {
                string sCardNo = null;

                if ((iIDCodeLength % 2) == 0)
                    sCardNo = BitConverter.ToString(arrData, i * (iIDCodeLength / 2) + iReferenceIndex + 2, (iIDCodeLength / 2)).Replace("-", string.Empty);
                else
                    sCardNo = BitConverter.ToString(arrData, i * ((iIDCodeLength+1) / 2) + iReferenceIndex + 2, (iIDCodeLength + 1) / 2).Replace("-", string.Empty);

                // Example: ID length 8 reads 4 bytes A1 B2 C3 01, giving card "A1B2C3" and status
                // true. An ID length of 0 gives an empty string, so Substring throws.
                AddStatus("2_4G_E_LOCK_Card" + (i + 1), sCardNo.Substring(0, sCardNo.Length - 2)); // 2 digits for attributes which can be ignored
                AddStatus("2_4G_E_LOCK_Card" + (i + 1) + "_Status", sCardNo.Substring(sCardNo.Length - 2)=="01"); // 01 means go out, 02 means in
            }
        }

        /// <summary>
        /// Stores two 3-byte counters from the start of the payload as doubles, under KidsGetOn and
        /// KindGetOff.
        /// </summary>
        private void ParseNumberOfKids(byte[] arrData, ref int index)
        {
            // Child get in & get off statistics
            int iLength = BelroVel4Parser.ParseUInt16(arrData, index);
            int iReferenceIndex = index + 2;
            index = index + iLength + 2;

            if (iLength == 0)
                return;

            AddStatus("KidsGetOn", (double)BelroVel4Parser.ParseUInt24(arrData, iReferenceIndex));
            AddStatus("KindGetOff", (double)BelroVel4Parser.ParseUInt24(arrData, iReferenceIndex+3));
        }
    }
}
