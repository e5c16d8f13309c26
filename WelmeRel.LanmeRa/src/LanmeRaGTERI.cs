/*
 * Reads a GTERI sentence into a track point and, when the sentence is long enough, into three
 * 1Wire statuses. Sentences without IsGL add nothing.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTERI : LanmeRaBase
    {
        public LanmeRaGTERI(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTERI(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTERI";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
            {
                ParseGLTrackPoint(sentence, 8);

                // 32 fields are required so that index 31, the highest one read below, exists.
                // Shorter sentences keep only the track point.
                if (sentence.FieldCount >= 31 + 1)
                {
                    int val = 0;

                    AddStatus("1WireDeviceID", sentence.GetField(29));
                    if (Int32.TryParse(sentence.GetField(30), System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                        AddStatus("1WireType", (double)val);
                    // Field 31 is parsed as hexadecimal, so "1F" is stored as 31.0, while field 30
                    // is parsed as decimal. A field that fails to parse is left out.
                    if (Int32.TryParse(sentence.GetField(31), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                        AddStatus("1WireData", (double)val);
                }
            }
        }
    }

}
