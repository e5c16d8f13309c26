/*
 * Turns a GTINF sentence into device status values rather than a location. The track point it sets
 * sits at Position(0, 0) and carries only a time from LanmeRaParser.ParseLanmeRaDateTime.
 * IsVersion04 is tested before IsGL, and both branches read fields 6, 8, 11, 12 and 13, but they
 * store them under partly different status names.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTINF : LanmeRaBase
    {
        public LanmeRaGTINF(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTINF(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTINF";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsVersion04)
            {
                double val = 0;

                if (Double.TryParse(sensorSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("RSSI", val);
                }

                // Each flag field counts as true only when it is exactly "1"; "0", an empty field
                // or any other text gives false.
                AddStatus("MainSupply", sensorSen.GetField(8) == "1");
                AddStatus("Charging", sensorSen.GetField(12) == "1");
                AddStatus("LedOn", sensorSen.GetField(13) == "1");
                AddStatus("BackupBatteryOn", sensorSen.GetField(10) == "1");

                if (Double.TryParse(sensorSen.GetField(11), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("BackupBatteryVoltage", val);
                }
                
                if (Double.TryParse(sensorSen.GetField(15), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("ExternalGpsAntenna", val);
                }
                
                int index = 16;
                string date = null;

                // The time is the first field from index 16 onward that is exactly 14 characters
                // long. If no field matches, this branch sets no track point.
                while (index < sensorSen.FieldCount)
                {
                    date = sensorSen.GetField(index);
                    if (date.Length == 14)
                    {
                        SetTrackPoint(new TrackPoint(new Position(0, 0), null, LanmeRaParser.ParseLanmeRaDateTime(date), false));
                        break;
                    }
                    index++;
                }

                // Fields 18 and 19 are hex bit masks whose low four bits become four inputs and
                // four outputs. For example, "0A" is 10, binary 1010, so inputs 2 and 4 are true
                // and inputs 1 and 3 are false; higher bits are ignored.
                int val2 = int.Parse(sensorSen.GetField(18), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo);
                AddStatus("DigitalInput1", (val2 & 0x00000001) == 0 ? false : true);
                AddStatus("DigitalInput2", (val2 & 0x00000002) == 0 ? false : true);
                AddStatus("DigitalInput3", (val2 & 0x00000004) == 0 ? false : true);
                AddStatus("DigitalInput4", (val2 & 0x00000008) == 0 ? false : true);

                val2 = int.Parse(sensorSen.GetField(19), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo);
                AddStatus("DigitalOutput1", (val2 & 0x00000001) == 0 ? false : true);
                AddStatus("DigitalOutput2", (val2 & 0x00000002) == 0 ? false : true);
                AddStatus("DigitalOutput3", (val2 & 0x00000004) == 0 ? false : true);
                AddStatus("DigitalOutput4", (val2 & 0x00000008) == 0 ? false : true);                
            }
            else if (sensorSen.IsGL)
            {
                double val = 0;
                string date = null;
                String batteryPercent = null;


                if (Double.TryParse(sensorSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("RSSI", val);
                }

                // Field 8 is stored here as ExternalPower, while the version 04 branch names the
                // same field MainSupply. Field 11 becomes BatteryVoltage here rather than
                // BackupBatteryVoltage.
                AddStatus("ExternalPower", sensorSen.GetField(8) == "1");
                AddStatus("Charging", sensorSen.GetField(12) == "1");
                AddStatus("LedOn", sensorSen.GetField(13) == "1");


                if (Double.TryParse(sensorSen.GetField(11), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("BatteryVoltage", val);
                }

                int index = 16;
                date = null;
                // This is the same search as in the version 04 branch. The loop stops on the first
                // 14-character field, or when index reaches FieldCount, leaving date holding the
                // last field read.
                while (index < sensorSen.FieldCount)
                {
                    date = sensorSen.GetField(index);
                    if (date.Length == 14)
                    {
                        break;
                    }
                    index++;

                }

                // The battery percentage is the field just after the time. It is accepted only
                // when it is non-empty, at most two characters and numeric, so "85" is stored and
                // "100" is not.
                batteryPercent = sensorSen.GetField(index + 1);
                if ((string.IsNullOrEmpty(batteryPercent) == false && (batteryPercent.Length <= 2)) && Double.TryParse(sensorSen.GetField(index + 1), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("BatteryPercent", val);
                }

                SetTrackPoint(new TrackPoint(new Position(0, 0), null, LanmeRaParser.ParseLanmeRaDateTime(date), false));

            }
        }
    }

}
