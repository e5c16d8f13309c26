/*
 * Turns the sentences of one device transmission into a track point, a status dictionary and a
 * table of tyre sensors, all filled once in the constructor. Each sentence is dispatched on the
 * first character of its field 0: 9 gives an iButton ID, 3 cell data or an alternate position, D
 * tyre sensors, 1 the main position and events, and 2 satellites, voltages and odometer. Position
 * values carry over between sentences. The RX8 or RV8 subclass decodes the type-1 event bits.
 */
using System;

namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Nmea;
    using Privitix.Geo;

    public abstract class EvleTecReport
    {
        /// <summary>
        /// Holds values by field name. The same keys appear as the message field names
        /// AT04DeviceDefinition installs, such as HDOP and OdometerAcc.
        /// </summary>
        private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
        /// <summary>
        /// Tyre sensor readings keyed by sensor ID; a repeated ID overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, RV8TyreSensor> m_dicOneWire = new Dictionary<string, RV8TyreSensor>();
        private TrackPoint m_tp = null;

        protected EvleTecReport(List<Sentence> lstSen)
        {
            // Parsing runs in the constructor, so a malformed sentence makes construction throw a
            // FormatException.
            _parse(lstSen);
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }

        public Dictionary<string, RV8TyreSensor> OneWire
        {
            get { return m_dicOneWire; }
        }

        private void _parse(List<Sentence> lstSen)
        {
            Sentence oSen = null;
            try
            {
                // These defaults stand when no sentence sets a value: with no position sentence,
                // the track point has time DateTime.MinValue, coordinates 0, speed 0 and no fix.
                DateTime oDateTime = DateTime.MinValue;
                bool fGPSFix = false;
                double dLat = 0.0;
                double dLong = 0.0;
                double speed = 0.0;
                double cog = 0.0;
                double alt = 0.0;
                double dValue = 0;
                int iValue = 0;
                string msgType;

                foreach (Sentence nmeaSen in lstSen)
                {
                    oSen = nmeaSen;
                    msgType = nmeaSen.GetField(0);
                    // A field 0 longer than two characters is skipped, so only short type tags are
                    // dispatched, on their first character.
                    if (msgType.Length > 2)
                    {
                        // Do nothing: it is probable ";" indicating the end of a transmitted string
                    }
                    else if (msgType.StartsWith("9"))
                    {
                        // Sixteen F digits mean no iButton is attached, and the stored ID becomes
                        // sixteen zeros. A longer ID changes nothing.
                        if (nmeaSen.GetField(1) == "FFFFFFFFFFFFFFFF")
                        {
                            m_dicStatus["IButton_Connected"] = false;
                            m_dicStatus["IButton"] = "0000000000000000";
                        }
                        else if (nmeaSen.GetField(1).Length > "FFFFFFFFFFFFFFFF".Length)
                        {
                            // Unknown ID
                        }
                        else
                        {
                            m_dicStatus["IButton"] = nmeaSen.GetField(1);
                            m_dicStatus["IButton_Connected"] = true;
                        }
                    }
                    else if (msgType.StartsWith("3"))
                    {
                        // An integer in field 1 marks the cell-data form; otherwise field 1 is a
                        // date and the sentence is read as a position. iValue is reused, so the
                        // hex parses below overwrite it.
                        if (int.TryParse(nmeaSen.GetField(1), out iValue))
                        {
                            if (double.TryParse(nmeaSen.GetField(2), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                m_dicStatus["GsmSignalLevel"] = dValue;
                            // Cell ID and LAC are hex, so 1A2B becomes 6699.0, while MCC and MNC
                            // are read as decimal.
                            if (int.TryParse(nmeaSen.GetField(3), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iValue))
                                m_dicStatus["CellID"] = (double)iValue;
                            if (int.TryParse(nmeaSen.GetField(4), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iValue))
                                m_dicStatus["LAC"] = (double)iValue;
                            if (double.TryParse(nmeaSen.GetField(5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                m_dicStatus["MCC"] = dValue;
                            if (double.TryParse(nmeaSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                m_dicStatus["MNC"] = dValue;
                        }
                        else
                        {
                            // V 1.3.0
                            oDateTime = EvleTecRX8Parser.ParseDateTime2(nmeaSen.GetField(1), nmeaSen.GetField(2));
                            // Coordinates here are plain decimal numbers, not the NMEA form with a
                            // hemisphere letter used by type 1. A failed parse leaves 0, and
                            // fGPSFix is set true even then.
                            double.TryParse(nmeaSen.GetField(3), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dLat);
                            double.TryParse(nmeaSen.GetField(4), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dLong);
                            // Altitude metres, above sea level
                            double.TryParse(nmeaSen.GetField(5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out alt);
                            fGPSFix = true;
                            //  the uncertainty of the position.
                            if (double.TryParse(nmeaSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                                m_dicStatus["Uncertainty"] = dValue;
                        }
                    }
                    else if (msgType.StartsWith("D"))
                    {
                        // Field 1 holds yyMMddHHmmss in UTC, as ParseDateTime reads it. An empty
                        // field resets the time to DateTime.MinValue.
                        oDateTime = (nmeaSen.GetField(1) != "" ? EvleTecRX8Parser.ParseDateTime(nmeaSen.GetField(1)) : DateTime.MinValue);
                        int offset = 2;// offset to first sensor field data
                        int index = 0;
                        // Each sensor takes five fields after offset 2: ID, status, pressure,
                        // temperature and battery level. An empty or all-zero ID consumes only its
                        // own field, so the next field is read as an ID.
                        while (index < nmeaSen.FieldCount - offset)
                        {
                            string name = nmeaSen.GetField(offset + index++);
                            if (!string.IsNullOrEmpty(name) && name.Trim(new[] { '0' }) != string.Empty)
                            {
                                // Status gets the parsed number or 0, since a failed TryParse sets
                                // dValue to 0; the other readings fall back to 0.0 explicitly.
                                m_dicOneWire[name] = new RV8TyreSensor
                                {
                                    SensorID = name,
                                    Status = double.TryParse(nmeaSen.GetField(offset + index++), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue) ? dValue : dValue,
                                    Pressure = double.TryParse(nmeaSen.GetField(offset + index++), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue) ? dValue : 0.0,
                                    Temp = double.TryParse(nmeaSen.GetField(offset + index++), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue) ? dValue : 0.0,
                                    BatteryLevel = double.TryParse(nmeaSen.GetField(offset + index++), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue) ? dValue : 0.0
                                };
                            }
                        }
                    }
                    else if (msgType.StartsWith("1"))
                    {
                        oDateTime = (nmeaSen.GetField(1) != "" ? EvleTecRX8Parser.ParseDateTime(nmeaSen.GetField(1)) : DateTime.MinValue);
                        // Only A in field 2 counts as a fix. ParseCoordinate splits the trailing
                        // hemisphere character off each coordinate.
                        fGPSFix = (nmeaSen.GetField(2) == "A");
                        dLat = (nmeaSen.GetField(3) != "" ? EvleTecRX8Parser.ParseCoordinate(nmeaSen.GetField(3)) : 0.0);
                        dLong = (nmeaSen.GetField(4) != "" ? EvleTecRX8Parser.ParseCoordinate(nmeaSen.GetField(4)) : 0.0);
                        // Speed is taken as knots when the track point is built; an unparsable
                        // speed or course becomes 0.
                        speed = 0.0; double.TryParse(nmeaSen.GetField(5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out speed);
                        cog = 0.0; double.TryParse(nmeaSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out cog);
                        if (double.TryParse(nmeaSen.GetField(7), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                        {
                            m_dicStatus["HDOP"] = dValue;
                        }
                        ParseMessage1Events(nmeaSen);
                    }
                    else if (msgType.StartsWith("2"))
                    {
                        // The type-2 time is used only when no earlier sentence set one, and a
                        // later type-1 sentence overwrites it anyway.
                        if (oDateTime == DateTime.MinValue)
                            oDateTime = (nmeaSen.GetField(1) != "" ? EvleTecRX8Parser.ParseDateTime(nmeaSen.GetField(1)) : DateTime.MinValue);
                        if (double.TryParse(nmeaSen.GetField(2), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                            m_dicStatus["SatelliteCount"] = dValue;
                        double.TryParse(nmeaSen.GetField(3), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out alt);
                        if (double.TryParse(nmeaSen.GetField(4), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                            m_dicStatus["ExternalVoltage"] = dValue;
                        if (double.TryParse(nmeaSen.GetField(5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                            m_dicStatus["BatteryVoltage"] = dValue;
                        // OdometerAcc is the raw value divided by 3600 and multiplied by 1000, so
                        // 360 becomes 100.
                        if (double.TryParse(nmeaSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dValue))
                            m_dicStatus["OdometerAcc"] = dValue / 3600 * 1000;
                    }
                }
                // Position takes longitude before latitude. The last values set are combined, even
                // when they came from different sentence types.
                m_tp = new TrackPoint(new Position(dLong, dLat, alt), new Velocity(speed, cog, SpeedUnits.Knots), oDateTime, fGPSFix);
            }
            catch (Exception e)
            {
                // Any exception, including a bad date, is rethrown as a FormatException that names
                // the sentence being parsed, with the original kept as the inner exception.
                throw new FormatException(string.Format("Could not parse {0}", oSen), e);
            }
        }
         
        /// <summary>
        /// Called from the base constructor for each type-1 sentence, before the subclass
        /// constructor body runs; implementations write into Status.
        /// </summary>
        protected abstract void ParseMessage1Events(Sentence sen);
    }
}
