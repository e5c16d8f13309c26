/*
 * Turns a GTRTL sentence into a track point, plus temperature and battery statuses for GL500
 * devices. The branch layout matches the GTCTN handler.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTRTL : LanmeRaBase
    {
        public LanmeRaGTRTL(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTRTL(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTRTL";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;

            double valDbl = 0;

            // GL500 is checked before IsGL, so such sentences read fields 7 and 8 and then parse
            // the track point with 9 instead of 7. A field that fails to parse is skipped without
            // affecting the track point.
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
