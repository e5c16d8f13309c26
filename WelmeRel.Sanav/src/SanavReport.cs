/*
 * Decodes one Sanav device report into a keyed status dictionary while keeping the IMEI, the RMC
 * sentence and the raw status fields for the properties to return. The constructor does all
 * decoding. A first pass over at most the first four fields picks out event keywords or barcodes,
 * RFID tags, battery readings and low-battery words. A second pass over every field builds the ACK
 * reply that Response returns and counts millivolt fields into a shift. That shift then moves the
 * fixed indexes used to read a hex input/output word and the HDOP, satellite, cell and analog
 * values that follow it, or the cell values of a 37-field report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Nmea;
using Privitix.Geo;
using NLog;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// A report sent from a Sanav device
    /// </summary>
    public class SanavReport{
        /// <summary>
        /// The RMC sentence in this report.
        /// </summary>
        RMC m_rmc = null;

        /// <summary>
        /// The status fields in this report.
        /// </summary>
        Dictionary<string, Object> m_dicStatus = new Dictionary<string, object>();

        /// <summary>
        /// All the fields in this report.
        /// </summary>
        string[] m_arrFields = null;

        /// <summary>
        /// The IMEI of the device that sent in this report.
        /// </summary>
        string m_strImei = null;

        /// <summary>
        /// Create a report.
        /// </summary>
        /// <param name="strImei">The IMEI of the device that sent the report.</param>
        /// <param name="rmc">The RMC part of the sentence.</param>
        /// <param name="arrFields">The status fields.</param>
        public SanavReport(string strImei, RMC rmc, string[] arrFields){
            m_strImei = strImei;
            m_rmc = rmc;
            // Fields returns this same array, so the decoding below reads exactly the entries a
            // caller sees.
            m_arrFields = arrFields;

            // With null fields only the IMEI and RMC are kept; Status stays empty and Response
            // stays null.
            if (arrFields != null){
                // Counts the fields found in the second pass that have "mV" at index 4; each one
                // adds one to every fixed field index read afterwards.
                int nShift = 0;
                // -1 means no field holds the event or barcode slot; otherwise it is the index of
                // the last field that took or passed it.
                int nEvent = -1;

                // Only the first four fields are scanned here; an ACK or millivolt field further
                // on is seen only by the second pass.
                for (int i = 0; i < 4 && i < arrFields.Length; i++){
                    // Trimming lets keyword and length tests ignore surrounding whitespace; a
                    // field of only whitespace becomes empty and is skipped, which
                    // IsBatteryReading relies on.
                    string strValue = arrFields[i].Trim();
                    long nValue = 0;
                    double dblValue = 0;

                    if (strValue == String.Empty)
                        continue;

                    // The first non-empty field that is not a battery voltage or level reading is
                    // taken as either an event keyword or, failing that, a barcode, so one report
                    // gets at most one of the two.
                    if (nEvent == -1 && !IsBatteryReading(strValue)){
                        // A value that matches no keyword is kept as a barcode, so "12AB" gives
                        // Status["Barcode"] = "12AB".
                        bool bBarcode = true;
                        // Check if the value is any keyword
                        foreach (string strKeyword in ms_arrEvents){
                            // The match ignores case, so "auto" matches "AUTO" and "ALARM1"
                            // matches "alarm1".
                            if (String.Compare(strValue, strKeyword, true) == 0){
                                bBarcode = false;
                                // Only an uppercase leading "B" is removed, so "BMOVE" becomes
                                // "MOVE" and "BLP" becomes "LP". The shortened value is what the
                                // later steps of this iteration test and use as a key.
                                if (strValue.Length > 1 && strValue.Substring(0,1) == "B"){
                                    strValue = strValue.Substring(1);
                                }

                                m_dicStatus["Event"] = strValue;
                                break;
                            }
                        }

                        if (bBarcode){
                            m_dicStatus["Barcode"] = strValue;
                        }
                    }

                    // Example: for fields "MOVE","4120mV", i = 0 sets nEvent to 0; at i = 1 it
                    // becomes 1 because it was already set, and the mV branch then resets it to
                    // -1, freeing the slot for field 2.
                    if (nEvent != -1 || !IsBatteryReading(strValue))
                        nEvent = i;
                    // Test if RFID
                    if ((strValue.Length == 8 || strValue.Length == 10)
                        && long.TryParse(strValue,
                            System.Globalization.NumberStyles.HexNumber, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out nValue)
                        )
                    {
                        // Eight or ten hex digits, such as "00A1B2C3", count as an RFID tag; a
                        // value that is also stored as a barcode gets both keys.
                        m_dicStatus["RFID"] = strValue;
                    }
                    else if (strValue.IndexOf("mV") == 4){
                        // "4120mV" matches here. This pass records no voltage for it; the second
                        // pass stores 4.12.
                        if (double.TryParse(strValue.Substring(0,4),
                            System.Globalization.NumberStyles.Float, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            // This holds when an earlier field took the slot, because nEvent was
                            // then set to i just above.
                            if (nEvent == i)
                                nEvent = -1;

                            // Skipping the end of the loop keeps the millivolt text from becoming
                            // a flag key.
                            continue;
                        }
                    }
                    else if (strValue.IndexOf('V') == 0){
                        // "V3.9" gives 3.9. "VIBRATION" also enters this branch, fails to parse
                        // "IBRATION", skips the later branches and becomes a flag key.
                        if (double.TryParse(strValue.Substring(1),
                            System.Globalization.NumberStyles.Float, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            m_dicStatus["BatteryVoltage"] = dblValue;
                            continue;
                        }
                    }
                    else if (strValue.IndexOf('V') == (strValue.Length - 1)){
                        // "3.9V" gives 3.9. A value without 'V' never matches, because IndexOf
                        // returns -1 and a non-empty value has Length - 1 of at least 0.
                        if (double.TryParse(strValue.Substring(0, strValue.Length - 1), 
                            System.Globalization.NumberStyles.Float, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            m_dicStatus["BatteryVoltage"] = dblValue;
                            continue;
                        }
                    }
                    else if (strValue.IndexOf('%') == (strValue.Length - 1)){
                        // "85%" gives BatteryLevel 85.
                        if(double.TryParse(strValue.Substring(0, strValue.Length - 1), 
                            System.Globalization.NumberStyles.Float, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            m_dicStatus["BatteryLevel"] = dblValue;
                            continue;
                        }
                    }
                    else if (strValue == "LP"){
                        // "LP" and "LP2" add LowBattery, "LowBattery" adds LP, and each word also
                        // gets its own key below. The input/output word can later overwrite
                        // LowBattery.
                        m_dicStatus["LowBattery"] = true;
                    }
                    else if (strValue == "LowBattery"){
                        m_dicStatus["LP"] = true;
                    }
                    else if (strValue == "LP2"){
                        m_dicStatus["LowBattery"] = true;
                    }

                    // Every non-empty field that reaches this line becomes a key with value true,
                    // including events, barcodes, RFID tags and battery-looking fields that failed
                    // to parse. For example, "BMOVE" gives Status["MOVE"] = true.
                    m_dicStatus[strValue] = true;
                }

                // Second pass. Check for Battery voltage and ACK
                foreach (string strValue in arrFields)
                {
                    // Check voltage
                    double dblValue = 0;

                    // Check if this is an ACK
                    if (strValue.Length == (3 + 4) && strValue.Substring(0, 3) == "ACK")
                    {
                        // A seven-character field "ACK" plus four characters, such as "ACK0012",
                        // gives the ASCII reply "@PCack,<IMEI>,0012" followed by CR LF. A null
                        // IMEI appends nothing.
                        StringBuilder sbResponse = new StringBuilder();
                        sbResponse.Append("@PCack,");
                        sbResponse.Append(strImei);
                        sbResponse.Append(",");
                        sbResponse.Append(strValue.Substring(3, 4));
                        sbResponse.Append("\r\n");
                        
                        m_arrResponse = System.Text.Encoding.ASCII.GetBytes(sbResponse.ToString());

                        // Stopping here means millivolt fields after the ACK are not converted or
                        // counted in nShift.
                        break;
                    }
                    else if (strValue.IndexOf("mV") == 4)
                    {
                        if (double.TryParse(strValue.Substring(0, 4),
                            System.Globalization.NumberStyles.Float,
                            System.Globalization.NumberFormatInfo.InvariantInfo,
                            out dblValue)
                            )
                        {
                            // "4120mV" becomes 4.12 volts. This runs after the first pass, so it
                            // replaces any voltage taken from a V field.
                            m_dicStatus["BatteryVoltage"] = dblValue / 1000;
                            nShift++;
                        }
                    }
                }

                int nInputOutput = 0;
                // The word at 1 + nShift must be exactly four hex digits. Example: fields
                // "POLL","0301" with nShift 0 give 0x0301, so Input1 and ExternalPower are true,
                // BatteryPower is false, and LowBattery is false because bit 0x0200 is set.
                if ((arrFields.Length >= 44 + nShift || arrFields.Length == 2 + nShift || arrFields.Length == 9 || arrFields.Length == 8 || arrFields.Length == 6) && arrFields[1 + nShift].Length == 4
                    && int.TryParse(arrFields[1 + nShift], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nInputOutput)){ // To ensure is should be a hex
                    m_dicStatus["Input1"]        = (nInputOutput & 0x0001) != 0;
                    m_dicStatus["Input2"]        = (nInputOutput & 0x0002) != 0;
                    m_dicStatus["Input3"]        = (nInputOutput & 0x0004) != 0;
                    m_dicStatus["Input4"]        = (nInputOutput & 0x0008) != 0;
                    m_dicStatus["Input5"]        = (nInputOutput & 0x0010) != 0;
                    m_dicStatus["Output1"]       = (nInputOutput & 0x0040) != 0;
                    m_dicStatus["Output2"]       = (nInputOutput & 0x0080) != 0;
                    m_dicStatus["ExternalPower"] = (nInputOutput & 0x0100) != 0;
                    m_dicStatus["BatteryPower"]  = (nInputOutput & 0x0100) == 0;
                    // LowBattery is true when bit 0x0200 is clear. It replaces any value set by
                    // the LP words in the first pass.
                    m_dicStatus["LowBattery"]    = (nInputOutput & 0x0200) == 0;
                    
                    // HDOP and the satellite count are read only when at least one field follows
                    // the input/output word. Both are stored as doubles.
                    if (arrFields.Length > 2 + nShift){
                        double dblValue = 0;

                        // HDOP in meters
                        if (double.TryParse(arrFields[2 + nShift], 
                            System.Globalization.NumberStyles.Float, 
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            m_dicStatus["HDOP"] = dblValue;
                        }

                        // Number of satellites
                        if (double.TryParse(arrFields[3 + nShift], 
                            System.Globalization.NumberStyles.Float,
                            System.Globalization.NumberFormatInfo.InvariantInfo, 
                            out dblValue)
                            )
                        {
                            m_dicStatus["SatelliteCount"] = dblValue;
                        }

                        if (arrFields.Length > 9){
                            int nValue = 0;

                            // MCC and MNC are decimal, while LAC and CellID are hex. All four are
                            // stored as doubles, for example LAC "1A2B" as 6699.0.
                            if (int.TryParse(arrFields[4 + nShift], out nValue))
                            {
                                m_dicStatus["MCC"] = (double)nValue;
                            }

                            if (int.TryParse(arrFields[5 + nShift], out nValue))
                            {
                                m_dicStatus["MNC"] = (double)nValue;
                            }

                            if (int.TryParse(arrFields[6 + nShift], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nValue))
                            {
                                m_dicStatus["LAC"] = (double)nValue;
                            }

                            if (int.TryParse(arrFields[7 + nShift], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nValue))
                            {
                                m_dicStatus["CellID"] = (double)nValue;
                            }
                        }

                        if (arrFields.Length >= 44 + nShift || arrFields.Length == 9 || arrFields.Length == 8){
                            int nShift2 = 0;
                            // Short 8- or 9-field reports put Analog1, Analog2 and Temperature at
                            // indexes 6, 7 and 8 (plus nShift) instead of 41, 42 and 43. Each read
                            // is bounds-checked, so with 8 fields the temperature is skipped.
                            if (!(arrFields.Length > 9))
                            {
                                nShift2 = -35;
                            }
                            // Analog 1
                            if (41+nShift+nShift2 < arrFields.Length && double.TryParse(arrFields[41+nShift+nShift2],
                                System.Globalization.NumberStyles.Float, 
                                System.Globalization.NumberFormatInfo.InvariantInfo, 
                                out dblValue)
                                )
                            {
                                m_dicStatus["Analog1"] = dblValue;
                            }

                            // Analog 2
                            if (42+nShift+nShift2 < arrFields.Length && double.TryParse(arrFields[42+nShift+nShift2], 
                                System.Globalization.NumberStyles.Float, 
                                System.Globalization.NumberFormatInfo.InvariantInfo, 
                                out dblValue)
                                )
                            {
                                m_dicStatus["Analog2"] = dblValue;
                            }
                            
                            if (arrFields.Length > 43+nShift+nShift2)
                                // Temperature
                                if (double.TryParse(arrFields[43+nShift+nShift2], 
                                    System.Globalization.NumberStyles.Float, 
                                    System.Globalization.NumberFormatInfo.InvariantInfo, 
                                    out dblValue)
                                    )
                                {
                                    m_dicStatus["Temperature"] = dblValue;
                                }
                        }
                    }
                }else if (arrFields.Length == (37 + nShift) && arrFields[1 + nShift].Length == 3){ // AUTO
                    int nMcc = 0, nMnc = 0, nLac = 0, nCellId = 0;
                    // The && chain short-circuits, so the four cell values are stored only when
                    // all of them parse. A three-character field fails the four-character test
                    // above and arrives here.
                    if (
                        int.TryParse(arrFields[1 + nShift], out nMcc) && 
                        int.TryParse(arrFields[2 + nShift], out nMnc) &&
                        int.TryParse(arrFields[3 + nShift], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nLac) &&
                        int.TryParse(arrFields[4 + nShift], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nCellId)
                        )
                    {
                        m_dicStatus["MCC"] = (double)nMcc;
                        m_dicStatus["MNC"] = (double)nMnc;
                        m_dicStatus["LAC"] = (double)nLac;
                        m_dicStatus["CellID"] = (double)nCellId;
                    }
                }
            }
        }

        /// <summary>
        /// Tell whether a field is a battery voltage or level reading.
        /// </summary>
        private static bool IsBatteryReading(string strValue){
            double dblValue = 0;
            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float;
            IFormatProvider provider = System.Globalization.NumberFormatInfo.InvariantInfo;
            // The branch tests run in the same order as the first pass. A value therefore counts
            // as a battery reading exactly when the first pass would store it and skip the rest of
            // the loop; "VIBRATION" returns false.
            if (strValue.IndexOf("mV") == 4)
                return double.TryParse(strValue.Substring(0, 4), style, provider, out dblValue);
            if (strValue.IndexOf('V') == 0)
                return double.TryParse(strValue.Substring(1), style, provider, out dblValue);
            // Callers never pass an empty value. For an empty string, IndexOf returns -1, which
            // equals Length - 1.
            if (strValue.IndexOf('V') == (strValue.Length - 1))
                return double.TryParse(strValue.Substring(0, strValue.Length - 1), style, provider, out dblValue);
            if (strValue.IndexOf('%') == (strValue.Length - 1))
                return double.TryParse(strValue.Substring(0, strValue.Length - 1), style, provider, out dblValue);
            return false;
        }

        /// <summary>
        /// A list of special event codes sent from the device.
        /// </summary>
        static string[] ms_arrEvents = new string[]{"AUTO","BAUTO","LAUTO","VIBRATION","BVIBRATION","alarm1","alarm2","alarm3","alarm4","alarm5","alarm6","Balarm1","Balarm2","Balarm3","Balarm4","Balarm5","Balarm6","MOVE","BMOVE","POLL","BPOLL","GF1IN","BGF1IN","GF2OUT","BGF2OUT","PARK","BPARK","UNPA","BUNPA","ACCon","BACCon","ACCoff","BACCoff","Overspeed","BOverspeed","DC","BDC","CH","BCH","LP","BLP","LP2","BLP2"};

        /// <summary>
        /// Get the status fields in this report.
        /// </summary>
        public Dictionary<string, Object> Status{
            get{
                // This returns the live dictionary, so changes made by a caller show in the
                // report.
                return m_dicStatus;
            }
        }

        /// <summary>
        /// Get all the fields in this report.
        /// </summary>
        public string[] Fields{
            get{
                return m_arrFields;
            }
        }

        /// <summary>
        /// Get the track point.
        /// </summary>
        public TrackPoint TrackPoint{
            get{
                // There is no track point when the report was built without an RMC.
                return m_rmc == null ? null : m_rmc.TrackPoint;
            }
        }

        /// <summary>
        /// Get the IMEI of the device that sent in this report.
        /// </summary>
        public string IMEI{
            get{
                return m_strImei;
            }
        }

        /// <summary>
        /// The response that should be sent back to the device 
        /// if this report was sent using UDP.
        /// </summary>
        byte[] m_arrResponse = null;

        /// <summary>
        /// Get the response that should be sent back to the device 
        /// if this report was sent using UDP.
        /// </summary>
        public byte[] Response{
            get
            {
                // This stays null unless the second pass found an ACK field.
                return m_arrResponse;
            }
        }

        /// <summary>
        /// Get a string representation of this object.
        /// </summary>
        public override string ToString(){
            string strEvent = null;
            // This takes whichever key the dictionary enumerates first, which need not be an event
            // name. With no status it stays null, and String.Format prints it as empty.
            foreach(string strKey in Status.Keys){
                strEvent = strKey;
                break;
            }

            return String.Format("{0} {1} IMEI {2}", strEvent, TrackPoint, IMEI);
        }

    }
}
