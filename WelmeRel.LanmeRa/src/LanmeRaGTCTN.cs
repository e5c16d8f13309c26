/*
 * Turns a GTCTN sentence, the value GetCommand(5) returns, into status values and a track point.
 * IsGTCTN is the null-safe test for choosing this class, and ParseSentence picks a field layout
 * from the sentence's device flags.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTCTN : LanmeRaBase
    {
        public LanmeRaGTCTN(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTCTN(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTCTN";
		}

        protected override void  ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;

            double valDbl = 0;

            // IsDeviceGL500 is tested before IsGL, so a sentence for which both hold takes this
            // layout: temperature and battery come from fields 7 and 8, and the track point is
            // parsed with 9. A field that fails invariant-culture parsing is skipped.
            if (sensorSen.IsDeviceGL500)
            {
                if (Double.TryParse(sensorSen.GetField(7), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out valDbl))
					AddStatus("Temperature", valDbl);

                if (Double.TryParse(sensorSen.GetField(8), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out valDbl))
					AddStatus("BatteryPercent", valDbl);
                
                ParseGLTrackPoint(sentence, 9);
            }
            else if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 7);
            else
                ParseGTTrackPoint(sentence);
        }        
    }
}
