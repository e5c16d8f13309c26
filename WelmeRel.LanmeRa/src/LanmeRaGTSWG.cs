/*
 * For IsGL sentences, stores field 4 as BatteryVoltage when it parses as an invariant-culture
 * number, then parses a track point with 6. Other sentences add nothing.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
	public class LanmeRaGTSWG : LanmeRaBase
    {
        public LanmeRaGTSWG(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTSWG(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTSWG";
		}

        protected override void ParseSentence(Sentence sentence)
        {
			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
            {
                double val = 0;

                if (Double.TryParse(sensorSen.GetField(4), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("BatteryVoltage", val);
                }

                ParseGLTrackPoint(sentence, 6);
            }
        }        
    }   
}
