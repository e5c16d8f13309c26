/*
 * Reads a GTFRI sentence into a track point, plus a battery percentage whose field depends on the
 * version flags. The flags are tried in the order IsVersion04, IsVersion06, IsGL, so the first
 * match decides the layout, and a sentence matching none adds nothing.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTFRI : LanmeRaBase
    {
        public LanmeRaGTFRI(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTFRI(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTFRI";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            // Version 04 stores no battery value, only the track point.
            if (sensorSen.IsVersion04)
                ParseGLTrackPoint(sentence, 7);
            else if (sensorSen.IsVersion06)
            {                
                    ParseGLTrackPoint(sentence, 7);

                    double batteryPercent = 0;
                    // Version 06 carries the battery at field 23, and other IsGL sentences carry
                    // it at field 19. A value that fails invariant-culture parsing is not stored.
                    if (Double.TryParse(sentence.GetField(23), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out batteryPercent))
                    {
						AddStatus("BatteryPercent", batteryPercent);
                    }
            }
            else if (sensorSen.IsGL)
            {                
                    ParseGLTrackPoint(sentence, 7);

                    double batteryPercent = 0;
                    if (Double.TryParse(sentence.GetField(19), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out batteryPercent))
                    {
						AddStatus("BatteryPercent", batteryPercent);
                    }
            }
        }
    }

}
